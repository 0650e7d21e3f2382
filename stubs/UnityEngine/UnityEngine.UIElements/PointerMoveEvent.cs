// Stand-in for Unity's PointerMoveEvent (UnityEngine.UIElements): sent when the pointer moves over an element.
namespace UnityEngine.UIElements
{
    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent>
    {
    }
}
