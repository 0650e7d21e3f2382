// Stand-in for Unity's FilterMode (UnityEngine): texture filtering setting.
namespace UnityEngine
{
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }
}
