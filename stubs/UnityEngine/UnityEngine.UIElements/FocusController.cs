// Stand-in for Unity's FocusController (UnityEngine.UIElements): keeps the focused element of a panel and sends the focus events when it changes.
namespace UnityEngine.UIElements
{
    public class FocusController
    {
        public Focusable focusedElement { get; private set; }
        internal RuntimePanel panel;

        internal void SwitchFocus(Focusable newFocus)
        {
            var old = focusedElement;
            if (old == newFocus) return;
            if (old != null)
                using (var e = FocusOutEvent.GetPooled(old, newFocus, this)) old.SendEvent(e);
            if (newFocus != null)
                using (var e = FocusInEvent.GetPooled(newFocus, old, this)) newFocus.SendEvent(e);
            focusedElement = newFocus;
            if (old != null)
                using (var e = BlurEvent.GetPooled(old, newFocus, this)) old.SendEvent(e);
            if (newFocus != null)
                using (var e = FocusEvent.GetPooled(newFocus, old, this)) newFocus.SendEvent(e);
            panel?.OnFocusChanged(newFocus);
        }
    }
}
