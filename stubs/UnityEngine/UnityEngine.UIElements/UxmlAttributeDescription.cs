// Stand-in for Unity's UxmlAttributeDescription (UnityEngine.UIElements): the name of a UXML attribute and how to read it from a bag.
namespace UnityEngine.UIElements
{
    public abstract class UxmlAttributeDescription
    {
        public string name { get; set; }

        /// <summary>
        /// cc is unused; Unity applies template overrides from it.
        /// </summary>
        protected bool TryGetValueFromBag<T>(IUxmlAttributes bag, CreationContext cc, System.Func<string, T, T> converterFunc, T defaultValue, ref T value)
        {
            if (bag != null && !string.IsNullOrEmpty(name) && bag.TryGetAttributeValue(name, out string s))
            {
                value = converterFunc(s, defaultValue);
                return true;
            }
            value = defaultValue;
            return false;
        }
    }
}
