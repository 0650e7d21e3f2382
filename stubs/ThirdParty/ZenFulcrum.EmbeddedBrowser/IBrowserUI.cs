// Stand-in for ZenFulcrum Embedded Browser's IBrowserUI: the input surface a browser reads; the app only passes it along.
namespace ZenFulcrum.EmbeddedBrowser
{
    public interface IBrowserUI
    {
    }
}
