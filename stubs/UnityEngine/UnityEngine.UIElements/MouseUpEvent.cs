// Stand-in for Unity's MouseUpEvent (UnityEngine.UIElements): sent when a mouse button is released on an element.
namespace UnityEngine.UIElements
{
    public sealed class MouseUpEvent : MouseEventBase<MouseUpEvent>
    {
    }
}
