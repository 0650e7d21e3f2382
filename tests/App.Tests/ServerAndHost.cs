using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

// For tests of a feature from the start: the server replacement (stubs/Server) runs as its own process on a free loopback
// port with a fresh data folder, and the host (host/Telromex.Host) runs against it with --server and an input file.
//   using var server = ServerAndHost.Start();
//   File.WriteAllText(server.DataPath("teams.json"), "...");        // data the test needs
//   string output = server.RunHost("wait 60\nweb ...\n");           // the host's console; server.Log: requests answered
//   using var server = ServerAndHost.StartInProcess();   // the gate's paid side: server.GivePaidTariff(new JsonObject { ... })
public sealed class ServerAndHost : IDisposable
{
    readonly Process server;
    readonly Microsoft.AspNetCore.Builder.WebApplication inProcess;
    readonly Telromex.Server.DataStore data;
    readonly StringBuilder log = new StringBuilder();

    /// <summary>
    /// In-process, the web app is started here and the process fields stay null. Dispose chooses
    /// its branch by inProcess.
    /// </summary>
    ServerAndHost(int port, string dir, bool inThisProcess = false)
    {
        Port = port;
        Dir = dir;
        if (inThisProcess)
        {
            // data is set only on this path, and GivePaidTariff needs it, so that call works only
            // after StartInProcess.
            inProcess = Telromex.Server.Program.Create(port, DataPath(""), out data);
            inProcess.StartAsync().Wait();
            return;
        }
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        // ArgumentList passes each argument whole, so a temp path with spaces stays one argument.
        foreach (var a in new[] { BuiltDll("stubs/Server", "Telromex.Server.dll"), "--port", port.ToString(), "--data", DataPath("") })
            start.ArgumentList.Add(a);
        server = Process.Start(start);
        // The handlers run on other threads, so log is locked here and in Log.
        server.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        server.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        // Without these calls the two handlers never fire.
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
    }

    public int Port { get; }
    public string Dir { get; }                        // temp folder: data/ (the server's), home/ (the host's)
    public string Url => "http://127.0.0.1:" + Port;
    public string DataPath(string relative) => Path.Combine(Dir, "data", relative);
    public string Log { get { lock (log) return log.ToString(); } }   // the server's console: one line a request

    // The replacement in this process, so that the test can give "anna" a paid tariff.
    public static ServerAndHost StartInProcess() => new ServerAndHost(FreePort(), NewDir(), true);

    // The test's own in-process call: the app's gates are passed only so.
    public void GivePaidTariff(JsonObject tariff) => Telromex.Server.Shop.GivePaidTariff(data, "anna", tariff);

    static int FreePort()
    {
        // Port 0 has the system pick a free port, which is read back and released for the server
        // to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static string NewDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "telromex-server-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "data"));
        return dir;
    }

    public static ServerAndHost Start()
    {
        var s = new ServerAndHost(FreePort(), NewDir());
        using var http = new HttpClient();
        // /check_connect is polled every 100 ms for up to 30 s. The loop stops early if the server
        // has exited.
        for (var until = DateTime.Now.AddSeconds(30); DateTime.Now < until && !s.server.HasExited; Thread.Sleep(100))
        {
            // A refused connection surfaces from .Result as an AggregateException, and polling
            // goes on.
            try { if (http.GetAsync(s.Url + "/check_connect").Result.IsSuccessStatusCode) return s; }
            catch (AggregateException) { }
        }
        // The server is stopped and its folder removed before the throw. Its log stays readable in
        // memory.
        s.Dispose();
        throw new InvalidOperationException("The server replacement did not start: " + s.Log);
    }

    // Runs the host against the server with these input lines (and app arguments, e.g. -lang=ru) until the input ends;
    // returns its console output. The app's update check is off (-disablecheckupdate) unless checkUpdate.
    public string RunHost(string input, int timeoutMs = 90000, bool checkUpdate = false, params string[] appArgs)
    {
        string home = Path.Combine(Dir, "home");
        Directory.CreateDirectory(home);
        string inputFile = Path.Combine(home, "input.txt");
        File.WriteAllText(inputFile, input);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        // -disablecheckupdate is always in the list and is dropped when checkUpdate is set. An
        // appArgs copy of it is dropped too.
        foreach (var a in new[] { BuiltDll("host/Telromex.Host", "telromex.dll"), "--input", inputFile, "--home", home, "--server", Url, "-disablecheckupdate" }.Concat(appArgs))
            if (!checkUpdate || a != "-disablecheckupdate") start.ArgumentList.Add(a);
        // The host's temporary files go under home and are deleted with Dir.
        start.Environment["TMPDIR"] = home;
        using var host = Process.Start(start);
        // Both streams are read while the host runs, so a full pipe cannot stall it before
        // WaitForExit.
        var stdout = host.StandardOutput.ReadToEndAsync();
        var stderr = host.StandardError.ReadToEndAsync();
        bool exited = host.WaitForExit(timeoutMs);
        // Kill(true) ends the host's child processes too. The output read so far goes into the
        // exception.
        if (!exited) host.Kill(true);
        string output = stdout.Result + stderr.Result;
        if (!exited) throw new TimeoutException("The host did not end: " + output);
        return output;
    }

    // The page's cabinet creates a project for "anna" (or another user; project 1 on a fresh server), which `web OpenProject "1"` opens.
    public void CreateProject(string name = "House", string user = "anna")
    {
        using var http = new HttpClient();
        var create = new HttpRequestMessage(HttpMethod.Post, Url + "/en/projects/create/") { Content = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("name", name) }) };
        create.Headers.Host = "telromex.example";
        // The bearer token is the user's name, as the sign-in lines use "anna".
        create.Headers.Add("Authorization", "Bearer " + user);
        http.Send(create).EnsureSuccessStatusCode();
    }

    public void Dispose()
    {
        if (inProcess != null) inProcess.StopAsync().Wait();
        else
        {
            if (!server.HasExited) server.Kill(true);
            server.WaitForExit();
        }
        // A file still held open leaves the folder behind rather than failing the test.
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }

    // A project's build output, of the configuration these tests were built in.
    internal static string BuiltDll(string project, string dll)
    {
        // testDir is the tests' output folder, such as …/bin/Release/net10.0, so its parent names
        // the configuration. The loop walks up until project/bin/<configuration>/net10.0/dll
        // exists.
        var testDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        string configuration = testDir.Parent.Name;
        for (var d = testDir; d != null; d = d.Parent)
        {
            string path = Path.Combine(d.FullName, project, "bin", configuration, "net10.0", dll);
            if (File.Exists(path)) return path;
        }
        throw new FileNotFoundException(project + " is not built");
    }
}
