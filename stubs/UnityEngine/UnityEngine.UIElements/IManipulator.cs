// Stand-in for Unity's IManipulator (UnityEngine.UIElements): an object that handles events on the element it targets.
namespace UnityEngine.UIElements
{
    public interface IManipulator
    {
        VisualElement target { get; set; }
    }
}
