// Stand-in for Unity's StandaloneInputModule (UnityEngine.EventSystems): each frame turns the mouse and keys of Input into uGUI events: enter/exit, down/up/click, drag, selection, update-selected and submit.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : BaseInputModule
    {
        PointerEventData m_Pointer;
        GameObject m_ClickHandler;
        bool m_DragStarted;
        readonly List<RaycastResult> m_Hits = new List<RaycastResult>();

        protected virtual void Update()
        {
            var es = eventSystem;
            if (es == null || EventSystem.current != es) return;
            if (m_Pointer == null) m_Pointer = new PointerEventData(es) { position = Input.mousePosition };

            Vector2 pos = Input.mousePosition;
            m_Pointer.delta = pos - m_Pointer.position;
            m_Pointer.position = pos;
            m_Pointer.button = PointerEventData.InputButton.Left;
            es.RaycastAll(m_Pointer, m_Hits);
            m_Pointer.pointerCurrentRaycast = m_Hits.Count > 0 ? m_Hits[0] : default;
            var over = m_Pointer.pointerCurrentRaycast.gameObject;

            HandleEnterExit(over);

            if (Input.GetMouseButtonDown(0))
            {
                m_Pointer.clickCount = 1;
                if (es.currentSelectedGameObject != null && ExecuteEvents.GetEventHandler<ISelectHandler>(over) != es.currentSelectedGameObject)
                    es.SetSelectedGameObject(null, m_Pointer);
                var pressed = ExecuteEvents.ExecuteHierarchy(over, m_Pointer, ExecuteEvents.pointerDownHandler);
                m_ClickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) ?? pressed;
                m_Pointer.dragging = false;
                m_DragStarted = false;
            }
            else if (Input.GetMouseButton(0) && m_ClickHandler != null)
            {
                var dragTarget = ExecuteEvents.GetEventHandler<IDragHandler>(m_ClickHandler);
                if (dragTarget != null && m_Pointer.delta.sqrMagnitude > 0f)
                {
                    if (!m_DragStarted) { ExecuteEvents.Execute(dragTarget, m_Pointer, ExecuteEvents.beginDragHandler); m_DragStarted = true; m_Pointer.dragging = true; }
                    ExecuteEvents.Execute(dragTarget, m_Pointer, ExecuteEvents.dragHandler);
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                if (m_ClickHandler != null)
                {
                    ExecuteEvents.Execute(m_ClickHandler, m_Pointer, ExecuteEvents.pointerUpHandler);
                    if (!m_DragStarted && ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) == m_ClickHandler)
                        ExecuteEvents.Execute(m_ClickHandler, m_Pointer, ExecuteEvents.pointerClickHandler);
                    if (m_DragStarted) ExecuteEvents.Execute(ExecuteEvents.GetEventHandler<IDragHandler>(m_ClickHandler), m_Pointer, ExecuteEvents.endDragHandler);
                }
                m_ClickHandler = null;
                m_Pointer.dragging = false;
                m_DragStarted = false;
            }

            var selected = es.currentSelectedGameObject;
            if (selected != null)
            {
                var data = new BaseEventData(es);
                ExecuteEvents.Execute(selected, data, ExecuteEvents.updateSelectedHandler);
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                    ExecuteEvents.Execute(selected, data, ExecuteEvents.submitHandler);
            }
        }

        // Exit for the objects the pointer left, enter for the ones it came over (shared parents keep their state).
        void HandleEnterExit(GameObject newOver)
        {
            var old = m_Pointer.pointerEnter;
            if (old == newOver) return;
            var keep = new HashSet<Transform>();
            for (var t = newOver != null ? newOver.transform : null; t != null; t = t.parent) keep.Add(t);
            for (var t = old != null ? old.transform : null; t != null && !keep.Contains(t); t = t.parent)
                ExecuteEvents.Execute(t.gameObject, m_Pointer, ExecuteEvents.pointerExitHandler);
            var had = new HashSet<Transform>();
            for (var t = old != null ? old.transform : null; t != null; t = t.parent) had.Add(t);
            m_Pointer.pointerEnter = newOver;
            for (var t = newOver != null ? newOver.transform : null; t != null && !had.Contains(t); t = t.parent)
                ExecuteEvents.Execute(t.gameObject, m_Pointer, ExecuteEvents.pointerEnterHandler);
        }
    }
}
