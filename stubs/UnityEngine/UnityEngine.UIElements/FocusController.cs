// Stand-in for Unity's FocusController (UnityEngine.UIElements): keeps the focused element of a panel, moves it on presses and sends the focus events when it changes.
namespace UnityEngine.UIElements
{
    public class FocusController
    {
        public Focusable focusedElement { get; private set; }
        internal RuntimePanel panel;

        // A press on an element focuses its nearest focusable enabled element (itself or above), or clears the focus.
        internal void FocusOnPress(VisualElement target)
        {
            for (var e = target; e != null; e = e.parent)
                if (e.canGrabFocus && e.enabledInHierarchy) { SwitchFocus(e); return; }
            SwitchFocus(null);
        }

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
