// Stand-in for Vuplex 3D WebView's ChromiumLogLevel: how much the Chromium process logs.
namespace Vuplex.WebView
{
    public enum ChromiumLogLevel
    {
        Disabled,
        Error,
        Warning,
        Info,
        Verbose
    }
}
