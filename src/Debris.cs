/*
 * Launches debris by overwriting its Rigidbody2D velocity with the given vector.
 */
using UnityEngine;

public class Debris : MonoBehaviour
{
    public void activate(Vector2 force) {
        GetComponent<Rigidbody2D>().velocity = force;
    }
}
