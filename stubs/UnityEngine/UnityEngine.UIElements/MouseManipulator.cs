// Stand-in for Unity's MouseManipulator (UnityEngine.UIElements): a manipulator started by the buttons and modifiers of its activators.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class MouseManipulator : Manipulator
    {
        public List<ManipulatorActivationFilter> activators { get; private set; } = new List<ManipulatorActivationFilter>();

        protected bool CanStartManipulation(IMouseEvent e)
        {
            foreach (var a in activators) if (a.Matches(e.button, e.clickCount, e.modifiers)) return true;
            return false;
        }
    }
}
