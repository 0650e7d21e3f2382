// Stand-in for Unity's FocusInEvent (UnityEngine.UIElements): sent to an element just before it gains focus (bubbles).
namespace UnityEngine.UIElements
{
    public class FocusInEvent : FocusEventBase<FocusInEvent>
    {
    }
}
