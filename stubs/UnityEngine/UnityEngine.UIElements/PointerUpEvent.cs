// Stand-in for Unity's PointerUpEvent (UnityEngine.UIElements): sent when a pointer button is released; the matching MouseUpEvent follows, then a ClickEvent when it was pressed on the same element.
namespace UnityEngine.UIElements
{
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent>
    {
        internal override void PostDispatch()
        {
            var pressed = PointerDownEvent.s_PressedElement;
            PointerDownEvent.s_PressedElement = null;
            using (var m = MouseUpEvent.GetPooled(this)) { m.target = target; CallbackEventHandler.Dispatch(m); }
            var ve = target as VisualElement;
            if (ve != null && pressed == ve)
                using (var c = ClickEvent.GetPooled(this)) { c.target = target; c.followsPointerUp = true; CallbackEventHandler.Dispatch(c); }
        }
    }
}
