// Stand-in for Unity's BaseEventData (UnityEngine.EventSystems): event data tied to an EventSystem and its selected object.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Exposes no selectedObject, unlike Unity's BaseEventData.
    /// </summary>
    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }
}
