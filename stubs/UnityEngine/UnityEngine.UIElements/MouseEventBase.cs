// Stand-in for Unity's MouseEventBase<T> (UnityEngine.UIElements): mouse position, button, clicks and modifiers of a mouse event.
namespace UnityEngine.UIElements
{
    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent where T : MouseEventBase<T>, new()
    {
        public EventModifiers modifiers { get; protected set; }
        public Vector2 mousePosition { get; protected set; }
        public Vector2 mouseDelta { get; protected set; }
        public int clickCount { get; protected set; }
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }

        protected override void Init()
        {
            base.Init();
            modifiers = EventModifiers.None; mousePosition = Vector2.zero; mouseDelta = Vector2.zero;
            clickCount = 0; button = 0; pressedButtons = 0;
        }

        public static T GetPooled(IPointerEvent pointerEvent)
        {
            T e = GetPooled();
            if (pointerEvent != null)
            {
                e.mousePosition = pointerEvent.position; e.button = pointerEvent.button; e.clickCount = pointerEvent.clickCount;
                e.mouseDelta = pointerEvent.deltaPosition; e.modifiers = pointerEvent.modifiers; e.pressedButtons = pointerEvent.pressedButtons;
            }
            return e;
        }
    }
}
