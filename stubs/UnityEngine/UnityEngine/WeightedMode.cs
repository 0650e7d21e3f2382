// Stand-in for Unity's WeightedMode (UnityEngine): which keyframe tangents are weighted.
namespace UnityEngine
{
    public enum WeightedMode
    {
        None,
        In,
        Out,
        Both
    }
}
