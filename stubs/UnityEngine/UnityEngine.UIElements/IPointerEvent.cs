// Stand-in for Unity's IPointerEvent (UnityEngine.UIElements): the data common to pointer events, used to build one event from another.
namespace UnityEngine.UIElements
{
    public interface IPointerEvent
    {
        int pointerId { get; }
        int button { get; }
        int pressedButtons { get; }
        Vector3 position { get; }
        Vector3 deltaPosition { get; }
        int clickCount { get; }
        EventModifiers modifiers { get; }
    }
}
