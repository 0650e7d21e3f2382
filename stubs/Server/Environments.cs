// The product's environment around every project (the sky box, ProjectInicializator.InitEnvironment): GET ROOT/environments/
// answers the six faces' image URLs, GET ROOT/environments/<face>.png serves them from the shipped data/environments
// (the sides sky over ground, the top sky, the bottom ground).
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    static class Environments
    {
        [Route(RouteAttribute.Root, "/environments", "GET")]
        static object List(Call c) => new
        {
            success = true,
            data = new[] { "back", "front", "left", "right", "top", "bottom" }
                .ToDictionary(face => face, face => $"{c.RootUrl}/environments/{(face == "top" || face == "bottom" ? face : "side")}.png"),
        };

        [Route(RouteAttribute.Root, "/environments/*", "GET")]
        static object Face(Call c)
        {
            string path = DataStore.Shipped("environments/" + Path.GetFileName(c.Path));
            return File.Exists(path) ? Results.File(path, "image/png") : Results.NotFound();
        }
    }
}
