/*
 * Covers PlayerStats and the parts of the game it drives (essence, skills, relics, the speed boost
 * and the skill buttons), each in a fresh 5 by 5 scene, plus the Pathfinding grid built from a
 * tilemap. The numbers assume a player starting with 30 essence, 10 maximum health and speed 5.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using static SkillTree;

public class PlayerTests
{
    static PlayerStats Stats() {
        Scenes.Common(5, 5, new GameObject[0], 1, Setup.Default);
        Engine.Frame();
        return PlayerStats.Instance;
    }

    [Fact]
    public void EssenceIsGainedAndSpentWithinTheBalance() {
        PlayerStats stats = Stats();
        stats.increaseEssence(5);
        Assert.Equal(35, stats.PlayerEssence);
        // Spending more than the balance fails and leaves it untouched, while spending exactly the
        // balance is allowed and leaves 0.
        Assert.False(stats.spendEssence(36));
        Assert.Equal(35, stats.PlayerEssence);
        Assert.True(stats.spendEssence(35));
        Assert.Equal(0, stats.PlayerEssence);
    }

    [Fact]
    public void SkillsTakeEffectAndOnlyTheHighestTierCounts() {
        PlayerStats stats = Stats();
        // Taking 5 health first leaves room to see the heal that comes with a higher maximum:
        // HealthII raises the maximum by 6 and the current health from 5 to 7.
        LevelInfo.Instance.getHealed(-5);
        stats.unlockSkill(Skill.HealthII);
        Assert.Equal(10 + 6, stats.PlayerHealth);
        Assert.Equal(7, LevelInfo.Instance.getPlayerHealth());
        // A lower tier unlocked after a higher one changes nothing, and HealthIII replaces
        // HealthII's 6 with 10 rather than adding to it.
        stats.unlockSkill(Skill.HealthI);
        Assert.Equal(10 + 6, stats.PlayerHealth);
        stats.unlockSkill(Skill.HealthIII);
        Assert.Equal(10 + 10, stats.PlayerHealth);
        Assert.Equal(9 + 4, LevelInfo.Instance.getPlayerHealth());
        stats.unlockSkill(Skill.Power);
        LevelInfo.Instance.restoreForce(10);
        Assert.Equal(15f, Setup.Get<float>(LevelInfo.Instance, "playerForce"));
        LevelInfo.Instance.restoreForce(1000);
        Assert.Equal(100f, Setup.Get<float>(LevelInfo.Instance, "playerForce"));
        stats.unlockSkill(Skill.UltimateAbility);
        Assert.True(GameObject.Find("hero1").GetComponent<Abilities>().ultEnabled);
        stats.unlockSkill(Skill.PrecisionMastery);
        Assert.Equal(1, stats.CriticalChance);
        // With crit chance 1, every pooled player bullet shows the crit sprite and the other
        // bullets keep the blank one.
        foreach (Transform bullet in BulletPool.Instance.transform) {
            Assert.Equal(bullet.name.StartsWith("PlayerBullet") ? "crit" : "blank", bullet.GetComponent<SpriteRenderer>().sprite.name);
        }
    }

    [Fact]
    public void RelicsHealGiveASecondChanceStackAndBecomeTheAbility() {
        PlayerStats stats = Stats();
        LevelInfo.Instance.getHealed(-5);
        stats.addItem(ItemManager.RelicType.HeartContainer);
        Assert.Equal(12, stats.PlayerHealth);
        Assert.Equal(7, LevelInfo.Instance.getPlayerHealth());
        stats.addItem(ItemManager.RelicType.Halo);
        Assert.True(stats.SecondChanceEnabled);
        Assert.True(GameObject.Find("hero1").transform.Find("Halo").gameObject.activeSelf);
        stats.addItem(ItemManager.RelicType.StrawHat);
        // After StrawHat, speed is 5 times 1.4, so 7, and the damage multiplier reads 2.
        Assert.Equal(5 * 1.4f, stats.PlayerSpeed, 3);
        Assert.Equal(2, stats.DamageMultiplier);
        stats.addItem(ItemManager.RelicType.Pitchfork);
        LevelInfo.Instance.getHealed(-7);
        Assert.Equal(4, stats.DamageMultiplier);
        Abilities abilities = GameObject.Find("hero1").GetComponent<Abilities>();
        Assert.Null(abilities.ability);
        stats.addItem(ItemManager.RelicType.Gear);
        Assert.Equal(ItemManager.RelicType.Gear, abilities.ability);
    }

    [Fact]
    public void ASpeedBoostDecaysBackToTheOriginalSpeed() {
        PlayerStats stats = Stats();
        // The boost doubles the base speed 5 and decays within 0.8 s, with the dodge chance
        // falling back alongside it.
        stats.speedBoost();
        Assert.Equal(10, stats.PlayerSpeed);
        Assert.Equal(1, stats.DodgeChance);
        Engine.Run(0.4f);
        Assert.InRange(stats.PlayerSpeed, 6, 9);
        Engine.Run(0.4f);
        Assert.Equal(5, stats.PlayerSpeed);
        Assert.Equal(0, stats.DodgeChance);

        stats.unlockSkill(Skill.KillRefresh);
        stats.addItem(ItemManager.RelicType.Gear);
        stats.clearStats();
        Assert.Empty(stats.unlockedSkills);
        Assert.Equal(0, stats.PlayerEssence);
        Assert.Equal(new[] { ItemManager.RelicType.Gear }, stats.inventory);
    }

    [Fact]
    public void SkillButtonsUnlockWhatIsAffordableAndUnlockableAndShowThePopup() {
        Scenes.Skills();
        Engine.Frame();
        SkillButton agility = GameObject.Find("Agility Button").GetComponent<SkillButton>();
        SkillButton power = GameObject.Find("Power Button").GetComponent<SkillButton>();
        SkillButton movement = GameObject.Find("MovementI Button").GetComponent<SkillButton>();
        // MovementI starts disabled because the skill before it is still locked.
        Assert.False(movement.GetComponent<UnityEngine.UI.Button>().interactable);
        agility.onHover();
        GameObject popup = GameObject.Find("Agility Popup");
        Assert.Equal("Agility", popup.transform.Find("Name").GetComponent<UnityEngine.UI.Text>().text);
        // Agility costs 10 of the starting 30 essence and raises speed by a tenth, from 5 to 5.5;
        // the button of an unlocked skill turns non-interactable.
        agility.onClick();
        Assert.True(agility.isUnlocked);
        Assert.Equal(20, PlayerStats.Instance.PlayerEssence);
        Assert.Equal(5.5f, PlayerStats.Instance.PlayerSpeed, 3);
        Assert.False(agility.GetComponent<UnityEngine.UI.Button>().interactable);
        power.onClick();
        Assert.False(power.isUnlocked);
        Assert.Equal(20, PlayerStats.Instance.PlayerEssence);
        movement.onHover();
        Assert.Equal("Unlock the skill before it first.", popup.transform.Find("Description").GetComponent<UnityEngine.UI.Text>().text);
        movement.onClick();
        Assert.False(movement.isUnlocked);
        Assert.Equal(new List<Skill> { Skill.Agility }, PlayerStats.Instance.unlockedSkills);
        movement.onLeave();
        Assert.False(popup.activeSelf);
    }

    [Fact]
    public void APathGoesRoundAWallTakesDiagonalsOnlyWhenAskedAndIsEmptyWithNoWay() {
        Engine.Reset();
        Pathfinding pathfinding = Scenes.Make("Pathfinding").AddComponent<Pathfinding>();
        Tilemap map = Scenes.Make("Minimap").AddComponent<Tilemap>();
        // Before generateArray has read a map, the search gives an empty path.
        Assert.Empty(pathfinding.findVectorPath(new Vector2(0.5f, 0.5f), new Vector2(4.5f, 0.5f), true));
        // a 6 × 5 floor with a wall at x = 2 open only at the top row
        for (int x = 0; x < 6; x++) {
            for (int y = 0; y < 5; y++) {
                if (x != 2 || y == 4) {
                    map.SetTile(new Vector3Int(x, y, 0), Scenes.floor);
                }
            }
        }
        pathfinding.generateArray(map);
        // Path points are whole cell coordinates: the start (0.5, 0.5) is cell (0, 0), which the
        // path leaves out, and the goal is (4, 0). The shortest 4-way route climbs to the gap at
        // (2, 4) and comes down, 6 steps each way, so 12 unit steps.
        List<Vector2> straight = pathfinding.findVectorPath(new Vector2(0.5f, 0.5f), new Vector2(4.5f, 0.5f), false);
        Assert.Contains(new Vector2(2, 4), straight);
        Assert.Equal(new Vector2(4, 0), straight[straight.Count - 1]);
        Vector2 previous = new Vector2(0, 0);
        foreach (Vector2 point in straight) {
            Assert.Equal(1, (point - previous).magnitude, 3);
            previous = point;
        }
        List<Vector2> diagonal = pathfinding.findVectorPath(new Vector2(0.5f, 0.5f), new Vector2(4.5f, 0.5f), true);
        // Diagonal moves can shorten the route to as few as 8 steps, 4 up and 4 down.
        Assert.True(diagonal.Count < straight.Count);
        // Removing the gap tile and rebuilding the grid leaves no route, which gives an empty path
        // rather than an error.
        map.SetTile(new Vector3Int(2, 4, 0), null);
        pathfinding.generateArray(map);
        Assert.Empty(pathfinding.findVectorPath(new Vector2(0.5f, 0.5f), new Vector2(4.5f, 0.5f), true));
    }
}
