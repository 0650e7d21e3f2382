// Stand-in for Unity's Font (UnityEngine): a font asset, known by name; no glyphs are drawn.
namespace UnityEngine
{
    public sealed class Font : Object
    {
    }
}
