// Stand-in for ZenFulcrum Embedded Browser's UserAgent: the user agent string, settable only before the first browser starts.
using System;

namespace ZenFulcrum.EmbeddedBrowser
{
    public static class UserAgent
    {
        static string agent;

        internal static bool BrowserStarted;

        internal static string Current => agent;

        public static void SetUserAgent(string userAgent)
        {
            if (BrowserStarted)
                throw new InvalidOperationException("The user agent can't be changed once a browser has started");
            agent = userAgent;
        }
    }
}
