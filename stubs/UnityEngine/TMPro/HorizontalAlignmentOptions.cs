// Stand-in for TextMesh Pro's HorizontalAlignmentOptions (TMPro): the horizontal part of a text alignment.
namespace TMPro
{
    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
}
