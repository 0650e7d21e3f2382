// Stand-in for Unity's ScrollRect (UnityEngine.UI): moves its content inside its viewport; the vertical normalized position reads and sets the content's offset, onValueChanged reports moves.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        // The content's rect in the viewport's space (content is a child of the viewport).
        Rect ContentInView()
        {
            var r = m_Content.rect;
            var lp = m_Content.localPosition;
            return new Rect(r.x + lp.x, r.y + lp.y, r.width, r.height);
        }

        float GetNormalized(int axis)
        {
            if (m_Content == null) return 0f;
            var view = viewRect.rect;
            var c = ContentInView();
            float hidden = axis == 0 ? c.width - view.width : c.height - view.height;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float contentMin = axis == 0 ? c.xMin : c.yMin;
            if (hidden <= 0f) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            if (m_Content == null) return;
            var view = viewRect.rect;
            var c = ContentInView();
            float hidden = axis == 0 ? c.width - view.width : c.height - view.height;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float contentMin = axis == 0 ? c.xMin : c.yMin;
            float delta = (viewMin - value * hidden) - contentMin;
            if (Mathf.Abs(delta) < 0.001f) return;
            var lp = m_Content.localPosition;
            lp[axis] += delta;
            m_Content.localPosition = lp;
            m_OnValueChanged.Invoke(new Vector2(GetNormalized(0), GetNormalized(1)));
        }

        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
    }
}
