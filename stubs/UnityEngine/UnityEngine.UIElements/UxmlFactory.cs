// Stand-in for Unity's UxmlFactory<TCreatedType, TTraits> (UnityEngine.UIElements): creates the element of its type for a UXML tag named after that type, then lets the traits read the attributes.
namespace UnityEngine.UIElements
{
    public class UxmlFactory<TCreatedType, TTraits> : IUxmlFactory where TCreatedType : VisualElement, new() where TTraits : UxmlTraits, new()
    {
        protected TTraits m_Traits = new TTraits();

        public virtual string uxmlName => typeof(TCreatedType).Name;
        public virtual string uxmlNamespace => typeof(TCreatedType).Namespace ?? string.Empty;
        public virtual string uxmlQualifiedName => string.IsNullOrEmpty(uxmlNamespace) ? uxmlName : uxmlNamespace + "." + uxmlName;

        public virtual VisualElement Create(IUxmlAttributes bag, CreationContext cc)
        {
            TCreatedType ve = new TCreatedType();
            m_Traits.Init(ve, bag, cc);
            return ve;
        }
    }
}
