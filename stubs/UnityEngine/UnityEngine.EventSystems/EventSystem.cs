// Stand-in for Unity's EventSystem (UnityEngine.EventSystems): the current event system with the selected object and raycasts over the active UI raycasters; each frame its input module sends the input.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected;
        bool m_Selecting;

        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            set
            {
                int i = s_Systems.IndexOf(value);
                if (i > 0) { s_Systems.RemoveAt(i); s_Systems.Insert(0, value); }
                else if (i < 0 && value != null) s_Systems.Insert(0, value);
            }
        }

        public int pixelDragThreshold { get; set; } = 10;
        public bool alreadySelecting => m_Selecting;
        public GameObject currentSelectedGameObject => m_Selected;
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Systems.Contains(this)) s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        // The current event system lets its input module turn this frame's input into events.
        protected virtual void Update()
        {
            if (current != this) return;
            var module = currentInputModule;
            if (module != null && module.IsActive()) module.Process();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_Selecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            m_Selecting = true;
            if (selected != m_Selected)
            {
                if (m_Selected != null) ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                m_Selected = selected;
                if (m_Selected != null) ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            }
            m_Selecting = false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var raycasters = new List<BaseRaycaster>(FindObjectsOfType<BaseRaycaster>());
            raycasters.Sort((a, b) => b.sortOrderPriority.CompareTo(a.sortOrderPriority));
            foreach (var r in raycasters)
                if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
            var order = new List<RaycastResult>(raycastResults);
            raycastResults.Sort((a, b) =>
            {
                if (a.module != b.module)
                {
                    int p = b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
                    if (p != 0) return p;
                    p = b.module.renderOrderPriority.CompareTo(a.module.renderOrderPriority);
                    if (p != 0) return p;
                }
                if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
                if (a.depth != b.depth && a.module != null && b.module != null && a.module.gameObject == b.module.gameObject) return b.depth.CompareTo(a.depth);
                if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
                return order.IndexOf(a).CompareTo(order.IndexOf(b));
            });
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        public bool IsPointerOverGameObject(int pointerId)
        {
            var data = new PointerEventData(this) { pointerId = pointerId, position = Input.mousePosition };
            var hits = new List<RaycastResult>();
            RaycastAll(data, hits);
            return hits.Count > 0;
        }
    }
}
