// Stand-in for Unity's AnimationCullingType (UnityEngine): when Animation may skip updates, held only.
namespace UnityEngine
{
    public enum AnimationCullingType
    {
        AlwaysAnimate,
        BasedOnRenderers,
        BasedOnClipBounds,
        BasedOnUserBounds
    }
}
