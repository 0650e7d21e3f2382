using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

// The HTML interface bridge from the start: the host sends the product's host names to a local server (--server), the
// browser stand-in loads the interface from it and plays the page's part, and the page's calls come in as `web` lines.
public class PageTests
{
    // A tiny server on a loopback port: 200 for /interfaces/, 404 for the rest; it notes each request's Host and path.
    static async Task Serve(TcpListener listener, ConcurrentQueue<string> requests)
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string path = (await reader.ReadLineAsync())?.Split(' ')[1].Split('?')[0], host = "", line;
                while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync()))
                    if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) host = line.Substring(5).Trim();
                requests.Enqueue(host + path);
                var answer = Encoding.ASCII.GetBytes((path == "/interfaces/" ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(answer);
            }
        }
    }

    [Fact]
    public async Task InterfaceLoadsFromTheServerSettingAndThePageCallsTheApp()
    {
        string home = Path.Combine(Path.GetTempPath(), "telromex-page-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string server = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        var requests = new ConcurrentQueue<string>();
        var serving = Serve(listener, requests);
        try
        {
            string input = Path.Combine(home, "input.txt");
            File.WriteAllText(input, "wait 240\nweb DebugLog \"hello\"\nwait 1\n");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in new[] { ServerAndHost.BuiltDll("host/Telromex.Host", "telromex.dll"), "--input", input, "--home", home, "--server", server, "-disablecheckupdate" }) start.ArgumentList.Add(a);
            start.Environment["TMPDIR"] = home;
            using var host = Process.Start(start);
            var stdout = host.StandardOutput.ReadToEndAsync();
            var stderr = host.StandardError.ReadToEndAsync();
            bool exited = host.WaitForExit(90000);
            if (!exited) host.Kill(true);
            string output = await stdout + await stderr;
            Assert.True(exited, output);

            Assert.Contains("telromex.example/interfaces/", requests);         // the page's host name went to --server, named in Host
            Assert.Contains("OnLoad(https://telromex.example/interfaces/", output);
            Assert.Contains("UI: UIInvokeFunction(\"InterfaceInit\",{", output); // the app's call, printed as the page runs it
            Assert.Contains("InterfaceInit result:", output);                    // ... and answered: UIAPI is inited
            Assert.Contains("UILOG: hello", output);                             // the page's call reached UIAPI.DebugLog
            // ProjectsViewer.Start went past the interface wait, on to UITMain.Init, and threw nothing of its own on the way
            Assert.True(output.Contains("operatingSystem:") || output.Contains("at UITMain.Init()"), output);
            Assert.DoesNotMatch(new Regex(@"\[Exception\][^\n]*\n\s*at ProjectsViewer\.Start"), output);
        }
        finally
        {
            listener.Stop();
            await serving;
            try { Directory.Delete(home, true); } catch (IOException) { }
        }
    }

    // The new webview (Windows 11, -usenewwebview): the loading state follows the page's load, and the app's calls to the
    // page write a boolean and a null argument as script literals.
    [Fact]
    public void NewWebViewReportsTheLoadAndSendsBooleansAndNulls()
    {
        var go = new UnityEngine.GameObject("WebView");
        new UnityEngine.GameObject("CanvasWebViewPrefabView", typeof(UnityEngine.UI.RawImage)).transform.SetParent(go.transform, false);
        var prefab = go.AddComponent<Vuplex.WebView.CanvasWebViewPrefab>();
        var broker = new BrowserBroker(prefab);
        InProcess.FramesUntil(() => broker.Initialized);
        UnityEngine.Player.Frame(0.02f);
        string page = Path.GetTempFileName();
        bool loaded = false;
        broker.onLoad += _ => loaded = true;
        broker.LoadURL(new Uri(page).AbsoluteUri, true);
        InProcess.FramesUntil(() => loaded);
        File.Delete(page);
        Assert.True(loaded);
        Assert.False(broker.IsLoadingRaw);                                  // loaded: no longer loading
        var sent = ((Vuplex.WebView.StandaloneWebView)prefab.WebView).SentScripts;
        broker.CallFunction("UIInvokeFunction", _ => { }, "ShowGrid", false);
        Assert.Equal("UIInvokeFunction(\"ShowGrid\", false);", sent[sent.Count - 1].Script);
        broker.CallFunction("UIInvokeFunction", _ => { }, "LicenseUpdate", null);
        Assert.Equal("UIInvokeFunction(\"LicenseUpdate\", null);", sent[sent.Count - 1].Script);
        UnityEngine.Object.Destroy(go);
    }
}
