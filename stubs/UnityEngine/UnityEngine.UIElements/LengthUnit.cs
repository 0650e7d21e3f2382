// Stand-in for Unity's LengthUnit (UnityEngine.UIElements): pixels or percent of the parent.
namespace UnityEngine.UIElements
{
    public enum LengthUnit { Pixel = 0, Percent = 1 }
}
