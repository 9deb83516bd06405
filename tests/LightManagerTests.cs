/*
 * Tests how LightManager rolls, picks and ends alarm events in a small scene from Scenes.Common,
 * where the second argument of Scenes.Event is the event's probability.
 */
using UnityEngine;
using Xunit;
using static LightManager;

public class LightManagerTests
{
    [Fact]
    public void ThePassingEventWithTheLowestPriorityWins() {
        // Wave, with probability 0, never passes despite the smallest third argument; of the
        // passing events the test expects alarmEvents[2], the one with the lowest priority.
        Scenes.Common(5, 5, new GameObject[0], 1, Setup.Default, Scenes.Event(AlarmType.Alarm, 1, 2),
            Scenes.Event(AlarmType.Monster, 1, 1), Scenes.Event(AlarmType.Wave, 0, 0), Scenes.Event(AlarmType.Cooldown, 1, 1));
        Engine.Frame();
        Assert.True(LightInstance.rollForAlarm());
        Assert.Same(LightInstance.alarmEvents[2], LightInstance.CurrentAlarmEvent);
        // no new roll until the event ends
        Assert.False(LightInstance.rollForAlarm());
        LightInstance.deactivateAlarm();
        Assert.Same(LightInstance.alarmEvents[0], LightInstance.CurrentAlarmEvent);
    }

    [Fact]
    public void AnAlarmDoublesTheLightBarrelsUntilItEnds() {
        Scenes.Common(5, 5, new GameObject[0], 1, Setup.Default, Scenes.Event(AlarmType.Alarm, 1));
        Engine.Frame();
        // The factor is read from the field before the roll so it can be compared with the doubled
        // value the getter returns during the alarm and with the field after it ends.
        float factor = LevelInfo.Instance.lightBarrelSpawnFactor;
        LightInstance.rollForAlarm();
        Assert.Equal(factor * 2, LevelInfo.Instance.getLightBarrelSpawnFactor());
        Engine.Run(0.6f);
        Assert.True(GameObject.Find("Canvas").transform.Find("Alarm Text").gameObject.activeSelf);
        Assert.True(GameObject.Find("hero1").transform.Find("PlayerLight").gameObject.activeSelf);
        Assert.Equal("turnOn", LightInstance.GetComponent<Animator>().CurrentState);
        LightInstance.deactivateAlarm();
        Assert.Equal(factor, LevelInfo.Instance.lightBarrelSpawnFactor);
        Assert.False(GameObject.Find("hero1").transform.Find("PlayerLight").gameObject.activeSelf);
    }

    [Fact]
    public void AfterTheMinibossTheLaterProbabilitiesApply() {
        AlarmEvent later = Scenes.Event(AlarmType.Alarm, 0.1f);
        later.probabilityAfterInit = 0.7f;
        AlarmEvent kept = Scenes.Event(AlarmType.Wave, 0.3f);
        Scenes.Common(5, 5, new GameObject[0], 1, Setup.Default, later, kept);
        Engine.Frame();
        // Only events given a probabilityAfterInit switch to it; kept, with none set here, stays
        // at 0.3.
        LightInstance.setEventsActiveAfterMiniboss();
        Assert.Equal(0.7f, later.probability);
        Assert.Equal(0.3f, kept.probability);
    }
}
