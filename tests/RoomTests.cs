/*
 * Checks the room cycle of BattleGround and RoomManager: entering starts a room and rolls an
 * alarm, enemies and barrels spawn on floor tiles, alarm events add waves, clearing every room
 * ends the alarm and places the exit, and barrel lights follow the room's state. Setup.Level
 * builds a level from an enemy prefab, a spawn factor and alarm events, and KillAll hits each
 * enemy once before letting time run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using Xunit;
using static LightManager;

public class RoomTests
{
    static List<Transform> Children(BattleGround arena, string name) {
        return arena.transform.Cast<Transform>().Where(child => child.name == name).ToList();
    }

    /// <summary>
    /// Kills every enemy of the room with a hit and lets the frames run.
    /// </summary>
    static void KillAll(BattleGround arena, float seconds) {
        // The list is copied first because each death removes the enemy from getEnemies while the
        // loop runs.
        foreach (GameObject enemy in arena.getEnemies().ToArray()) {
            enemy.GetComponent<Enemy>().getHit(1);
        }
        Engine.Run(seconds);
    }

    [Fact]
    public void EnteringARoomRollsTheAlarmAndSpawnsOnItsFloorAwayFromThePlayer() {
        // the BattleGround stands at a non-zero localPosition in its room
        BattleGround arena = Setup.Level(Scenes.DronePrefab(), 1, Setup.Default, Scenes.Event(AlarmType.Alarm, 1));
        Setup.Enter();
        Assert.Equal("ACTIVE", arena.transform.parent.GetComponent<RoomManager>().getState());
        Assert.Equal(AlarmType.Alarm, LightInstance.CurrentAlarmEvent.type);
        List<GameObject> enemies = arena.getEnemies();
        Assert.NotEmpty(enemies);
        // budget: ((16 + 12) / 40)^2 * 1 * 100 = 49, at 10 a drone
        Assert.InRange(enemies.Count, 1, 4);
        foreach (GameObject enemy in enemies) {
            Assert.Equal("floor", Setup.TileAt(arena, enemy.transform.position));
            Assert.True((enemy.transform.position - (Vector3)Setup.Hero.position).magnitude >= 4);
        }
        List<Transform> barrels = Children(arena, "Crate(Clone)").Concat(Children(arena, "Barrel(Clone)")).Concat(Children(arena, "ExplosiveBarrel(Clone)")).ToList();
        Assert.NotEmpty(Children(arena, "ExplosiveBarrel(Clone)"));
        foreach (Transform barrel in barrels) {
            Assert.Equal("floor", Setup.TileAt(arena, barrel.position));
        }
    }

    [Fact]
    public void AWallTileNamedWallInTheRoomDoesNotStopTheSpawn() {
        BattleGround arena = Setup.Level(Scenes.DronePrefab(), 1, Setup.Default);
        // a pillar of wall tiles in the middle of the floor
        for (int x = 14; x < 22; x++) {
            for (int y = 1; y < 9; y++) {
                Setup.Map(arena).SetTile(new Vector3Int(x, y, 0), Scenes.wall);
            }
        }
        Setup.Enter(11.5f, 0.5f);
        Assert.NotEmpty(arena.getEnemies());
        foreach (GameObject enemy in arena.getEnemies()) {
            Assert.Equal("floor", Setup.TileAt(arena, enemy.transform.position));
        }
    }

    [Fact]
    public void TheEntryRoomNeverStarts() {
        // Even after a second neither room has started: the entry room is marked NEVER and the
        // arena waits for the player to enter.
        BattleGround arena = Setup.Level(Scenes.DronePrefab(), 1, Setup.Default);
        Engine.Run(1);
        BattleGround entry = GameObject.Find("Entry Room").GetComponentInChildren<BattleGround>();
        Assert.Equal("NEVER", entry.transform.parent.GetComponent<RoomManager>().getState());
        Assert.False(entry.getStarted());
        Assert.False(arena.getStarted());
    }

    [Fact]
    public void AWaveAlarmSpawnsItsCountedWavesAsTheRoomEmpties() {
        AlarmEvent wave = Scenes.Event(AlarmType.Wave, 1);
        wave.numWaves = 2;
        // With numWaves 2 and no random range, each of the first two clears brings a new wave and
        // the third clear leaves the room empty.
        wave.waveRateOrNumRange = 0;
        BattleGround arena = Setup.Level(Scenes.DronePrefab(), 1, Setup.Default, wave);
        Setup.Enter();
        List<bool> refilled = new List<bool>();
        for (int i = 0; i < 3; i++) {
            KillAll(arena, 1.5f);
            refilled.Add(arena.getEnemies().Count > 0);
        }
        Assert.Equal(new[] { true, true, false }, refilled);
    }

    [Fact]
    public void AnAlarmSpawnsTimedWavesWhileEnemiesRemain() {
        BattleGround arena = Setup.Level(Scenes.DronePrefab(), 1, Setup.Default, Scenes.Event(AlarmType.Alarm, 1));
        Setup.Enter();
        // back in the entry room, the player is out of the enemies' paths
        Setup.Hero.position = new Vector2(5, 5);
        List<GameObject> first = arena.getEnemies().ToList();
        // 2.9 s is below the earliest wave at 3 s, and the further 2.2 s reaches 5.1 s, past the
        // latest at 5 s.
        Engine.Run(2.9f);
        Assert.Equal(first, arena.getEnemies());
        // waveRate 4 ± 1 s
        Engine.Run(2.2f);
        Assert.True(arena.getEnemies().Count > first.Count);
        Assert.All(first, enemy => Assert.Contains(enemy, arena.getEnemies()));
    }

    [Fact]
    public void AMonsterEventSpawnsAWaveAtOnceThatFadesInAndGainsAggro() {
        BattleGround arena = Setup.Level(Scenes.DronePrefab(), 0.5f, Setup.Default, Scenes.Event(AlarmType.Monster, 1));
        Engine.Frame();
        // The player stands inside the room without Setup.Enter and with zero sight, so the ALERT
        // checked later comes from the Monster event's aggro rather than from sight.
        Setup.Hero.position = new Vector2(18, 5);
        Engine.Set(LevelInfo.Instance, "enemySight", 0f);
        Engine.Frame();
        GameObject spawned = arena.getEnemies().Last();
        // Monster spawns start fully transparent next to a SpawnEffect and fade to alpha 1, weapon
        // included, within 0.6 s.
        Assert.Equal(0, spawned.GetComponent<SpriteRenderer>().color.a);
        Assert.NotNull(GameObject.Find("SpawnEffect(Clone)"));
        Engine.Run(0.6f);
        Assert.True(GameObject.Find("Canvas").transform.Find("Monster Text").gameObject.activeSelf);
        Assert.Equal(1, spawned.GetComponent<SpriteRenderer>().color.a);
        Assert.Equal(1, spawned.transform.Find("FireObject").Find("Weapon").GetComponent<SpriteRenderer>().color.a);
        Engine.Run(0.5f);
        Assert.Equal("ALERT", Setup.Get<string>(spawned.GetComponent<Enemy>(), "state"));
    }

    [Fact]
    public void TheLastRoomClearedEndsTheAlarmAndShowsTheExit() {
        BattleGround arena = Setup.Level(Scenes.DronePrefab(), 1, Setup.Default, Scenes.Event(AlarmType.Alarm, 1));
        Setup.Enter();
        KillAll(arena, 0.5f);
        Assert.Empty(arena.getEnemies());
        // The exit is not placed the moment the room empties; it appears within the following
        // second, when the room goes IDLE and the alarm returns to Default.
        Assert.Null(GameObject.Find("Exit(Clone)"));
        Engine.Run(1);
        Assert.Equal("IDLE", arena.transform.parent.GetComponent<RoomManager>().getState());
        Assert.Equal(AlarmType.Default, LightInstance.CurrentAlarmEvent.type);
        Assert.False(GameObject.Find("Canvas").transform.Find("Alarm Text").gameObject.activeSelf);
        Vector3 exit = GameObject.Find("Exit(Clone)").transform.position;
        Assert.Equal("floor", Setup.TileAt(arena, exit));
        UnityEngine.Tilemaps.Tilemap minimap = arena.transform.parent.Find("Minimap").GetComponent<UnityEngine.Tilemaps.Tilemap>();
        // The exit's cell on the room's minimap holds the exit marker tile.
        Assert.Same(Scenes.exitMinimap, minimap.GetTile<UnityEngine.Tilemaps.Tile>(minimap.WorldToCell(exit)));
    }

    [Fact]
    public void TheExitWaitsForEveryRoomOfTheLevel() {
        BattleGround arena = Setup.Level(Scenes.DronePrefab(), 1, Setup.Default);
        // A second room of the level, still uncleared, holds back the exit after the first room is
        // cleared.
        BattleGround other = Scenes.Room("Other Room", 10, 20, 16, 12, false);
        Setup.Enter();
        KillAll(arena, 1.5f);
        Assert.Equal("IDLE", arena.transform.parent.GetComponent<RoomManager>().getState());
        Assert.Null(GameObject.Find("Exit(Clone)"));
        Setup.Hero.position = other.transform.position;
        // Moving the player into the other room for a frame brings that room into play so its
        // enemies can be cleared.
        Engine.Frame();
        KillAll(other, 1.5f);
        Assert.NotNull(GameObject.Find("Exit(Clone)"));
    }

    [Fact]
    public void BarrelLightsGoOffWhenTheRoomIsInactiveAndOnWhenIdle() {
        BattleGround arena = Setup.Level(Scenes.DronePrefab(), 1, Setup.Default);
        Setup.Enter();
        RoomManager room = arena.transform.parent.GetComponent<RoomManager>();
        List<Transform> lit = Children(arena, "Barrel(Clone)");
        Assert.NotEmpty(lit);
        // Only the lights of Barrel props are checked; INACTIVE turns them off and IDLE turns them
        // back on.
        room.changeState("INACTIVE");
        Assert.All(lit, barrel => Assert.False(barrel.Find("Light").gameObject.activeSelf));
        room.changeState("IDLE");
        Assert.All(lit, barrel => Assert.True(barrel.Find("Light").gameObject.activeSelf));
    }
}
