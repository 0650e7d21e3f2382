// Stand-in for Unity's ClickEvent (UnityEngine.UIElements): sent after a pointer down and up on the same element; one sent on its own (by the host) counts as a whole click: its press focuses first, before the click's handlers run.
namespace UnityEngine.UIElements
{
    public sealed class ClickEvent : PointerEventBase<ClickEvent>
    {
        // Set when the event follows a PointerUpEvent, whose down and up a Clickable has handled already.
        internal bool followsPointerUp;

        protected override void Init() { base.Init(); followsPointerUp = false; }

        internal override void PreDispatch()
        {
            var ve = target as VisualElement;
            if (!followsPointerUp && ve != null) ve.focusController?.FocusOnPress(ve);
        }
    }
}
