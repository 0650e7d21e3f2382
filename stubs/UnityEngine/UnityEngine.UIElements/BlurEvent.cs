// Stand-in for Unity's BlurEvent (UnityEngine.UIElements): sent to an element after it loses focus (does not bubble).
namespace UnityEngine.UIElements
{
    public class BlurEvent : FocusEventBase<BlurEvent>
    {
        protected override void Init() { base.Init(); bubbles = false; }
    }
}
