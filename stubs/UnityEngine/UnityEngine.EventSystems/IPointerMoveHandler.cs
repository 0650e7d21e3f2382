// Stand-in for Unity's IPointerMoveHandler (UnityEngine.EventSystems): receives each move of the pointer over it (UI Toolkit's panels take it).
namespace UnityEngine.EventSystems
{
    internal interface IPointerMoveHandler : IEventSystemHandler
    {
        void OnPointerMove(PointerEventData eventData);
    }
}
