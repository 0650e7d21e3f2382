// Stand-in for Unity's PointerEventData (UnityEngine.EventSystems): position, movement, button and clicks of a pointer and what it is over.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            pointerId = -1;
            position = Vector2.zero;
            delta = Vector2.zero;
            clickCount = 0;
            dragging = false;
            button = InputButton.Left;
        }

        public RaycastResult pointerCurrentRaycast { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
    }
}
