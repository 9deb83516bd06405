/*
 * Makes a drone that blows itself up instead of firing. Any damaging hit, or chaseAction deciding
 * to shoot with the player within one unit, calls shoot, which hides the drone and schedules
 * scanHits 0.2 s later. scanHits hurts or pushes everything tagged within a radius of 2, leaves
 * soot, deregisters from its BattleGround and destroys the drone.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExplodingDrone : Drone
{
	[SerializeField] public GameObject explosionEffect;
	public GameObject[] sootPrefabs;
	public GameObject activeLight;
	public Sprite activeSprite;
	public Sprite defaultSprite;
	protected SpriteRenderer spriteRenderer;

    protected override void setIndValues()
	{
		indFireRate = 1;
		indSight = 1;
		indSpeed = 2.5f;
		indHealth = 1;
		indBulletSpeed = 1;
		indAttackRange = 1;
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	/// <summary>
	/// Bypasses health completely, so any hit with a positive amount detonates the drone, including
	/// a blast from a neighbouring drone.
	/// </summary>
	public override void getHit(int amount = 1, bool byPlayer = true, Vector2? velocity = null)
	{
		if(amount > 0){
			shoot();
		}
	}

	protected override void shoot(){
		ScreenShake.Instance.shake(6, 0.3f);
		gameObject.SetActive(false);
		SoundManager.Instance.playSound(SoundManager.Sound.explosion, transform.position);
		Invoke("scanHits", 0.2f);
		GameObject explosion = Instantiate(explosionEffect, transform.position, Quaternion.identity);
		explosion.transform.position += new Vector3(0f, 0.5f, 0f);
		Destroy(explosion, 0.6f);
	}
	
	protected void scanHits(){
		List<GameObject> hitObjects = new List<GameObject>();
		foreach(Collider2D hit in Physics2D.OverlapCircleAll(transform.position, 2, -1)){
			// One object can have several colliders, so this list makes sure each object is
			// affected only once.
			if(hitObjects.IndexOf(hit.gameObject) == -1){
				if(hit.gameObject.tag == "Player"){
					hit.gameObject.GetComponent<PlayerController>().getHit();
					hitObjects.Add(hit.gameObject);
				}else if(hit.gameObject.tag == "Object"){
					if(hit.gameObject != gameObject){
						Vector2 hitPos = transform.position - hit.transform.position;
						// The push shrinks with distance and reaches zero at the blast edge. For
						// example, a target 0.5 units to the right gives (-2+0.5)×-40 = 60, while
						// one 1.5 units away gives 20.
						Vector2 newForce = hitPos.normalized * 2;
						hit.gameObject.GetComponent<Object>().getHit(5, (newForce - hitPos) * -40);
						hitObjects.Add(hit.gameObject);
					}
				}else if(hit.gameObject.CompareTag("Enemy")){
					hit.gameObject.GetComponent<Enemy>().getHit(5);
					hitObjects.Add(hit.gameObject);
				}else if(hit.gameObject.CompareTag("Debris")){
					if(hit.gameObject != gameObject){
						Vector2 hitPos = transform.position - hit.transform.position;
						Vector2 newForce = hitPos.normalized * 2;
						hit.gameObject.GetComponent<Debris>().activate((newForce - hitPos) * -40);
						hitObjects.Add(hit.gameObject);
					}
				}
			}
		}
		Instantiate(sootPrefabs[Random.Range(0, sootPrefabs.Length)], transform.position, Quaternion.identity);
		transform.parent.GetComponent<BattleGround>().removeEnemy(gameObject);
		Destroy(gameObject);
	}

	/// <summary>
	/// Replaces wandering with alertAction, which keeps the drone still and switches it to CHASE
	/// once nextAlertTime has passed. The sight-based alert of the base patrol does not run here.
	/// </summary>
	protected override void patrolAction(RaycastHit2D sight)
	{
		base.alertAction(sight);
		activeLight.SetActive(false);
		spriteRenderer.sprite = defaultSprite;
	}
	
	protected override void chaseAction(RaycastHit2D sight){
		base.chaseAction(sight);
		activeLight.SetActive(true);
		spriteRenderer.sprite = activeSprite;
	}

}
