// Stand-in for Unity's IResolvedStyle (UnityEngine.UIElements): the final style values of an element after its (simple) layout.
namespace UnityEngine.UIElements
{
    public interface IResolvedStyle
    {
        float width { get; }
        float height { get; }
        float left { get; }
        float top { get; }
        DisplayStyle display { get; }
        Background backgroundImage { get; }
        Color unityBackgroundImageTintColor { get; }
    }
}
