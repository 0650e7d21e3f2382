// Stand-in for Unity's IPointerExitHandler (UnityEngine.EventSystems): receives the pointer leaving.
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
