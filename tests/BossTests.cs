/*
 * Runs the miniboss scene from its intro through the kill, checking the pause, health bar, boss
 * weapon, camera target, room state, door and exit at set points on the engine clock. The checks
 * rest on the scene's timing: at 4.6 s the bar has filled to 30 while the game is still paused,
 * and by 6.2 s play has resumed with the weapon out.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BossTests
{
    [Fact]
    public void TheIntroFillsTheBarThenTheEndingOpensTheDoorAndHeals() {
        MinibossManager manager = Scenes.Boss();
        Engine.Frame();
        Assert.True(LevelInfo.Instance.getPaused());
        Assert.Equal(0, Time.timeScale);
        Assert.False(manager.bossWeapon.activeSelf);
        Engine.Run(4.6f);
        Assert.Equal(30, manager.bossHealth.value);
        Assert.True(LevelInfo.Instance.getPaused());
        Engine.Run(1.6f);
        Assert.False(LevelInfo.Instance.getPaused());
        Assert.True(manager.bossWeapon.activeSelf);
        Engine.Frame();
        Assert.Equal(manager.player.transform.position, manager.cameraTarget.transform.position);
        Engine.Run(2.5f);
        Assert.Contains(BulletPool.Instance.transform.Cast<Transform>(), bullet => bullet.gameObject.activeSelf);
        RoomManager room = manager.bossRoom.GetComponent<RoomManager>();
        Assert.Equal("ACTIVE", room.getState());
        Assert.Null(GameObject.Find("Exit(Clone)"));

        // A negative heal takes four health away first, so the later check that health equals the
        // maximum shows that the ending healed the player.
        LevelInfo.Instance.getHealed(-4);
        manager.boss.GetComponent<Enemy>().getHit(30);
        Engine.Run(1);
        Assert.True(manager.boss == null);
        Assert.True(LevelInfo.Instance.getPaused());
        Assert.False(manager.door.GetComponent<BoxCollider2D>().enabled);
        Assert.DoesNotContain(BulletPool.Instance.transform.Cast<Transform>(), bullet => bullet.gameObject.activeSelf);
        Engine.Run(3);
        Assert.Equal(PlayerStats.Instance.PlayerHealth, LevelInfo.Instance.getPlayerHealth());
        Assert.False(LevelInfo.Instance.getPaused());
        Assert.True(manager.unknown.activeSelf);
        Engine.Run(1);
        Assert.Equal("IDLE", room.getState());
        Assert.NotNull(GameObject.Find("Exit(Clone)"));
    }
}
