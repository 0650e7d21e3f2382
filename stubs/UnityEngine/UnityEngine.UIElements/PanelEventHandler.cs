// Stand-in for Unity's PanelEventHandler (UnityEngine.UIElements): the component that stands for a UI Toolkit panel in the
// EventSystem: the EventSystem's pointer down/up/move become PointerDown/Up/Move events (with their Mouse events and Click) on
// the element under the pointer, or on the one that captured the mouse; the element under the pointer changing sends
// PointerLeave/MouseLeave and PointerEnter/MouseEnter; it is the selected object while an element of its panel has focus,
// and losing the selection takes the focus away.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UIElements
{
    public class PanelEventHandler : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerMoveHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        VisualElement m_Hovered;

        public IPanel panel { get; internal set; }

        public void OnPointerDown(PointerEventData eventData) => Send<PointerDownEvent>(eventData, (int)eventData.button);
        public void OnPointerUp(PointerEventData eventData) => Send<PointerUpEvent>(eventData, (int)eventData.button);
        public void OnPointerMove(PointerEventData eventData) => Send<PointerMoveEvent>(eventData, -1);
        public void OnPointerExit(PointerEventData eventData) => Hover(null, eventData, Vector2.zero);
        public void OnSelect(BaseEventData eventData) { }

        public void OnDeselect(BaseEventData eventData)
        {
            if (panel.focusController.focusedElement != null) panel.focusController.SwitchFocus(null);
        }

        void Send<T>(PointerEventData d, int button) where T : PointerEventBase<T>, new()
        {
            var rp = panel as RuntimePanel;
            if (rp == null) return;
            var p = rp.ScreenToPanel(d.position);
            var picked = rp.PickAll(p, null);
            Hover(picked, d, p);
            var target = MouseCaptureController.captured is VisualElement c && c.panel == panel ? c : picked;
            if (target == null) return;
            using (var e = PointerEventBase<T>.GetPooled(p, Delta(rp, d), button, PressedButtons(), d.clickCount, RuntimePanel.Modifiers()))
            {
                e.target = target;
                target.SendEvent(e);
            }
        }

        static Vector2 Delta(RuntimePanel rp, PointerEventData d) => rp.ScreenToPanel(d.position) - rp.ScreenToPanel(d.position - d.delta);

        static int PressedButtons()
        {
            int pressed = 0;
            for (int b = 0; b < 3; b++) if (Input.GetMouseButton(b)) pressed |= 1 << b;
            return pressed;
        }

        // Leave the elements the pointer left (deepest first), enter the ones it is over now (outermost first).
        void Hover(VisualElement over, PointerEventData d, Vector2 p)
        {
            if (over == m_Hovered) return;
            var before = Chain(m_Hovered);
            var now = Chain(over);
            m_Hovered = over;
            foreach (var e in before)
                if (!now.Contains(e)) Send<PointerLeaveEvent, MouseLeaveEvent>(e, p, d);
            for (int i = now.Count - 1; i >= 0; i--)
                if (!before.Contains(now[i])) Send<PointerEnterEvent, MouseEnterEvent>(now[i], p, d);
        }

        static List<VisualElement> Chain(VisualElement e)
        {
            var list = new List<VisualElement>();
            for (; e != null; e = e.parent) list.Add(e);
            return list;
        }

        static void Send<TPointer, TMouse>(VisualElement target, Vector2 p, PointerEventData d)
            where TPointer : PointerEventBase<TPointer>, new() where TMouse : MouseEventBase<TMouse>, new()
        {
            using (var e = PointerEventBase<TPointer>.GetPooled(p, Vector2.zero, -1, PressedButtons(), 0, RuntimePanel.Modifiers()))
            {
                e.target = target;
                target.SendEvent(e);
                using (var m = MouseEventBase<TMouse>.GetPooled(e)) { m.target = target; target.SendEvent(m); }
            }
        }
    }
}
