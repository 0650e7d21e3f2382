// Stand-in for Unity's TemplateContainer (UnityEngine.UIElements): the element that holds one instance of a UXML tree.
namespace UnityEngine.UIElements
{
    public class TemplateContainer : BindableElement
    {
        public new class UxmlFactory : UxmlFactory<TemplateContainer, UxmlTraits> { }
        public new class UxmlTraits : BindableElement.UxmlTraits { }

        public TemplateContainer() : this(null) { }
        public TemplateContainer(string templateId) { this.templateId = templateId; }

        public string templateId { get; private set; }
    }
}
