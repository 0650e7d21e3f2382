// Stand-in for Unity's GUISkin (IMGUI, UnityEngine): holds the styles of a skin.
using System;

namespace UnityEngine
{
    [Serializable]
    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle("box");

        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
    }
}
