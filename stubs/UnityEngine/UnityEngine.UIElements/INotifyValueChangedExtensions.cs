// Stand-in for Unity's INotifyValueChangedExtensions (UnityEngine.UIElements): registering ChangeEvent<T> callbacks on value elements.
namespace UnityEngine.UIElements
{
    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            var handler = control as CallbackEventHandler;
            if (handler == null) return false;
            handler.RegisterCallback(callback);
            return true;
        }
    }
}
