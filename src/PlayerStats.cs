/*
 * Holds the player's persistent progression: essence, unlocked skills and collected relics, kept
 * in one instance that survives scene loads. Nearly every gameplay stat is a read-only property
 * recomputed on each read by scanning unlockedSkills and inventory, so a skill unlocked through
 * unlockSkill or a relic added through addItem takes effect on the next read with no refresh step.
 * Tiered skills are checked from highest tier down and only the first match counts, while relic
 * bonuses are applied afterwards and stack on top. unlockSkill and addItem also apply one-off
 * effects such as healing through LevelInfo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerStats : MonoBehaviour
{
    public static PlayerStats Instance;
    [field: SerializeField]
    public int PlayerEssence { get; set; }
    [SerializeField]
    private int maxLevels;
    [SerializeField]
    private int baseEssenceCost;
    [SerializeField]
    private int baseSpeed;
    /// <summary>
    /// Resting value of baseSpeed; speedDecay ramps baseSpeed down from double this value back to
    /// it.
    /// </summary>
    [SerializeField]
    private int origSpeed;
    [SerializeField]
    private int baseHealth;
    [SerializeField]
    private int baseForce;
    [SerializeField]
    private float baseReloadSpeed;
    [SerializeField]
    private int speedLevels;
    [SerializeField]
    private int forceLevels;

    /// <summary>
    /// Looked up by linear scan; a skill added twice is counted twice by NumSkillsUnlocked.
    /// </summary>
    public List<SkillTree.Skill> unlockedSkills;
    public List<ItemManager.RelicType> inventory;

    private bool speedBoosted;

    public void increaseEssence(int value){
        // Example: a gain of 5 becomes 10 once KillRefresh is unlocked.
        PlayerEssence += value * EssenceGainMultiplier;
    }

    public int ForceCost{
        get {return 15;}
        private set{}
    }

    public int NumSkillsUnlocked{
        get {return unlockedSkills.Count;}
        set{}
    }

    public int HitsTaken{
        get;
        set;
    }

    public int RoomsSinceRecallUse{
        get;
        set;
    }

    public int RoomsSinceAbilityUse{
        get;
        set;
    }

    public int HighestCost{
        get;
        set;
    }

    private bool isUnlocked(SkillTree.Skill skill){
        foreach(SkillTree.Skill s in unlockedSkills){
            if(s == skill){
                return true;
            }
        }
        return false;
    }

    public bool spendEssence(int amount){
        // Rejects only when the cost exceeds the balance, so spending exactly the whole balance
        // succeeds and leaves zero.
        if(amount > PlayerEssence){
            return false;
        }
        PlayerEssence -= amount;
        return true;
    }

    public void unlockSkill(SkillTree.Skill skill){
        // Healing happens once at unlock time; the matching max-health bonus comes from
        // PlayerHealth on later reads.
        unlockedSkills.Add(skill);
        if (skill == SkillTree.Skill.HealthI || skill == SkillTree.Skill.HealthII || skill == SkillTree.Skill.Resolve) {
            LevelInfo.Instance.getHealed(2);
        }
        else if (skill == SkillTree.Skill.HealthIII) {
            LevelInfo.Instance.getHealed(4);
        }
        else if (skill == SkillTree.Skill.UltimateAbility){
            GameObject.Find("hero1").GetComponent<Abilities>().enableUlt();
        }
        else if (skill == SkillTree.Skill.PrecisionMastery) {
            BulletPool.Instance.updateToCrit();
        }
    }

    private void Awake()
    {
        // Singleton pattern: if the instance is null, set it to this instance.
        // If the instance is already set, destroy any duplicate instances to ensure only one exists.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this); // Keep the instance alive between scenes.
        }
        else if (Instance != this)
        {
            Destroy(gameObject); // Destroy this new instance if one already exists.
        }
    }

    public int PlayerHealth{
        get {
            // Only the highest health tier counts. Example: baseHealth 6 with HealthI and HealthII
            // unlocked plus StrawHat gives 6 + 6 + 2 = 14.
            int health = baseHealth;
            if(isUnlocked(SkillTree.Skill.HealthIII))
                health += 10;
            else if(isUnlocked(SkillTree.Skill.HealthII))
                health += 6;
            else if(isUnlocked(SkillTree.Skill.HealthI))
                health += 4;
            else if(isUnlocked(SkillTree.Skill.Resolve))
                health += 2;

            if(hasItem(ItemManager.RelicType.HeartContainer))
                health += 2;
            if(hasItem(ItemManager.RelicType.StrawHat))
                health += 2;
            return health;}

        // Writes only the base; skill and relic bonuses are still added on each read.
        set => baseHealth = value;
    }

    public bool RetaliateEnabled{
        get {return isUnlocked(SkillTree.Skill.Retaliate);}
        private set{}
    }

    public float SturdyChance{
        get {
            if(!isUnlocked(SkillTree.Skill.Sturdy))
                return 0f;
            return 0.2f;}
        private set{}
    }

    public bool KillShieldEnabled{
        get {return isUnlocked(SkillTree.Skill.KillShield);}
        private set{}
    }

    public float LifestealChance{
        get {
            if(!isUnlocked(SkillTree.Skill.Lifesteal))
                return 0;
            return 0.2f;}
        private set{}
    }

    public bool GroundSlamEnabled{
        get {return isUnlocked(SkillTree.Skill.Shockwave);}
        private set{}
    }

    public bool SecondChanceEnabled{
        get;
        set;
    }

    public float PlayerSpeed{
        get {
            // Example: baseSpeed 10 with MovementII and StrawHat gives 10 × 1.3 × 1.4 = 18.2.
            float speed = baseSpeed;
            if(isUnlocked(SkillTree.Skill.MovementIII))
                speed *= 1.5f;
            else if(isUnlocked(SkillTree.Skill.MovementII))
                speed *= 1.3f;
            else if(isUnlocked(SkillTree.Skill.MovementI))
                speed *= 1.2f;
            else if(isUnlocked(SkillTree.Skill.Agility))
                speed *= 1.1f;

            if(hasItem(ItemManager.RelicType.StrawHat))
                speed *= 1.4f;
            return speed;}

        // Truncates to int, so 18.2 would be stored as 18.
        private set => baseSpeed = (int)value;
    }

    public float BlinkSpeed{
        get {
            // Returns a multiplier that shrinks with tier: 1 with none, then 0.5, 0.33 and 0.1.
            if(isUnlocked(SkillTree.Skill.BlinkSpeedIII))
                return 0.1f;
            else if(isUnlocked(SkillTree.Skill.BlinkSpeedII))
                return 0.33f;
            else if(isUnlocked(SkillTree.Skill.BlinkSpeedI))
                return 0.5f;
            return 1;}
        private set{}
    }

    public float CooldownReduction{
        get {
            if(isUnlocked(SkillTree.Skill.CooldownReductionII))
                return 0.33f;
            else if(isUnlocked(SkillTree.Skill.CooldownReductionI))
                return 0.66f;
            return 1f;}
        private set{}
    }

    public float DodgeChance{
        get {
            // While a speedBoost is running, dodge is certain whatever skills are unlocked.
            if (speedBoosted)
                return 1;
            if(isUnlocked(SkillTree.Skill.DodgeSense))
                return 0.4f;
            return 0;}
        private set{}
    }

    public int EssenceGainMultiplier{
        get {
            if(!isUnlocked(SkillTree.Skill.KillRefresh))
                return 1;
            return 2;}
        private set{}
    }

    public bool KillRefreshEnabled{
        get {return isUnlocked(SkillTree.Skill.KillRefresh);}
        private set{}
    }

    public int PlayerForce{
        get {return baseForce;}
        set => baseForce = value;
    }

    public float DamageMultiplier{
        get {
            float multiplier = 1;
            // Pitchfork only counts while LevelInfo reports 2 health or less; together with
            // StrawHat the multiplier is 4.
            if(hasItem(ItemManager.RelicType.Pitchfork) && LevelInfo.Instance.getPlayerHealth() <= 2)
                multiplier *= 2;
            if(hasItem(ItemManager.RelicType.StrawHat))
                multiplier *= 2;
            return multiplier;}
        private set{}
    }

    public float ForceGainMultiplier{
        get {
            if(isUnlocked(SkillTree.Skill.MoreForceII))
                return 2.5f;
            else if(isUnlocked(SkillTree.Skill.MoreForceI))
                return 2f;
            else if(isUnlocked(SkillTree.Skill.Power))
                return 1.5f;
            return 1f;}
        private set{}
    }

    public float FireRate{
        get {
            // The tier sets the base and StrawHat adds 0.5, so FireRateII with StrawHat gives 1.9.
            float rate = 1;
            if(isUnlocked(SkillTree.Skill.FireRateII))
                rate = 1.4f;
            else if(isUnlocked(SkillTree.Skill.FireRateI))
                rate = 1.2f;
            if(hasItem(ItemManager.RelicType.StrawHat))
                rate += 0.5f;
            return rate;}
        private set{}
    }

    public float ReloadSpeed{
        get {
            // Both relics multiply, so Gear and StrawHat together leave 0.375 of baseReloadSpeed.
            float finalReload = baseReloadSpeed;
            if(hasItem(ItemManager.RelicType.Gear))
                finalReload *= 0.5f;
            if(hasItem(ItemManager.RelicType.StrawHat))
                finalReload *= 0.75f;
            return finalReload;}
        private set{}
    }

    public float CriticalChance{
        get {
            // PrecisionMastery makes every shot critical and also raises CriticalDamage from 2 to
            // 3.
            if(isUnlocked(SkillTree.Skill.PrecisionMastery))
                return 1;
            else if(isUnlocked(SkillTree.Skill.CriticalStrikes))
                return 0.25f;
            return 0;}
        private set{}
    }

    public float CriticalDamage{
        get {
            if(!isUnlocked(SkillTree.Skill.PrecisionMastery))
                return 2;
            return 3;}
        private set{}
    }

    public float BulletSpeed{
        get {
            // Knockback and PiercingShots both raise bullet speed; PiercingShots wins when both
            // are unlocked, and StrawHat adds 0.5 on top.
            float speed = 1;
            if(isUnlocked(SkillTree.Skill.PiercingShots))
                speed = 1.5f;
            else if(isUnlocked(SkillTree.Skill.Knockback))
                speed = 1.25f;
            if(hasItem(ItemManager.RelicType.StrawHat))
                speed += 0.5f;

            return speed;}
        private set{}
    }

    public float Knockback{
        get {
            if(!isUnlocked(SkillTree.Skill.Knockback))
                return 0.5f;
            return 1;}
        private set{}
    }

    public bool PiercingEnabled{
        get {return isUnlocked(SkillTree.Skill.PiercingShots);}
        private set{}
    }

    public bool OneKillEnabled{
        get {return isUnlocked(SkillTree.Skill.OneKill);}
        private set{}
    }

    public bool OneShotEnabled{
        get {return isUnlocked(SkillTree.Skill.OneShot);}
        private set{}
    }

    public bool ForcePushEnabled{
        get {return isUnlocked(SkillTree.Skill.PowerPush);}
        private set{}
    }

    public float DoubleShotChance{
        get {
            if(!isUnlocked(SkillTree.Skill.TwoTap))
                return 0;
            return 0.2f;}
        private set{}
    }

    public bool UltEnabled{
        get {return isUnlocked(SkillTree.Skill.UltimateAbility);}
        private set{}
    }

    public bool PrecisionMasteryEnabled{
        get {return isUnlocked(SkillTree.Skill.PrecisionMastery);}
        private set{}
    }

    public int UltCost{
        // 15 × 8 gives a fixed cost of 120.
        get {return ForceCost * 8;}
        private set{}
    }

    [field: SerializeField]
    public bool GodEnabled{
        get;
        set;
    }

    public void clearStats()
    {
        // Inventory and the counters are left as they are; only skills and essence reset.
        unlockedSkills.Clear();
        PlayerEssence = 0;
    }

    public void speedBoost()
    {
        speedBoosted = true;
        // Stopping every coroutine on this component restarts the decay from double speed when a
        // boost arrives mid-decay.
        StopAllCoroutines();
        StartCoroutine(speedDecay());
    }

    IEnumerator speedDecay()
    {
        for (float i = 0; i < 0.7f; i+= Time.deltaTime)
        {
            // The lerp uses i/1 while the loop stops at 0.7 s, so baseSpeed falls from 2 ×
            // origSpeed to about 1.3 × origSpeed and is then set to origSpeed; for example,
            // origSpeed 5 starts at 10, reaches about 6, then becomes 5.
            baseSpeed = (int)Mathf.Lerp(origSpeed * 2, origSpeed, i/1);
            yield return null;
        }
        speedBoosted = false;
        baseSpeed = origSpeed;
    }

    public void addItem(ItemManager.RelicType relicType){
        inventory.Add(relicType);
        // HeartContainer and StrawHat heal 2 at once; their max-health bonus comes from
        // PlayerHealth.
        if (relicType == ItemManager.RelicType.HeartContainer)
            LevelInfo.Instance.getHealed(2);
        else if (relicType == ItemManager.RelicType.Halo)
        {
            SecondChanceEnabled = true;
            LevelInfo.Instance.activateHalo();
        }
        else if (relicType == ItemManager.RelicType.StrawHat)
            LevelInfo.Instance.getHealed(2);
        // Checked for every relic, after the relic-specific effects above.
        if(ItemManager.Instance.getRelic(relicType).isActive)
            LevelInfo.Instance.changeAbility();
        
    }

    public bool hasItem(ItemManager.RelicType relicType){
        foreach(ItemManager.RelicType r in inventory){
            if(r == relicType)
                return true;
        }
        return false;
    }
}
