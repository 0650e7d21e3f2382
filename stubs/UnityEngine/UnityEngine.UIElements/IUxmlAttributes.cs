// Stand-in for Unity's IUxmlAttributes (UnityEngine.UIElements): the attributes of one UXML element.
namespace UnityEngine.UIElements
{
    public interface IUxmlAttributes
    {
        bool TryGetAttributeValue(string attributeName, out string value);
    }
}
