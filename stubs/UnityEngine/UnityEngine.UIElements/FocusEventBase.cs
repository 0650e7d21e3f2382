// Stand-in for Unity's FocusEventBase<T> (UnityEngine.UIElements): focus change events with the element that loses or gains focus.
namespace UnityEngine.UIElements
{
    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        public Focusable relatedTarget { get; protected set; }
        public FocusController focusController { get; protected set; }

        protected override void Init() { base.Init(); relatedTarget = null; focusController = null; }

        public static T GetPooled(IEventHandler target, Focusable relatedTarget, FocusController focusController)
        {
            T e = GetPooled();
            e.target = target;
            e.relatedTarget = relatedTarget;
            e.focusController = focusController;
            return e;
        }
    }
}
