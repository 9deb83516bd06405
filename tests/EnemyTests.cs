/*
 * Exercises enemy behaviour in a battle room built by Setup: state changes, knock-back, aggro,
 * death payouts and drops, touch damage, the exploding drone and the minigun trooper's cycle.
 * Enemies are placed by hand at world positions, time moves on through Engine.Frame and
 * Engine.Run, and private fields are read through Setup.Get.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using Xunit;

public class EnemyTests
{
    /// <summary>
    /// A battle room with no enemies of its own, entered by the player at (11.5, 0.5).
    /// </summary>
    static BattleGround EmptyRoom() {
        // The 0 here is the factor that the room tests' budget formula multiplies by, so the spawn
        // budget is 0 and only the enemies placed later are present.
        BattleGround arena = Setup.Level(Scenes.DronePrefab(), 0, Setup.Default);
        Setup.Enter(11.5f, 0.5f);
        return arena;
    }

    /// <summary>
    /// The empty room, where the enemies placed next can't see the player.
    /// </summary>
    static BattleGround BlindRoom() {
        BattleGround arena = EmptyRoom();
        // Zero sight stops the placed enemies from spotting the player, so the tests on this room
        // bring on alert by timeout, hits or aggro calls.
        Engine.Set(LevelInfo.Instance, "enemySight", 0f);
        return arena;
    }

    static string State(Enemy enemy) => Setup.Get<string>(enemy, "state");

    static int ActiveBullets() {
        return BulletPool.Instance.transform.Cast<Transform>().Count(bullet => bullet.name.StartsWith("EnemyBullet") && bullet.gameObject.activeSelf);
    }

    [Fact]
    public void PatrolTurnsAlertOnSightThenChasesAlongAPathAndFires() {
        BattleGround arena = EmptyRoom();
        // The gunner stands about 7.8 units from the player at (11.5, 0.5), 5 across and 6 up, and
        // two frames are enough for it to see the player and turn alert.
        Gunner gunner = Setup.Place<Gunner>(Setup.GunnerPrefab(), arena, 16.5f, 6.5f);
        Engine.Frame();
        Engine.Frame();
        Assert.Equal("ALERT", State(gunner));
        Engine.Run(1);
        Assert.Equal("CHASE", State(gunner));
        float before = (gunner.GetComponent<Rigidbody2D>().position - Setup.Hero.position).magnitude;
        Engine.Run(1);
        Assert.NotEmpty(Setup.Get<List<Vector2>>(gunner, "path"));
        Assert.True((gunner.GetComponent<Rigidbody2D>().position - Setup.Hero.position).magnitude < before - 1);
        Assert.True(ActiveBullets() >= 2);
    }

    [Fact]
    public void PatrolTurnsAlertAfterItsTimeoutWithoutSight() {
        BattleGround arena = BlindRoom();
        Gunner gunner = Setup.Place<Gunner>(Setup.GunnerPrefab(), arena, 16.5f, 6.5f);
        // The blind patrol's timeout falls between 9.8 s and 10.2 s: still patrolling at the first
        // mark, alert at the second.
        Engine.Run(9.8f);
        Assert.Equal("PATROL", State(gunner));
        Engine.Run(0.4f);
        Assert.Equal("ALERT", State(gunner));
    }

    [Fact]
    public void APushHoldsTheEnemyAndItsAggroCanBeDroppedAndGained() {
        BattleGround arena = BlindRoom();
        Gunner gunner = Setup.Place<Gunner>(Setup.GunnerPrefab(), arena, 16.5f, 3.5f);
        Rigidbody2D body = gunner.GetComponent<Rigidbody2D>();
        Engine.Frame();
        // a hit just before the push: the stun it starts must still wear off
        gunner.getHit(1, false);
        gunner.forcePush(new Vector2(2, 0));
        Engine.Run(0.9f);
        // only the drag slows the push: patrolling at the gunner's speed of 0 would stop it
        Assert.True(body.velocity.x > 0);
        // Between 0.9 s and 1.1 s the push ends, with the velocity at exactly zero rather than
        // merely slowed.
        Engine.Run(0.2f);
        Assert.Equal(Vector2.zero, body.velocity);

        // A hit of 4 does not put the gunner in one-kill range, yet it makes the gunner chase
        // within 0.3 s even though it cannot see the player.
        gunner.getHit(4);
        Assert.False(gunner.inOneKillRange());
        Engine.Run(0.3f);
        Assert.Equal("CHASE", State(gunner));
        arena.dropAggro();
        Engine.Frame();
        Assert.Equal("PATROL", State(gunner));
        gunner.gainAggro();
        Engine.Frame();
        Assert.Equal("ALERT", State(gunner));
        gunner.getHit(1);
        Assert.True(gunner.inOneKillRange());
    }

    [Fact]
    public void ADeadEnemyPaysEssenceRestoresForceAndLeavesTheRoom() {
        GameObject prefab = Setup.GunnerPrefab();
        // Setting the drops on the prefab before the level is built means each spawned gunner
        // carries them: the heart has chance 1, the coin chance 0.
        Engine.Set(prefab.GetComponent<Gunner>(), "indDrops", new[] {
            new LevelInfo.ItemDrop { prefab = Scenes.Effect("Heart"), chance = 1 }, new LevelInfo.ItemDrop { prefab = Scenes.Effect("Coin"), chance = 0 } });
        BattleGround arena = Setup.Level(prefab, 0.5f, Setup.Default);
        Setup.Enter();
        Engine.Frame();
        GameObject first = arena.getEnemies()[0];
        first.GetComponent<Enemy>().getHit(8);
        // The player starts with 30 essence and a gunner kill pays 30.
        Assert.Equal(30 + 30, PlayerStats.Instance.PlayerEssence);
        Assert.Equal(first.transform.position, GameObject.Find("Heart(Clone)").transform.position);
        Assert.Null(GameObject.Find("Coin(Clone)"));
        Assert.Equal(10f, Setup.Get<float>(LevelInfo.Instance, "playerForce"));
        Assert.DoesNotContain(first, arena.getEnemies());
        Assert.False(first.GetComponent<CircleCollider2D>().enabled);
        // later hits on the dead enemy change nothing
        first.GetComponent<Enemy>().getHit(8);
        Assert.Equal(60, PlayerStats.Instance.PlayerEssence);
        Engine.Run(0.9f);
        Assert.True(first == null);

        PlayerStats.Instance.unlockSkill(SkillTree.Skill.KillRefresh);
        arena.getEnemies()[0].GetComponent<Enemy>().getHit(8);
        // With KillRefresh unlocked the same kind of kill pays 60, twice the earlier 30.
        Assert.Equal(60 + 60, PlayerStats.Instance.PlayerEssence);
    }

    [Fact]
    public void AnEnemyDiesOffTheFloorAndHurtsThePlayerItTouches() {
        BattleGround arena = BlindRoom();
        // At (10.5, 6.5) the first gunner is off the room's floor and is dropped from the enemy
        // list within 0.1 s, unlike the one placed on the floor.
        Gunner onWall = Setup.Place<Gunner>(Setup.GunnerPrefab(), arena, 10.5f, 6.5f);
        Gunner toucher = Setup.Place<Gunner>(Setup.GunnerPrefab(), arena, 16.5f, 6.5f);
        Engine.Run(0.1f);
        Assert.DoesNotContain(onWall.gameObject, arena.getEnemies());
        Assert.Contains(toucher.gameObject, arena.getEnemies());
        int health = LevelInfo.Instance.getPlayerHealth();
        // Putting the body half a unit from the player makes them touch, and one frame of contact
        // costs one health.
        toucher.GetComponent<Rigidbody2D>().position = Setup.Hero.position + new Vector2(0.5f, 0);
        Engine.Frame();
        Assert.Equal(health - 1, LevelInfo.Instance.getPlayerHealth());
    }

    [Fact]
    public void AHitDroneExplodesOnWhatIsNearAndLeavesSoot() {
        BattleGround arena = BlindRoom();
        ExplodingDrone drone = Setup.Place<ExplodingDrone>(Scenes.DronePrefab(), arena, 12.5f, 1.5f);
        // From the drone at (12.5, 1.5) the player and the near gunner are about 1.41 away, the
        // barrel 1.5 and the far gunner 5, which the blast does not reach.
        Gunner near = Setup.Place<Gunner>(Setup.GunnerPrefab(), arena, 13.5f, 2.5f);
        Gunner far = Setup.Place<Gunner>(Setup.GunnerPrefab(), arena, 16.5f, 4.5f);
        GameObject barrel = Object.Instantiate(LevelInfo.Instance.barrelPrefabs[0], new Vector3(12.5f, 3), Quaternion.identity);
        barrel.transform.SetParent(arena.transform);
        // Health 20 is well above the 5 damage the blast deals to the near gunner.
        Engine.Set(barrel.GetComponent<Object>(), "health", 20);
        Engine.Frame();
        int health = LevelInfo.Instance.getPlayerHealth();
        GameObject droneObject = drone.gameObject;
        CinemachineBasicMultiChannelPerlin noise = GameObject.Find("Virtual Camera").GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        drone.getHit(1);
        Assert.False(drone.gameObject.activeSelf);
        Assert.Equal(6, noise.m_AmplitudeGain);
        Engine.Run(0.4f);
        Assert.Equal(health - 1, LevelInfo.Instance.getPlayerHealth());
        Assert.Equal(8 - 5, Setup.Get<int>(near, "health"));
        Assert.Equal(8, Setup.Get<int>(far, "health"));
        Assert.True(barrel.GetComponent<Rigidbody2D>().velocity.y > 0);
        Assert.NotNull(GameObject.Find("Soot(Clone)"));
        Assert.True(droneObject == null);
        Assert.Equal(0, noise.m_AmplitudeGain);
        Assert.DoesNotContain(droneObject, arena.getEnemies());
    }

    [Fact]
    public void TheMinigunTrooperShootsReloadsAndBursts() {
        MinibossManager manager = Scenes.Boss();
        Enemy trooper = manager.boss.GetComponent<Enemy>();
        // A fixed seed makes the random rolls, and so the trooper's run of states, repeat the same
        // way on each run.
        Random.InitState(1);
        Engine.Run(6.2f);
        List<(float time, string state)> changes = new List<(float, string)>();
        for (int i = 0; i < 1000; i++) {
            Engine.Frame();
            // Only changes of state are logged, each with the time it was first seen, so
            // consecutive entries give how long each state lasted.
            if (changes.Count == 0 || changes.Last().state != State(trooper)) {
                changes.Add((Time.time, State(trooper)));
            }
        }
        for (int i = 0; i + 1 < changes.Count; i++) {
            if (changes[i].state == "SHOOT") {
                Assert.Equal(4, changes[i + 1].time - changes[i].time, 0.05);
                Assert.Equal("RELOAD", changes[i + 1].state);
            } else if (changes[i].state == "RELOAD") {
                Assert.Contains(changes[i + 1].state, new[] { "SHOOT", "BURST" });
            }
        }
        Assert.Contains(changes, change => change.state == "SHOOT");
        Assert.Contains(changes, change => change.state == "BURST");
        int essence = PlayerStats.Instance.PlayerEssence;
        trooper.getHit(100);
        Assert.Equal(essence + 20, PlayerStats.Instance.PlayerEssence);
    }
}
