// Stand-in for Unity's Clickable (UnityEngine.UIElements): fires clicked when a matching button is pressed on its enabled target and released over it (pointer or mouse events), or on a ClickEvent sent on its own;
// as in UI Toolkit, the clickable that takes the press stops it for the others on the same element.
using System;

namespace UnityEngine.UIElements
{
    public class Clickable : PointerManipulator
    {
        bool m_Active;

        public event Action clicked;

        public Clickable(Action handler)
        {
            clicked = handler;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnPointerDown);
            target.RegisterCallback<PointerUpEvent>(OnPointerUp);
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
            target.RegisterCallback<ClickEvent>(OnClick);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
            target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            target.UnregisterCallback<ClickEvent>(OnClick);
            m_Active = false;
        }

        void OnPointerDown(PointerDownEvent e) { if (CanStartManipulation((IPointerEvent)e)) Down(e); }
        void OnMouseDown(MouseDownEvent e) { if (CanStartManipulation((IMouseEvent)e)) Down(e); }
        void OnPointerUp(PointerUpEvent e) { Up(e); }
        void OnMouseUp(MouseUpEvent e) { Up(e); }

        // A click that came without its pointer down and up (sent by the host) is taken as a whole click.
        void OnClick(ClickEvent e)
        {
            if (e.followsPointerUp || m_Active || target == null || !target.enabledInHierarchy) return;
            bool matches = false;
            foreach (var a in activators) if (a.Matches(e.button < 0 ? 0 : e.button, e.clickCount, e.modifiers)) matches = true;
            if (!matches) return;
            clicked?.Invoke();
            e.StopImmediatePropagation();
        }

        void Down(EventBase e)
        {
            if (target == null || !target.enabledInHierarchy) return;
            if (!m_Active) { m_Active = true; target.CaptureMouse(); }
            e.StopImmediatePropagation();
        }

        void Up(EventBase e)
        {
            if (!m_Active) return;
            m_Active = false;
            target.ReleaseMouse();
            var over = e.target as VisualElement;
            bool inside = e is IPointerEvent p ? target.worldBound.Contains((Vector2)p.position) : over != null && target.Contains(over);
            if (inside && target.enabledInHierarchy) clicked?.Invoke();
            e.StopPropagation();
        }
    }
}
