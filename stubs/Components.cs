// Stand-in for Unity: animation, audio, canvas, gizmos, UI, TextMeshPro, the Input System's
// callback context, for the game scripts in src/ to run here. Nothing is rendered or heard: audio
// and gizmos write what they would play or draw to the console.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out bool value) && value;
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            Console.WriteLine($"[audio] {clip.name} played at {position}");
        }
    }

    public class Canvas : Behaviour
    {
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireSphere(Vector3 center, float radius)
        {
            Console.WriteLine(FormattableString.Invariant($"[gizmo {color}] wire sphere at {center}, radius {radius:F2}"));
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
            Console.WriteLine($"[gizmo {color}] ray from {from} along {direction}");
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Slider : Behaviour
    {
        public float value { get; set; }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; }
        public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly object value;

            /// <summary>What the host hands a callback: the control's value, and whether the action fired.</summary>
            public CallbackContext(object value, bool performed)
            {
                this.value = value;
                this.performed = performed;
            }

            public bool performed { get; }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return (TValue)value;
            }
        }
    }
}
