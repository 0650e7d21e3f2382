// Stand-in for Unity's MouseCaptureController (UnityEngine.UIElements): remembers which element has captured the mouse.
namespace UnityEngine.UIElements
{
    public static class MouseCaptureController
    {
        static IEventHandler s_Captured;

        public static bool IsMouseCaptured() { return s_Captured != null; }
        public static bool HasMouseCapture(this IEventHandler handler) { return handler != null && s_Captured == handler; }
        public static void CaptureMouse(this IEventHandler handler) { s_Captured = handler; }
        public static void ReleaseMouse(this IEventHandler handler) { if (s_Captured == handler) s_Captured = null; }
        public static void ReleaseMouse() { s_Captured = null; }
    }
}
