// Stand-in for Unity's ClickEvent (UnityEngine.UIElements): sent after a pointer down and up on the same element.
namespace UnityEngine.UIElements
{
    public sealed class ClickEvent : PointerEventBase<ClickEvent>
    {
    }
}
