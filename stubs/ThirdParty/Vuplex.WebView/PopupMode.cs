// Stand-in for Vuplex 3D WebView's PopupMode: what a webview does when its page opens a popup.
namespace Vuplex.WebView
{
    public enum PopupMode
    {
        LoadInOriginalWebView,
        LoadInNewWebView,
        NotifyWithoutLoading
    }
}
