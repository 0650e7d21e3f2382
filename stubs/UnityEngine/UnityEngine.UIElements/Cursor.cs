// Stand-in for Unity's UIElements Cursor (UnityEngine.UIElements): a cursor texture and hotspot for an element's style.
namespace UnityEngine.UIElements
{
    public struct Cursor
    {
        public Texture2D texture { get; set; }
        public Vector2 hotspot { get; set; }
    }
}
