// Stand-in for Unity's MouseLeaveEvent (UnityEngine.UIElements): sent when the mouse leaves an element (does not bubble).
namespace UnityEngine.UIElements
{
    public sealed class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; }
    }
}
