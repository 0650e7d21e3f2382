// Stand-in for Unity's UnityEventCallState (UnityEngine.Events): when a persistent listener is called.
namespace UnityEngine.Events
{
    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }
}
