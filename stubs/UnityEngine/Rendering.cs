// A stand-in for the Unity engine: sprites, animators, 2D lights, audio and UI widgets. Nothing is
// drawn; each holds its values, and the audio device writes a console line per clip played.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public Sprite sprite;
        public bool flipX;
    }

    public class Animator : Behaviour
    {
        private string state;
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        /// <summary>Stand-in only: the last state played.</summary>
        public string CurrentState => state;
        /// <summary>
        /// Play here only stores the state name for CurrentState, and SetFloat only keeps the value
        /// in a dictionary, whereas Unity's Animator plays the state's animation and feeds the
        /// parameter to its transitions.
        /// </summary>
        public void Play(string stateName) { state = stateName; }
        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public void Play() { if (clip != null) System.Console.WriteLine("[audio] " + clip.name); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            if (clip != null)
                System.Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[audio] {0} at ({1:F1}, {2:F1})", clip.name, position.x, position.y));
        }
    }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    public class Light2D : Behaviour
    {
        public enum LightType { Parametric, Freeform, Sprite, Point, Global }
        public LightType lightType = LightType.Point;
        public Color color = Color.white;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour { public string text; }

    public class Image : Behaviour { public Sprite sprite; }

    public class Slider : Behaviour
    {
        public float value;
        public float maxValue = 1;
    }

    public struct ColorBlock { public Color disabledColor; }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public ColorBlock colors;
    }
}
