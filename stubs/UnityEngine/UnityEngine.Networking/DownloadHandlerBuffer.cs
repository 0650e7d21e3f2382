// Stand-in for Unity's DownloadHandlerBuffer (UnityEngine.Networking): keeps the body in memory.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
