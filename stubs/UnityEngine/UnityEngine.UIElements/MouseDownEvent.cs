// Stand-in for Unity's MouseDownEvent (UnityEngine.UIElements): sent when a mouse button is pressed on an element.
namespace UnityEngine.UIElements
{
    public sealed class MouseDownEvent : MouseEventBase<MouseDownEvent>
    {
    }
}
