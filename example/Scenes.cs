/*
 * Builds test scenes in code. Level and Boss both begin with Common, which calls Engine.Reset,
 * seeds Unity's random generator with 7 so the random sequence starts the same each time, and
 * creates the managers, global light, canvas, camera and player. They then add rooms with Room.
 * Skills calls Engine.Reset itself and builds only the skill-tree UI. Every component is added
 * through Add, which passes each name/value pair to Engine.Set. Make, Body, Barrel, Bullet and
 * Effect build the recurring pieces, which all share one blank sprite.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scenes as its scene files would: the managers, the player, the rooms and
/// the prefabs with their serialised fields. Blank sprites and clips stand in for the art.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Shared tile instances: Common hands all four to LevelInfo, and Room paints walls with wall
    /// and both the floor and the minimap with floor.
    /// </summary>
    public static readonly Tile floor = new Tile { name = "floor" };
    public static readonly Tile wall = new Tile { name = "wall" };
    public static readonly Tile exit = new Tile { name = "exit" };
    public static readonly Tile exitMinimap = new Tile { name = "exitMinimap" };
    /// <summary>
    /// Reused by every renderer and by the drone's defaultSprite; only the active, crit and icon
    /// sprites are separate objects.
    /// </summary>
    static readonly Sprite blank = new Sprite { name = "blank" };

    /// <summary>
    /// A scene object, or part of a prefab when its parent belongs to one.
    /// </summary>
    public static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, string tag = "Untagged") {
        // With no parent the object sits at the scene root, so localPosition is its world
        // position; z is always 0.
        GameObject go = new GameObject(name);
        go.tag = tag;
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    /// <summary>
    /// Adds a component and sets its serialised fields from name/value pairs.
    /// </summary>
    public static T Add<T>(GameObject go, params object[] fields) where T : Component {
        // Fields alternate name then value, so the loop steps by two: Add<Rigidbody2D>(go, "drag",
        // 5f) makes one pass with i = 0, setting "drag" to 5f.
        T component = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2) {
            Engine.Set(component, (string)fields[i], fields[i + 1]);
        }
        return component;
    }

    public static GameObject Effect(string name) {
        GameObject effect = Engine.Prefab(name);
        Add<SpriteRenderer>(effect, "sprite", blank);
        return effect;
    }

    /// <summary>
    /// One placeholder clip per member name of the given enum, in the order Enum.GetNames returns
    /// them, which follows the members' values.
    /// </summary>
    static AudioClip[] Clips(System.Type names) {
        List<AudioClip> clips = new List<AudioClip>();
        foreach (string name in System.Enum.GetNames(names)) {
            clips.Add(new AudioClip { name = name });
        }
        return clips.ToArray();
    }

    /// <summary>
    /// The given tag replaces the one Make set; the body gets linear drag 5, a circle collider of
    /// the given radius and an Animator with no settings.
    /// </summary>
    public static GameObject Body(GameObject go, float radius, string tag) {
        go.tag = tag;
        Add<Rigidbody2D>(go, "drag", 5f);
        Add<CircleCollider2D>(go, "radius", radius);
        Add<SpriteRenderer>(go, "sprite", blank);
        Add<Animator>(go);
        return go;
    }

    /// <summary>
    /// An enemy's "FireObject" child holding the "Weapon" with its animator.
    /// </summary>
    public static void Weapon(GameObject enemy) {
        GameObject weapon = Make("Weapon", Make("FireObject", enemy.transform).transform);
        Add<SpriteRenderer>(weapon, "sprite", blank);
        Add<Animator>(weapon);
    }

    public static GameObject DronePrefab() {
        GameObject drone = Body(Engine.Prefab("ExplodingDrone"), 0.4f, "Enemy");
        Weapon(drone);
        GameObject light = Make("ActiveLight", drone.transform);
        Add<Light2D>(light);
        // Difficulty 10; each Effect call builds a new prefab, so the explosion, soot and alert
        // prefabs belong to this drone alone.
        Add<ExplodingDrone>(drone, "difficulty", 10f, "explosionEffect", Effect("Explosion"), "sootPrefabs", new[] { Effect("Soot") },
            "activeLight", light, "activeSprite", new Sprite { name = "active" }, "defaultSprite", blank, "alertEffectPrefab", Effect("Alert"));
        return drone;
    }

    static GameObject Barrel(string name, bool lit) {
        // Props tagged "Object" carrying the game's own Object component, whose getHit lowers
        // health and destroys them; a lit one also gets a "Light" child with a Light2D.
        GameObject barrel = Engine.Prefab(name);
        barrel.tag = "Object";
        Add<Rigidbody2D>(barrel, "drag", 5f);
        Add<BoxCollider2D>(barrel, "size", new Vector2(0.8f, 0.8f));
        Add<SpriteRenderer>(barrel, "sprite", blank);
        Add<Object>(barrel);
        if (lit) {
            Add<Light2D>(Make("Light", barrel.transform));
        }
        return barrel;
    }

    static GameObject Bullet(string name) {
        GameObject bullet = Engine.Prefab(name);
        bullet.layer = 2;
        Add<Rigidbody2D>(bullet);
        Add<CircleCollider2D>(bullet, "radius", 0.1f);
        Add<SpriteRenderer>(bullet, "sprite", blank);
        return bullet;
    }

    public static LightManager.AlarmEvent Event(LightManager.AlarmType type, float probability, int priority = 0) {
        return new LightManager.AlarmEvent { type = type, probability = probability, priority = priority, waveRate = 4, waveRateOrNumRange = 1, waveRateIncrement = 1, waveDifficultyIncrementMultiplier = 1.2f };
    }

    /// <summary>
    /// What every level scene holds: the managers, the light, the canvas, the camera and the
    /// player "hero1" at (x, y).
    /// </summary>
    public static void Common(float x, float y, GameObject[] enemyPrefabs, float spawnFactor, params LightManager.AlarmEvent[] alarmEvents) {
        Engine.Reset();
        Random.InitState(7);
        GameObject managers = Make("Managers");
        Add<PlayerStats>(managers, "PlayerEssence", 30, "baseSpeed", 5, "origSpeed", 5, "baseHealth", 10, "baseForce", 100, "baseReloadSpeed", 1f);
        // Each barrel factor is a fifth of the enemy factor: Level passes 1, giving 0.2 per barrel
        // kind and 1 for enemies, while Boss passes 0 and zeroes them all.
        Add<LevelInfo>(managers, "floorTile", floor, "wallTile", wall, "exitTile", exit, "exitMinimapTile", exitMinimap,
            "barrelSpawnFactor", spawnFactor / 5, "lightBarrelSpawnFactor", spawnFactor / 5, "explBarrelSpawnFactor", spawnFactor / 5, "enemySpawnFactor", spawnFactor,
            "enemyPrefabs", enemyPrefabs, "barrelPrefabs", new[] { Barrel("Crate", false) }, "lightBarrelPrefabs", new[] { Barrel("Barrel", true) },
            "spawnEffectPrefab", Effect("SpawnEffect"), "exitTilePrefab", Effect("Exit"),
            "enemySight", 8f, "enemySpeed", 60f, "enemyFireRate", 1f, "enemySpread", 0.2f, "enemyBulletSpeed", 8f);
        Add<AudioSource>(managers);
        Add<SoundManager>(managers, "soundClips", Clips(typeof(SoundManager.Sound)), "musicClips", Clips(typeof(SoundManager.Music)));
        // BulletPool hands these out in turn, so there are 40 enemy and 10 player bullets in all;
        // a further spawn reuses the oldest one.
        Add<BulletPool>(managers, "pools", new List<BulletPool.Pool> {
            new BulletPool.Pool { tag = "EnemyBullet", prefab = Bullet("EnemyBullet"), size = 40 },
            new BulletPool.Pool { tag = "PlayerBullet", prefab = Bullet("PlayerBullet"), size = 10 } }, "critSprite", new Sprite { name = "crit" });
        Add<Pathfinding>(managers);
        // One relic per RelicType, and only Gear is active, so LevelInfo.changeAbility can give
        // the hero no other ability.
        Add<ItemManager>(managers, "relics", new[] {
            new ItemManager.Relic { type = ItemManager.RelicType.HeartContainer }, new ItemManager.Relic { type = ItemManager.RelicType.Halo },
            new ItemManager.Relic { type = ItemManager.RelicType.StrawHat }, new ItemManager.Relic { type = ItemManager.RelicType.Pitchfork },
            new ItemManager.Relic { type = ItemManager.RelicType.Gear, isActive = true } });

        GameObject globalLight = Make("Global Light");
        Add<Animator>(globalLight);
        Add<Light2D>(globalLight);
        Add<LightManager>(globalLight, "alarmEvents", alarmEvents, "AlarmColor", new Color(1, 0.2f, 0.2f), "alarmInactiveTime", 0.5f, "alarmActiveTime", 0.5f);

        Transform canvas = Make("Canvas").transform;
        Make("Alarm Text", canvas).SetActive(false);
        Make("Monster Text", canvas).SetActive(false);

        GameObject vcam = Make("Virtual Camera");
        Add<CinemachineVirtualCamera>(vcam);
        Add<ScreenShake>(vcam);

        // The name "hero1" matters: CameraTarget and LevelInfo find the player by it, and
        // activateHalo then looks for the hidden "Halo" child made below.
        GameObject hero = Body(Make("hero1", null, x, y), 0.4f, "Player");
        Add<PlayerController>(hero);
        Add<Abilities>(hero);
        Make("PlayerLight", hero.transform).SetActive(false);
        Make("Halo", hero.transform).SetActive(false);
    }

    /// <summary>
    /// A room on the level's grid of width × height cells from (x, y): walls round a floor, its
    /// "Minimap" of the floor cells, and its BattleGround at the centre.
    /// </summary>
    public static BattleGround Room(string name, int x, int y, int width, int height, bool isEntry) {
        // The room object carries both the wall-and-floor Tilemap and the RoomManager, which finds
        // the "Minimap" child by name when the room turns ACTIVE.
        GameObject room = Make(name);
        Tilemap tilemap = Add<Tilemap>(room);
        Add<RoomManager>(room, "isEntry", isEntry);
        Tilemap minimap = Add<Tilemap>(Make("Minimap", room.transform));
        // Cells run from x to x + width − 1 and from y to y + height − 1, and the outer ring is
        // wall: in the 10 × 10 entry room at (0, 0), rows and columns 0 and 9 are wall and 1 to 8
        // floor.
        for (int cx = x; cx < x + width; cx++) {
            for (int cy = y; cy < y + height; cy++) {
                bool edge = cx == x || cy == y || cx == x + width - 1 || cy == y + height - 1;
                tilemap.SetTile(new Vector3Int(cx, cy, 0), edge ? wall : floor);
                // Only interior cells go on the minimap, so Pathfinding, which treats any minimap
                // tile as walkable, never routes through walls.
                if (!edge) {
                    minimap.SetTile(new Vector3Int(cx, cy, 0), floor);
                }
            }
        }
        GameObject explBarrel = Barrel("ExplosiveBarrel", false);
        // The centre uses integer division: the 16 × 12 battle room at (10, −1) puts its
        // BattleGround at (18, 5). Each room gets its own explosive barrel prefab.
        return Add<BattleGround>(Make("BattleGround", room.transform, x + width / 2, y + height / 2), "width", (float)width, "height", (float)height, "explBarrelPrefab", explBarrel);
    }

    /// <summary>
    /// The player in an entry room, next to a battleground of exploding drones.
    /// </summary>
    public static BattleGround Level() {
        // The player at (5, 5) stands on the entry room's floor; the four events take priorities 0
        // to 3, with the default event at probability 0.
        Common(5, 5, new[] { DronePrefab() }, 1, Event(LightManager.AlarmType.Default, 0),
            Event(LightManager.AlarmType.Alarm, 0.6f, 1), Event(LightManager.AlarmType.Wave, 0.6f, 2), Event(LightManager.AlarmType.Monster, 0.2f, 3));
        Room("Entry Room", 0, 0, 10, 10, true);
        return Room("Battle Room", 10, -1, 16, 12, false);
    }

    /// <summary>
    /// The miniboss room: the minigun trooper in its BattleGround, the door, "Filter", "unknown",
    /// the health bar, the camera target and the MinibossManager; the player stands inside.
    /// </summary>
    public static MinibossManager Boss() {
        Common(10, 3, new GameObject[0], 0, Event(LightManager.AlarmType.Default, 0));
        BattleGround arena = Room("Boss Room", 0, 0, 20, 16, false);
        Transform room = arena.transform.parent;
        Make("Filter", room);
        GameObject unknown = Make("unknown", room, 10, 14);
        unknown.SetActive(false);
        // The door sits in the bottom wall row, at (10, 0).
        GameObject door = Make("Door", room, 10, 0);
        Add<Animator>(door);
        Add<BoxCollider2D>(door, "size", new Vector2(2, 1));
        Add<Door>(door);
        // Local (0, 3) under the BattleGround at (10, 8) puts the trooper at (10, 11), above the
        // player at (10, 3).
        GameObject trooper = Body(Make("MinigunTrooper", arena.transform, 0, 3), 0.5f, "Enemy");
        Weapon(trooper);
        Add<MinigunTrooper>(trooper, "difficulty", 30f, "blasterEffectPrefab", Effect("BlasterEffect"));
        GameObject target = Make("Camera Target");
        Add<CameraTarget>(target);
        GameObject manager = Make("MinibossManager");
        return Add<MinibossManager>(manager, "boss", trooper, "bossRoom", room.gameObject, "bossHealth", Add<Slider>(Make("Boss Health"), "maxValue", 30f),
            "cameraTarget", target, "door", door, "unknown", unknown);
    }

    /// <summary>
    /// The skill tree: the manager with one popup a tree, and buttons for a root skill, a dear
    /// one and a locked one.
    /// </summary>
    public static SkillTreeManager Skills() {
        Engine.Reset();
        GameObject managers = Make("Managers");
        Add<PlayerStats>(managers, "PlayerEssence", 30, "baseSpeed", 5, "origSpeed", 5, "baseHealth", 10, "baseForce", 100);
        Add<LevelInfo>(managers);
        Add<Abilities>(Make("hero1"));
        List<GameObject> popups = new List<GameObject>();
        // One popup per tree in enum order, matching SkillTreeManager's popups[(int)tree] lookup;
        // each gets the Name, Icon, Description and Cost children and starts hidden.
        foreach (string tree in System.Enum.GetNames(typeof(SkillTree.Tree))) {
            GameObject popup = Make(tree + " Popup");
            Add<Text>(Make("Name", popup.transform));
            Add<Image>(Make("Icon", popup.transform));
            Add<Text>(Make("Description", popup.transform));
            Add<Text>(Make("Cost", popup.transform));
            popup.SetActive(false);
            popups.Add(popup);
        }
        GameObject manager = Make("Skill Tree");
        SkillTreeManager skillTree = Add<SkillTreeManager>(manager, "unlockedColor", new Color(0.2f, 1, 0.2f), "lockedColor", new Color(0.3f, 0.3f, 0.3f), "popups", popups.ToArray());
        // Agility costs 10 and Power 50, above the 30 essence set above; MovementI costs 15 and is
        // not unlockable, so its popup shows the shared hint.
        Button(manager, SkillTree.Skill.Agility, SkillTree.Tree.Agility, 10, true, "Moves 10% faster.");
        Button(manager, SkillTree.Skill.Power, SkillTree.Tree.Power, 50, true, "Gains 50% more force.");
        Button(manager, SkillTree.Skill.MovementI, SkillTree.Tree.Agility, 15, false, "Moves 20% faster.");
        return skillTree;
    }

    static void Button(GameObject manager, SkillTree.Skill skill, SkillTree.Tree tree, float cost, bool unlockable, string description) {
        GameObject button = Make(skill + " Button", manager.transform);
        Add<Button>(button);
        // skillName is the enum name, e.g. "MovementI", whose object is "MovementI Button"; all
        // buttons share one hint text for when they are not unlockable.
        Add<SkillButton>(button, "skillTreeManagerObject", manager, "skill", skill, "tree", tree, "skillName", skill.ToString(), "icon", new Sprite { name = skill + " icon" },
            "description", description, "unlockableDescription", "Unlock the skill before it first.", "essenceCost", cost, "isUnlockable", unlockable);
    }
}
