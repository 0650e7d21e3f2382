// Stand-in for Unity's RectOffset (UnityEngine): left, right, top and bottom insets (layout group padding).
namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        public RectOffset() { }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
