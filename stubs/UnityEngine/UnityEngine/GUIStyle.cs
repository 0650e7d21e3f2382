// Stand-in for Unity's GUIStyle (IMGUI, UnityEngine): a named style; nothing is drawn with it.
using System;

namespace UnityEngine
{
    [Serializable]
    public class GUIStyle
    {
        public string name { get; set; } = "";

        public GUIStyle() { }

        public GUIStyle(string name) { this.name = name; }
    }
}
