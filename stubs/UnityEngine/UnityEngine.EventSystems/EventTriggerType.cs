// Stand-in for Unity's EventTriggerType (UnityEngine.EventSystems): the pointer events an EventTrigger entry answers.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Only Unity's first four values; PointerClick and later are absent.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
    }
}
