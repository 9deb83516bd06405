using UnityEngine;

/// <summary>
/// The player's abilities: recall, the ultimate and the ability of the newest active relic.
/// </summary>
public class Abilities : MonoBehaviour
{
    public bool canUseRecall = true;
    public bool ultEnabled;
    public ItemManager.RelicType? ability;

    public void enableUlt() {
        ultEnabled = true;
    }
}
