// Stand-in helper for Unity's input fields (UnityEngine.UI.InputField, TMPro.TMP_InputField): applies the characters typed this frame to a field's text.
using System;

namespace UnityEngine.UI
{
    internal static class TypedText
    {
        // The text after this frame's typing (each character passed through validate), or null when nothing was typed; Enter is left to the field.
        internal static string Apply(string t, int anchor, int focus, Func<string, int, char, char> validate)
        {
            string typed = Input.inputString;
            bool backspace = typed.IndexOf('\b') < 0 && Input.GetKeyDown(KeyCode.Backspace);
            if (typed.Length == 0 && !backspace) return null;
            int from = Mathf.Clamp(Math.Min(anchor, focus), 0, t.Length);
            int to = Mathf.Clamp(Math.Max(anchor, focus), 0, t.Length);
            bool selection = to > from;
            if (backspace) t = Erase(t, ref selection, from, to);
            foreach (char ch in typed)
            {
                if (ch == '\b') { t = Erase(t, ref selection, from, to); continue; }
                if (ch == '\n' || ch == '\r' || char.IsControl(ch)) continue;
                char c = validate != null ? validate(selection ? t.Remove(from, to - from) : t, selection ? from : t.Length, ch) : ch;
                if (c == '\0') continue;
                if (selection) { t = t.Remove(from, to - from); selection = false; }
                t += c;
            }
            return t;
        }

        // Backspace takes the selected part away, or else the last character.
        static string Erase(string t, ref bool selection, int from, int to)
        {
            if (selection) { selection = false; return t.Remove(from, to - from); }
            return t.Length > 0 ? t.Substring(0, t.Length - 1) : t;
        }
    }
}
