// The server replacement's dispatcher: finds the [Route] method for a request by its Host header and path.
// How to add calls: a static method `object Name(Call c)` with [Route(area, path[, method])] in any file of this
// project (one file per area: Auth.cs, Users.cs, Teams.cs, Shop.cs, Translations.cs, Site.cs, ...). It returns an
// IResult (a file, a status) or any other object, which is answered as JSON with 200.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Telromex.Server
{
    public sealed class Routes
    {
        // The product's root host names (WWWHelper.urlServer).
        static readonly string[] RootHosts = { "telromex.example", "pp.test.example", "pelmerel.example", "pelmerel.test.example" };

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly List<(RouteAttribute Route, Func<Call, object> Handler)> routes = new List<(RouteAttribute, Func<Call, object>)>();

        public Routes()
        {
            foreach (var type in typeof(Routes).Assembly.GetTypes())
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    foreach (var route in method.GetCustomAttributes<RouteAttribute>())
                        routes.Add((route, method.CreateDelegate<Func<Call, object>>()));
            // exact paths first, then the longer prefixes
            routes.Sort((a, b) => Rank(b.Route).CompareTo(Rank(a.Route)));
        }

        public async Task Dispatch(HttpContext http, DataStore data)
        {
            var request = http.Request;
            string host = request.Host.Host.ToLowerInvariant();
            string root = RootHosts.FirstOrDefault(r => host == r || host.EndsWith("." + r));
            string sub = root == null || host == root ? "" : host.Substring(0, host.Length - root.Length - 1);
            string area = sub == "api" || sub == "catalog" || sub == "standalone" ? sub : RouteAttribute.Root;
            string path = request.Path.Value ?? "/";
            string lang = null;

            var handler = Find(area, request.Method, path);
            string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (handler == null && segments.Length > 1 && segments[0].Length == 2 && segments[0].All(char.IsAsciiLetterLower))
            {
                lang = segments[0];
                path = path.Substring(3);
                handler = Find(area, request.Method, path);
            }

            IResult result;
            if (handler == null)
                result = Results.NotFound();
            else
            {
                var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
                var call = new Call(http, data, area, area == RouteAttribute.Root ? sub : "", root, lang, path, form);
                try
                {
                    object answer = handler(call);
                    result = answer as IResult ?? Results.Text(JsonSerializer.Serialize(answer, answer?.GetType() ?? typeof(object), Json), "application/json; charset=utf-8");
                }
                catch (CallRefused refused)
                {
                    result = refused.Result;
                }
            }
            await result.ExecuteAsync(http);
            Console.WriteLine($"{request.Method} {request.Host}{request.Path}{request.QueryString} -> {http.Response.StatusCode}");
        }

        static int Rank(RouteAttribute r) => r.Path.EndsWith("*") ? r.Path.Length : int.MaxValue;

        Func<Call, object> Find(string area, string method, string path)
        {
            string p = path.TrimEnd('/');
            foreach (var (route, handler) in routes)
            {
                if (route.Area != area || (route.Method != null && !route.Method.Equals(method, StringComparison.OrdinalIgnoreCase)))
                    continue;
                bool match = route.Path.EndsWith("*")
                    ? p.StartsWith(route.Path.TrimEnd('*'), StringComparison.OrdinalIgnoreCase)
                    : p.Equals(route.Path, StringComparison.OrdinalIgnoreCase);
                if (match)
                    return handler;
            }
            return null;
        }
    }
}
