// Stand-in for Unity's IPanel (UnityEngine.UIElements): the root of an element tree with its focus and picking.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IPanel
    {
        FocusController focusController { get; }
        VisualElement PickAll(Vector2 point, List<VisualElement> picked);
    }
}
