// Stand-in for Unity's runtime panel (UnityEngine.UIElements, internal RuntimePanel): the screen-sized root of the elements of the UIDocuments sharing one PanelSettings; picks elements and sends GeometryChangedEvent once a frame.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    internal sealed class RuntimePanel : IPanel
    {
        readonly PanelSettings m_Settings;
        readonly VisualElement m_Root;
        int m_LastFrame = -1;

        public RuntimePanel(PanelSettings settings)
        {
            m_Settings = settings;
            focusController = new FocusController { panel = this };
            m_Root = new VisualElement { name = (settings != null ? settings.name : "Panel") + "-container", pickingMode = PickingMode.Ignore };
            m_Root.SetPanel(this);
        }

        PanelEventHandler m_Handler;

        public VisualElement visualTree => m_Root;

        // While an element of this panel has focus, the panel's handler object is the EventSystem's selection.
        internal void OnFocusChanged(Focusable focused)
        {
            var es = EventSystems.EventSystem.current;
            if (es == null) return;
            if (focused != null)
            {
                if (m_Handler == null)
                {
                    var go = new GameObject((m_Settings != null ? m_Settings.name : "Panel") + " (PanelEventHandler)");
                    m_Handler = go.AddComponent<PanelEventHandler>();
                    m_Handler.panel = this;
                }
                if (es.currentSelectedGameObject != m_Handler.gameObject) es.SetSelectedGameObject(m_Handler.gameObject);
            }
            else if (m_Handler != null && es.currentSelectedGameObject == m_Handler.gameObject) es.SetSelectedGameObject(null);
        }
        public FocusController focusController { get; }

        public Vector2 size
        {
            get
            {
                float scale = m_Settings != null && m_Settings.scale > 0f ? m_Settings.scale : 1f;
                return new Vector2(Screen.width / scale, Screen.height / scale);
            }
        }

        public VisualElement Pick(Vector2 point)
        {
            return PickAll(point, null);
        }

        public VisualElement PickAll(Vector2 point, List<VisualElement> picked)
        {
            picked?.Clear();
            var hits = new List<VisualElement>();
            Collect(m_Root, point, hits);
            hits.Reverse();
            picked?.AddRange(hits);
            return hits.Count > 0 ? hits[0] : null;
        }

        static void Collect(VisualElement e, Vector2 point, List<VisualElement> hits)
        {
            if (!e.isDisplayed) return;
            if (e.pickingMode == PickingMode.Position && e.visible && e.worldBound.Contains(point)) hits.Add(e);
            var h = e.hierarchy;
            for (int i = 0; i < h.childCount; i++) Collect(h[i], point, hits);
        }

        // Once a frame: every element whose layout rect is new or changed gets a GeometryChangedEvent.
        public void Update()
        {
            if (Time.frameCount == m_LastFrame) return;
            m_LastFrame = Time.frameCount;
            var changed = new List<VisualElement>();
            Walk(m_Root, changed);
            foreach (var e in changed)
            {
                if (e.panel != this) continue;
                var r = e.layout;
                var old = e.m_LastLayout;
                e.m_LastLayout = r;
                e.m_LaidOut = true;
                using (var evt = GeometryChangedEvent.GetPooled(old, r)) { evt.target = e; e.SendEvent(evt); }
            }
        }

        static void Walk(VisualElement e, List<VisualElement> changed)
        {
            if (!e.m_LaidOut || e.layout != e.m_LastLayout) changed.Add(e);
            var h = e.hierarchy;
            for (int i = 0; i < h.childCount; i++) Walk(h[i], changed);
        }
    }
}
