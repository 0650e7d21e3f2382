// Stand-in for Unity's INotifyValueChanged<T> (UnityEngine.UIElements): an element with a value that sends ChangeEvent<T> when it changes.
namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }
}
