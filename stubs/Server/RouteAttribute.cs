// Marks a method of the server replacement as the answer to one call: host area, path (after the /<lang>/ segment,
// without the trailing slash; a path ending in "*" takes every path that starts with it) and method (null: any).
using System;

namespace Telromex.Server
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class RouteAttribute : Attribute
    {
        public const string Root = "root", Api = "api", Catalog = "catalog", Standalone = "standalone";

        public RouteAttribute(string area, string path, string method = null)
        {
            Area = area;
            Path = path.TrimEnd('/');
            Method = method;
        }

        public string Area { get; }
        public string Path { get; }
        public string Method { get; }
    }
}
