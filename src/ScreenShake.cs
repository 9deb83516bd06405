/*
 * Shakes the virtual camera by setting its Perlin noise amplitude, then zeroes it once a timer
 * runs out.
 */
using Cinemachine;
using UnityEngine;

/// <summary>
/// On the virtual camera: shakes it through its noise for a while.
/// </summary>
public class ScreenShake : MonoBehaviour
{
    public static ScreenShake Instance;
    private float shakeTimer;

    void Awake() {
        Instance = this;
    }

    public void shake(float intensity, float time) {
        noise().m_AmplitudeGain = intensity;
        shakeTimer = time;
    }

    void Update() {
        if (shakeTimer > 0) {
            // Counted in unscaled time, so a shake still ends while the game is paused at time
            // scale 0.
            shakeTimer -= Time.unscaledDeltaTime;
            if (shakeTimer <= 0) {
                noise().m_AmplitudeGain = 0;
            }
        }
    }

    private CinemachineBasicMultiChannelPerlin noise() {
        return GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
    }
}
