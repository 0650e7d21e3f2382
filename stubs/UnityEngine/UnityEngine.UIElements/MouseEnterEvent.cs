// Stand-in for Unity's MouseEnterEvent (UnityEngine.UIElements): sent when the mouse enters an element (does not bubble).
namespace UnityEngine.UIElements
{
    public sealed class MouseEnterEvent : MouseEventBase<MouseEnterEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; }
    }
}
