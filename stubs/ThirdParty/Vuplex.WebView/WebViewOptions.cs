// Stand-in for Vuplex 3D WebView's WebViewOptions: the options a prefab creates its webview with.
namespace Vuplex.WebView
{
    public struct WebViewOptions
    {
        public WebPluginType[] preferredPlugins;
    }
}
