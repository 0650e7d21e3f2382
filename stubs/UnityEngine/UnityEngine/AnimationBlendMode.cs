// Stand-in for Unity's AnimationBlendMode (UnityEngine): blend or add an animation state.
namespace UnityEngine
{
    public enum AnimationBlendMode
    {
        Blend,
        Additive
    }
}
