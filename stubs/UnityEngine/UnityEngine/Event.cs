// Stand-in for Unity's Event (IMGUI, UnityEngine): the current GUI event, following the host's mouse (GUI space: y down).
namespace UnityEngine
{
    public sealed class Event
    {
        public static Event current => new Event { mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) };

        public Vector2 mousePosition { get; set; }
    }
}
