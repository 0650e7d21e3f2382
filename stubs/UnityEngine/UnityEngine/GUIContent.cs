// Stand-in for Unity's GUIContent (IMGUI, UnityEngine): a text and/or image for a control.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text { get; set; } = "";
        public Texture image { get; set; }

        public GUIContent() { }

        public GUIContent(string text) { this.text = text; }

        public GUIContent(Texture image) { this.image = image; }
    }
}
