// Stand-in for Vuplex 3D WebView's ConsoleMessageEventArgs: a line the page wrote to its console.
using System;

namespace Vuplex.WebView
{
    public class ConsoleMessageEventArgs : EventArgs
    {

        public string Message { get; }

        public string Source { get; }
    }
}
