// Stand-in for Unity's IUxmlFactory (UnityEngine.UIElements): makes the element of one UXML tag.
namespace UnityEngine.UIElements
{
    public interface IUxmlFactory
    {
        string uxmlName { get; }
        string uxmlNamespace { get; }
        string uxmlQualifiedName { get; }
        VisualElement Create(IUxmlAttributes bag, CreationContext cc);
    }
}
