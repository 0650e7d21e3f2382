// Stand-in for Unity's TextureWrapMode (UnityEngine): how texture coordinates outside 0..1 are sampled.
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }
}
