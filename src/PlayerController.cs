using UnityEngine;

public class PlayerController : MonoBehaviour
{
    private bool immobile;
    private float nextMobile;

    void FixedUpdate() {
        if (immobile && Time.time >= nextMobile) {
            immobile = false;
        }
        if (immobile) {
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        }
    }

    public void getHit() {
        LevelInfo.Instance.getHealed(-1);
    }

    /// <summary>
    /// Holds the player still for time seconds; a negative time holds it until mobilize.
    /// </summary>
    public void immobilize(float time) {
        immobile = true;
        nextMobile = time < 0 ? Mathf.Infinity : Time.time + time;
        GetComponent<Rigidbody2D>().velocity = Vector2.zero;
    }

    public void mobilize() {
        immobile = false;
    }
}
