// Stand-in for Unity's IPointerEnterHandler (UnityEngine.EventSystems): receives the pointer entering.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
