// Stand-in for Unity's MouseMoveEvent (UnityEngine.UIElements): sent when the mouse moves over an element.
namespace UnityEngine.UIElements
{
    public sealed class MouseMoveEvent : MouseEventBase<MouseMoveEvent>
    {
    }
}
