using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Sits on a room's Tilemap, above its Room and its "Minimap"; holds the room's state
/// ("NEVER" until the player first enters).
/// </summary>
public class RoomManager : MonoBehaviour
{
    [SerializeField] private bool isEntry;
    private string state = "NEVER";

    public string getState() {
        return state;
    }

    public bool getIsEntry() {
        return isEntry;
    }

    public void changeState(string newState) {
        state = newState;
        GetComponentInChildren<Room>().changeState(newState);
        if (newState == "ACTIVE") {
            // enemies find their way over this room's cells
            Pathfinding.Instance.generateArray(transform.Find("Minimap").GetComponent<Tilemap>());
        }
    }
}
