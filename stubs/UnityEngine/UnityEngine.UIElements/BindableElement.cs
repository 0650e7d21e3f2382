// Stand-in for Unity's BindableElement (UnityEngine.UIElements): base of elements that can be bound to data (no binding here).
namespace UnityEngine.UIElements
{
    public class BindableElement : VisualElement
    {
        public new class UxmlFactory : UxmlFactory<BindableElement, UxmlTraits> { }
        public new class UxmlTraits : VisualElement.UxmlTraits { }
    }
}
