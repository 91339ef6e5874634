// Stand-in for the Unity engine (UnityEngine): Input (keyboard and mouse state the host sets between frames) and KeyCode. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_pressedPending = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_releasedPending = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_released = new HashSet<KeyCode>();
        static Vector3 s_mousePosition;
        static float s_horizontal;
        static float s_vertical;

        // ---- host side (not engine API) ----

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                if (s_held.Add(key)) s_pressedPending.Add(key);
            }
            else if (s_held.Remove(key))
            {
                s_releasedPending.Add(key);
            }
        }

        public static void SetMousePosition(Vector3 position) { s_mousePosition = position; }

        // The changes since the last frame become this frame's Down/Up edges.
        internal static void BeginFrame()
        {
            s_pressed.UnionWith(s_pressedPending);
            s_released.UnionWith(s_releasedPending);
            s_pressedPending.Clear();
            s_releasedPending.Clear();
            float dt = (float)Time.FrameSeconds;
            s_horizontal = Smooth(s_horizontal, Axis(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A), dt);
            s_vertical = Smooth(s_vertical, Axis(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S), dt);
        }

        // The engine's default key axes: toward the pressed direction at 3 a second (snapping to 0
        // first when it reverses), back to 0 at 3 a second when released.
        static float Smooth(float value, float target, float dt)
        {
            if (value * target < 0f) value = 0f;
            return Mathf.MoveTowards(value, target, 3f * dt);
        }

        internal static void EndFrame()
        {
            s_pressed.Clear();
            s_released.Clear();
        }

        internal static void Reset()
        {
            s_held.Clear();
            s_pressedPending.Clear();
            s_releasedPending.Clear();
            s_pressed.Clear();
            s_released.Clear();
            s_mousePosition = Vector3.zero;
            s_horizontal = 0f;
            s_vertical = 0f;
        }

        // ---- engine API ----

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_pressed.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_released.Contains(key); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static Vector3 mousePosition { get { return s_mousePosition; } }

        // The default axes: arrow keys (and a/d, w/s), -1..1, smoothed as the engine does for keys.
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal":
                    return s_horizontal;
                case "Vertical":
                    return s_vertical;
                // An axis name this stub does not know, such as "Mouse X", always gives 0 here.
                // Unity returns a value for every axis set up in its input manager and throws an
                // ArgumentException for a name that is not set up.
                default:
                    return 0f;
            }
        }

        static float Axis(KeyCode plus, KeyCode plusAlt, KeyCode minus, KeyCode minusAlt)
        {
            float v = 0f;
            if (GetKey(plus) || GetKey(plusAlt)) v += 1f;
            if (GetKey(minus) || GetKey(minusAlt)) v -= 1f;
            return v;
        }

        // Key names as the engine's string overloads take them ("a", "1", "space", "left", "left shift", "f1" ...).
        static KeyCode KeyFromName(string name)
        {
            if (string.IsNullOrEmpty(name)) return KeyCode.None;
            string n = name.ToLowerInvariant();
            if (n.Length == 1)
            {
                char ch = n[0];
                if (ch >= 'a' && ch <= 'z') return (KeyCode)((int)KeyCode.A + (ch - 'a'));
                if (ch >= '0' && ch <= '9') return (KeyCode)((int)KeyCode.Alpha0 + (ch - '0'));
            }
            // Every name other than one letter or one digit gives None here, so "space", "left
            // shift" or "f1" never read as pressed. Unity recognises those names and throws an
            // ArgumentException for a name it does not know.
            return KeyCode.None;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106,
        K = 107, L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116,
        U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289,
        F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }
}
