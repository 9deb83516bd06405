/*
 * Plays sound effects and music through one instance that Awake stores in Instance; each enum
 * value, cast to int, indexes the matching serialized clip array.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;

    public enum Sound
    {
        alarm,
        activateAlarm,
        blink,
        enemyLaser,
        hit,
        dying,
        explosion,
        heal
    }

    public enum Music
    {
        boss
    }

    /// <summary>
    /// One clip a sound, in the order of Sound; likewise musicClips for Music.
    /// </summary>
    [SerializeField] private AudioClip[] soundClips;
    [SerializeField] private AudioClip[] musicClips;

    void Awake() {
        Instance = this;
    }

    public void playSound(Sound sound, Vector2 position = default) {
        // Unity plays the clip from a temporary object placed at position, the origin by default.
        AudioSource.PlayClipAtPoint(soundClips[(int)sound], position);
    }

    public void playMusic(Music music) {
        AudioSource source = GetComponent<AudioSource>();
        source.clip = musicClips[(int)music];
        source.Play();
    }
}
