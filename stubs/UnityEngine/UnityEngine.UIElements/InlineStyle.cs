// Stand-in for Unity's inline style (UnityEngine.UIElements, internal InlineStyleAccess): holds the values set through VisualElement.style; unset values carry StyleKeyword.Null; a change invalidates the cached layout.
namespace UnityEngine.UIElements
{
    internal sealed class InlineStyle : IStyle
    {
        readonly VisualElement m_Element;

        public InlineStyle(VisualElement element) { m_Element = element; }

        internal DisplayStyle ResolvedDisplay => display.keyword == StyleKeyword.Undefined ? display.value : DisplayStyle.Flex;
        internal Visibility ResolvedVisibility
        {
            get
            {
                if (visibility.keyword == StyleKeyword.Undefined) return visibility.value;
                var p = m_Element.parent;
                return p != null ? p.inlineStyle.ResolvedVisibility : Visibility.Visible;
            }
        }

        StyleBackground m_backgroundImage = StyleKeyword.Null;
        public StyleBackground backgroundImage { get => m_backgroundImage; set { m_backgroundImage = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_left = StyleKeyword.Null;
        public StyleLength left { get => m_left; set { m_left = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_top = StyleKeyword.Null;
        public StyleLength top { get => m_top; set { m_top = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_right = StyleKeyword.Null;
        public StyleLength right { get => m_right; set { m_right = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_bottom = StyleKeyword.Null;
        public StyleLength bottom { get => m_bottom; set { m_bottom = value; VisualElement.InvalidateLayout(); } }
        StyleEnum<DisplayStyle> m_display = StyleKeyword.Null;
        public StyleEnum<DisplayStyle> display { get => m_display; set { m_display = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_width = StyleKeyword.Null;
        public StyleLength width { get => m_width; set { m_width = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_height = StyleKeyword.Null;
        public StyleLength height { get => m_height; set { m_height = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_maxWidth = StyleKeyword.Null;
        public StyleLength maxWidth { get => m_maxWidth; set { m_maxWidth = value; VisualElement.InvalidateLayout(); } }
        StyleColor m_backgroundColor = StyleKeyword.Null;
        public StyleColor backgroundColor { get => m_backgroundColor; set { m_backgroundColor = value; VisualElement.InvalidateLayout(); } }
        StyleEnum<Position> m_position = StyleKeyword.Null;
        public StyleEnum<Position> position { get => m_position; set { m_position = value; VisualElement.InvalidateLayout(); } }
        StyleFloat m_opacity = StyleKeyword.Null;
        public StyleFloat opacity { get => m_opacity; set { m_opacity = value; VisualElement.InvalidateLayout(); } }
        StyleEnum<Visibility> m_visibility = StyleKeyword.Null;
        public StyleEnum<Visibility> visibility { get => m_visibility; set { m_visibility = value; VisualElement.InvalidateLayout(); } }
        StyleFloat m_flexGrow = StyleKeyword.Null;
        public StyleFloat flexGrow { get => m_flexGrow; set { m_flexGrow = value; VisualElement.InvalidateLayout(); } }
        StyleFloat m_flexShrink = StyleKeyword.Null;
        public StyleFloat flexShrink { get => m_flexShrink; set { m_flexShrink = value; VisualElement.InvalidateLayout(); } }
        StyleColor m_unityBackgroundImageTintColor = StyleKeyword.Null;
        public StyleColor unityBackgroundImageTintColor { get => m_unityBackgroundImageTintColor; set { m_unityBackgroundImageTintColor = value; VisualElement.InvalidateLayout(); } }
        StyleColor m_color = StyleKeyword.Null;
        public StyleColor color { get => m_color; set { m_color = value; VisualElement.InvalidateLayout(); } }
        StyleCursor m_cursor = StyleKeyword.Null;
        public StyleCursor cursor { get => m_cursor; set { m_cursor = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_paddingLeft = StyleKeyword.Null;
        public StyleLength paddingLeft { get => m_paddingLeft; set { m_paddingLeft = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_paddingRight = StyleKeyword.Null;
        public StyleLength paddingRight { get => m_paddingRight; set { m_paddingRight = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_paddingTop = StyleKeyword.Null;
        public StyleLength paddingTop { get => m_paddingTop; set { m_paddingTop = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_paddingBottom = StyleKeyword.Null;
        public StyleLength paddingBottom { get => m_paddingBottom; set { m_paddingBottom = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_marginLeft = StyleKeyword.Null;
        public StyleLength marginLeft { get => m_marginLeft; set { m_marginLeft = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_marginRight = StyleKeyword.Null;
        public StyleLength marginRight { get => m_marginRight; set { m_marginRight = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_marginTop = StyleKeyword.Null;
        public StyleLength marginTop { get => m_marginTop; set { m_marginTop = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_marginBottom = StyleKeyword.Null;
        public StyleLength marginBottom { get => m_marginBottom; set { m_marginBottom = value; VisualElement.InvalidateLayout(); } }
        StyleFloat m_borderTopWidth = StyleKeyword.Null;
        public StyleFloat borderTopWidth { get => m_borderTopWidth; set { m_borderTopWidth = value; VisualElement.InvalidateLayout(); } }
        StyleFloat m_borderBottomWidth = StyleKeyword.Null;
        public StyleFloat borderBottomWidth { get => m_borderBottomWidth; set { m_borderBottomWidth = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_borderTopLeftRadius = StyleKeyword.Null;
        public StyleLength borderTopLeftRadius { get => m_borderTopLeftRadius; set { m_borderTopLeftRadius = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_borderTopRightRadius = StyleKeyword.Null;
        public StyleLength borderTopRightRadius { get => m_borderTopRightRadius; set { m_borderTopRightRadius = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_borderBottomLeftRadius = StyleKeyword.Null;
        public StyleLength borderBottomLeftRadius { get => m_borderBottomLeftRadius; set { m_borderBottomLeftRadius = value; VisualElement.InvalidateLayout(); } }
        StyleLength m_borderBottomRightRadius = StyleKeyword.Null;
        public StyleLength borderBottomRightRadius { get => m_borderBottomRightRadius; set { m_borderBottomRightRadius = value; VisualElement.InvalidateLayout(); } }
    }
}
