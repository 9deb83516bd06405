/*
 * Builds a queue of inactive bullets per tag in Start and hands them out round-robin. Instance is
 * set in Awake, but spawning needs Start to have run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps inactive copies of each bullet prefab by tag and reuses them in turn.
/// </summary>
public class BulletPool : MonoBehaviour
{
    [System.Serializable]
    public class Pool
    {
        public string tag;
        public GameObject prefab;
        public int size;
    }

    public static BulletPool Instance;
    public List<Pool> pools;
    [SerializeField] private Sprite critSprite;
    private Dictionary<string, Queue<GameObject>> poolDictionary;

    void Awake() {
        Instance = this;
    }

    void Start() {
        poolDictionary = new Dictionary<string, Queue<GameObject>>();
        foreach (Pool pool in pools) {
            Queue<GameObject> bullets = new Queue<GameObject>();
            for (int i = 0; i < pool.size; i++) {
                GameObject bullet = Instantiate(pool.prefab, transform.position, Quaternion.identity);
                bullet.SetActive(false);
                bullet.transform.SetParent(transform);
                bullets.Enqueue(bullet);
            }
            poolDictionary.Add(pool.tag, bullets);
        }
    }

    public GameObject spawnFromPool(string tag, Vector3 position, float speed, Quaternion rotation) {
        // Dequeued and requeued at once, so no bullet leaves the queue: with size 10 the eleventh
        // spawn reuses the first. An unknown tag throws KeyNotFoundException.
        GameObject bullet = poolDictionary[tag].Dequeue();
        bullet.transform.position = position;
        bullet.transform.rotation = rotation;
        bullet.SetActive(true);
        bullet.GetComponent<Rigidbody2D>().velocity = bullet.transform.up * speed;
        poolDictionary[tag].Enqueue(bullet);
        return bullet;
    }

    public void despawnAll(string tag) {
        foreach (GameObject bullet in poolDictionary[tag]) {
            bullet.SetActive(false);
        }
    }

    public void updateToCrit() {
        // Only the "PlayerBullet" pool changes, and those bullets keep the crit sprite from then
        // on.
        foreach (GameObject bullet in poolDictionary["PlayerBullet"]) {
            bullet.GetComponent<SpriteRenderer>().sprite = critSprite;
        }
    }
}
