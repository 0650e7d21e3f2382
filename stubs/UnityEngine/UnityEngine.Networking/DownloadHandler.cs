// Stand-in for Unity's DownloadHandler (UnityEngine.Networking): receives a response body and holds it.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        readonly MemoryStream received = new MemoryStream();

        // The body received so far.
        public byte[] data
        {
            get
            {
                lock (received) return received.ToArray();
            }
        }

        // The body as UTF-8 text; empty when nothing came.
        public string text => Encoding.UTF8.GetString(data);

        // Set when the received body could not be turned into the handler's content.
        public string error { get; protected set; }

        internal void Receive(byte[] buffer, int length)
        {
            lock (received) received.Write(buffer, 0, length);
        }

        // Returns an error text when the body is not usable.
        internal string Complete() => error;

        public virtual void Dispose()
        {
        }
    }
}
