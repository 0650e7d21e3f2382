// Stand-in for Vuplex 3D WebView's PopupRequestedEventArgs: the popup's URL and the webview made for it.
using System;

namespace Vuplex.WebView
{
    public class PopupRequestedEventArgs : EventArgs
    {
        public PopupRequestedEventArgs(string url, IWebView webView)
        {
            Url = url;
            WebView = webView;
        }

        public string Url { get; }

        public IWebView WebView { get; }
    }
}
