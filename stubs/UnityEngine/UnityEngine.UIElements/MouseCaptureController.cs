// Stand-in for Unity's MouseCaptureController (UnityEngine.UIElements): remembers which element has captured the mouse.
namespace UnityEngine.UIElements
{
    public static class MouseCaptureController
    {
        static IEventHandler s_Captured;

        internal static IEventHandler captured => s_Captured;

        public static void CaptureMouse(this IEventHandler handler) { s_Captured = handler; }
        public static void ReleaseMouse(this IEventHandler handler) { if (s_Captured == handler) s_Captured = null; }
    }
}
