// Pages of the product's site that the app loads itself: the HTML interface (its page is played by the browser stand-in
// and the host's `web` lines; the shipped page only says so) and the connection check.
using System.IO;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    static class Site
    {
        [Route(RouteAttribute.Root, "/interfaces", "GET")]
        static object Interface(Call c) => Results.Text(File.ReadAllText(DataStore.Shipped("interfaces.html")), "text/html; charset=utf-8");

        [Route(RouteAttribute.Root, "/check_connect", "GET")]
        static object CheckConnect(Call c) => Results.Text("ok");
    }
}
