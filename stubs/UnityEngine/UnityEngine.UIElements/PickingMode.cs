// Stand-in for Unity's PickingMode (UnityEngine.UIElements): whether an element can be picked by the pointer.
namespace UnityEngine.UIElements
{
    public enum PickingMode { Position = 0, Ignore = 1 }
}
