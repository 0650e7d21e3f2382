// Stand-in for Unity's GraphicsFormatUtility (UnityEngine.Experimental.Rendering): facts about pixel formats.
namespace UnityEngine.Experimental.Rendering
{
    public static class GraphicsFormatUtility
    {
        public static bool HasAlphaChannel(GraphicsFormat format)
        {
            switch (format)
            {
                case GraphicsFormat.R8G8B8A8_SRGB:
                case GraphicsFormat.R8G8B8A8_UNorm:
                case GraphicsFormat.R16G16B16A16_SFloat:
                case GraphicsFormat.R32G32B32A32_SFloat:
                case GraphicsFormat.B8G8R8A8_SRGB:
                case GraphicsFormat.B8G8R8A8_UNorm:
                    return true;
                default:
                    return false;
            }
        }
    }
}
