// Stand-in for Unity's ISubmitHandler (UnityEngine.EventSystems): receives the submit action.
namespace UnityEngine.EventSystems
{
    public interface ISubmitHandler : IEventSystemHandler
    {
    }
}
