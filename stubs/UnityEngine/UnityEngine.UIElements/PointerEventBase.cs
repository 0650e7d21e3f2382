// Stand-in for Unity's PointerEventBase<T> (UnityEngine.UIElements): pointer position, buttons and modifiers; a pointer down/up/move also sends the matching mouse event, and a down then up on one element a ClickEvent.
namespace UnityEngine.UIElements
{
    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent where T : PointerEventBase<T>, new()
    {
        public int pointerId { get; protected set; }
        public string pointerType { get; protected set; }
        public bool isPrimary { get; protected set; }
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }
        public Vector3 position { get; protected set; }
        public Vector3 localPosition => currentTarget is VisualElement ve ? (Vector3)ve.WorldToLocal((Vector2)position) : position;
        public Vector3 deltaPosition { get; protected set; }
        public float deltaTime { get; protected set; }
        public int clickCount { get; protected set; }
        public float pressure { get; protected set; }
        public EventModifiers modifiers { get; protected set; }

        protected override void Init()
        {
            base.Init();
            pointerId = 0; pointerType = "mouse"; isPrimary = true; button = -1; pressedButtons = 0;
            position = Vector3.zero; deltaPosition = Vector3.zero; deltaTime = 0; clickCount = 0; pressure = 0;
            modifiers = EventModifiers.None;
        }

        // A pointer event of the mouse at a panel position (the panel's handler builds them from the EventSystem's pointer).
        internal static T GetPooled(Vector2 position, Vector2 delta, int button, int pressedButtons, int clickCount, EventModifiers modifiers)
        {
            T e = GetPooled();
            e.position = position; e.deltaPosition = delta; e.button = button; e.pressedButtons = pressedButtons;
            e.clickCount = clickCount; e.modifiers = modifiers;
            return e;
        }

        public static T GetPooled(IPointerEvent triggerEvent)
        {
            T e = GetPooled();
            if (triggerEvent != null)
            {
                e.pointerId = triggerEvent.pointerId; e.button = triggerEvent.button; e.pressedButtons = triggerEvent.pressedButtons;
                e.position = triggerEvent.position; e.deltaPosition = triggerEvent.deltaPosition;
                e.clickCount = triggerEvent.clickCount; e.modifiers = triggerEvent.modifiers;
            }
            return e;
        }
    }
}
