// Stand-in for Unity's UxmlStringAttributeDescription (UnityEngine.UIElements): a text attribute of a UXML element.
namespace UnityEngine.UIElements
{
    public class UxmlStringAttributeDescription : TypedUxmlAttributeDescription<string>
    {
        public override string GetValueFromBag(IUxmlAttributes bag, CreationContext cc)
        {
            return Read(bag, cc, (s, d) => s);
        }
    }
}
