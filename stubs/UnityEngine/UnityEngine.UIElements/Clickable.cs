// Stand-in for Unity's Clickable (UnityEngine.UIElements): fires clicked when a matching button is pressed and released on its enabled target (pointer or mouse events).
using System;

namespace UnityEngine.UIElements
{
    public class Clickable : PointerManipulator
    {
        bool m_Active;

        public event Action<EventBase> clickedWithEventInfo;
        public event Action clicked;

        public Clickable(Action handler)
        {
            clicked = handler;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
        }

        public Clickable(Action<EventBase> handler)
        {
            clickedWithEventInfo = handler;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnPointerDown);
            target.RegisterCallback<PointerUpEvent>(OnPointerUp);
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
            target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            m_Active = false;
        }

        void OnPointerDown(PointerDownEvent e) { if (CanStartManipulation((IPointerEvent)e)) Down(e); }
        void OnMouseDown(MouseDownEvent e) { if (CanStartManipulation((IMouseEvent)e)) Down(e); }
        void OnPointerUp(PointerUpEvent e) { Up(e); }
        void OnMouseUp(MouseUpEvent e) { Up(e); }

        void Down(EventBase e)
        {
            if (m_Active || target == null || !target.enabledInHierarchy) return;
            m_Active = true;
            target.CaptureMouse();
            e.StopPropagation();
        }

        void Up(EventBase e)
        {
            if (!m_Active) return;
            m_Active = false;
            target.ReleaseMouse();
            var over = e.target as VisualElement;
            if (over != null && target.Contains(over) && target.enabledInHierarchy) Invoke(e);
            e.StopPropagation();
        }

        protected void Invoke(EventBase evt)
        {
            clicked?.Invoke();
            clickedWithEventInfo?.Invoke(evt);
        }
    }
}
