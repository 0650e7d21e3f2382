// Stand-in for Vuplex 3D WebView's IWithPopups: a webview whose page may open popups.
using System;

namespace Vuplex.WebView
{
    public interface IWithPopups
    {
        event EventHandler<PopupRequestedEventArgs> PopupRequested;

        void SetPopupMode(PopupMode popupMode);
    }
}
