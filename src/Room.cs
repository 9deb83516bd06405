using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// A room of the level under its RoomManager; the manager hands it every state change.
/// </summary>
public abstract class Room : MonoBehaviour
{
    protected RoomManager roomManager;
    protected Rigidbody2D player;

    public abstract void changeState(string newState);

    public abstract Vector2 spawnExit(Tile exitTile, Tile exitMinimapTile);
}
