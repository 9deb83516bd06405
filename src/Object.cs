using UnityEngine;

/// <summary>
/// A destructible prop tagged "Object", such as a barrel.
/// </summary>
public class Object : MonoBehaviour
{
    [SerializeField] private int health = 5;

    public void getHit(int amount, Vector2 force) {
        health -= amount;
        GetComponent<Rigidbody2D>().velocity = force;
        if (health <= 0) {
            transform.parent.GetComponent<BattleGround>().removeBarrel(gameObject);
            Destroy(gameObject);
        }
    }
}
