// Stand-in for Unity's KeyDownEvent (UnityEngine.UIElements): sent when a key is pressed on the focused element.
namespace UnityEngine.UIElements
{
    public class KeyDownEvent : KeyboardEventBase<KeyDownEvent>
    {
    }
}
