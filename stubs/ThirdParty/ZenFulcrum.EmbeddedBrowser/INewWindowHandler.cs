// Stand-in for ZenFulcrum Embedded Browser's INewWindowHandler: what makes browsers for pages that open new windows; the app only passes it along.
namespace ZenFulcrum.EmbeddedBrowser
{
    public interface INewWindowHandler
    {
    }
}
