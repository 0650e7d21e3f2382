// Stands in for the product's web server: telromex.example (and pp.test.example, pelmerel.example, pelmerel.test.example)
// with its sub-domains api., catalog., standalone. and the teams' domains, as the app reaches it through the host's
// --server setting (the original host name in the Host header). A small ASP.NET Core program:
//   dotnet run --project stubs/Server -- --port 5080 --data DIR
// Its data (users, settings, teams, statistics, ...) are plain files in DIR; its shipped data (translations, the
// interface page, the store's goods) are under stubs/Server/data. The calls it answers are the methods marked [Route]
// in this project's files (Auth, Users, Teams, Shop, Translations, Site); see Routes.cs.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Telromex.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            string dataDir = "server-data";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") dataDir = args[++i];
            }
            var app = Create(port, dataDir, out DataStore data);
            Console.WriteLine($"Telromex server replacement: http://127.0.0.1:{port}, data in {data.Dir}");
            app.Run();
        }

        // The server on 127.0.0.1:port with its data in dataDir (not started yet). Tests may start it in their own
        // process and call the replacement's classes on its data (Shop.GivePaidTariff).
        public static WebApplication Create(int port, string dataDir, out DataStore data)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            var store = new DataStore(Path.GetFullPath(dataDir));
            var routes = new Routes();
            app.Run(context => routes.Dispatch(context, store));
            data = store;
            return app;
        }
    }
}
