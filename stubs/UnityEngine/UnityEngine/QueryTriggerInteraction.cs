// Stand-in for Unity's QueryTriggerInteraction (UnityEngine): whether physics queries hit trigger colliders.
namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }
}
