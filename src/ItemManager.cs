/*
 * Keeps the relic list set on the component and looks up relics by type; Instance is set in Awake.
 */
using UnityEngine;

public class ItemManager : MonoBehaviour
{
    public static ItemManager Instance;

    public enum RelicType
    {
        HeartContainer,
        Halo,
        StrawHat,
        Pitchfork,
        Gear
    }

    [System.Serializable]
    public class Relic
    {
        public RelicType type;
        /// <summary>
        /// An active relic becomes the player's ability when picked up.
        /// </summary>
        public bool isActive;
    }

    public Relic[] relics;

    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Returns the first relic of that type, or null if the list holds none.
    /// </summary>
    public Relic getRelic(RelicType type) {
        foreach (Relic relic in relics) {
            if (relic.type == type) {
                return relic;
            }
        }
        return null;
    }
}
