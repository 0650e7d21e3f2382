// Stand-in for Unity's ISelectHandler (UnityEngine.EventSystems): is told when it becomes the selected object.
namespace UnityEngine.EventSystems
{
    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }
}
