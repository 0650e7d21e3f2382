// Stand-in for Unity's Position (UnityEngine.UIElements): relative (in flow) or absolute positioning.
namespace UnityEngine.UIElements
{
    public enum Position { Relative = 0, Absolute = 1 }
}
