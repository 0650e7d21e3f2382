// Stand-in for Vuplex 3D WebView's FocusedInputFieldChangedEventArgs: which kind of page field now has the focus.
using System;

namespace Vuplex.WebView
{
    public class FocusedInputFieldChangedEventArgs : EventArgs
    {

        public FocusedInputFieldType Type { get; }
    }
}
