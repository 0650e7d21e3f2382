// Stand-in for Unity's IBeginDragHandler (UnityEngine.EventSystems): receives the start of a drag.
namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
