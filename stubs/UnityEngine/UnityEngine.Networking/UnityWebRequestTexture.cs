// Stand-in for Unity's UnityWebRequestTexture (UnityEngine.Networking): a GET whose body is an image.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            UnityWebRequest request = UnityWebRequest.Get(uri);
            request.downloadHandler = new DownloadHandlerTexture(true);
            return request;
        }
    }
}
