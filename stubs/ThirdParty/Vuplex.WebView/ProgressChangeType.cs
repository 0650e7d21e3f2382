// Stand-in for Vuplex 3D WebView's ProgressChangeType: the stage a page load has reached.
namespace Vuplex.WebView
{
    public enum ProgressChangeType
    {
        Started,
        Updated,
        Finished,
        Failed
    }
}
