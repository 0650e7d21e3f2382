// Stand-in for Unity's ResourceRequest (UnityEngine): the finished result of Resources.LoadAsync.
namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        readonly Object m_Asset;
        internal ResourceRequest(Object asset) : base(true) { m_Asset = asset; }
        public Object asset => m_Asset;
    }
}
