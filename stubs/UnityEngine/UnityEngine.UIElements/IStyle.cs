// Stand-in for Unity's IStyle (UnityEngine.UIElements): the inline style values of an element that the project sets.
namespace UnityEngine.UIElements
{
    public interface IStyle
    {
        StyleBackground backgroundImage { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength maxWidth { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleFloat opacity { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleColor color { get; set; }
        StyleCursor cursor { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength marginBottom { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
    }
}
