// Stand-in for Unity's StandaloneInputModule (UnityEngine.EventSystems): each frame sends the selected object its update (typing
// into input fields) and turns the mouse into pointer events over what the EventSystem's raycast finds first: enter/exit, move,
// down/up/click (press and release on the same object), begin drag/drag/end drag past the drag threshold; a press outside
// the selected object deselects it.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : BaseInputModule
    {
        class ButtonState
        {
            public PointerEventData data;
            public GameObject press, drag;
            public Vector2 pressPosition;
            public bool eligibleForClick;
            public float clickTime;
        }

        readonly ButtonState[] m_Buttons = new ButtonState[3];
        readonly List<GameObject> m_Hovered = new List<GameObject>();
        GameObject m_Enter;

        public override void Process()
        {
            var es = eventSystem;
            if (es == null) return;
            if (es.currentSelectedGameObject != null)
                ExecuteEvents.Execute(es.currentSelectedGameObject, new BaseEventData(es), ExecuteEvents.updateSelectedHandler);

            Vector2 position = Input.mousePosition;
            var hits = new List<RaycastResult>();
            es.RaycastAll(new PointerEventData(es) { pointerId = -1, position = position }, hits);
            var hit = hits.Count > 0 ? hits[0] : default;
            for (int b = 0; b < m_Buttons.Length; b++)
            {
                var s = m_Buttons[b] ?? (m_Buttons[b] = new ButtonState { data = new PointerEventData(es) { pointerId = -1 - b, button = (PointerEventData.InputButton)b, position = position } });
                s.data.delta = position - s.data.position;
                s.data.position = position;
                s.data.pointerCurrentRaycast = hit;
                ProcessPress(es, s, hit.gameObject, Input.GetMouseButtonDown(b), Input.GetMouseButtonUp(b));
                if (b == 0) ProcessMove(s.data, hit.gameObject);
                ProcessDrag(es, s);
            }
        }

        void ProcessPress(EventSystem es, ButtonState s, GameObject over, bool pressed, bool released)
        {
            var d = s.data;
            if (pressed)
            {
                d.dragging = false;
                s.eligibleForClick = true;
                s.pressPosition = d.position;
                if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, d);
                var pressedGo = ExecuteEvents.ExecuteHierarchy(over, d, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                float time = Time.realtimeSinceStartup;
                d.clickCount = pressedGo == s.press && time - s.clickTime < 0.3f ? d.clickCount + 1 : 1;
                s.clickTime = time;
                s.press = pressedGo;
                s.drag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            }
            if (!released) return;
            if (s.press != null) ExecuteEvents.Execute(s.press, d, ExecuteEvents.pointerUpHandler);
            if (s.press != null && s.eligibleForClick && s.press == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
                ExecuteEvents.Execute(s.press, d, ExecuteEvents.pointerClickHandler);
            if (s.drag != null && d.dragging) ExecuteEvents.Execute(s.drag, d, ExecuteEvents.endDragHandler);
            s.eligibleForClick = false;
            s.press = null;
            s.drag = null;
            d.dragging = false;
        }

        // Exit from the objects the pointer left and enter into the ones it is over now (up to their common parent); a move goes to every hovered object.
        void ProcessMove(PointerEventData d, GameObject over)
        {
            if (over != m_Enter)
            {
                var common = CommonRoot(m_Enter, over);
                for (int i = m_Hovered.Count - 1; i >= 0; i--)
                {
                    var go = m_Hovered[i];
                    if (go == null || common == null || !IsAbove(go, common))
                    {
                        m_Hovered.RemoveAt(i);
                        if (go != null) ExecuteEvents.Execute(go, d, ExecuteEvents.pointerExitHandler);
                    }
                }
                m_Enter = over;
                var entering = new List<GameObject>();
                for (var t = over != null ? over.transform : null; t != null && t.gameObject != common; t = t.parent) entering.Add(t.gameObject);
                for (int i = entering.Count - 1; i >= 0; i--)
                {
                    m_Hovered.Add(entering[i]);
                    ExecuteEvents.Execute(entering[i], d, ExecuteEvents.pointerEnterHandler);
                }
            }
            if (d.delta != Vector2.zero)
                foreach (var go in m_Hovered.ToArray()) ExecuteEvents.Execute(go, d, ExecuteEvents.pointerMoveHandler);
        }

        // go is common itself or one of its parents: it stays hovered.
        static bool IsAbove(GameObject go, GameObject common) => common.transform.IsChildOf(go.transform);

        static GameObject CommonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null) return null;
            for (var t = a.transform; t != null; t = t.parent)
                if (b.transform.IsChildOf(t)) return t.gameObject;
            return null;
        }

        void ProcessDrag(EventSystem es, ButtonState s)
        {
            var d = s.data;
            if (s.drag == null || d.delta == Vector2.zero) return;
            if (!d.dragging && (s.pressPosition - d.position).sqrMagnitude >= es.pixelDragThreshold * es.pixelDragThreshold)
            {
                ExecuteEvents.Execute(s.drag, d, ExecuteEvents.beginDragHandler);
                d.dragging = true;
            }
            if (!d.dragging) return;
            if (s.press != s.drag)
            {
                if (s.press != null) ExecuteEvents.Execute(s.press, d, ExecuteEvents.pointerUpHandler);
                s.eligibleForClick = false;
                s.press = null;
            }
            ExecuteEvents.Execute(s.drag, d, ExecuteEvents.dragHandler);
        }
    }
}
