// Stand-in for Vuplex 3D WebView's IWithSettableUserAgent: a webview whose user agent can be set.
namespace Vuplex.WebView
{
    public interface IWithSettableUserAgent
    {
        void SetUserAgent(bool mobile);

        void SetUserAgent(string userAgent);
    }
}
