// Stand-in for Unity's Input (UnityEngine): keys, mouse and axes as the host delivers them each frame.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> downNow = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> upNow = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Dictionary<string, float> axesBefore = new Dictionary<string, float>();
        static readonly StringBuilder typed = new StringBuilder();
        static readonly List<Touch> touches = new List<Touch>();
        static Vector3 mouse;
        static Vector3 mouseBefore;
        static Vector2 scroll;

        // Host side: what the user does during this frame.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                if (held.Add(key)) downNow.Add(key);
            }
            else if (held.Remove(key))
            {
                upNow.Add(key);
            }
        }

        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);

        public static void SetMousePosition(Vector3 position) => mouse = position;

        public static void AddInputString(string text) => typed.Append(text);

        public static void SetScrollDelta(Vector2 delta) => scroll = delta;

        // Called once at the end of each frame: this frame's presses and releases become the previous state.
        public static void EndFrame()
        {
            downNow.Clear();
            upNow.Clear();
            typed.Clear();
            scroll = Vector2.zero;
            mouseBefore = mouse;
            axesBefore.Clear();
            foreach (var pair in axes) axesBefore[pair.Key] = pair.Value;
        }

        public static Vector3 mousePosition => mouse;

        public static string inputString => typed.ToString();

        public static bool anyKey => held.Count > 0;

        public static bool anyKeyDown => downNow.Count > 0;

        public static int touchCount => touches.Count;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touches.Count) throw new ArgumentException("Index out of bounds.");
            return touches[index];
        }

        public static bool GetKey(KeyCode key) => held.Contains(key) || downNow.Contains(key);

        public static bool GetKeyDown(KeyCode key) => downNow.Contains(key);

        public static bool GetKeyUp(KeyCode key) => upNow.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        // An axis the host set wins; else the standard axes follow the mouse, the wheel and the arrow/WASD keys.
        public static float GetAxis(string axisName)
        {
            if (axes.TryGetValue(axisName, out float value)) return value;
            switch (axisName)
            {
                case "Mouse X": return (mouse.x - mouseBefore.x) * 0.1f;
                case "Mouse Y": return (mouse.y - mouseBefore.y) * 0.1f;
                case "Mouse ScrollWheel": return scroll.y * 0.1f;
                case "Horizontal": return KeyAxis(KeyCode.RightArrow, KeyCode.D) - KeyAxis(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return KeyAxis(KeyCode.UpArrow, KeyCode.W) - KeyAxis(KeyCode.DownArrow, KeyCode.S);
                case "Jump": return KeyAxis(KeyCode.Space, KeyCode.Space);
                default: return 0f;
            }
        }

        public static bool GetButton(string buttonName) => GetAxis(buttonName) != 0f;

        public static bool GetButtonDown(string buttonName)
        {
            if (AxisBefore(buttonName, out float before)) return GetAxis(buttonName) != 0f && before == 0f;
            return buttonName == "Jump" && GetKeyDown(KeyCode.Space);
        }

        static bool AxisBefore(string name, out float before)
        {
            before = 0f;
            if (!axes.ContainsKey(name) && !axesBefore.ContainsKey(name)) return false;
            axesBefore.TryGetValue(name, out before);
            return true;
        }

        static float KeyAxis(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
    }
}
