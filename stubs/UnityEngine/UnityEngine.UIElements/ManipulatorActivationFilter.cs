// Stand-in for Unity's ManipulatorActivationFilter (UnityEngine.UIElements): the button and exact modifiers that start a manipulator.
namespace UnityEngine.UIElements
{
    public struct ManipulatorActivationFilter
    {
        public MouseButton button { get; set; }
        public EventModifiers modifiers { get; set; }
        public int clickCount { get; set; }

        internal bool Matches(int eventButton, int eventClickCount, EventModifiers eventModifiers)
        {
            if ((int)button != eventButton) return false;
            const EventModifiers keys = EventModifiers.Shift | EventModifiers.Control | EventModifiers.Alt | EventModifiers.Command;
            if ((modifiers & keys) != (eventModifiers & keys)) return false;
            return clickCount == 0 || eventClickCount >= clickCount;
        }
    }
}
