// Stand-in for Unity's PointerDownEvent (UnityEngine.UIElements): sent when a pointer button is pressed; the pressed element takes the focus, the matching MouseDownEvent follows, and the element is remembered for the ClickEvent.
namespace UnityEngine.UIElements
{
    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent>
    {
        internal static VisualElement s_PressedElement;

        internal override void PostDispatch()
        {
            s_PressedElement = target as VisualElement;
            s_PressedElement?.focusController?.FocusOnPress(s_PressedElement);
            using (var m = MouseDownEvent.GetPooled(this)) { m.target = target; CallbackEventHandler.Dispatch(m); }
        }
    }
}
