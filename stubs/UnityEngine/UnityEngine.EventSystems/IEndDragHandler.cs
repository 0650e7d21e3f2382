// Stand-in for Unity's IEndDragHandler (UnityEngine.EventSystems): receives the end of a drag.
namespace UnityEngine.EventSystems
{
    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
