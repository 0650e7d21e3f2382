// Stand-in for Unity's IUpdateSelectedHandler (UnityEngine.EventSystems): is updated while selected.
namespace UnityEngine.EventSystems
{
    public interface IUpdateSelectedHandler : IEventSystemHandler
    {
        void OnUpdateSelected(BaseEventData eventData);
    }
}
