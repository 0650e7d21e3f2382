// Stand-in for Unity's RenderTextureReadWrite (UnityEngine).
namespace UnityEngine
{
    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }
}
