// Stand-in for Unity's BindableElement (UnityEngine.UIElements): base of elements that can be bound to data (no binding here).
namespace UnityEngine.UIElements
{
    public class BindableElement : VisualElement
    {
        public new class UxmlFactory : UxmlFactory<BindableElement, UxmlTraits> { }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            readonly UxmlStringAttributeDescription m_PropertyPath = new UxmlStringAttributeDescription { name = "binding-path" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ((BindableElement)ve).bindingPath = m_PropertyPath.GetValueFromBag(bag, cc);
            }
        }

        public string bindingPath { get; set; }
    }
}
