/*
 * Drives the skill-tree UI. Every SkillButton is found through FindObjectsOfType. Unlocking spends
 * essence through PlayerStats, records the skill and refreshes every button. Each tree has one
 * popup that shows a chosen skill's name, icon, description and cost.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillTreeManager : MonoBehaviour
{
    public Color unlockedColor;
    public Color lockedColor;
    /// <summary>
    /// One popup a tree, in the order of SkillTree.Tree, each with "Name", "Icon", "Description"
    /// and "Cost" children.
    /// </summary>
    [SerializeField] private GameObject[] popups;

    void Start() {
        updateButtons();
    }

    private void updateButtons() {
        foreach (SkillButton button in FindObjectsOfType<SkillButton>()) {
            button.updateButtonState();
        }
    }

    /// <summary>
    /// Matches both skill and tree and returns the first button found, or null if none matches.
    /// </summary>
    private SkillButton findButton(SkillTree.Skill skill, SkillTree.Tree tree) {
        foreach (SkillButton button in FindObjectsOfType<SkillButton>()) {
            if (button.skill == skill && button.tree == tree) {
                return button;
            }
        }
        return null;
    }

    public bool unlockSkill(SkillTree.Skill skill, SkillTree.Tree tree) {
        SkillButton button = findButton(skill, tree);
        // isUnlockable is checked first, so a button that cannot be unlocked never spends essence;
        // the cast truncates the cost, so 15.9 would charge 15.
        if (!button.isUnlockable || !PlayerStats.Instance.spendEssence((int)button.essenceCost)) {
            return false;
        }
        button.isUnlocked = true;
        PlayerStats.Instance.unlockSkill(skill);
        updateButtons();
        return true;
    }

    public void updatePopup(SkillTree.Skill skill, SkillTree.Tree tree) {
        SkillButton button = findButton(skill, tree);
        Transform popup = popups[(int)tree].transform;
        popup.gameObject.SetActive(true);
        popup.Find("Name").GetComponent<Text>().text = button.skillName;
        popup.Find("Icon").GetComponent<Image>().sprite = button.icon;
        // A button that is not unlockable shows its unlockable hint in place of its description.
        popup.Find("Description").GetComponent<Text>().text = button.isUnlockable ? button.description : button.unlockableDescription;
        popup.Find("Cost").GetComponent<Text>().text = button.essenceCost.ToString();
    }

    public void disablePopup(SkillTree.Tree tree) {
        popups[(int)tree].SetActive(false);
    }
}
