// Stand-in for Vuplex 3D WebView's ConsoleMessageEventArgs: a line the page wrote to its console.
using System;

namespace Vuplex.WebView
{
    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(string message, string source)
        {
            Message = message;
            Source = source;
        }

        public string Message { get; }

        public string Source { get; }
    }
}
