// Stand-in for Unity's FocusOutEvent (UnityEngine.UIElements): sent to an element just before it loses focus (bubbles).
namespace UnityEngine.UIElements
{
    public class FocusOutEvent : FocusEventBase<FocusOutEvent>
    {
    }
}
