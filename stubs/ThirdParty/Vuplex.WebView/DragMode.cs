// Stand-in for Vuplex 3D WebView's DragMode: what dragging on the view does.
namespace Vuplex.WebView
{
    public enum DragMode
    {
        DragToScroll,
        DragWithinPage,
        Disabled
    }
}
