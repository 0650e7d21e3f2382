// Stand-in for Unity's CollisionDetectionMode (UnityEngine): collision setting, held only.
namespace UnityEngine
{
    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }
}
