/*
 * Runs the miniboss fight's opening and closing camera sequences on top of BossManager. Start
 * builds pathfinding from the room's Minimap tilemap, registers the boss with its BattleGround,
 * hides the boss weapon and calls openingSequence. openingSequence pauses the level, freezes the
 * player, parks the camera on the boss and starts healthIncrease. healthIncrease fills the health
 * bar over three unscaled seconds and, halfway through, starts cameraPan, which unpauses, restores
 * control and arms the boss weapon when it finishes. endingPan opens the door, clears enemy
 * bullets, pans back to the player and heals.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;

public class MinibossManager : BossManager {
    public static MinibossManager MiniInstance;
    public GameObject bossWeapon, upgrade, upgradeEffectPrefab;
    public GameObject playerWhite;

    void Awake() {
        Instance = this; 
    }
    
    void Start() {
        player = GameObject.Find("hero1");
        Pathfinding.Instance.generateArray(bossRoom.transform.Find("Minimap").GetComponent<UnityEngine.Tilemaps.Tilemap>()); 
        boss.GetComponent<Boss>().setHealth((int) bossHealth.maxValue);
        boss.transform.parent.GetComponent<BattleGround>().getEnemies().Add(boss);
        boss.GetComponent<Animator>().SetFloat("faceDir", 1f);
        bossWeapon = boss.transform.Find("FireObject").gameObject;
        bossWeapon.SetActive(false);
        openingSequence();

        bossRoom.transform.Find("Filter").gameObject.SetActive(false);
        SoundManager.Instance.playMusic(SoundManager.Music.boss);
        player.GetComponent<Abilities>().canUseRecall = false;
        lights = new List<GameObject>();
        foreach (Transform l in bossRoom.transform)
        {
            if(l.tag == "Light")
            {
                lights.Add(l.gameObject);
            }
        }
    }

    public override void openingSequence()
    {
        LevelInfo.Instance.setPaused(true);
        // Called with -1; control only returns through mobilize at the end of cameraPan.
        player.GetComponent<PlayerController>().immobilize(-1);
        cameraTarget.GetComponent<CameraTarget>().enabled = false;
        
        // The bar starts empty so healthIncrease can animate it up to maxValue.
        bossHealth.value = 0;
        cameraTarget.transform.position = boss.transform.position;

        StartCoroutine(healthIncrease());
    }

    protected virtual IEnumerator cameraPan() {
        CinemachineVirtualCamera vcam = GameObject.Find("Virtual Camera").GetComponent<CinemachineVirtualCamera>();
        // Both loops step by unscaled time, so their length does not depend on Time.timeScale.
        for (float i = 0; i < 3; i += Time.unscaledDeltaTime) {
            // Divides by 4.5 while the loop stops at 3 s, so the target ends two thirds of the way
            // from boss to player; the CameraTarget component re-enabled below takes over from
            // there.
            cameraTarget.transform.position = Vector3.Lerp(boss.transform.position, player.transform.position, i / 4.5f);
            // Zoom holds at 2.5 until about 0.75 s, where the lerp from 2 to 4 passes 2.5, then
            // grows toward 4 and is set to exactly 4 after the loop.
            vcam.m_Lens.OrthographicSize = Mathf.Max(2.5f, Mathf.Lerp(2f, 4.0f, i / 3));
            yield return null;
        }
        started = true;
        LevelInfo.Instance.setPaused(false);
        player.GetComponent<PlayerController>().mobilize();
        vcam.m_Lens.OrthographicSize = 4f;
        cameraTarget.GetComponent<CameraTarget>().enabled = true;
        bossWeapon.SetActive(true);
        boss.GetComponent<Animator>().Play("idle");
    }

    protected virtual IEnumerator healthIncrease() {
        yield return new WaitForSecondsRealtime(1.5f);
        bool panStarted = false; 
        boss.GetComponent<Animator>().Play("mb_open");
        for (float i = 0; i < 3; i += Time.unscaledDeltaTime) {
            bossHealth.value = (int) Mathf.Lerp(0, bossHealth.maxValue, i / 3);
            // The pan starts once 1.5 of the 3 seconds have passed, so the fill and the pan run
            // together for the second half.
            if (!panStarted && i > 1.5f) {
                panStarted = true;
                StartCoroutine(cameraPan());
            }
            yield return null;
        }
        // The last lerp step stops just short of maxValue and the int cast truncates, so the exact
        // maximum is set here.
        bossHealth.value = bossHealth.maxValue;
    }

    protected override IEnumerator endingPan() {
        door.GetComponent<Door>().changeState("IDLE");
        BulletPool.Instance.despawnAll("EnemyBullet");
        Vector3 orig = cameraTarget.transform.position;
        for (float i = 0; i < 2; i += Time.unscaledDeltaTime) {
            // Starts from wherever the camera target was when the fight ended and reaches the
            // player after 2 s.
            cameraTarget.transform.position = Vector3.Lerp(orig, player.transform.position, i / 2);
            yield return null;
        }
        // Heals by the player's full derived health.
        LevelInfo.Instance.getHealed(PlayerStats.Instance.PlayerHealth);
        SoundManager.Instance.playSound(SoundManager.Sound.heal);
        yield return new WaitForSecondsRealtime(0.8f);
        LevelInfo.Instance.setPaused(false);
        unknown.SetActive(true); 
        bossRoom.transform.Find("Filter").gameObject.SetActive(true);

        cameraTarget.GetComponent<CameraTarget>().enabled = true;
    }
}
