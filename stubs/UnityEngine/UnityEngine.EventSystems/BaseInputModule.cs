// Stand-in for Unity's BaseInputModule (UnityEngine.EventSystems): the input module of an EventSystem; input reaches the UI from the host through ExecuteEvents.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        // True when a UI object under the mouse would take the pointer.
        public virtual bool IsPointerOverGameObject(int pointerId)
        {
            var es = eventSystem;
            return es != null && es.IsPointerOverGameObject(pointerId);
        }
    }
}
