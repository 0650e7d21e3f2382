// Stand-in for Unity's IDeselectHandler (UnityEngine.EventSystems): is told when it stops being the selected object.
namespace UnityEngine.EventSystems
{
    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}
