// Stand-in for Unity's UxmlFloatAttributeDescription (UnityEngine.UIElements): a number attribute of a UXML element.
using System.Globalization;

namespace UnityEngine.UIElements
{
    public class UxmlFloatAttributeDescription : TypedUxmlAttributeDescription<float>
    {
        public override float GetValueFromBag(IUxmlAttributes bag, CreationContext cc)
        {
            return Read(bag, cc, (s, d) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : d);
        }
    }
}
