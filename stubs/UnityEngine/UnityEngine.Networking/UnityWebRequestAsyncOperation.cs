// Stand-in for Unity's UnityWebRequestAsyncOperation (UnityEngine.Networking): done when its request has finished, so a coroutine can yield on it.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest webRequest;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public override bool isDone => webRequest.isDone;
    }
}
