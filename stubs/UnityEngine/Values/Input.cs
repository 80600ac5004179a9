// Plain stand-in for UnityEngine.Input; the host (start or test) presses keys and buttons through the setters.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();

        /// <summary>The pointer position in screen pixels; the host sets it.</summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(MouseKey(button));
        public static bool GetMouseButtonUp(int button) => GetKeyUp(MouseKey(button));

        /// <summary>Host: press (true) or release (false) a key; down/up show in the next frame.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && Held.Add(key))
                Down.Add(key);
            else if (!held && Held.Remove(key))
                Up.Add(key);
        }

        /// <summary>Host: press or release mouse button 0, 1 or 2 (the same as KeyCode.Mouse0 + button).</summary>
        public static void SetMouseButton(int button, bool held) => SetKey(MouseKey(button), held);

        /// <summary>Host: the frame has ended, so nothing is "down" or "up" this frame any more.</summary>
        public static void NextFrame()
        {
            Down.Clear();
            Up.Clear();
        }

        /// <summary>Host: release everything without up events; pointer at zero.</summary>
        public static void Clear()
        {
            Held.Clear();
            NextFrame();
            mousePosition = Vector3.zero;
        }

        static KeyCode MouseKey(int button) => KeyCode.Mouse0 + button;
    }
}
