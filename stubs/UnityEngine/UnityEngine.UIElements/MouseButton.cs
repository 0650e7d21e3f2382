// Stand-in for Unity's MouseButton (UnityEngine.UIElements): mouse button numbers.
namespace UnityEngine.UIElements
{
    public enum MouseButton { LeftMouse = 0, RightMouse = 1, MiddleMouse = 2 }
}
