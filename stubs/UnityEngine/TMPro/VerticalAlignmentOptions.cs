// Stand-in for TextMesh Pro's VerticalAlignmentOptions (TMPro): the vertical part of a text alignment.
namespace TMPro
{
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }
}
