// Stand-in for Vuplex 3D WebView's FocusedInputFieldType: the kind of page input field that holds the focus.
namespace Vuplex.WebView
{
    public enum FocusedInputFieldType
    {
        None,
        Text,
        IFrame
    }
}
