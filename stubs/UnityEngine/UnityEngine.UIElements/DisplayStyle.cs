// Stand-in for Unity's DisplayStyle (UnityEngine.UIElements): whether an element takes part in layout and is drawn.
namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex = 0, None = 1 }
}
