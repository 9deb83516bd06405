using UnityEngine;

/// <summary>
/// What the camera looks at: follows the player while enabled.
/// </summary>
public class CameraTarget : MonoBehaviour
{
    private Transform player;

    void Start() {
        player = GameObject.Find("hero1").transform;
    }

    void Update() {
        transform.position = player.position;
    }
}
