// Stand-in for Unity's Input (UnityEngine): keys, mouse and axes as the host delivers them each frame. The virtual axes
// and buttons are the project's input settings (Unity's InputManager), read from InputManager.json beside the app's
// resources: a key axis reads -1, 0 or 1 from its negative/positive keys, at once or, where it has a gravity, moving there
// by its sensitivity a second (back to 0 by its gravity; snap: a turn starts from 0), once every frame, read or not, as Unity's; a mouse axis the
// mouse's move or the wheel times its sensitivity; a joystick axis reads 0 (no joystick).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> downNow = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> upNow = new HashSet<KeyCode>();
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
            // a key axis with a gravity moves once every frame, read or not, as Unity's (a released key's axis goes back to 0)
            if (s_Axes != null) foreach (var list in s_Axes.Values) foreach (var a in list) if (a.type == "KeyOrMouseButton") AxisValue(a);
            downNow.Clear();
            upNow.Clear();
            typed.Clear();
            scroll = Vector2.zero;
            mouseBefore = mouse;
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

        // The value of a virtual axis: of the axes of that name, the one pushed furthest.
        public static float GetAxis(string axisName)
        {
            float value = 0f;
            foreach (var axis in Axes(axisName))
            {
                float v = AxisValue(axis);
                if (Math.Abs(v) > Math.Abs(value)) value = v;
            }
            return value;
        }

        public static bool GetButton(string buttonName) => Axes(buttonName).Exists(a => a.Keys.Exists(GetKey));

        public static bool GetButtonDown(string buttonName) => Axes(buttonName).Exists(a => a.Keys.Exists(GetKeyDown));

        class Axis
        {
            public string type;
            public int axis;
            public float sensitivity = 1f, gravity, value;
            public bool snap;
            public int frame = -1;
            public KeyCode[] positive, negative;
            public List<KeyCode> Keys = new List<KeyCode>();
        }

        static Dictionary<string, List<Axis>> s_Axes;

        static List<Axis> Axes(string name)
        {
            if (s_Axes == null) s_Axes = ReadAxes(Path.Combine(Player.ResourcesPath ?? "", "InputManager.json"));
            if (!s_Axes.TryGetValue(name, out var list)) throw new ArgumentException("Input Axis " + name + " is not setup.");
            return list;
        }

        // InputManager.json: {"axes": [{"name", "type": KeyOrMouseButton | MouseMovement | JoystickAxis, "axis" (mouse: 0 x, 1 y, 2 wheel),
        // "sensitivity", "positiveButton", "altPositiveButton", "negativeButton", "altNegativeButton" (KeyCode names)}]}
        static Dictionary<string, List<Axis>> ReadAxes(string file)
        {
            var axes = new Dictionary<string, List<Axis>>();
            if (!File.Exists(file)) return axes;
            foreach (JObject a in JObject.Parse(File.ReadAllText(file))["axes"])
            {
                KeyCode[] Keys(params string[] names) => Array.ConvertAll(Array.FindAll(names, n => !string.IsNullOrEmpty((string)a[n])), n => Enum.Parse<KeyCode>((string)a[n], true));
                var axis = new Axis
                {
                    type = (string)a["type"] ?? "KeyOrMouseButton",
                    axis = (int?)a["axis"] ?? 0,
                    sensitivity = (float?)a["sensitivity"] ?? 1f,
                    gravity = (float?)a["gravity"] ?? 0f,
                    snap = (bool?)a["snap"] ?? false,
                    positive = Keys("positiveButton", "altPositiveButton"),
                    negative = Keys("negativeButton", "altNegativeButton"),
                };
                axis.Keys.AddRange(axis.positive);
                axis.Keys.AddRange(axis.negative);
                string name = (string)a["name"];
                if (!axes.TryGetValue(name, out var list)) axes[name] = list = new List<Axis>();
                list.Add(axis);
            }
            return axes;
        }

        static float AxisValue(Axis a)
        {
            switch (a.type)
            {
                case "MouseMovement":
                    float move = a.axis == 0 ? mouse.x - mouseBefore.x : a.axis == 1 ? mouse.y - mouseBefore.y : scroll.y;
                    return move * a.sensitivity;
                case "KeyOrMouseButton":
                    float target = (Array.Exists(a.positive, GetKey) ? 1f : 0f) - (Array.Exists(a.negative, GetKey) ? 1f : 0f);
                    if (a.gravity <= 0f) return target;
                    if (a.frame != Time.frameCount)
                    {
                        a.frame = Time.frameCount;
                        if (a.snap && target * a.value < 0f) a.value = 0f;
                        float rate = (target == 0f ? a.gravity : a.sensitivity) * Time.deltaTime;
                        a.value = Math.Abs(target - a.value) <= rate ? target : a.value + Math.Sign(target - a.value) * rate;
                    }
                    return a.value;
                default:
                    return 0f;
            }
        }
    }
}
