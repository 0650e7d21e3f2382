// Stand-in for Unity's UxmlIntAttributeDescription (UnityEngine.UIElements): an integer attribute of a UXML element.
using System.Globalization;

namespace UnityEngine.UIElements
{
    public class UxmlIntAttributeDescription : TypedUxmlAttributeDescription<int>
    {
        public override int GetValueFromBag(IUxmlAttributes bag, CreationContext cc)
        {
            return Read(bag, cc, (s, d) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : d);
        }
    }
}
