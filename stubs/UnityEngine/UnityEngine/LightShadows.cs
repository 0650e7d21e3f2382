// Stand-in for Unity's LightShadows (UnityEngine).
namespace UnityEngine
{
    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }
}
