/*
 * Cycles a minigun miniboss through phases timed by nextActionChange. SHOOT fires at rate 8 for
 * four seconds, and RELOAD then moves faster for two seconds without firing. Once the ray reaches
 * the player, there is a 40% chance of a 0.7 s stationary BURST at rate 35, and otherwise SHOOT
 * runs again. changeAction swaps speed and fire rate for each phase, and doBehaviour sends DEFAULT
 * to the SHOOT handler.
 */
using UnityEngine;

public class MinigunTrooper : Miniboss
{

	float reloadTime = 2;
	float burstTime = 0.7f;
	float fireTime = 4;

    protected override void setIndValues()
	{
		indFireRate = 8;
		indSight = 1.5f;
		indSpeed = 0.7f;
		indHealth = 22;
		indSpread = 2;
		indBulletSpeed = 1;
		weaponName = "minigun";
	}

	protected override void changeAction(string newState){
		state = newState;
		if(newState == "SHOOT"){
			indSpeed = 0.7f;
			indFireRate = 8;
		}else if(newState == "RELOAD"){
			indSpeed = 1.2f;
		}else if(newState == "BURST"){
			indSpeed = 0f;
			indFireRate = 35;
		}
	}

	void reloadAction(RaycastHit2D sight){
		if(Time.time > nextActionChange && sight.collider.gameObject.tag == "Player"){
			// Random.value above 0.6 gives roughly a 40% chance of a burst. RELOAD only ends when
			// the ray actually reaches the player.
			if(Random.value > 0.6f){
				changeAction("BURST");
				nextActionChange = Time.time + burstTime;
			}else{
				changeAction("SHOOT");
				nextActionChange = Time.time + fireTime;
			}
		}
		move();
	}

	void shootAction(RaycastHit2D sight){
		// nextActionChange starts at zero, so the first pass from DEFAULT goes straight to RELOAD.
		if(Time.time > nextActionChange){
			nextActionChange = Time.time + reloadTime;
			changeAction("RELOAD");
		}else if(Time.time >= nextFireTime){
			shoot();
			nextFireTime = Time.time + 1f/(indFireRate * levelInfo.getEnemyFireRate());
		}
		move();
	}

	void burstAction(RaycastHit2D sight){
		if(Time.time > nextActionChange){
			nextActionChange = Time.time + reloadTime;
			changeAction("RELOAD");
		}else if(Time.time >= nextFireTime){
			shoot();
			// At rate 35 with a level rate of 1, shots come about every 0.029 s.
			nextFireTime = Time.time + 1f/(indFireRate * levelInfo.getEnemyFireRate());
		}
	}

	protected override void doBehaviour(RaycastHit2D sight){
		changeFaceDir(angle);
		if(state == "ALERT"){
			alertAction(sight);
		}else if(state == "DEFAULT" || state=="SHOOT"){
			shootAction(sight);
		}else if(state == "RELOAD"){
			reloadAction(sight);
		}else if(state == "BURST"){
			burstAction(sight);
		}
	}

	/// <summary>
	/// Unlike the base version, a hurt trooper neither freezes nor changes state; dying is set only
	/// on death. The reward is a fixed 20 force and 20 essence, with no drops or broken pieces.
	/// </summary>
	public override void getHit(int amount = 1, bool byPlayer = true, Vector2? velocity = null){
		if(health <= 0){
			return;
		}
		health-=amount;
		if(amount > 0){
			if(byPlayer){
				nextPathUpdate = Time.time + 1f/pathUpdateSpeed;
				path = Pathfinding.Instance.findVectorPath(transform.position, playerPos, true);
				currNode = 0;
			}
			if(faceDir <= 0.5f){
				enemy.GetComponent<SpriteRenderer>().flipX = true;
			}
			if(health <= 0){
				dying = true;
				animator.Play("st_dying");
				SoundManager.Instance.playSound(SoundManager.Sound.dying, transform.position);
				levelInfo.restoreForce(20);
				PlayerStats.Instance.increaseEssence(20);
				transform.parent.GetComponent<BattleGround>().removeEnemy(gameObject);
				foreach(CircleCollider2D circle in GetComponents<CircleCollider2D>()){
					circle.enabled = false;
				}
				foreach(BoxCollider2D box in GetComponents<BoxCollider2D>()){
					box.enabled = false;
				}
				Destroy(gameObject, 0.8f);
			}else{
				SoundManager.Instance.playSound(SoundManager.Sound.hit, transform.position);
				Invoke("flipBack", 0.5f);
				animator.Play("st_hurt");
			}
		}
	}
}
