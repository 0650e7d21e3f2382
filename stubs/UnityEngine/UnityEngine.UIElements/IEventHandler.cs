// Stand-in for Unity's IEventHandler (UnityEngine.UIElements): something events can be sent to.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// This stub declares no members; Unity's IEventHandler declares SendEvent, HandleEvent and
    /// handler queries.
    /// </summary>
    public interface IEventHandler
    {
    }
}
