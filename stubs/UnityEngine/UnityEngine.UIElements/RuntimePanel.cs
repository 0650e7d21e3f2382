// Stand-in for Unity's runtime panel (UnityEngine.UIElements, internal RuntimePanel): the screen-sized root of the elements of the UIDocuments sharing one PanelSettings; picks elements; stands in the EventSystem with its raycaster and pointer handler; once a frame sends the keyboard to the focused element and GeometryChangedEvent to changed elements.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    internal sealed class RuntimePanel : IPanel
    {
        readonly PanelSettings m_Settings;
        readonly VisualElement m_Root;
        int m_LastFrame = -1;
        Vector2 m_LastSize;

        public RuntimePanel(PanelSettings settings)
        {
            m_Settings = settings;
            focusController = new FocusController { panel = this };
            m_Root = new VisualElement { name = (settings != null ? settings.name : "Panel") + "-container", pickingMode = PickingMode.Ignore };
            m_Root.SetPanel(this);
        }

        PanelEventHandler m_Handler;

        public VisualElement visualTree => m_Root;

        // While there is an EventSystem, the panel stands in it as an object with its raycaster (what the pointer is over) and its
        // event handler (the pointer's events become the panel's).
        void EnsureHandler()
        {
            if (m_Handler != null || EventSystems.EventSystem.current == null) return;
            var go = new GameObject((m_Settings != null ? m_Settings.name : "Panel") + " (PanelEventHandler)");
            m_Handler = go.AddComponent<PanelEventHandler>();
            m_Handler.panel = this;
            go.AddComponent<PanelRaycaster>().panel = this;
        }

        // While an element of this panel has focus, the panel's handler object is the EventSystem's selection.
        internal void OnFocusChanged(Focusable focused)
        {
            var es = EventSystems.EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            if (focused != null)
            {
                EnsureHandler();
                if (es.currentSelectedGameObject != m_Handler.gameObject) es.SetSelectedGameObject(m_Handler.gameObject);
            }
            else if (m_Handler != null && es.currentSelectedGameObject == m_Handler.gameObject) es.SetSelectedGameObject(null);
        }

        // A screen point (origin bottom left) in the panel's coordinates (origin top left, scaled).
        internal Vector2 ScreenToPanel(Vector2 screen)
        {
            float scale = m_Settings != null && m_Settings.scale > 0f ? m_Settings.scale : 1f;
            return new Vector2(screen.x, Screen.height - screen.y) / scale;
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
            EnsureHandler();
            SendKeyboard();
            var sz = size;
            if (sz != m_LastSize) { m_LastSize = sz; VisualElement.InvalidateLayout(); }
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

        static readonly KeyCode[] s_Keys = new HashSet<KeyCode>((KeyCode[])System.Enum.GetValues(typeof(KeyCode))).ToArray();

        // Characters typed and then keys pressed this frame go to the focused element as KeyDownEvents (text typed before Enter is in the field when Enter comes).
        void SendKeyboard()
        {
            var focused = focusController.focusedElement as VisualElement;
            if (focused == null || focused.panel != this) return;
            var mods = Modifiers();
            foreach (char c in Input.inputString)
                using (var e = KeyDownEvent.GetPooled(c, KeyCode.None, mods)) { e.target = focused; focused.SendEvent(e); }
            foreach (var k in s_Keys)
            {
                if (k == KeyCode.None || k >= KeyCode.Mouse0 || !Input.GetKeyDown(k)) continue;
                using (var e = KeyDownEvent.GetPooled('\0', k, mods)) { e.target = focused; focused.SendEvent(e); }
            }
        }

        internal static EventModifiers Modifiers()
        {
            var mods = EventModifiers.None;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) mods |= EventModifiers.Shift;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) mods |= EventModifiers.Control;
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) mods |= EventModifiers.Alt;
            return mods;
        }

        static void Walk(VisualElement e, List<VisualElement> changed)
        {
            if (!e.m_LaidOut || e.layout != e.m_LastLayout) changed.Add(e);
            var h = e.hierarchy;
            for (int i = 0; i < h.childCount; i++) Walk(h[i], changed);
        }
    }
}
