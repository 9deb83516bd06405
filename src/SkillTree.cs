/// <summary>
/// The skills of the three trees; each tree's root skill carries the tree's name.
/// </summary>
public static class SkillTree
{
    /// <summary>
    /// Scenes.Skills makes one popup per name here, in this order, and SkillTreeManager indexes
    /// popups by (int)tree: Resolve 0, Agility 1, Power 2.
    /// </summary>
    public enum Tree
    {
        Resolve,
        Agility,
        Power
    }

    /// <summary>
    /// Values run from 0 in declaration order: Resolve is 0, Agility 9, Power 19 and
    /// UltimateAbility 33.
    /// </summary>
    public enum Skill
    {
        Resolve,
        HealthI,
        HealthII,
        HealthIII,
        Retaliate,
        Sturdy,
        KillShield,
        Lifesteal,
        Shockwave,
        Agility,
        MovementI,
        MovementII,
        MovementIII,
        BlinkSpeedI,
        BlinkSpeedII,
        BlinkSpeedIII,
        CooldownReductionI,
        CooldownReductionII,
        DodgeSense,
        Power,
        MoreForceI,
        MoreForceII,
        KillRefresh,
        FireRateI,
        FireRateII,
        CriticalStrikes,
        PrecisionMastery,
        Knockback,
        PiercingShots,
        OneKill,
        OneShot,
        PowerPush,
        TwoTap,
        UltimateAbility
    }
}
