/*
 * Drives the scene's global 2D light through a list of alarm events, one of which is current at a
 * time. rollForAlarm is the entry point: while the current event is Default it rolls every other
 * event, installs the winner and calls activateAlarm. For an Alarm event, activateAlarm tints the
 * light, starts the flash cycle and doubles the light barrel spawn factor. Update then flashes the
 * light through the Animator for as long as that event stays current, and deactivateAlarm undoes
 * the tint, UI and spawn factor before returning to alarmEvents[0]. One instance survives scene
 * loads and is reached through LightInstance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

public class LightManager : MonoBehaviour
{
    [SerializeField]
    public AlarmEvent[] alarmEvents;

    public enum AlarmType
    {
        Alarm = 0,
        Default = 1,
        Wave = 2,
        Cooldown = 3,
        Monster = 4
    }

    [System.Serializable]
    public class AlarmEvent
    {
        public AlarmType type;
        /// <summary>
        /// When several events pass the same roll, the lowest number wins.
        /// </summary>
        public int priority;
        /// <summary>
        /// Chance from 0 to 1 that this event passes one roll in rollForAlarm, where it is compared
        /// against Random.value.
        /// </summary>
        public float probability;
        public float probabilityAfterInit;
        public float chanceIncrease;
        public float waveRateOrNumRange;
        public float waveRateIncrement;
        public float waveDifficultyModifier = 1.0f;
        public float waveRate = 1.0f;
        public int numWaves = 1;
        public float waveDifficultyIncrementMultiplier = 1.0f;
    }

    public static LightManager LightInstance;
    public AlarmEvent CurrentAlarmEvent{
        get;
        set;
    }

    /// <summary>
    /// True during the on phase of the flash cycle; Update flips it each time timeUntilAlarmSwitch
    /// runs out.
    /// </summary>
    private bool alarmActive;
    [SerializeField]
    public bool AlarmStateActive {
        // Computed from CurrentAlarmEvent on each read, so it is true only while an Alarm event is
        // current and false when the current event is null.
        get{
            if (CurrentAlarmEvent == null)
                return false;
            return (CurrentAlarmEvent.type == AlarmType.Alarm);
        }
        private set {}
    }

    [field: SerializeField]
    public Color AlarmColor {
        get;
        private set;
    }

    [field: SerializeField]
    public Color DefaultColor {
        get;
        private set;
    }

    [field: SerializeField]
    public Color AlarmGlobalColor {
        get;
        private set;
    }

    [field: SerializeField]
    public float AlarmActivationChance {
        get;
        private set;
    }

    /// <summary>
    /// Seconds left in the current on or off phase; Update subtracts the frame time and switches
    /// phase once it reaches zero or below.
    /// </summary>
    private float timeUntilAlarmSwitch;
    [SerializeField]
    public float alarmInactiveTime, alarmActiveTime;

    private Animator animator;
    private Light2D lightComponent;

    void Awake()
    {
        // Singleton pattern: if the instance is null, set it to this instance.
        // If the instance is already set, destroy any duplicate instances to ensure only one exists.
        if (LightInstance == null)
        {
            LightInstance = this;
            DontDestroyOnLoad(this); // Keep the instance alive between scenes.
        }
        else if (LightInstance != this)
        {
            Destroy(gameObject); // Destroy this new instance if one already exists.
        }
    }

    void Start()
    {
        animator = GetComponent<Animator>();
        lightComponent = GetComponent<Light2D>();
        // A global Light2D lights the whole scene, so the colors set later tint everything at
        // once.
        lightComponent.lightType = Light2D.LightType.Global;
        CurrentAlarmEvent = alarmEvents[0];
    }

    // Update is called once per frame
    void Update()
    {
        if (AlarmStateActive)
        {
            // Re-enabled every frame while the alarm runs; deactivateAlarm hides both objects
            // again.
            GameObject.Find("Canvas").transform.Find("Alarm Text").gameObject.SetActive(true);
            GameObject.Find("hero1").transform.Find("PlayerLight").gameObject.SetActive(true);
            // Example: with alarmInactiveTime 1 and alarmActiveTime 0.5, after activateAlarm the
            // light stays off for 1 s, turns on with the alarm sound for 0.5 s, goes off for 1 s,
            // and so on.
            if (timeUntilAlarmSwitch <= 0)
            {
                if (alarmActive)
                {
                    animator.Play("turnOff");
                    timeUntilAlarmSwitch = alarmInactiveTime;
                }
                else
                {
                    SoundManager.Instance.playSound(SoundManager.Sound.alarm, (Vector2)GameObject.Find("hero1").transform.position);
                    animator.Play("turnOn");
                    timeUntilAlarmSwitch = alarmActiveTime;
                }
                alarmActive = !alarmActive;
            }
            timeUntilAlarmSwitch -= Time.deltaTime;
        }
        else
        {
            // Monster events only show their text here; they have no flash cycle and are cleared
            // by deactivateAlarm.
            if (CurrentAlarmEvent.type == AlarmType.Monster)
                GameObject.Find("Canvas").transform.Find("Monster Text").gameObject.SetActive(true);
        }
    }

    public void activateAlarm()
    {
        // Only Alarm events touch the light; other types chosen by rollForAlarm pass through with
        // no effect here.
        if (CurrentAlarmEvent.type == AlarmType.Alarm)
        {
            SoundManager.Instance.playSound(SoundManager.Sound.activateAlarm, (Vector2)GameObject.Find("hero1").transform.position);
            AlarmStateActive = true;
            // Starting in the off phase with a full inactive timer means the first flash and alarm
            // sound come alarmInactiveTime after activation.
            alarmActive = false;
            timeUntilAlarmSwitch = alarmInactiveTime;
            lightComponent.color = AlarmColor;
            animator.Play("turnOff");
            // Doubled here and halved in deactivateAlarm, so each activation needs exactly one
            // matching deactivation to bring the factor back.
            LevelInfo.Instance.lightBarrelSpawnFactor *= 2f;
        }
    }

    public void deactivateAlarm()
    {
        if (CurrentAlarmEvent.type == AlarmType.Alarm)
        {
            lightComponent.color = new Color(1.0f, 1.0f, 1.0f);
            animator.Play("idle");
            GameObject.Find("Canvas").transform.Find("Alarm Text").gameObject.SetActive(false);
            LevelInfo.Instance.lightBarrelSpawnFactor /= 2f;
            GameObject.Find("hero1").transform.Find("PlayerLight").gameObject.SetActive(false);
        }
        else if (CurrentAlarmEvent.type == AlarmType.Monster)
        {
            GameObject.Find("Canvas").transform.Find("Monster Text").gameObject.SetActive(false);
        }

        // Both branches end on the resting event, which lets rollForAlarm run again.
        CurrentAlarmEvent = alarmEvents[0];
    }

    public bool rollForAlarm()
    {
        // No new event can be rolled while any non-Default event is current.
        if (CurrentAlarmEvent.type != AlarmType.Default)
            return false;

        List<AlarmEvent> toRoll = new List<AlarmEvent>();

        foreach (AlarmEvent alarm in alarmEvents)
        {
            // Each candidate is rolled on its own, so several can pass at once; for example,
            // probabilities 0.1 and 0.3 give a 0.37 chance that at least one passes.
            if (alarm.type != AlarmType.Default && Random.value < alarm.probability)
            {
                toRoll.Add(alarm);
            }
        }

        AlarmEvent alarmEvent = null;
        foreach (AlarmEvent alarm in toRoll)
        {
            if (alarmEvent == null)
                alarmEvent = alarm;
            // Strict less-than keeps the earlier event on a priority tie, so array order breaks
            // ties.
            if (alarm.priority < alarmEvent.priority)
                alarmEvent = alarm;
        }

        if(alarmEvent != null)
        {
            CurrentAlarmEvent = alarmEvent;
            activateAlarm();
            Debug.Log("rolling " + alarmEvent.type);
            return true;
        }
        return false;
    }

    public void setEventsActiveAfterMiniboss()
    {
        foreach (AlarmEvent alarm in alarmEvents)
        {
            // Events whose probabilityAfterInit is zero or below keep the probability they already
            // had.
            if(alarm.probabilityAfterInit > 0)
                alarm.probability = alarm.probabilityAfterInit;
        }
    }
}
