/*
 * Base for minibosses. They start in ALERT instead of patrolling, stand aiming until nextAlertTime
 * passes and then enter DEFAULT, where they fire at a visible player and follow the path.
 * FixedUpdate computes the angle to the player and casts an unmasked ray, then passes the hit to
 * the overridable doBehaviour so subclasses can add states. dropAggro is emptied, so they never
 * fall back to patrol.
 */
using UnityEngine;

public abstract class Miniboss : Boss
{
	protected float nextActionChange;
	protected float[] actionChangeLimits = {5, 10};

    protected override void setIndValues()
	{

	}

	void Start()
    {
		Physics2D.queriesStartInColliders = false;
		bulletPool = BulletPool.Instance;
		levelInfo = LevelInfo.Instance;
        enemy = GetComponent<Rigidbody2D>();
		aimObject = enemy.transform.Find("FireObject");
		player = GameObject.FindGameObjectWithTag("Player").transform;
		enemySight = levelInfo.getEnemySight();
		setIndValues();
		animator = GetComponent<Animator>();
		faceDir = 3;
		changeFaceDir(90);
		patrolDir = new Vector2(0, 0);
		state = "ALERT";
		blasterAnimator = transform.Find("FireObject").Find("Weapon").GetComponent<Animator>();
		health = indHealth;
		for(int i = 0; i < speedHistory.Length; i++){
			speedHistory[i] = -1;
		}
	}

	/// <summary>
	/// Subclasses set state here and adjust per-state stats.
	/// </summary>
	protected abstract void changeAction(string newState);

	protected virtual void defaultAction(RaycastHit2D sight){
		if(Time.time >= nextFireTime && sight.collider.gameObject.tag == "Player"){
			shoot();
			nextFireTime = Time.time + 1f/(indFireRate * levelInfo.getEnemyFireRate());
			
		}
		move();
	}

	protected override void alertAction(RaycastHit2D sight){
		changeFaceDir(angle);
		enemy.velocity = new Vector2(0, 0);
		// Start leaves nextAlertTime at zero, so the first step after the battle starts already
		// switches to DEFAULT.
		if(Time.time > nextAlertTime){
			state = "DEFAULT";
		}
	}

    void FixedUpdate()
    {
		if(levelInfo.getPaused() || dying || !mobile){
			return;
		}
		if(!transform.parent.GetComponent<BattleGround>().getStarted()){
			return;
		}
		playerPos = player.position;
		lookDir = playerPos - enemy.position;
		angle = Mathf.Atan2(lookDir.y, lookDir.x) * Mathf.Rad2Deg - 90;
        RaycastHit2D sight = Physics2D.Raycast(enemy.transform.position, lookDir);
		doBehaviour(sight);
	}

	protected virtual void doBehaviour(RaycastHit2D sight){
		if(state == "ALERT"){
			alertAction(sight);
		}else if(state == "DEFAULT"){
			defaultAction(sight);
		}
	}

	public override void dropAggro()
	{
		
	}
}
