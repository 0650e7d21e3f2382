// Stand-in for Unity's DownloadHandlerTexture (UnityEngine.Networking): decodes the body into a Texture2D on the main thread when asked.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerTexture : DownloadHandler
    {

        public DownloadHandlerTexture() { }

        public DownloadHandlerTexture(bool readable) { }
    }
}
