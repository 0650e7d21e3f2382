// Stand-in for Vuplex 3D WebView's WebPluginType: the native browser plugins a webview may use.
namespace Vuplex.WebView
{
    public enum WebPluginType
    {
        Android,
        AndroidGecko,
        iOS,
        Mac,
        UniversalWindowsPlatform,
        Windows,
        WebGL
    }
}
