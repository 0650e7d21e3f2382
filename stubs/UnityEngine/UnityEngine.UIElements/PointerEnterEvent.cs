// Stand-in for Unity's PointerEnterEvent (UnityEngine.UIElements): sent when the pointer enters an element (does not bubble).
namespace UnityEngine.UIElements
{
    public sealed class PointerEnterEvent : PointerEventBase<PointerEnterEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; }
    }
}
