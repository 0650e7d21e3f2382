// Stand-in for ZenFulcrum Embedded Browser's StandaloneShutdown: shuts the browser backend down when the app quits.
namespace ZenFulcrum.EmbeddedBrowser
{
    public static class StandaloneShutdown
    {
        public static void OnQuit()
        {
            UserAgent.BrowserStarted = false;
        }
    }
}
