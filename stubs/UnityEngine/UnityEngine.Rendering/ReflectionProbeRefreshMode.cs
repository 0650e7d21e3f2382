// Stand-in for Unity's ReflectionProbeRefreshMode (UnityEngine.Rendering).
namespace UnityEngine.Rendering
{
    public enum ReflectionProbeRefreshMode
    {
        OnAwake = 0,
        EveryFrame = 1,
        ViaScripting = 2
    }
}
