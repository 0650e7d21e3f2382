// Stand-in for Unity's FocusEvent (UnityEngine.UIElements): sent to an element after it gains focus (does not bubble).
namespace UnityEngine.UIElements
{
    public class FocusEvent : FocusEventBase<FocusEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; }
    }
}
