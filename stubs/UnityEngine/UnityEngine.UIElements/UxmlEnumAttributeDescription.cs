// Stand-in for Unity's UxmlEnumAttributeDescription<T> (UnityEngine.UIElements): an enum attribute of a UXML element, by name (dashes ignored, any case).
using System;

namespace UnityEngine.UIElements
{
    public class UxmlEnumAttributeDescription<T> : TypedUxmlAttributeDescription<T> where T : struct, IConvertible
    {
        public override T GetValueFromBag(IUxmlAttributes bag, CreationContext cc)
        {
            return Read(bag, cc, (s, d) => Enum.TryParse(s.Replace("-", ""), true, out T v) ? v : d);
        }
    }
}
