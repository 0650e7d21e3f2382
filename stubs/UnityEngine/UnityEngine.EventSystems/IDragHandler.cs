// Stand-in for Unity's IDragHandler (UnityEngine.EventSystems): receives each drag step.
namespace UnityEngine.EventSystems
{
    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
