/*
 * Runs a tile-based 2D enemy as a string state machine. FixedUpdate casts a ray toward the player
 * and passes it to patrolAction, alertAction or chaseAction depending on state. Update handles
 * floor checks, timed stuns, the automatic patrol-to-alert switch and animator parameters.
 * Subclasses supply their stats in setIndValues, which Start calls before health is copied from
 * indHealth. Chasing fires through shoot and follows a Pathfinding path in move, which repaths on
 * a timer, at the path end, or when recent speeds show the enemy is stuck. getHit, checkLocation
 * and collisions share the health and dying fields, and a death hands out rewards, drops and
 * optional broken pieces.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public abstract class Enemy : MonoBehaviour
{
	protected float indPatrolSpeed = 1f;
	/// <summary>
	/// A value of -1 means chaseAction fires at any distance once the ray reaches the player.
	/// </summary>
	protected float indAttackRange = -1f;
	protected float pathUpdateSpeed = 1f;
	protected float alertTime = 1f;
	/// <summary>
	/// Holds the last ten velocity magnitudes recorded by move, newest at index 0. Start fills it
	/// with -1, and a -1 in slots 1 to 9 blocks the stuck check, so that check first applies on
	/// move's tenth steering call.
	/// </summary>
	protected float[] speedHistory = new float[10];
	/// <summary>
	/// Holds a delay in seconds until Start adds Time.time to it; from then on it is an absolute
	/// time at which a patrolling enemy alerts by itself.
	/// </summary>
	protected float timeUntilAlert = 10f;
	protected BulletPool bulletPool;
	public GameObject blasterEffectPrefab;
	public GameObject alertEffectPrefab;
	protected LevelInfo levelInfo;
	protected Transform player;
	protected Rigidbody2D enemy;
	protected Vector2 playerPos;
	protected Vector2 lookDir;
	protected Transform aimObject;
	protected float angle;
	protected Animator animator;
	protected Animator blasterAnimator;
	protected float enemySight;
	protected int health;
	protected float nextFireTime;
	protected float nextAlertTime;
	protected float nextMobile;
	protected float faceDir;
	/// <summary>
	/// In this class the states are PATROL, ALERT and CHASE; FixedUpdate ignores any other name.
	/// </summary>
	protected string state;
	protected Vector2 patrolDir;
	protected float patrolTime;
	protected float indSight;
	protected float indFireRate;
	protected float indBulletSpeed;
	protected float indSpeed;
	protected int indHealth;
	protected float indSpread;
	protected string weaponName;
	[SerializeField] protected string startState = "PATROL";
	[SerializeField] protected LevelInfo.ItemDrop[] indDrops;
	[SerializeField] protected float difficulty;
	/// <summary>
	/// Set on every damaging hit, not only on death. While it is true, both FixedUpdate and Update
	/// return early, so a hurt enemy freezes until stopDying runs.
	/// </summary>
	protected bool dying;
	protected List<Vector2> path;
	protected int currNode;
	protected float nextPathUpdate;
	protected bool mobile = true;
	[SerializeField] protected GameObject[] brokenPrefabs;
	protected bool destroyed;

    protected abstract void setIndValues();
	
	public float Difficulty{
		get{
			return difficulty;
		}
		set{
			difficulty = value;
		}
	}
	
    /// <summary>
    /// setIndValues must run before health is read from indHealth, and aimObject must be found
    /// before changeFaceDir. changeFaceDir(90) replaces the faceDir of 3 with 0.5.
    /// </summary>
    void Start()
    {
		Physics2D.queriesStartInColliders = false;
		bulletPool = BulletPool.Instance;
		levelInfo = LevelInfo.Instance;
        enemy = GetComponent<Rigidbody2D>();
		aimObject = enemy.transform.Find("FireObject");
		player = GameObject.FindGameObjectWithTag("Player").transform;
		playerPos = player.position;
		enemySight = levelInfo.getEnemySight();
		setIndValues();
		health = indHealth;
		animator = GetComponent<Animator>();
		faceDir = 3;
		changeFaceDir(90);
		patrolDir = new Vector2(0, 0);
		state = startState;
		if(transform.Find("FireObject")){
			blasterAnimator = transform.Find("FireObject").Find("Weapon").GetComponent<Animator>();
		}
		for(int i = 0; i < speedHistory.Length; i++){
			speedHistory[i] = -1;
		}
		// Turns the delay into an absolute time; the default makes an enemy still on patrol alert
		// 10 seconds after it starts.
		timeUntilAlert+=Time.time;
	}
	
	protected virtual void patrolAction(RaycastHit2D sight){
		if(Time.time > patrolTime){
			float timer = Random.Range(4f, 10f);
			patrolTime = Time.time + timer;
			// Integer Random.Range excludes its upper bound, so each axis is -1, 0 or 1. A (0,0)
			// pick stays zero after Normalize, and the speed check below then clears patrolTime so
			// that a new direction is drawn on the next step.
			patrolDir = new Vector2(Random.Range(-1, 2), Random.Range(-1, 2));
			patrolDir.Normalize();
			angle = Mathf.Atan2(patrolDir.y, patrolDir.x) * Mathf.Rad2Deg - 90;
			changeFaceDir(angle);
			enemy.velocity = new Vector2(patrolDir.x * levelInfo.getEnemySpeed(), patrolDir.y * levelInfo.getEnemySpeed()) * indPatrolSpeed * Time.deltaTime;
		}
		// Below 20% of patrol speed, for example when blocked or given a zero direction, the timer
		// is cleared. Otherwise the velocity is reapplied every step so that contacts don't slowly
		// drain it.
		if(enemy.velocity.magnitude < levelInfo.getEnemySpeed() * 0.2f * indPatrolSpeed * Time.deltaTime){
			patrolTime = 0;
		}else{
			enemy.velocity = new Vector2(patrolDir.x * levelInfo.getEnemySpeed(), patrolDir.y * levelInfo.getEnemySpeed()) * indPatrolSpeed * Time.deltaTime;
		}
		// The ray stops at the first collider, so a Player tag here means a clear line of sight
		// within the scaled sight range.
		if(sight.collider != null && sight.collider.gameObject.tag == "Player" && sight.distance <= enemySight * indSight){
			state = "ALERT";
			nextAlertTime = alertTime + Time.time;
			if(alertEffectPrefab){
				GameObject alertEffect = Instantiate(alertEffectPrefab, enemy.position, Quaternion.identity);
				alertEffect.transform.SetParent(transform);
				alertEffect.transform.position += new Vector3(0, 1, 0);
				Destroy(alertEffect, 1.0f);
			}
		}
	}
	
	protected virtual void chaseAction(RaycastHit2D sight){
		changeFaceDir(angle);
		// The fire interval is 1/(indFireRate × level rate); for example, rates 8 and 1 give one
		// shot every 0.125 s.
		if(Time.time >= nextFireTime && sight.collider.gameObject.tag == "Player"){
			if(sight.distance < indAttackRange || indAttackRange == -1){
				shoot();
				nextFireTime = Time.time + 1f/(indFireRate * levelInfo.getEnemyFireRate());
			}
		}
		move();
	}
	
	protected virtual void alertAction(RaycastHit2D sight){
		changeFaceDir(angle);
		enemy.velocity = new Vector2(0, 0);
		if(Time.time > nextAlertTime){
			state = "CHASE";
		}
	}
	
    void FixedUpdate()
    {
		if(levelInfo.getPaused() || dying || !mobile){
			return;
		}
		// Requires the parent to hold a BattleGround; the enemy stays idle until that battle has
		// started.
		if(!transform.parent.GetComponent<BattleGround>().getStarted()){
			return;
		}
		playerPos = player.position;
		lookDir = playerPos - enemy.position;
		angle = Mathf.Atan2(lookDir.y, lookDir.x) * Mathf.Rad2Deg - 90;
        RaycastHit2D sight = Physics2D.Raycast(enemy.transform.position, lookDir, Mathf.Infinity, -5);
		if(state == "PATROL"){
			patrolAction(sight);
		}else if(state == "CHASE"){
			chaseAction(sight);
		}else if(state == "ALERT"){
			alertAction(sight);
		}
    }
	
	void Update(){
		if(levelInfo.getPaused() || dying){
			return;
		}
		checkLocation();
		if(!mobile){
			// When a stun expires, the enemy fetches a fresh path and delays the next timed repath
			// by a full interval.
			if(Time.time > nextMobile){
				mobile = true;
				nextPathUpdate = Time.time + 1f/pathUpdateSpeed;
				playerPos = player.position;
				path = Pathfinding.Instance.findVectorPath(transform.position, playerPos, true);
				currNode = 0;
			}else{
				animator.SetFloat("speed", 0);
				return;
			}
		}
		if(!transform.parent.GetComponent<BattleGround>().getStarted()){
			return;
		}
		// gainAggro sets timeUntilAlert to 0, which makes this trigger on the very next frame.
		if(Time.time > timeUntilAlert && state == "PATROL"){
			state = "ALERT";
			nextAlertTime = alertTime + Time.time;
			if(alertEffectPrefab){
				GameObject alertEffect = Instantiate(alertEffectPrefab, enemy.position, Quaternion.identity);
				alertEffect.transform.SetParent(transform);
				alertEffect.transform.position += new Vector3(0, 1, 0);
				Destroy(alertEffect, 1.0f);
			}
		}
		// Horizontal animation needs a direction component above 0.5, vertical only above 0.1, so
		// diagonals favour the vertical pose.
		if(Mathf.Abs(enemy.velocity.normalized.x) <= 0.5f){
			animator.SetFloat("moveX",0);
		}else if(enemy.velocity.normalized.x > 0){
			animator.SetFloat("moveX",1);
		}else if(enemy.velocity.normalized.x < 0){
			animator.SetFloat("moveX",-1);
		}
		if(Mathf.Abs(enemy.velocity.normalized.y) <= 0.1f){
			animator.SetFloat("moveY",0);
		}else if(enemy.velocity.normalized.y > 0){
			animator.SetFloat("moveY",1);
		}else if(enemy.velocity.normalized.y < 0){
			animator.SetFloat("moveY",-1);
		}
		
		animator.SetFloat("faceDir", faceDir);
		animator.SetFloat("speed", Mathf.Abs(enemy.velocity.magnitude));
	}
	
	/// <summary>
	/// Angles follow atan2 minus 90, so 0 means up, -90 right, -180 down and 90 left, within the
	/// range (-270, 90]. The aim object is placed in front of or behind the body, mirrored,
	/// bucketed into faceDir and rotated to match.
	/// </summary>
	protected virtual void changeFaceDir(float angle){
		
		if(Mathf.Abs(angle) < 90){
			aimObject.position = new Vector3(aimObject.position.x, aimObject.position.y,1);
		}else{
			aimObject.position = new Vector3(aimObject.position.x, aimObject.position.y,-1);
		}
		if(angle < 0 && angle > -180){
			aimObject.localScale = new Vector3(1, 1, 1);
		}else{
			aimObject.localScale = new Vector3(-1, 1, 1);
		}
		
		// For example, a player directly to the right gives -90, which fails the first three tests
		// and yields faceDir 2. A player directly below gives -180, which yields 3.
		if(angle > 30){
			faceDir = 0.5f;
		}else if(Mathf.Abs(angle) <= 30){
			faceDir = 1;
		}else if(angle > -90){
			faceDir = 1.5f;
		}else if(angle > -150){
			faceDir = 2;
		}else if(angle > -210){
			faceDir = 3;
		}else{
			faceDir = 0;
		}
		// Rotates by the difference from the current z angle, so the aim object ends up at exactly
		// the target angle around the enemy's centre.
		aimObject.RotateAround(enemy.transform.position, new Vector3(0, 0, 1), angle - aimObject.eulerAngles.z);
	}
	
	protected virtual void shoot(){
		float variation = Mathf.Clamp01(levelInfo.getEnemySpread()) * indSpread;
		// The offset is (random − 0.5) × variation × 90 degrees; for example, level spread 0.5 and
		// indSpread 2 give variation 1, which means up to ±45°.
		float randomSpread = ((Random.value - 0.5f) * variation) * 90;
		
		Quaternion newRotation = new Quaternion();
		newRotation.eulerAngles = aimObject.eulerAngles + new Vector3(0, 0, randomSpread);
		bulletPool.spawnFromPool("EnemyBullet", aimObject.position, levelInfo.getEnemyBulletSpeed() * indBulletSpeed, newRotation);
		
		GameObject blasterEffect = Instantiate(blasterEffectPrefab, aimObject.position, aimObject.rotation);
		blasterEffect.transform.Rotate(new Vector3(0f,0f,90f));
		blasterEffect.transform.position += blasterEffect.transform.up*-0.1f + blasterEffect.transform.right*0.2f;
		Destroy(blasterEffect, 0.15f);
		
		blasterAnimator.Play(weaponName);
		SoundManager.Instance.playSound(SoundManager.Sound.enemyLaser, transform.position);
	}
	
	protected virtual void move(){
		// Repaths every 1/pathUpdateSpeed seconds, and also when currNode has run past the last
		// node.
		if(Time.time >= nextPathUpdate){
			nextPathUpdate = Time.time + 1f/pathUpdateSpeed;
			path = Pathfinding.Instance.findVectorPath(transform.position, playerPos, true);
			currNode = 0;
		}
		if(path != null && currNode == path.Count){
			path = Pathfinding.Instance.findVectorPath(transform.position, playerPos, true);
			currNode = 0;
		}
		if(path != null){
			if(path.Count < 1){
				return;
			}
			Vector2 currentPoint = path[currNode];
			// Each path node is offset by half a unit on both axes before it is used as a target.
			currentPoint += new Vector2(0.5f,0.5f);
			Vector2 vectorDist = enemy.position - currentPoint;
			// When the enemy is within one-sixtieth of a step's travel, it snaps onto the node and
			// advances. Otherwise it steers toward the node.
			if(vectorDist.magnitude <= levelInfo.getEnemySpeed() * indSpeed * Time.deltaTime/60){
				enemy.position = currentPoint;
				currNode++;
			}else{
				// The speed before steering goes into slot 0, and the loop sums all ten slots
				// while shifting them one place older.
				speedHistory[0] = enemy.velocity.magnitude;
				enemy.velocity = (currentPoint - enemy.position).normalized * levelInfo.getEnemySpeed() * indSpeed * Time.deltaTime;
				float average = speedHistory[0];
				bool hadStuck = false;
				for(int i = speedHistory.Length-1; i >= 1; i--){
					average += speedHistory[i];
					if(speedHistory[i] == -1){
						hadStuck = true;
					}
					speedHistory[i] = speedHistory[i-1];
				}
				// The sum is not divided, so for example ten speeds of 0.05 sum to 0.5 and trigger
				// a repath with the false flag.
				if(average > -1 && average < 1 && !hadStuck){
					path = Pathfinding.Instance.findVectorPath(transform.position, playerPos, false);
					nextPathUpdate = Time.time + 1f/pathUpdateSpeed;
					currNode = 0;
				}
			}
		}
	}

	protected void OnCollisionEnter2D(Collision2D collision) {
		if(collision.gameObject.tag == "Object" || collision.gameObject.tag == "Map"){
			// Impact damage is the relative speed divided by 30, rounded down; a speed of 65 deals
			// 2. Anything below 30 deals 0, and getHit ignores that.
			getHit((int)(collision.relativeVelocity.magnitude/30) ,true ,collision.relativeVelocity);
		}
		if(collision.gameObject.tag == "Player" && !dying){
			collision.gameObject.GetComponent<PlayerController>().getHit();
		}
	}
	
	public virtual void knockback(Vector2 force){
		enemy.velocity = force;
	}
	
	/// <summary>
	/// Does nothing once health is already zero or less. Any positive hit freezes the enemy through
	/// dying; a hit from the player also forces CHASE and an immediate repath.
	/// </summary>
	public virtual void getHit(int amount = 1, bool byPlayer = true, Vector2? velocity = null){
		if(health <= 0){
			return;
		}
		health-=amount;
		if(amount > 0){
			dying = true;
			if(byPlayer){
				if(state == "PATROL"){
					state="CHASE";
				}
				nextPathUpdate = Time.time + 1f/pathUpdateSpeed;
				playerPos = player.position;
				path = Pathfinding.Instance.findVectorPath(transform.position, playerPos, true);
				currNode = 0;
			}
			if(faceDir <= 0.5f){
				enemy.GetComponent<SpriteRenderer>().flipX = true;
			}
			if(health <= 0){
				SoundManager.Instance.playSound(SoundManager.Sound.dying, transform.position);
				levelInfo.restoreForce(difficulty);
				// Essence is difficulty × 3, truncated; for example, a difficulty of 2.5 gives 7.
				PlayerStats.Instance.increaseEssence((int)(difficulty * 3));
				transform.parent.GetComponent<BattleGround>().removeEnemy(gameObject);
				foreach(CircleCollider2D circle in GetComponents<CircleCollider2D>()){
					circle.enabled = false;
				}
				foreach(BoxCollider2D box in GetComponents<BoxCollider2D>()){
					box.enabled = false;
				}
				CancelInvoke();
				StopAllCoroutines();
				animator.Play("st_dying");
				LevelInfo.Instance.rollForDrop(transform.position, indDrops);
				// When broken pieces are spawned, the body is removed at once; otherwise it stays
				// 0.8 s so the dying animation can play.
				if(destroySequence(velocity)){
					Destroy(gameObject);
				}else{
					Destroy(gameObject, 0.8f);
				}
			}else{
				SoundManager.Instance.playSound(SoundManager.Sound.hit, transform.position);
				Invoke("flipBack", 0.5f);
				Invoke("stopDying", 0.2f);
				animator.Play("st_hurt");
			}
		}
	}
	
	protected void stopDying(){
		dying = false;
	}
	
	protected void flipBack(){
		enemy.GetComponent<SpriteRenderer>().flipX = false;
	}
	
	protected virtual void checkLocation(){
		Tilemap levelMap = transform.parent.parent.GetComponent<Tilemap>();
		Tile tile = levelMap.GetTile<Tile>(levelMap.WorldToCell(enemy.transform.position));
		if(tile == null){
			// Standing on an empty cell, or on a tile that is not floor or exit, is lethal. The
			// hit is not credited to the player and carries no velocity.
			getHit(health + 1, false);
		}else if(tile.name != levelInfo.getFloorTile().name && tile.name != levelInfo.getExitTile().name && !tile.name.StartsWith("floor")){
			getHit(health + 1, false);
		}
	}
	
	/// <summary>
	/// mobile stops FixedUpdate, and Update freezes the animation until nextMobile has passed.
	/// </summary>
	public void immobilize(float time = 1){
		mobile = false;
		nextMobile = Time.time + time;
	}
	
	public virtual void dropAggro(){
		if(state == "CHASE"){
			// Leaving CHASE gives a 3-second delay before the enemy alerts by itself again.
			timeUntilAlert = Time.time + 3;
		}
		state = "PATROL";
	}

	public virtual void gainAggro(){
		if(state == "PATROL"){
			timeUntilAlert = 0;
		}
	}
	
	public bool inOneKillRange(){
		// For example, an indHealth of 22 puts the threshold at 5.5, so 5 health or less returns
		// true.
		if(health <= 0.25f * indHealth){
			return true;
		}
		return false;
	}
	
	public void forcePush(Vector2 velocity){
		// Cancels a pending flipBack as well; a pending stopDying still runs, so a hurt enemy
		// recovers once the push ends.
		CancelInvoke("flipBack");
		immobilize();
		GetComponent<Rigidbody2D>().velocity = velocity;
	}
	
	/// <summary>
	/// Runs at most once, because of destroyed, and returns false when no broken prefabs are set.
	/// It spawns one random broken prefab and throws each of its pieces, then deletes one random
	/// piece.
	/// </summary>
	protected virtual bool destroySequence(Vector2? velocity){
		if(brokenPrefabs.Length == 0 || destroyed){
			return false;
		}
		destroyed = true;
		int spawnIndex = Random.Range(0, brokenPrefabs.Length);
		GameObject splinters = Instantiate(brokenPrefabs[spawnIndex], transform.position, transform.rotation);
		Vector2 pushVelocity = GetComponent<Rigidbody2D>().velocity;
		foreach(Transform child in splinters.transform){
			float xForce = 0;
			float yForce = 0;
			if(velocity != null){
				// Piece speed per axis is drawn between −v/1.5 and 2v of the impact velocity, plus
				// half the body's current velocity. Without an impact, each axis gets ±2.
				xForce = Random.Range(-velocity.Value.x / 1.5f, velocity.Value.x * 2f);
				yForce = Random.Range(-velocity.Value.y / 1.5f, velocity.Value.y * 2f);
			}else{
				xForce = Random.Range(-2f, 2f);
				yForce = Random.Range(-2f, 2f);
			}
			child.GetComponent<Rigidbody2D>().velocity = new Vector2(xForce, yForce) + pushVelocity * 0.5f;
			float rotationForce = 0;
			if(velocity != null){
				rotationForce = Random.Range(-velocity.Value.magnitude, velocity.Value.magnitude);
			}else{
				rotationForce = Random.Range(-2f, 2f);
			}
			child.GetComponent<Rigidbody2D>().angularVelocity = rotationForce * 10;
		}
		int brokenIndex = Random.Range(0, splinters.transform.childCount);
		Destroy(splinters.transform.GetChild(brokenIndex).gameObject);
		return true;
	}
}
