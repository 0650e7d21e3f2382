// Stand-in for Unity's UI Toolkit Vertex (UnityEngine.UIElements): one vertex of generated UI geometry.
namespace UnityEngine.UIElements
{
    public struct Vertex
    {
        public Vector3 position;
        public Color32 tint;
        public Vector2 uv;
    }
}
