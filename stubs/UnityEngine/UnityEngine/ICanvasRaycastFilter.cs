// Stand-in for Unity's ICanvasRaycastFilter (UnityEngine): a component that can refuse UI raycasts at some screen points.
namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
