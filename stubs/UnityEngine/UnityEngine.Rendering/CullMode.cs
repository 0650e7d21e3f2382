// Stand-in for Unity's CullMode (UnityEngine.Rendering).
namespace UnityEngine.Rendering
{
    public enum CullMode
    {
        Off = 0,
        Front = 1,
        Back = 2
    }
}
