using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

// The start (host/Telromex.Host): the app runs as the player would run it, in its own process.
public class HostStartTests
{
    [Fact]
    public async Task AppStartsWaitsAndQuitsThroughItsCloseFlow()
    {
        // A fresh directory per run keeps prefs and temp files from other runs out of it.
        string home = Path.Combine(Path.GetTempPath(), "telromex-start-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        try
        {
            string input = Path.Combine(home, "input.txt");
            // The long final wait keeps the input from ending before the quit completes. The
            // absence of "Input ended." shows the quit ended the process.
            File.WriteAllText(input, "wait 60\nquit\nwait 30\npress Confirm\nwait 600\n");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in new[] { ServerAndHost.BuiltDll("host/Telromex.Host", "telromex.dll"), "--input", input, "--home", home, "-disablecheckupdate" }) start.ArgumentList.Add(a);
            // Pointing TMPDIR at home puts the host's temp files in the directory deleted below.
            start.Environment["TMPDIR"] = home;
            using var host = Process.Start(start);
            // Both streams are read before waiting. A full pipe would otherwise block the host and
            // make the wait time out.
            var stdout = host.StandardOutput.ReadToEndAsync();
            var stderr = host.StandardError.ReadToEndAsync();
            bool exited = host.WaitForExit(90000);
            // Killing the whole tree on timeout leaves no host process behind to hold files in
            // home.
            if (!exited) host.Kill(true);
            string output = await stdout + await stderr;
            Assert.True(exited, output);

            Assert.Contains("ARGS:", output);                            // ProjectsViewer.Awake: the scene's roots woke
            Assert.Contains("Start web interface.", output);             // ProjectsViewer.Start
            Assert.Contains("Start ShowInterfaceIE", output);            // waits for the HTML interface, through UIAPI and BrowserAPI
            Assert.Contains("Player prevented from quitting.", output);  // GLobalUI's init hook put its close flow on Application.wantsToQuit
            Assert.Contains("QuitBrowser end", output);                  // the confirm was answered: AllowAndQuit closed the browser
            Assert.DoesNotContain("Input ended.", output);               // ... and CApplication.Quit ended the process
            Assert.DoesNotContain("Unhandled exception", output);
            Assert.True(File.Exists(Path.Combine(home, "config", "Telromex", "Telromex", "prefs.dat")), output);
        }
        finally
        {
            // An IOException here, from a file still held open, is ignored so cleanup cannot fail
            // the test.
            try { Directory.Delete(home, true); } catch (IOException) { }
        }
    }
}
