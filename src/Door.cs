using UnityEngine;

public class Door : MonoBehaviour
{
    /// <summary>
    /// "IDLE" is the open door; every other state blocks the way.
    /// </summary>
    public void changeState(string newState) {
        GetComponent<Animator>().Play(newState);
        GetComponent<BoxCollider2D>().enabled = newState != "IDLE";
    }
}
