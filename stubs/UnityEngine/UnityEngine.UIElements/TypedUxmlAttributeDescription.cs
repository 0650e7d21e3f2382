// Stand-in for Unity's TypedUxmlAttributeDescription<T> (UnityEngine.UIElements): a UXML attribute of one type with a default value.
namespace UnityEngine.UIElements
{
    public abstract class TypedUxmlAttributeDescription<T> : UxmlAttributeDescription
    {
        public T defaultValue { get; set; }

        public abstract T GetValueFromBag(IUxmlAttributes bag, CreationContext cc);

        protected T Read(IUxmlAttributes bag, CreationContext cc, System.Func<string, T, T> convert)
        {
            T v = default;
            TryGetValueFromBag(bag, cc, convert, defaultValue, ref v);
            return v;
        }
    }
}
