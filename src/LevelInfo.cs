/*
 * Holds the level's settings, served through getters, and tracks the player's current health,
 * force and cleared rooms. Instance is set in Awake. Start copies maximum health from
 * PlayerStats.Instance, which must exist by then, while force starts at 0. clearRoom works with
 * LightManager, the RoomManagers and their Room to place an exit. changeAbility reads PlayerStats'
 * inventory through ItemManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// The level's settings (tiles, spawn factors, prefabs, enemy stats) and the player's current
/// health and force.
/// </summary>
public class LevelInfo : MonoBehaviour
{
    public static LevelInfo Instance;

    [System.Serializable]
    public class ItemDrop
    {
        public GameObject prefab;
        /// <summary>
        /// Compared against Random.value: 0 never drops, 1 always does.
        /// </summary>
        public float chance;
    }

    [SerializeField] private Tile floorTile;
    [SerializeField] private Tile wallTile;
    [SerializeField] private Tile exitTile;
    [SerializeField] private Tile exitMinimapTile;

    [SerializeField] private float barrelSpawnFactor;
    public float lightBarrelSpawnFactor;
    public float explBarrelSpawnFactor;
    [SerializeField] private float enemySpawnFactor;

    [SerializeField] private GameObject[] enemyPrefabs;
    public GameObject[] barrelPrefabs;
    public GameObject[] lightBarrelPrefabs;
    public GameObject spawnEffectPrefab;
    public GameObject exitTilePrefab;

    [SerializeField] private float enemySight;
    [SerializeField] private float enemySpeed;
    [SerializeField] private float enemyFireRate;
    [SerializeField] private float enemySpread;
    [SerializeField] private float enemyBulletSpeed;

    private bool paused;
    private int playerHealth;
    private float playerForce;
    private int roomsCleared;

    void Awake() {
        Instance = this;
    }

    void Start() {
        playerHealth = PlayerStats.Instance.PlayerHealth;
    }

    public Tile getFloorTile() { return floorTile; }
    public Tile getWallTile() { return wallTile; }
    public Tile getExitTile() { return exitTile; }
    public float getBarrelSpawnFactor() { return barrelSpawnFactor; }
    public float getLightBarrelSpawnFactor() { return lightBarrelSpawnFactor; }
    public float getEnemySpawnFactor() { return enemySpawnFactor; }
    public GameObject[] getEnemyPrefabs() { return enemyPrefabs; }
    public float getEnemySight() { return enemySight; }
    public float getEnemySpeed() { return enemySpeed; }
    public float getEnemyFireRate() { return enemyFireRate; }
    public float getEnemySpread() { return enemySpread; }
    public float getEnemyBulletSpeed() { return enemyBulletSpeed; }
    public bool getPaused() { return paused; }
    public int getPlayerHealth() { return playerHealth; }

    /// <summary>
    /// Pausing stops game time too, so what runs during a pause waits in real time.
    /// </summary>
    public void setPaused(bool newPaused) {
        paused = newPaused;
        // Unpausing always sets the time scale to exactly 1.
        Time.timeScale = paused ? 0 : 1;
    }

    /// <summary>
    /// Capped at the player's maximum health; a negative amount hurts.
    /// </summary>
    public void getHealed(int amount) {
        // Only the top is capped: at 10 of 10, getHealed(-1) gives 9; at 9, getHealed(5) gives
        // min(14, 10) = 10.
        playerHealth = Mathf.Min(playerHealth + amount, PlayerStats.Instance.PlayerHealth);
    }

    public void restoreForce(float amount) {
        // The gain is scaled before capping: from 0, amount 10 with a multiplier of 1.5 gives 15,
        // unless PlayerForce is lower.
        playerForce = Mathf.Min(playerForce + amount * PlayerStats.Instance.ForceGainMultiplier, PlayerStats.Instance.PlayerForce);
    }

    public void rollForDrop(Vector3 position, ItemDrop[] drops) {
        // Each drop is rolled on its own, so one call may spawn several items or none.
        foreach (ItemDrop drop in drops) {
            if (Random.value < drop.chance) {
                Instantiate(drop.prefab, position, Quaternion.identity);
            }
        }
    }

    /// <summary>
    /// Ends the room's alarm; once every room but the entry is cleared, one of them gets the exit.
    /// </summary>
    public void clearRoom() {
        LightManager.LightInstance.deactivateAlarm();
        roomsCleared += 1;
        // Only non-entry rooms count and can get the exit: with Level's two rooms, clearing the
        // battle room makes roomsCleared 1, meeting the count of 1.
        List<RoomManager> rooms = new List<RoomManager>();
        foreach (RoomManager room in FindObjectsOfType<RoomManager>()) {
            if (!room.getIsEntry()) {
                rooms.Add(room);
            }
        }
        if (roomsCleared >= rooms.Count) {
            RoomManager exitRoom = rooms[Random.Range(0, rooms.Count)];
            // The exit goes to the Room under the chosen RoomManager, along with its minimap tile.
            exitRoom.GetComponentInChildren<Room>().spawnExit(exitTile, exitMinimapTile);
        }
    }

    public void activateHalo() {
        // Finds the player by the name "hero1", then its "Halo" child.
        GameObject.Find("hero1").transform.Find("Halo").gameObject.SetActive(true);
    }

    public void changeAbility() {
        List<ItemManager.RelicType> inventory = PlayerStats.Instance.inventory;
        // Walks from the newest item backwards, so the latest active relic wins; if none is
        // active, the ability stays as it was.
        for (int i = inventory.Count - 1; i >= 0; i--) {
            if (ItemManager.Instance.getRelic(inventory[i]).isActive) {
                GameObject.Find("hero1").GetComponent<Abilities>().ability = inventory[i];
                return;
            }
        }
    }
}
