// Stand-in for Vuplex 3D WebView's ProgressChangedEventArgs: how far a page load has come.
using System;

namespace Vuplex.WebView
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(ProgressChangeType type, float progress)
        {
            Type = type;
            Progress = progress;
        }

        public ProgressChangeType Type { get; }

        public float Progress { get; }
    }
}
