// Stand-in for Unity's KeyboardEventBase<T> (UnityEngine.UIElements): key code, character and modifiers of a key event.
namespace UnityEngine.UIElements
{
    public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
    {
        public EventModifiers modifiers { get; protected set; }
        public char character { get; protected set; }
        public KeyCode keyCode { get; protected set; }

        protected override void Init() { base.Init(); modifiers = EventModifiers.None; character = '\0'; keyCode = KeyCode.None; }

        public static T GetPooled(char c, KeyCode keyCode, EventModifiers modifiers)
        {
            T e = GetPooled();
            e.character = c;
            e.keyCode = keyCode;
            e.modifiers = modifiers;
            return e;
        }
    }
}
