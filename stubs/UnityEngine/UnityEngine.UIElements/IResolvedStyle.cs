// Stand-in for Unity's IResolvedStyle (UnityEngine.UIElements): the final style values of an element after its (simple) layout.
namespace UnityEngine.UIElements
{
    public interface IResolvedStyle
    {
        float width { get; }
        float height { get; }
        float left { get; }
        float top { get; }
        float right { get; }
        float bottom { get; }
        DisplayStyle display { get; }
        Visibility visibility { get; }
        float opacity { get; }
        Color color { get; }
        Color backgroundColor { get; }
        Background backgroundImage { get; }
        Color unityBackgroundImageTintColor { get; }
    }
}
