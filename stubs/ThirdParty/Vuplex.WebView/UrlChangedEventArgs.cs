// Stand-in for Vuplex 3D WebView's UrlChangedEventArgs: the page's new URL.
using System;

namespace Vuplex.WebView
{
    public class UrlChangedEventArgs : EventArgs
    {
        public UrlChangedEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }
}
