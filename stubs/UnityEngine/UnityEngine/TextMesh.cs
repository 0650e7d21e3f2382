// Stand-in for Unity's TextMesh (UnityEngine): holds a 3D text's content and look; nothing is drawn.
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";

        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;

        public float characterSize { get; set; } = 1f;

        public Color color { get; set; } = Color.white;
    }
}
