// Stand-in for Unity's UxmlTraits (UnityEngine.UIElements): reads an element's UXML attributes into the element after its factory made it.
namespace UnityEngine.UIElements
{
    public abstract class UxmlTraits
    {
        public virtual void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc) { }
    }
}
