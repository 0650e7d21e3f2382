// Stand-in for Unity's PanelEventHandler (UnityEngine.UIElements): the component that stands for a UI Toolkit panel in the EventSystem; it is the selected object while an element of its panel has focus.
using UnityEngine.EventSystems;

namespace UnityEngine.UIElements
{
    public class PanelEventHandler : UIBehaviour
    {
        public IPanel panel { get; internal set; }
    }
}
