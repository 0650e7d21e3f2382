// Stand-in for Unity's BaseInputModule (UnityEngine.EventSystems): the input module of an EventSystem; turns the frame's input into UI events through ExecuteEvents.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        // Once a frame, from the EventSystem's Update: turns this frame's input into events.
        public abstract void Process();

        // True when a UI object under the mouse would take the pointer.
        public virtual bool IsPointerOverGameObject(int pointerId)
        {
            var es = eventSystem;
            return es != null && es.IsPointerOverGameObject(pointerId);
        }
    }
}
