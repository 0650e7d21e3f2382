// Stand-in for Unity's PointerLeaveEvent (UnityEngine.UIElements): sent when the pointer leaves an element (does not bubble).
namespace UnityEngine.UIElements
{
    public sealed class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; }
    }
}
