// Stand-in for Unity's PropagationPhase (UnityEngine.UIElements): the stage an event is in while dispatched.
namespace UnityEngine.UIElements
{
    public enum PropagationPhase { None = 0, TrickleDown = 1, AtTarget = 2, DefaultActionAtTarget = 5, BubbleUp = 3, DefaultAction = 4 }
}
