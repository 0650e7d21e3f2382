// Stand-in for Unity's Focusable (UnityEngine.UIElements): an event handler that can take keyboard focus through its panel's FocusController.
namespace UnityEngine.UIElements
{
    public abstract class Focusable : CallbackEventHandler
    {
        public abstract FocusController focusController { get; }
        public virtual bool focusable { get; set; } = true;
        internal virtual bool canGrabFocus => focusable;

        public virtual void Focus()
        {
            var fc = focusController;
            if (fc != null && canGrabFocus) fc.SwitchFocus(this);
        }

        public virtual void Blur()
        {
            var fc = focusController;
            if (fc != null && fc.focusedElement == this) fc.SwitchFocus(null);
        }
    }
}
