using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// For tests of a job from the start: the server replacement (stubs/Server) runs as its own process on a free loopback
// port with a fresh data folder, and the host (host/Telromex.Host) runs against it with --server and an input file.
//   using var server = ServerAndHost.Start();
//   File.WriteAllText(server.DataPath("teams.json"), "...");        // data the job needs
//   string output = server.RunHost("wait 60\nweb ...\n");           // the host's console; server.Log: requests answered
public sealed class ServerAndHost : IDisposable
{
    readonly Process server;
    readonly StringBuilder log = new StringBuilder();

    ServerAndHost(int port, string dir)
    {
        Port = port;
        Dir = dir;
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { BuiltDll("stubs/Server", "Telromex.Server.dll"), "--port", port.ToString(), "--data", DataPath("") })
            start.ArgumentList.Add(a);
        server = Process.Start(start);
        server.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        server.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
    }

    public int Port { get; }
    public string Dir { get; }                        // temp folder: data/ (the server's), home/ (the host's)
    public string Url => "http://127.0.0.1:" + Port;
    public string DataPath(string relative) => Path.Combine(Dir, "data", relative);
    public string Log { get { lock (log) return log.ToString(); } }   // the server's console: one line a request

    public static ServerAndHost Start()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string dir = Path.Combine(Path.GetTempPath(), "telromex-server-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "data"));
        var s = new ServerAndHost(port, dir);
        using var http = new HttpClient();
        for (var until = DateTime.Now.AddSeconds(30); DateTime.Now < until && !s.server.HasExited; Thread.Sleep(100))
        {
            try { if (http.GetAsync(s.Url + "/check_connect").Result.IsSuccessStatusCode) return s; }
            catch (AggregateException) { }
        }
        s.Dispose();
        throw new InvalidOperationException("The server replacement did not start: " + s.Log);
    }

    // Runs the host against the server with these input lines (and app arguments, e.g. -lang=ru) until the input ends; returns its console output.
    public string RunHost(string input, int timeoutMs = 90000, params string[] appArgs)
    {
        string home = Path.Combine(Dir, "home");
        Directory.CreateDirectory(home);
        string inputFile = Path.Combine(home, "input.txt");
        File.WriteAllText(inputFile, input);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { BuiltDll("host/Telromex.Host", "telromex.dll"), "--input", inputFile, "--home", home, "--server", Url, "-disablecheckupdate" }.Concat(appArgs))
            start.ArgumentList.Add(a);
        start.Environment["TMPDIR"] = home;
        using var host = Process.Start(start);
        var stdout = host.StandardOutput.ReadToEndAsync();
        var stderr = host.StandardError.ReadToEndAsync();
        bool exited = host.WaitForExit(timeoutMs);
        if (!exited) host.Kill(true);
        string output = stdout.Result + stderr.Result;
        if (!exited) throw new TimeoutException("The host did not end: " + output);
        return output;
    }

    public void Dispose()
    {
        if (!server.HasExited) server.Kill(true);
        server.WaitForExit();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }

    // A project's build output, of the configuration these tests were built in.
    static string BuiltDll(string project, string dll)
    {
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
