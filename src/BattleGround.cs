using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.Experimental.Rendering.Universal;
public class BattleGround : Room
{
    // generation tools
    [SerializeField] public GameObject explBarrelPrefab;

    // private
    private List<GameObject> barrels;
    private List<Vector2> barrelPos;
    private bool generated;
    private int numBarrels;
    private int numLightBarrels;

    private List<GameObject> explBarrels;
    private List<Vector2> explBarrelPos;
    private int numExplBarrels;

    // spawning enemies
    // set floor tile and wall tile as entrance floor and wall tiles for now
    // this limits enemy spawn locations to be within the bounds of the battleground
    private float maxDifficulty;
    private List<GameObject> enemies;
    private List<Vector2> enemyPos;

    private bool cleared;
    private bool started;

    // [REFERENCE, MODIFY WHEN FLOOR TILE CHANGES]
    private Tile floorTile;
    private Tile wallTile;
    [SerializeField] public float width;
    public float height;

    private float xMin;
    private float xMax;
    private float yMin;
    private float yMax;

    private float waveDifficulty;
    private float waveSpeed = 5;
    private float timeUntilNextWave = 10;
    private int numWavesRemaining;
    private bool spawningWave = false;

    private bool entered = false;

    void Awake()
    {
        cleared = false;
        started = false;
        generated = false;

        roomManager = transform.parent.GetComponent<RoomManager>();
    }

    void Start()
    {
        // selecting region to spawn teleporter in
        xMin = -width / 2f + 2;
        xMax = width / 2f - 2;
        yMin = -height / 2f + 2;
        yMax = height / 2f - 2;
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<Rigidbody2D>();

        // setting floor tile and wall tile
        floorTile = LevelInfo.Instance.getFloorTile();
        wallTile = LevelInfo.Instance.getWallTile();

        // spawning barrels
        int maxBarrels = (int)(((width + height) - 8) * LevelInfo.Instance.getBarrelSpawnFactor());
        numBarrels = Random.Range(0, maxBarrels);

        int maxLightBarrels = (int)(((width + height) - 8) * LevelInfo.Instance.getLightBarrelSpawnFactor());
        numLightBarrels = Random.Range(0, maxLightBarrels);

        barrelPos = new List<Vector2>();
        barrels = new List<GameObject>();

        // spawn explosive barrels
        int maxExplBarrels = (int)(((width + height) - 8) * LevelInfo.Instance.explBarrelSpawnFactor);
        numExplBarrels = Random.Range(0, maxExplBarrels);
        explBarrelPos = new List<Vector2>();
        explBarrels = new List<GameObject>();

        // spawning enemies
        maxDifficulty = Mathf.Pow((width + height) / 40, 2) * LevelInfo.Instance.getEnemySpawnFactor() * 100;
        enemies = new List<GameObject>();
        enemyPos = new List<Vector2>();

        // code for spawning enemies does not work when instantiated in awake
        // so spawning occurs on enter instead
        waveDifficulty = maxDifficulty / 2;
    }

    // Update is called once per frame
    void Update()
    {
        // Once cleared is set, no further waves start even if enemies are later added.
        if (!cleared) {
            if (started && !spawningWave) {
                // An empty enemy list either starts one of the counted waves (Wave alarm) or
                // clears the room; cleared is set at once so clear() is invoked only once, a
                // second later.
                if (enemies.Count == 0) {
                    if (LightManager.LightInstance.CurrentAlarmEvent.type == LightManager.AlarmType.Wave && numWavesRemaining > 0) {
                        numWavesRemaining -= 1;
                        spawningWave = true;
                        StartCoroutine(spawnWave());
                    } else {
                        cleared = true;
                        Invoke("clear", 1f);
                    }
                } else {
                    // Timed waves run only while enemies remain; each one adds waveRateIncrement
                    // to the interval and multiplies the difficulty. Example: waveSpeed 5,
                    // increment 1, multiplier 1.2, difficulty 10 gives the next wave after 6 s at
                    // difficulty 12.
                    if (LightManager.LightInstance.AlarmStateActive) {
                    timeUntilNextWave -= Time.deltaTime;
                    if (timeUntilNextWave <= 0) {
                        spawningWave = true;
                        waveSpeed += LightManager.LightInstance.CurrentAlarmEvent.waveRateIncrement;
                        waveDifficulty *= LightManager.LightInstance.CurrentAlarmEvent.waveDifficultyIncrementMultiplier;
                        timeUntilNextWave = waveSpeed;
                        StartCoroutine(spawnWave());
                    }
                    } else if (LightManager.LightInstance.CurrentAlarmEvent.type == LightManager.AlarmType.Cooldown) {
                        timeUntilNextWave -= Time.deltaTime;
                        if (timeUntilNextWave <= 0) {
                            spawningWave = true;
                            waveSpeed += LightManager.LightInstance.CurrentAlarmEvent.waveRateIncrement;
                            waveDifficulty *= LightManager.LightInstance.CurrentAlarmEvent.waveDifficultyIncrementMultiplier;
                            timeUntilNextWave = waveSpeed;
                            StartCoroutine(spawnWave());
                        }
                    }
                }
            }
        }

        if (!entered) {
            // Entry is checked only for a room in the "NEVER" state that is not the level's entry
            // room, and only once, since entered then latches.
            if (roomManager.getState() == "NEVER" && !started && !roomManager.getIsEntry()) {
                // check if player is inside battleground
                float xMin = -width / 2 + transform.position.x;
                float xMax = width / 2 + transform.position.x;
                float yMin = -height / 2 + transform.position.y;
                float yMax = height / 2 + transform.position.y;

                float pX = player.transform.position.x;
                float pY = player.transform.position.y;
                if (pX > xMin && pX < xMax && pY > yMin && pY < yMax) {
                    entered = true;
                    
                    // The alarm must be rolled before setupWaveConditions reads CurrentAlarmEvent;
                    // changeState("ACTIVE") goes through the room manager and is expected to place
                    // barrels and the first enemies before wave setup.
                    LightManager.LightInstance.rollForAlarm();
                    roomManager.changeState("ACTIVE");
                    setupWaveConditions();
                }
            }
        }
    }

    /// <summary>
    /// Reads the alarm rolled on entry and sets either a timed interval (Alarm, Cooldown), a count
    /// of waves (Wave) or one immediate wave (Monster); waveDifficulty starts at half of
    /// maxDifficulty and is scaled here by the event's modifier.
    /// </summary>
    void setupWaveConditions() {
        // setup spawn conditions
        LightManager.AlarmEvent e = LightManager.LightInstance.CurrentAlarmEvent;
        switch (e.type) {
            case LightManager.AlarmType.Alarm:
                // Random interval within ±waveRateOrNumRange of waveRate. Example: waveRate 8,
                // range 2 gives 6 to 10 seconds.
                waveSpeed = e.waveRate + (Random.value - 0.5f) * 2 * e.waveRateOrNumRange;
                waveDifficulty *= e.waveDifficultyModifier;
                timeUntilNextWave = waveSpeed;
                break;
            case LightManager.AlarmType.Cooldown:
                waveSpeed = e.waveRate + (Random.value - 0.5f) * 2 * e.waveRateOrNumRange;
                waveDifficulty *= e.waveDifficultyModifier;
                timeUntilNextWave = waveSpeed;
                break;
            case LightManager.AlarmType.Wave:
                // The wave count is spread the same way and rounded, so with numWaves 3 and range
                // 1 it is 2, 3 or 4.
                numWavesRemaining = e.numWaves + Mathf.RoundToInt((Random.value - 0.5f) * 2 * e.waveRateOrNumRange);
                waveDifficulty *= e.waveDifficultyModifier;
                break;

            // this is just so we don't need spawnMonsters in LightManager anymore.
            case LightManager.AlarmType.Monster:
                waveDifficulty *= e.waveDifficultyModifier;
                StartCoroutine(spawnWave());
                break;
            case LightManager.AlarmType.Default:
                break;
            default:
                break;
        }
    }

    // code to handle how waves spawn, with individual spawns based on spawnWaveEnemy()
    protected IEnumerator spawnWave() {
        GameObject[] enemyPrefabs = LevelInfo.Instance.getEnemyPrefabs();
        float diffCounter = 0;
        // some counter to avoid infinite loops before trying to spawn an enemy, in the case where they exceed the difficulty cap
        int enemyCounter = 0;
        int max = 100;
        // Stops when the wave's difficulty budget is met or after 100 draws, whichever comes
        // first, so a prefab set whose cheapest enemy never fits the cap cannot loop forever.
        while (diffCounter < waveDifficulty && enemyCounter < max) {
            enemyCounter += 1;
            GameObject ePrefab = enemyPrefabs[Random.Range(0, enemyPrefabs.Length)];
            // add in a check to stop spawning enemies if they exceed the max difficulty
            // note, do not do it in the normal way, put a weight on the ridiculously strong enemies instead
            // it just looks weird when there's 3 enemies in the arena but 2 of them have 0 hp.
            float diff = ePrefab.GetComponent<Enemy>().Difficulty;
            // The check is against maxDifficulty, not waveDifficulty, so a single wave never holds
            // more than the room's full budget even after waveDifficulty has grown past it; a draw
            // that would overshoot is skipped but still counts toward the 100.
            if (diff + diffCounter <= maxDifficulty) {
                diffCounter += diff;
            // while loop for picking a random spot to recursively try until no wall is hit
            bool good = false;
            int max2 = 100;
            int counter2 = 0;
            Vector2 ePos = new Vector2(0, 0);
            Vector2 playerPos = player.position;
            float dist = 0;
            // Up to 100 tries for a spot; if none passes, the last tried position is used anyway,
            // so an enemy can still land near the player or off the floor.
            while (!good && counter2 < max2) {
                counter2 += 1;
                good = true;
                float x = (int)Random.Range(xMin + 1, xMax - 1) + transform.position.x;

                float y = (int)Random.Range(yMin + 1, yMax - 1) + transform.position.y;
                ePos = new Vector2(x, y);
                // Truncating to an int then adding 0.5 puts the enemy at the centre of a tile
                // cell.
                ePos += new Vector2(0.5f, 0.5f);
                Tilemap m = transform.parent.GetComponent<Tilemap>();
                Tile t = m.GetTile<Tile>(m.WorldToCell(ePos));

                dist = (ePos - playerPos).magnitude;
                  // far from player, so that they don't instantly attack the player
                if (t == null) { good = false; } else {
                    // test for enemies too close to player, since
                    // their dist has to be based on localPosition rather than position (to cover the case of
                    // 1 small room, 1 large room, so things don't get by the entrance room checker),
                    // we have to manually do the distance calculation here.
                    if (dist < 4) {good = false;}

                    // in the case where the room is randomized, there's a possibility
                    // they spawn on the teleporter. To avoid this, treat the teleporter tile as off-limits
                    // so they don't spawn on top of the teleporter.
                    string tName = t.name;
                    // A tile counts as floor when it is the level's floor tile or its name starts
                    // with "floor".
                    if (tName != floorTile.name && !tName.StartsWith("floor")) {good = false;}
                }
            }
            enemyPos.Add(ePos);
            GameObject enemy = Instantiate(ePrefab, (Vector3)ePos, Quaternion.identity);
            enemies.Add(enemy);
            enemy.transform.SetParent(this.transform);

            // have to start a coroutine inside the coroutine if we have to wait for the enemy animation to complete
            // before the enemy is actually spawned
            StartCoroutine(spawnWaveEnemy(enemy));
            // Enemies in a wave appear 0.4 s apart in game time; spawningWave stays true until the
            // loop ends, which keeps Update from starting a second wave meanwhile.
            yield return new WaitForSeconds(0.4f);
            }
        }
        // Cleared only after the last enemy is placed; Update relies on this flag to start the
        // next wave or declare the room cleared.
        spawningWave = false;
    }

    /// <summary>
    /// Makes the enemy and its child sprites transparent, shows the spawn effect for 0.5 s, then
    /// reveals it and gives it aggro 0.5 s later; the waits use real time, so they ignore
    /// timeScale, while the 1 s immobilize covers this fade.
    /// </summary>
    protected IEnumerator spawnWaveEnemy(GameObject enemyObject) {
        SpriteRenderer enemy = enemyObject.GetComponent<SpriteRenderer>();
        // immobilize the enemy
        enemy.gameObject.GetComponent<Enemy>().immobilize(1f);

        Color color = enemy.color;
        color.a = 0;
        enemy.color = color;

        // make child images empty
        foreach (SpriteRenderer child in enemyObject.GetComponentsInChildren(typeof(SpriteRenderer))) {
            Color color2 = child.color;
            color2.a = 0;
            child.color = color2;
        }

        GameObject spawnEffect = Instantiate(LevelInfo.Instance.spawnEffectPrefab, enemy.gameObject.transform.position, Quaternion.identity);
        SoundManager.Instance.playSound(SoundManager.Sound.blink, (Vector2)enemy.gameObject.transform.position);
        // fade in the enemy
        yield return new WaitForSecondsRealtime(0.5f);
        Destroy(spawnEffect);
        color.a = 1;
        enemy.color = color;

        // make child images appear
        foreach (SpriteRenderer child in enemyObject.GetComponentsInChildren(typeof(SpriteRenderer))) {
            Color color2 = child.color;
            color2.a = 1;
            child.color = color2;
        }

        yield return new WaitForSecondsRealtime(0.5f);
        // The enemy may have been destroyed during the second wait, so aggro is given only if it
        // still exists.
        if (enemy != null) {
            // aggro player
            enemy.gameObject.GetComponent<Enemy>().gainAggro();
        }
    }

    private void clear() {
        roomManager.changeState("IDLE");
        LevelInfo.Instance.clearRoom();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
    }

    // change to active when player enters the room
    public override void changeState(string newState) {
        // started gates the wave logic in Update; generated makes barrels and the first group
        // spawn only on the first activation.
        if (newState == "ACTIVE" && !started) {
            started = true;
        }

        if (newState == "ACTIVE" && !generated) {
            generated = true;
            // Barrels are placed before enemies so spawnEnemies can keep enemies off barrel
            // positions.
            spawnBarrels();
            spawnExplBarrels();
            spawnEnemies();
        }
        
        if (newState == "INACTIVE") {
            // remove the lights from barrels
            foreach (GameObject barrel in barrels) {
                // Only barrels whose name starts with "Bar" carry a Light2D child to toggle;
                // destroyed barrels may still be in the list, hence the null check.
                if (barrel != null && barrel.name.Substring(0, 3) == "Bar") {
                    barrel.GetComponentInChildren(typeof(Light2D)).gameObject.SetActive(false);
                }
            }
        } else if (newState == "IDLE") {
            // activates barrel light when player goes to other room
            foreach (GameObject barrel in barrels) {
                if (barrel != null && barrel.name.Substring(0, 3) == "Bar") {
                    // include inactive objects so we enable the gameobject of the light
                    barrel.GetComponentInChildren(typeof(Light2D), true).gameObject.SetActive(true);
                }
            }
        }
    }

    public bool getStarted() {
        return started;
    }

    private void spawnEnemies() {
        // spawn enemies
        GameObject[] enemyPrefabs = LevelInfo.Instance.getEnemyPrefabs();
        float diffCounter = 0;
        // some counter to avoid infinite loops before trying to spawn an enemy, in the case where they exceed the difficulty cap
        int enemyCounter = 0;
        int max = 100;
        // Same budget loop as a wave, but it spends the full maxDifficulty and also keeps enemies
        // at least 1 unit from other enemies and from barrels.
        while (diffCounter < maxDifficulty && enemyCounter < max) {
            enemyCounter += 1;
            GameObject ePrefab = enemyPrefabs[Random.Range(0, enemyPrefabs.Length)];
            // add in a check to stop spawning enemies if they exceed the max difficulty
            // note, do not do it in the normal way, put a weight on the ridiculously strong enemies instead
            // it just looks weird when there's 3 enemies in the arena but 2 of them have 0 hp.
            float diff = ePrefab.GetComponent<Enemy>().Difficulty;
            if (diff + diffCounter <= maxDifficulty) {
                diffCounter += diff;
            // while loop for picking a random spot to recursively try until no wall is hit
            bool good = false;
            int max2 = 100;
            int counter2 = 0;
            Vector2 ePos = new Vector2(0, 0);
            Vector2 playerPos = player.position;
            float dist = 0;
            while (!good && counter2 < max2) {
                counter2 += 1;
                good = true;
                float x = (int)Random.Range(xMin + 1, xMax - 1) + transform.position.x;

                float y = (int)Random.Range(yMin + 1, yMax - 1) + transform.position.y;
                ePos = new Vector2(x, y);
                ePos += new Vector2(0.5f, 0.5f);
                Tilemap m = transform.parent.GetComponent<Tilemap>();
                Tile t = m.GetTile<Tile>(m.WorldToCell(ePos));

                dist = (ePos - playerPos).magnitude;
                  // far from player, so that they don't instantly attack the player
                if (t == null) { good = false; } else {
                    // test for enemies too close to player, since
                    // their dist has to be based on localPosition rather than position (to cover the case of
                    // 1 small room, 1 large room, so things don't get by the entrance room checker),
                    // we have to manually do the distance calculation here.
                    if (dist < 4) {good = false;}

                    // in the case where the room is randomized, there's a possibility
                    // they spawn on the teleporter. To avoid this, treat the teleporter tile as off-limits
                    // so they don't spawn on top of the teleporter.
                    string tName = t.name;
                    if (tName != floorTile.name && !tName.StartsWith("floor")) {good = false;}

                    // don't let them spawn on top of other enemies or barrels
                    foreach (Vector2 p in enemyPos) {
                        if ((ePos - p).magnitude < 1) {
                            good = false;
                            break;
                        }
                    }

                    foreach (Vector2 p in barrelPos) {
                        if ((ePos - p).magnitude < 1) {
                            good = false;
                            break;
                        }
                    }

                    foreach (Vector2 p in explBarrelPos) {
                        if ((ePos - p).magnitude < 1) {
                            good = false;
                            break;
                        }
                    }
                }
            }
            enemyPos.Add(ePos);
            GameObject enemy = Instantiate(ePrefab, (Vector3)ePos, Quaternion.identity);
            enemies.Add(enemy);
            enemy.transform.SetParent(this.transform);
            }
        }
    }

    private void spawnBarrels() {
        // spawning normal barrels
        for (int i = 0; i < numBarrels + numLightBarrels; i++) {
            bool good = false;
            int max = 100;
            int counter = 0;
            Vector2 bPos = new Vector2(0, 0);
            while (!good && counter < max) {
                counter += 1;
                good = true;
                float x = (int)Random.Range(xMin, xMax) + transform.position.x;

                float y = (int)Random.Range(yMin, yMax) + transform.position.y;
                bPos = new Vector2(x, y);
                Tilemap m = transform.parent.GetComponent<Tilemap>();
                Tile t = m.GetTile<Tile>(m.WorldToCell(bPos));

                if (t == null) { good = false; } else {

                    // Compared before the half-cell offset, against the exact player position, so
                    // this only rejects an exact match.
                    if (bPos == player.position) { 
                        good = false;
                    }

                    // spawn inside 2x2 grid
                    bPos += new Vector2(0.5f, 0.5f);

                    // only spawn barrels on floor tiles
                    string tName = t.name;
                    if (tName != floorTile.name && !tName.StartsWith("floor")) {good = false;}

                    // don't allow spawning barrels next to each other
                    foreach (Vector2 p in barrelPos) {
                        if ((bPos - p).magnitude < 1) {
                            good = false;
                            break;
                        }
                    }
                }
            }

            // add pos to barrelPos
            barrelPos.Add(bPos);
            // now that we have our position, actually instantiate a barrel at this position
            GameObject barrel = null;
            // Light barrel indices follow the plain ones; see the loop bound.
            if (i >= numBarrels) {
                int barrelID = Random.Range(0, LevelInfo.Instance.lightBarrelPrefabs.Length);
                barrel = Instantiate(LevelInfo.Instance.lightBarrelPrefabs[barrelID], (Vector3)bPos, Quaternion.identity);
            } else {
                int barrelID = Random.Range(0, LevelInfo.Instance.barrelPrefabs.Length);
                barrel = Instantiate(LevelInfo.Instance.barrelPrefabs[barrelID], (Vector3)bPos, Quaternion.identity);
            }
            barrels.Add(barrel);
            barrel.transform.SetParent(this.transform);
        }
    }

    private void spawnExplBarrels() {
        // spawning explosive barrels
        for (int i = 0; i < numExplBarrels; i++) {
            bool good = false;
            int max = 100;
            int counter = 0;
            Vector2 bPos = new Vector2(0, 0);
            while (!good && counter < max) {
                counter += 1;
                good = true;
                float x = (int)Random.Range(xMin, xMax) + transform.position.x;

                float y = (int)Random.Range(yMin, yMax) + transform.position.y;
                bPos = new Vector2(x, y);
                Tilemap m = transform.parent.GetComponent<Tilemap>();
                Tile t = m.GetTile<Tile>(m.WorldToCell(bPos));

                if (t == null) { good = false; } else {

                    if (bPos == player.position) { 
                        good = false;
                    }

                    // only spawn barrels on floor tiles
                    string tName = t.name;
                    if (tName != floorTile.name && !tName.StartsWith("floor")) {good = false;}

                    // spawn inside 2x2 grid
                    bPos += new Vector2(0.5f, 0.5f);

                    // don't allow spawning barrels next to each other
                    foreach (Vector2 p in barrelPos) {
                        if ((bPos - p).magnitude < 1) {
                            good = false;
                            break;
                        }
                    }

                    // don't allow expl barrels next to other expl barrels
                    foreach (Vector2 p in explBarrelPos) {
                        if ((bPos - p).magnitude < 1) {
                            good = false;
                            break;
                        }
                    }
                }
            }

            // add pos to explBarrelPos
            explBarrelPos.Add(bPos);
            // now that we have our position, actually instantiate a barrel at this position
            GameObject explBarrel = Instantiate(explBarrelPrefab, (Vector3)bPos, Quaternion.identity);
            explBarrels.Add(explBarrel);
            explBarrel.transform.SetParent(this.transform);
        }
    }

    // called by barrels upon being destroyed
    public void removeBarrel(GameObject barrel) {
        barrels.Remove(barrel);
    }

    public void removeExplBarrel(GameObject explBarrel) {
        explBarrels.Remove(explBarrel);
    }

    public void removeEnemy(GameObject enemy) {
        enemies.Remove(enemy);
    }

    /// <summary>
    /// Tries up to 1000 random cells for a floor tile; if none is found it logs and still places
    /// the exit at the last tried cell. The prefab is put at the cell centre and the minimap cell
    /// is marked with exitMinimapTile.
    /// </summary>
    public override Vector2 spawnExit(Tile exitTile, Tile exitMinimapTile) 
    {
        // spawns an exit tile on a random spot in the level
        bool isPlaceable = false;

        Vector2 tilePos = new Vector2(0, 0);
        Tilemap tileMap = transform.parent.GetComponent<Tilemap>();
        Tilemap minimap = transform.parent.Find("Minimap").GetComponent<Tilemap>();
        int counter = 0;
        // look for tile until it can place something at this position
        int max = 1000;
        while (!isPlaceable && counter < max) {
            counter += 1;
            isPlaceable = true;
            float x = (int)Random.Range(xMin, xMax) + transform.position.x;
            float y = (int)Random.Range(yMin, yMax) + transform.position.y;
            tilePos = new Vector2(x, y);
            Tile t = tileMap.GetTile<Tile>(tileMap.WorldToCell(tilePos));
            if (t == null) { isPlaceable = false; } else {
                string tName = t.name;
                if (tName != floorTile.name && !tName.StartsWith("floor")) {isPlaceable = false;}
            }
        }
        if (isPlaceable == false) { Debug.Log("exit tile failed to be created."); }
        
        Instantiate(LevelInfo.Instance.exitTilePrefab, tileMap.CellToWorld(tileMap.WorldToCell(tilePos)) + new Vector3(0.5f, 0.5f), Quaternion.identity);
        minimap.SetTile(minimap.WorldToCell(tilePos), exitMinimapTile);

        return tilePos;
    }

    public void dropAggro() {
        // Every listed enemy must still hold an Enemy component; destroyed enemies are expected to
        // have been taken out through removeEnemy first.
        foreach (GameObject e in enemies) {
            e.GetComponent<Enemy>().dropAggro();
        }
    }

    public List<GameObject> getEnemies() {
        // Returns the live list, not a copy, so callers' changes affect the room's count and
        // clearing.
        return enemies;
    }
}
