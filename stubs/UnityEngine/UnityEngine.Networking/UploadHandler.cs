// Stand-in for Unity's UploadHandler (UnityEngine.Networking): the body a request sends.
using System;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }

        public virtual void Dispose() { }
    }
}
