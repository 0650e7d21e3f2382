// Stand-in for Unity's DownloadHandlerTexture (UnityEngine.Networking): decodes the body into a Texture2D on the main thread when asked.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D decoded;

        public DownloadHandlerTexture() { }

        public DownloadHandlerTexture(bool readable) { }

        public Texture2D texture
        {
            get
            {
                if (decoded == null && data != null)
                {
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(data)) decoded = t;
                }
                return decoded;
            }
        }
    }
}
