using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs a boss room: the opening sequence, then the ending once the started boss is destroyed.
/// </summary>
public abstract class BossManager : MonoBehaviour
{
    public static BossManager Instance;
    public GameObject player;
    public GameObject boss;
    public GameObject bossRoom;
    public Slider bossHealth;
    public GameObject cameraTarget;
    public GameObject door;
    public GameObject unknown;
    public List<GameObject> lights;
    protected bool started;

    public abstract void openingSequence();

    protected abstract IEnumerator endingPan();

    void Update() {
        if (started && boss == null) {
            started = false;
            LevelInfo.Instance.setPaused(true);
            LightManager.LightInstance.setEventsActiveAfterMiniboss();
            StartCoroutine(endingPan());
        }
    }
}
