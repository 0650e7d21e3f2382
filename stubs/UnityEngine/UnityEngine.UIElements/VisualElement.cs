// Stand-in for Unity's VisualElement (UnityEngine.UIElements): a node of the UI Toolkit tree with name, classes, inline style, a simple layout, enabled/visible state, panel attachment and event dispatch.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class VisualElement : Focusable, IResolvedStyle, ITransform
    {
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }

        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits
        {
            readonly UxmlStringAttributeDescription m_Name = new UxmlStringAttributeDescription { name = "name" };
            readonly UxmlStringAttributeDescription m_Tooltip = new UxmlStringAttributeDescription { name = "tooltip" };
            readonly UxmlBoolAttributeDescription m_Focusable = new UxmlBoolAttributeDescription { name = "focusable", defaultValue = false };
            readonly UxmlEnumAttributeDescription<PickingMode> m_PickingMode = new UxmlEnumAttributeDescription<PickingMode> { name = "picking-mode", defaultValue = PickingMode.Position };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ve.name = m_Name.GetValueFromBag(bag, cc);
                ve.tooltip = m_Tooltip.GetValueFromBag(bag, cc);
                ve.pickingMode = m_PickingMode.GetValueFromBag(bag, cc);
                string f = null;
                if (bag.TryGetAttributeValue("focusable", out f)) ve.focusable = m_Focusable.GetValueFromBag(bag, cc);
            }
        }

        // The children list of an element, whatever its contentContainer is.
        public struct Hierarchy
        {
            readonly VisualElement m_Owner;
            internal Hierarchy(VisualElement owner) { m_Owner = owner; }

            public int childCount => m_Owner.m_Children.Count;
            public VisualElement this[int key] => m_Owner.m_Children[key];
            public void Add(VisualElement child) { Insert(childCount, child); }
            public void Insert(int index, VisualElement child) { m_Owner.InsertChild(index, child); }
            public void Remove(VisualElement child) { m_Owner.RemoveChild(child); }
        }

        readonly List<VisualElement> m_Children = new List<VisualElement>();
        readonly List<string> m_Classes = new List<string>();
        VisualElement m_Parent;
        IPanel m_Panel;
        bool m_EnabledSelf = true;
        internal Rect m_LastLayout;
        internal Vector2 scrollShift;
        internal bool m_LaidOut;

        public VisualElement()
        {
            style = new InlineStyle(this);
            focusable = false;
        }

        public string name { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; } = PickingMode.Position;
        public IStyle style { get; }
        internal InlineStyle inlineStyle => (InlineStyle)style;
        public IResolvedStyle resolvedStyle => this;

        // ---- hierarchy ----
        public Hierarchy hierarchy => new Hierarchy(this);
        public VisualElement parent => m_Parent;
        public virtual VisualElement contentContainer => this;
        public IPanel panel => m_Panel;
        internal override CallbackEventHandler eventParent => m_Parent;

        public int childCount => contentContainer == this ? m_Children.Count : contentContainer.childCount;

        public IEnumerable<VisualElement> Children()
        {
            return contentContainer == this ? m_Children.ToArray() : contentContainer.Children();
        }

        public void Add(VisualElement child)
        {
            if (child == null) throw new ArgumentException("Cannot add null child");
            if (contentContainer == this) InsertChild(m_Children.Count, child);
            else contentContainer?.Add(child);
        }

        public void Insert(int index, VisualElement element)
        {
            if (element == null) throw new ArgumentException("Cannot insert null element");
            if (contentContainer == this) InsertChild(index, element);
            else contentContainer?.Insert(index, element);
        }

        public void Remove(VisualElement element)
        {
            if (contentContainer == this) RemoveChild(element);
            else contentContainer?.Remove(element);
        }

        public void Clear()
        {
            if (contentContainer == this) { foreach (var c in m_Children.ToArray()) RemoveChild(c); }
            else contentContainer?.Clear();
        }

        public int IndexOf(VisualElement element)
        {
            return contentContainer == this ? m_Children.IndexOf(element) : contentContainer.IndexOf(element);
        }

        public void Sort(Comparison<VisualElement> comp)
        {
            if (contentContainer == this) { m_Children.Sort(comp); InvalidateLayout(); } else contentContainer.Sort(comp);
        }

        public void RemoveFromHierarchy() { m_Parent?.RemoveChild(this); }

        public bool Contains(VisualElement child)
        {
            for (var p = child; p != null; p = p.m_Parent) if (p == this) return true;
            return false;
        }

        public void BringToFront()
        {
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Add(this);
            InvalidateLayout();
        }

        public void SendToBack()
        {
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(0, this);
            InvalidateLayout();
        }

        void InsertChild(int index, VisualElement child)
        {
            if (child == this || child.Contains(this)) throw new ArgumentException("Cannot insert an element into itself or its own child");
            if (child.m_Parent == this)
            {
                int old = m_Children.IndexOf(child);
                m_Children.RemoveAt(old);
                if (old < index) index--;
            }
            else child.RemoveFromHierarchy();
            index = Mathf.Clamp(index, 0, m_Children.Count);
            m_Children.Insert(index, child);
            child.m_Parent = this;
            InvalidateLayout();
            if (child.m_Panel != m_Panel) child.SetPanel(m_Panel);
        }

        void RemoveChild(VisualElement child)
        {
            if (child == null || child.m_Parent != this) throw new ArgumentException("This VisualElement is not my child");
            m_Children.Remove(child);
            child.m_Parent = null;
            InvalidateLayout();
            if (child.m_Panel != null) child.SetPanel(null);
        }

        internal void SetPanel(IPanel p)
        {
            var old = m_Panel;
            if (old == p) return;
            if (old != null)
            {
                using (var e = DetachFromPanelEvent.GetPooled(old, p)) { e.target = this; SendEvent(e); }
                if (old.focusController.focusedElement == this) old.focusController.SwitchFocus(null);
            }
            m_Panel = p;
            m_LaidOut = false;
            InvalidateLayout();
            foreach (var c in m_Children.ToArray()) c.SetPanel(p);
            if (p != null)
                using (var e = AttachToPanelEvent.GetPooled(old, p)) { e.target = this; SendEvent(e); }
        }

        // ---- classes ----
        public void AddToClassList(string className) { if (!string.IsNullOrEmpty(className) && !m_Classes.Contains(className)) m_Classes.Add(className); }
        public void RemoveFromClassList(string className) { m_Classes.Remove(className); }
        public void EnableInClassList(string className, bool enable) { if (enable) AddToClassList(className); else RemoveFromClassList(className); }
        public bool ClassListContains(string cls) { return m_Classes.Contains(cls); }

        // ---- state ----
        public bool enabledSelf => m_EnabledSelf;
        public bool enabledInHierarchy => m_EnabledSelf && (m_Parent == null || m_Parent.enabledInHierarchy);
        public void SetEnabled(bool value)
        {
            m_EnabledSelf = value;
            EnableInClassList("unity-disabled", !value);
        }

        public bool visible
        {
            get => inlineStyle.ResolvedVisibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        public override FocusController focusController => m_Panel?.focusController;

        // ---- drawing (no-op) ----
        public Action<MeshGenerationContext> generateVisualContent { get; set; }
        public void MarkDirtyRepaint() { }

        // ---- transform: the translation moves the element's world rect ----
        Vector3 m_Position = Vector3.zero;
        Quaternion m_Rotation = Quaternion.identity;
        public ITransform transform => this;
        Vector3 ITransform.position { get => m_Position; set => m_Position = value; }
        Quaternion ITransform.rotation { get => m_Rotation; set => m_Rotation = value; }

        // ---- layout: a plain column layout from the inline style values (px and %), no text measuring ----
        // Results are cached until a style or the hierarchy changes (the layout version moves on).
        internal static int s_LayoutVersion;
        internal static void InvalidateLayout() { s_LayoutVersion++; }
        int m_WidthVersion = -1, m_HeightVersion = -1;
        float m_Width, m_Height;
        // Elements whose height is being worked out: a height that depends on itself (auto parent, growing child) counts as zero.
        [ThreadStatic] static HashSet<VisualElement> s_InHeight;
        [ThreadStatic] static int s_CycleHits;

        float containerWidth => m_Parent != null ? m_Parent.LayoutWidth() : (m_Panel is RuntimePanel rp ? rp.size.x : 0f);
        float containerHeight => m_Parent != null ? m_Parent.LayoutHeight() : (m_Panel is RuntimePanel rp ? rp.size.y : 0f);

        static float Resolve(StyleLength l, float container, float fallback)
        {
            if (l.keyword != StyleKeyword.Undefined) return fallback;
            return l.value.unit == LengthUnit.Percent ? container * l.value.value / 100f : l.value.value;
        }

        static bool IsSet(StyleLength l) { return l.keyword == StyleKeyword.Undefined; }
        static bool Percent(StyleLength l) { return l.keyword == StyleKeyword.Undefined && l.value.unit == LengthUnit.Percent; }

        internal bool isDisplayed => inlineStyle.ResolvedDisplay != DisplayStyle.None;
        bool isAbsolute => style.position.keyword == StyleKeyword.Undefined && style.position.value == Position.Absolute;
        bool grows => style.flexGrow.keyword == StyleKeyword.Undefined && style.flexGrow.value > 0f;

        float LayoutWidth()
        {
            if (!isDisplayed) return 0f;
            if (m_WidthVersion == s_LayoutVersion) return m_Width;
            var s = style;
            float cw = containerWidth;
            float w;
            if (IsSet(s.width)) w = Resolve(s.width, cw, 0f);
            else if (m_Parent == null) w = cw;
            else if (isAbsolute)
                w = IsSet(s.left) && IsSet(s.right) ? cw - Resolve(s.left, cw, 0f) - Resolve(s.right, cw, 0f) : 0f;
            else
            {
                var ps = m_Parent.style;
                w = cw - Resolve(ps.paddingLeft, cw, 0f) - Resolve(ps.paddingRight, cw, 0f) - Resolve(s.marginLeft, cw, 0f) - Resolve(s.marginRight, cw, 0f);
            }
            if (IsSet(s.maxWidth)) w = Mathf.Min(w, Resolve(s.maxWidth, cw, w));
            m_Width = Mathf.Max(0f, w);
            m_WidthVersion = s_LayoutVersion;
            return m_Width;
        }

        float LayoutHeight()
        {
            if (!isDisplayed) return 0f;
            if (m_HeightVersion == s_LayoutVersion) return m_Height;
            if (s_InHeight == null) s_InHeight = new HashSet<VisualElement>();
            if (!s_InHeight.Add(this)) { s_CycleHits++; return 0f; }
            int hitsBefore = s_CycleHits;
            float h;
            try { h = ComputeHeight(); }
            finally { s_InHeight.Remove(this); }
            if (s_CycleHits == hitsBefore) { m_Height = h; m_HeightVersion = s_LayoutVersion; }
            return h;
        }

        float ComputeHeight()
        {
            var s = style;
            if (IsSet(s.height)) return Mathf.Max(0f, Percent(s.height) ? Resolve(s.height, containerHeight, 0f) : s.height.value.value);
            if (m_Parent == null) return containerHeight;
            if (isAbsolute)
            {
                if (!IsSet(s.top) || !IsSet(s.bottom)) return ContentHeight();
                float ch = containerHeight;
                return Mathf.Max(0f, ch - Resolve(s.top, ch, 0f) - Resolve(s.bottom, ch, 0f));
            }
            if (grows)
            {
                float used = 0f;
                foreach (var sib in m_Parent.m_Children)
                    if (sib != this && !sib.isAbsolute && sib.isDisplayed && !sib.grows) used += sib.OuterHeight();
                var ps = m_Parent.style;
                float ch = containerHeight;
                return Mathf.Max(0f, ch - used - Resolve(ps.paddingTop, ch, 0f) - Resolve(ps.paddingBottom, ch, 0f) - Resolve(s.marginTop, ch, 0f) - Resolve(s.marginBottom, ch, 0f));
            }
            return ContentHeight();
        }

        float ContentHeight()
        {
            float h = 0f;
            foreach (var ch in m_Children)
                if (!ch.isAbsolute && ch.isDisplayed && !ch.grows) h += ch.OuterHeight();
            var s = style;
            return h + Resolve(s.paddingTop, 0f, 0f) + Resolve(s.paddingBottom, 0f, 0f);
        }

        float OuterHeight()
        {
            var s = style;
            float h = LayoutHeight();
            if (Percent(s.marginTop) || Percent(s.marginBottom))
            {
                float ch = containerHeight;
                return h + Resolve(s.marginTop, ch, 0f) + Resolve(s.marginBottom, ch, 0f);
            }
            return h + Resolve(s.marginTop, 0f, 0f) + Resolve(s.marginBottom, 0f, 0f);
        }

        public Rect layout
        {
            get
            {
                float w = LayoutWidth(), h = LayoutHeight();
                if (m_Parent == null) return new Rect(0f, 0f, w, h);
                var s = style; var ps = m_Parent.style;
                float cw = containerWidth, ch = containerHeight;
                float x, y;
                if (isAbsolute)
                {
                    x = IsSet(s.left) ? Resolve(s.left, cw, 0f) : IsSet(s.right) ? cw - Resolve(s.right, cw, 0f) - w : 0f;
                    y = IsSet(s.top) ? Resolve(s.top, ch, 0f) : IsSet(s.bottom) ? ch - Resolve(s.bottom, ch, 0f) - h : 0f;
                }
                else
                {
                    x = Resolve(ps.paddingLeft, cw, 0f) + Resolve(s.marginLeft, cw, 0f) + Resolve(s.left, cw, 0f);
                    y = Resolve(ps.paddingTop, ch, 0f) + Resolve(s.marginTop, ch, 0f) + Resolve(s.top, ch, 0f);
                    foreach (var sib in m_Parent.m_Children)
                    {
                        if (sib == this) break;
                        if (!sib.isAbsolute && sib.isDisplayed) y += sib.OuterHeight();
                    }
                }
                return new Rect(x, y, w, h);
            }
        }

        public Rect contentRect
        {
            get
            {
                var l = layout; var s = style;
                float pl = Resolve(s.paddingLeft, l.width, 0f), pr = Resolve(s.paddingRight, l.width, 0f);
                float pt = Resolve(s.paddingTop, l.height, 0f), pb = Resolve(s.paddingBottom, l.height, 0f);
                return new Rect(pl, pt, Mathf.Max(0f, l.width - pl - pr), Mathf.Max(0f, l.height - pt - pb));
            }
        }

        public Rect worldBound
        {
            get
            {
                var l = layout;
                Vector2 origin = m_Parent != null ? m_Parent.worldBound.position : Vector2.zero;
                return new Rect(origin + l.position + scrollShift + (Vector2)m_Position, l.size);
            }
        }


        public Vector2 WorldToLocal(Vector2 p) { return p - worldBound.position; }

        // ---- resolved style: inline values with their defaults and the computed layout ----
        float IResolvedStyle.width => layout.width;
        float IResolvedStyle.height => layout.height;
        float IResolvedStyle.left => layout.x;
        float IResolvedStyle.top => layout.y;
        DisplayStyle IResolvedStyle.display => inlineStyle.ResolvedDisplay;
        Background IResolvedStyle.backgroundImage => style.backgroundImage.keyword == StyleKeyword.Undefined ? style.backgroundImage.value : default;
        Color IResolvedStyle.unityBackgroundImageTintColor => style.unityBackgroundImageTintColor.keyword == StyleKeyword.Undefined ? style.unityBackgroundImageTintColor.value : Color.white;
    }
}
