// Stand-in for Unity's ScrollView (UnityEngine.UIElements): a viewport over a content container; scrollOffset moves the content and is kept within the content's overflow.
namespace UnityEngine.UIElements
{
    public class ScrollView : VisualElement
    {
        public new class UxmlFactory : UxmlFactory<ScrollView, UxmlTraits> { }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            readonly UxmlEnumAttributeDescription<ScrollViewMode> m_Mode = new UxmlEnumAttributeDescription<ScrollViewMode> { name = "mode", defaultValue = ScrollViewMode.Vertical };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ((ScrollView)ve).mode = m_Mode.GetValueFromBag(bag, cc);
            }
        }

        readonly VisualElement m_Content;

        public ScrollView() : this(ScrollViewMode.Vertical) { }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            AddToClassList("unity-scroll-view");
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            contentViewport.style.flexGrow = 1f;
            hierarchy.Add(contentViewport);
            m_Content = new VisualElement { name = "unity-content-container" };
            contentViewport.hierarchy.Add(m_Content);
            horizontalScroller = new Scroller(0f, 0f, v => m_Content.scrollShift = new Vector2(-v, m_Content.scrollShift.y)) { name = "unity-horizontal-scroller" };
            verticalScroller = new Scroller(0f, 0f, v => m_Content.scrollShift = new Vector2(m_Content.scrollShift.x, -v)) { name = "unity-vertical-scroller" };
            horizontalScroller.highValueSource = () => Mathf.Max(0f, m_Content.layout.width - contentViewport.layout.width);
            verticalScroller.highValueSource = () => Mathf.Max(0f, m_Content.layout.height - contentViewport.layout.height);
            hierarchy.Add(horizontalScroller);
            hierarchy.Add(verticalScroller);
            horizontalScroller.style.display = DisplayStyle.None;
            verticalScroller.style.display = DisplayStyle.None;
            mode = scrollViewMode;
        }

        public ScrollViewMode mode { get; set; }
        public VisualElement contentViewport { get; }
        public override VisualElement contentContainer => m_Content;
        readonly Scroller horizontalScroller;
        public Scroller verticalScroller { get; }

        public Vector2 scrollOffset
        {
            get => new Vector2(horizontalScroller.value, verticalScroller.value);
            set
            {
                horizontalScroller.value = value.x;
                verticalScroller.value = value.y;
            }
        }
    }
}
