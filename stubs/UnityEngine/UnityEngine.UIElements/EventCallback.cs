// Stand-in for Unity's EventCallback delegates (UnityEngine.UIElements): callbacks registered on UI Toolkit elements.
namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);
}
