// Stand-in for Unity's IEventSystemHandler (UnityEngine.EventSystems): marker of components that take EventSystem events.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
}
