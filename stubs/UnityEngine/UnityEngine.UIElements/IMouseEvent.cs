// Stand-in for Unity's IMouseEvent (UnityEngine.UIElements): the data common to mouse events.
namespace UnityEngine.UIElements
{
    public interface IMouseEvent
    {
        EventModifiers modifiers { get; }
        int clickCount { get; }
        int button { get; }
    }
}
