// Stand-in for Unity's UxmlBoolAttributeDescription (UnityEngine.UIElements): a true/false attribute of a UXML element.
namespace UnityEngine.UIElements
{
    public class UxmlBoolAttributeDescription : TypedUxmlAttributeDescription<bool>
    {
        public override bool GetValueFromBag(IUxmlAttributes bag, CreationContext cc)
        {
            return Read(bag, cc, (s, d) => bool.TryParse(s, out var v) ? v : d);
        }
    }
}
