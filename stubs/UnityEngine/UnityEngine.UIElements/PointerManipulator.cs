// Stand-in for Unity's PointerManipulator (UnityEngine.UIElements): a mouse manipulator that can also be started by pointer events.
namespace UnityEngine.UIElements
{
    public abstract class PointerManipulator : MouseManipulator
    {
        protected bool CanStartManipulation(IPointerEvent e)
        {
            foreach (var a in activators) if (a.Matches(e.button, e.clickCount, e.modifiers)) return true;
            return false;
        }
    }
}
