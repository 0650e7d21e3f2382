// Stand-in for Unity's Touch (UnityEngine): one finger on a touch screen.
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }
}
