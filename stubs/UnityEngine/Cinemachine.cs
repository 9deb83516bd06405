// A stand-in for the Unity engine's Cinemachine package: a virtual camera that holds its lens and
// its components' values.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine;

public struct LensSettings
{
    public float OrthographicSize;
}

public class CinemachineBasicMultiChannelPerlin
{
    public float m_AmplitudeGain;
}

public class CinemachineVirtualCamera : MonoBehaviour
{
    public LensSettings m_Lens;
    [System.NonSerialized] private Dictionary<System.Type, object> parts = new Dictionary<System.Type, object>();

    /// <summary>One component of each type, made on first request.</summary>
    public T GetCinemachineComponent<T>() where T : new()
    {
        if (!parts.TryGetValue(typeof(T), out object part)) parts[typeof(T)] = part = new T();
        return (T)part;
    }
}
