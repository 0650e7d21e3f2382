// Stand-in for Unity's RigidbodyInterpolation (UnityEngine): interpolation setting, held only.
namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }
}
