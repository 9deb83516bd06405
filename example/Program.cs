using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: plays Unity's part for one scene (level, boss or skills). It builds the scene,
/// runs the frames, feeds the player's input and prints each change it sees.
/// </summary>
public static class Program
{
    /// <summary>
    /// Each watch keeps its last text in a one-slot array. The foreach in Frame gets copies of the
    /// tuples, and only a shared array lets that loop update the stored value.
    /// </summary>
    static readonly List<(string label, System.Func<object> read, string[] last)> watches = new List<(string, System.Func<object>, string[])>();

    static void Watch(string label, System.Func<object> read) {
        watches.Add((label, read, new string[1]));
    }

    static int frames;

    /// <summary>
    /// A line stamped with the real time since the start.
    /// </summary>
    static void Say(string line) {
        // Time is counted as 0.02 s a frame, whatever Time.timeScale is. For example, frame 800
        // prints as 16.00s.
        System.Console.WriteLine($"[{frames * 0.02f,6:0.00}s] {line}");
    }

    /// <summary>
    /// One frame, then every watched value that changed.
    /// </summary>
    static void Frame() {
        Engine.Frame();
        frames++;
        foreach (var watch in watches) {
            // A null read shows as "-". Since last starts null, every watch prints once on the
            // first frame.
            string now = watch.read()?.ToString() ?? "-";
            if (now != watch.last[0]) {
                watch.last[0] = now;
                Say($"{watch.label}: {now}");
            }
        }
    }

    static string State(Enemy enemy) {
        // This reads the private "state" field by reflection. If the field is renamed, GetField
        // returns null and this throws.
        return (string)typeof(Enemy).GetField("state", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(enemy);
    }

    static int Count<T>() where T : Component {
        return Object.FindObjectsOfType<T>().Length;
    }

    public static void Main(string[] args) {
        string scene = args.Length > 0 ? args[0] : "level";
        if (scene == "level") {
            Level();
        } else if (scene == "boss") {
            Boss();
        } else if (scene == "skills") {
            Skills();
        } else {
            System.Console.WriteLine("usage: dotnet run --project example -- level|boss|skills");
        }
    }

    static void Level() {
        BattleGround arena = Scenes.Level();
        RoomManager room = arena.transform.parent.GetComponent<RoomManager>();
        Rigidbody2D hero = GameObject.Find("hero1").GetComponent<Rigidbody2D>();
        Watch("alarm event", () => LightManager.LightInstance.CurrentAlarmEvent?.type);
        Watch("\"Alarm Text\" shown", () => GameObject.Find("Canvas").transform.Find("Alarm Text").gameObject.activeSelf);
        Watch("battle room", () => room.getState());
        Watch("enemies in the room", () => arena.getEnemies()?.Count);
        // Scenes.Barrel gives every barrel an Object component, so this counts those components.
        Watch("barrels", () => Count<Object>());
        Watch("player health", () => LevelInfo.Instance.getPlayerHealth());
        Watch("exit", () => GameObject.Find("Exit(Clone)")?.transform.position);
        Vector2 goal = new Vector2(14, 5);
        Say("the player walks from the entry room towards " + goal);
        float nextShot = 0;
        // The run lasts at most 120 s of game time, and Time.time stands still while the level is
        // paused.
        for (float end = 120; Time.time < end; ) {
            // the player's input: walk to the goal, then shoot the nearest drone in reach
            Vector2 way = goal - hero.position;
            // Stopping within 0.1 of the goal keeps the hero from jittering back and forth across
            // it.
            hero.velocity = way.magnitude > 0.1f ? way.normalized * PlayerStats.Instance.PlayerSpeed : Vector2.zero;
            if (Time.time >= nextShot) {
                foreach (Enemy enemy in Object.FindObjectsOfType<Enemy>()) {
                    // Only the first enemy within 2.5 is hit, and then no shot is fired for one
                    // second of game time.
                    if ((enemy.GetComponent<Rigidbody2D>().position - hero.position).magnitude < 2.5f) {
                        Say($"the player shoots {enemy.name} at {enemy.transform.position} ({State(enemy)})");
                        enemy.getHit(1);
                        nextShot = Time.time + 1;
                        break;
                    }
                }
            }
            Frame();
            // The check on end means it is moved only once. The run then ends one second after the
            // exit first appears, instead of being pushed back every frame.
            if (GameObject.Find("Exit(Clone)") != null && end > Time.time + 1) {
                end = Time.time + 1;
            }
        }
        Say($"summary: room {room.getState()}, alarm {LightManager.LightInstance.CurrentAlarmEvent.type}, player health {LevelInfo.Instance.getPlayerHealth()}, " +
            $"essence {PlayerStats.Instance.PlayerEssence}, exit {(GameObject.Find("Exit(Clone)") != null ? "shown" : "not shown")}");
    }

    static void Boss() {
        MinibossManager manager = Scenes.Boss();
        Enemy trooper = manager.boss.GetComponent<Enemy>();
        RoomManager room = manager.bossRoom.GetComponent<RoomManager>();
        Watch("level paused", () => LevelInfo.Instance.getPaused());
        Watch("player health", () => LevelInfo.Instance.getPlayerHealth());
        // The value is rounded down to tens, so a change prints only every 10 points, e.g. 27.5
        // shows as "20+".
        Watch("boss health bar", () => $"{(int)manager.bossHealth.value / 10 * 10}+ of {manager.bossHealth.maxValue}");
        Watch("boss weapon shown", () => manager.bossWeapon != null && manager.bossWeapon.activeSelf);
        Watch("trooper", () => trooper != null ? State(trooper) : "destroyed");
        Watch("enemy bullets flying, at least", () => {
            int flying = 0;
            foreach (Transform bullet in BulletPool.Instance.transform) {
                flying += bullet.gameObject.activeSelf && bullet.name.StartsWith("EnemyBullet") ? 1 : 0;
            }
            // The count is rounded down to tens as well, e.g. 37 flying bullets show as 30, which
            // keeps each shot out of the log.
            return flying / 10 * 10;
        });
        Watch("door open", () => !manager.door.GetComponent<BoxCollider2D>().enabled);
        Watch("\"unknown\" shown", () => manager.unknown.activeSelf);
        Watch("boss room", () => room.getState());
        Watch("exit", () => GameObject.Find("Exit(Clone)")?.transform.position);
        int shots = 0;
        // The loop stops after 2000 frames (40 s by the stamp) or as soon as "unknown" is shown.
        while (frames < 2000 && !manager.unknown.activeSelf) {
            // the player's input: after 16 s, a shot every 0.24 s while the trooper can be hit
            if (frames > 800 && frames % 12 == 0 && trooper != null && trooper.GetComponent<CircleCollider2D>().enabled) {
                trooper.getHit(1);
                if (++shots % 5 == 0) {
                    Say($"the player has hit the trooper {shots} times");
                }
            }
            Frame();
        }
        // the room clears a second of game time after the trooper dies, once the pause has ended
        for (int i = 0; i < 60; i++) {
            Frame();
        }
        Say($"summary: room {room.getState()}, level paused {LevelInfo.Instance.getPaused()}, player health {LevelInfo.Instance.getPlayerHealth()}, " +
            $"essence {PlayerStats.Instance.PlayerEssence}, door open {!manager.door.GetComponent<BoxCollider2D>().enabled}");
    }

    static void Skills() {
        Scenes.Skills();
        // In Unity, Start runs on the first frame. That includes SkillTreeManager.updateButtons,
        // which should happen before any button is used.
        Frame();
        SkillButton agility = GameObject.Find("Agility Button").GetComponent<SkillButton>();
        SkillButton power = GameObject.Find("Power Button").GetComponent<SkillButton>();
        SkillButton movement = GameObject.Find("MovementI Button").GetComponent<SkillButton>();
        Say($"essence {PlayerStats.Instance.PlayerEssence}, speed {PlayerStats.Instance.PlayerSpeed}, force gain x{PlayerStats.Instance.ForceGainMultiplier}");
        // With 30 essence, Agility costs 10 and Power costs 50, so this order tries one buy the
        // player can afford and one that costs more than is left. MovementI is made not
        // unlockable.
        foreach ((string what, SkillButton button, System.Action act) in new (string, SkillButton, System.Action)[] {
            ("hovers over", agility, agility.onHover), ("clicks", agility, agility.onClick), ("hovers over", power, power.onHover), ("clicks", power, power.onClick),
            ("hovers over", movement, movement.onHover), ("clicks", movement, movement.onClick), ("leaves", movement, movement.onLeave) }) {
            act();
            Frame();
            Say($"the player {what} {button.skillName}");
            // GameObject.Find skips inactive objects, so a hidden popup gives null here.
            GameObject shown = GameObject.Find(button.tree + " Popup");
            Say(shown == null ? "  popup hidden" : $"  popup: {Text(shown, "Name")} | {Text(shown, "Description")} | cost {Text(shown, "Cost")}");
            Button ui = button.GetComponent<Button>();
            Say($"  {button.skillName}: unlocked {button.isUnlocked}, interactable {ui.interactable}; essence {PlayerStats.Instance.PlayerEssence}, " +
                $"speed {PlayerStats.Instance.PlayerSpeed}, force gain x{PlayerStats.Instance.ForceGainMultiplier}");
        }
        Say($"summary: skills unlocked {string.Join(", ", PlayerStats.Instance.unlockedSkills)}, essence {PlayerStats.Instance.PlayerEssence}");
    }

    /// <summary>
    /// This throws if the popup has no child of that name or the child has no Text.
    /// </summary>
    static string Text(GameObject popup, string child) {
        return popup.transform.Find(child).GetComponent<Text>().text;
    }
}
