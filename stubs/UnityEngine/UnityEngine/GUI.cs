// Stand-in for Unity's GUI (IMGUI, UnityEngine): nothing is drawn; controls return the values they hold, buttons are not pressed.
namespace UnityEngine
{
    public class GUI
    {
        static GUISkin defaultSkin;

        public static GUISkin skin
        {
            get => defaultSkin ?? (defaultSkin = ScriptableObject.CreateInstance<GUISkin>());
            set => defaultSkin = value;
        }

        public static Color color { get; set; } = Color.white;

        public static bool enabled { get; set; } = true;

        public static int depth { get; set; }

        public static bool Button(Rect position, string text) => false;

        public static void Label(Rect position, string text) { }

        public static void Label(Rect position, GUIContent content) { }

        public static bool Toggle(Rect position, bool value, string text) => value;

        public static string TextField(Rect position, string text) => text;

        public static void DrawTexture(Rect position, Texture image) { }

        public static void BeginGroup(Rect position) { }

        public static void EndGroup() { }
    }
}
