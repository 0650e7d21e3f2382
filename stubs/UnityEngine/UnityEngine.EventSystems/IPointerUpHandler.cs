// Stand-in for Unity's IPointerUpHandler (UnityEngine.EventSystems): receives a pointer release.
namespace UnityEngine.EventSystems
{
    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
