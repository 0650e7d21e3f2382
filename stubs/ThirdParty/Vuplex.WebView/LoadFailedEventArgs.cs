// Stand-in for Vuplex 3D WebView's load-failure event data: the URL that failed and why.
using System;

namespace Vuplex.WebView
{
    public class LoadFailedEventArgs : EventArgs
    {
        public LoadFailedEventArgs(string url, string nativeErrorCode)
        {
            Url = url;
            NativeErrorCode = nativeErrorCode;
        }

        public string Url { get; }

        public string NativeErrorCode { get; }

        public override string ToString() => "Load failed for " + Url + ": " + NativeErrorCode;
    }
}
