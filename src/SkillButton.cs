/*
 * Links one skill-tree UI button to SkillTreeManager. Clicks ask the manager to unlock the skill,
 * hover and leave show and hide the manager's popup, and updateButtonState recolors the button
 * from its unlock flags.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class SkillButton : MonoBehaviour
{
    public GameObject skillTreeManagerObject;
    private SkillTreeManager skillTreeManager;
    
    public SkillTree.Skill skill;
    public SkillTree.Tree tree;
    public string skillName;
    public Sprite icon;
    public string description;
    public string unlockableDescription;
    public float essenceCost;
    public bool isUnlockable = true; 
    public bool isUnlocked;

    void Start()
    {
        skillTreeManager = skillTreeManagerObject.GetComponent<SkillTreeManager>();
    }

    public void onClick(){
        // Clicks on an unlocked button do nothing, and the flag is set only when the manager
        // reports success.
        if (isUnlocked)
            return;
        if(skillTreeManager.unlockSkill(skill, tree))
            isUnlocked = true;
    }

    public void onHover(){
        skillTreeManager.updatePopup(skill, tree);
    }

    public void onLeave(){
        skillTreeManager.disablePopup(tree);
    }

    public void updateButtonState()
    {
        Button button = GetComponent<Button>();
        // Fetched again so this call does not depend on Start having run first.
        skillTreeManager = skillTreeManagerObject.GetComponent<SkillTreeManager>();
        ColorBlock colors = button.colors;
        // Unlocked is checked first; both disabled cases show through disabledColor, using the
        // manager's unlocked or locked color.
        if (isUnlocked)
        {
            button.interactable = false;
            colors.disabledColor = skillTreeManager.unlockedColor;
        }
        else if (!isUnlockable)
        {
            button.interactable = false;
            colors.disabledColor = skillTreeManager.lockedColor;
        }
        else
            button.interactable = true;
        button.colors = colors;
    }
}
