// Stand-in for Unity's SpriteMeshType (UnityEngine): sprite mesh kind, held only.
namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }
}
