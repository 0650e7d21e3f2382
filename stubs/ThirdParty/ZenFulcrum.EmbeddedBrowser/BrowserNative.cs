// Stand-in for ZenFulcrum Embedded Browser's BrowserNative: the native browser process settings; here the profile (cache) folder.
namespace ZenFulcrum.EmbeddedBrowser
{
    public static class BrowserNative
    {
        public static string ProfilePath { get; set; }
    }
}
