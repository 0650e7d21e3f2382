// Stand-in for Vuplex 3D WebView's Web: makes webviews for this platform.
namespace Vuplex.WebView
{
    public static class Web
    {
        public static IWebView CreateWebView()
        {
            return new StandaloneWebView();
        }
    }
}
