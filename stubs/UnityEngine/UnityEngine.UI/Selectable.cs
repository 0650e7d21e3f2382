// Stand-in for Unity's Selectable (UnityEngine.UI): a UI control that can be interactable, hovered, pressed and selected; its target graphic takes the state's colour.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        bool m_PointerInside, m_PointerDown, m_HasSelection;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                UpdateVisual();
            }
        }

        public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; UpdateVisual(); } }
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; UpdateVisual(); } }

        // Interactable when it and every CanvasGroup above it (up to one that ignores its parents) allow it.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            var groups = new List<CanvasGroup>();
            for (var t = transform; t != null; t = t.parent)
            {
                t.GetComponents(groups);
                foreach (var g in groups)
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            }
            return true;
        }


        SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (m_PointerDown && m_PointerInside) return SelectionState.Pressed;
                if (m_PointerInside) return SelectionState.Highlighted;
                if (m_HasSelection) return SelectionState.Selected;
                return SelectionState.Normal;
            }
        }

        void UpdateVisual()
        {
            if (gameObject == null) return;
            DoStateTransition(currentSelectionState, false);
        }

        // Tints the target graphic with the state's colour.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (m_TargetGraphic == null) return;
            Color c;
            switch (state)
            {
                case SelectionState.Disabled: c = m_Colors.disabledColor; break;
                case SelectionState.Pressed: c = m_Colors.pressedColor; break;
                case SelectionState.Highlighted: c = m_Colors.highlightedColor; break;
                case SelectionState.Selected: c = m_Colors.selectedColor; break;
                default: c = m_Colors.normalColor; break;
            }
            m_TargetGraphic.canvasRenderer.SetColor(c * m_Colors.colorMultiplier);
        }

        // The nearest active, interactable Selectable below this one on screen.
        public Selectable FindSelectableOnDown()
        {
            var rt = transform as RectTransform;
            Vector3 dir = transform.rotation * Vector3.down;
            Vector3 from = rt != null ? transform.TransformPoint(rt.rect.center) : transform.position;
            float best = float.NegativeInfinity;
            Selectable found = null;
            foreach (var sel in FindObjectsOfType<Selectable>())
            {
                if (sel == this || !sel.IsInteractable()) continue;
                var srt = sel.transform as RectTransform;
                Vector3 to = srt != null ? sel.transform.TransformPoint(srt.rect.center) : sel.transform.position;
                Vector3 v = to - from;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0f) continue;
                float score = dot / v.sqrMagnitude;
                if (score > best) { best = score; found = sel; }
            }
            return found;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable()) Select();
            m_PointerDown = true;
            UpdateVisual();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_PointerDown = false;
            UpdateVisual();
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { m_PointerInside = true; UpdateVisual(); }
        public virtual void OnPointerExit(PointerEventData eventData) { m_PointerInside = false; UpdateVisual(); }
        public virtual void OnSelect(BaseEventData eventData) { m_HasSelection = true; UpdateVisual(); }
        public virtual void OnDeselect(BaseEventData eventData) { m_HasSelection = false; UpdateVisual(); }
    }
}
