// Stand-in for Vuplex 3D WebView's PopupRequestedEventArgs: the popup's URL and the webview made for it.
using System;

namespace Vuplex.WebView
{
    public class PopupRequestedEventArgs : EventArgs
    {

        public string Url { get; }

        public IWebView WebView { get; }
    }
}
