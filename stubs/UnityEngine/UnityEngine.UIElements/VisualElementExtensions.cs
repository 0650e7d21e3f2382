// Stand-in for Unity's VisualElementExtensions (UnityEngine.UIElements): attaching manipulators to elements.
namespace UnityEngine.UIElements
{
    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null) manipulator.target = ele;
        }

        public static void RemoveManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null && manipulator.target == ele) manipulator.target = null;
        }
    }
}
