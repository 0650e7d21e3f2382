using System.Diagnostics;
using Xunit;

// Runs the built updater.exe (MilaNo) under mono and xvfb-run on folders of its own.
public class UpdaterTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a temp root of its own, deleted
    /// in Dispose.
    /// </summary>
    readonly string root = Directory.CreateTempSubdirectory("updater-test").FullName;
    string App => Path.Combine(root, "app");
    string Upd => Path.Combine(root, "upd");
    string Log => Path.Combine(root, "update.log");
    string Ran => Path.Combine(root, "ran.txt");

    public UpdaterTests()
    {
        Directory.CreateDirectory(App);
        Directory.CreateDirectory(Path.Combine(Upd, "data"));
        File.WriteAllText(Path.Combine(App, "a.txt"), "old");
        File.WriteAllText(Path.Combine(App, "keep.txt"), "keep");
        File.WriteAllText(Path.Combine(App, "uninstall.lnk"), "old link");
        File.WriteAllText(Path.Combine(Upd, "a.txt"), "new");
        File.WriteAllText(Path.Combine(Upd, "data", "b.txt"), "b");
        // The update's link differs from the app's; the success test expects the app's old link to
        // stay.
        File.WriteAllText(Path.Combine(Upd, "uninstall.lnk"), "new link");
        // Named like the updater's log, yet expected not to reach the app folder.
        File.WriteAllText(Path.Combine(Upd, "update.log"), "not a log");
    }

    public void Dispose() => Directory.Delete(root, true);

    static string Updater()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Telromex.slnx"))) dir = dir.Parent!;
        return Directory.GetFiles(Path.Combine(dir.FullName, "MilaNo/bin"), "updater.exe", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
    }

    void WriteApp(string dir)
    {
        var app = Path.Combine(dir, "app.sh");
        // The script writes its arguments to ran.txt, which shows the app was restarted and with
        // what.
        File.WriteAllText(app, $"#!/bin/sh\necho \"$@\" > '{Ran}'\n");
        // 0b111_101_101 is rwxr-xr-x, so the script can run.
        File.SetUnixFileMode(app, (UnixFileMode)0b111_101_101);
    }

    void RunUpdater(string afterRunApp)
    {
        var psi = new ProcessStartInfo("xvfb-run")
        {
            ArgumentList = { "-a", "mono", Updater(), "-updateDir", Upd, "-appDir", App, "-logFile", Log,
                "-afterRunApp", afterRunApp, "-afterRunAppArguments", "--project x.tpr", "-appName", "Telromex", "-lang", "ru" },
            RedirectStandardOutput = true,
        };
        using var p = Process.Start(psi)!;
        // Output is drained before waiting; a full pipe would otherwise block the updater.
        p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(60000), "updater did not exit");
        // The app may start after the updater exits, so ran.txt is polled for up to 5 s (50 × 100
        // ms).
        for (int i = 0; i < 50 && !File.Exists(Ran); i++) Thread.Sleep(100);
    }

    [Fact]
    public void UpdateCopiesFilesKeepsOthersAndRestartsTheApp()
    {
        WriteApp(App);
        // The update carries app.sh too, so the app still holds it after the copy.
        WriteApp(Upd);
        RunUpdater(Path.Combine(App, "app.sh"));

        Assert.Equal("new", File.ReadAllText(Path.Combine(App, "a.txt")));
        Assert.Equal("b", File.ReadAllText(Path.Combine(App, "data", "b.txt")));
        Assert.Equal("keep", File.ReadAllText(Path.Combine(App, "keep.txt")));
        Assert.Equal("old link", File.ReadAllText(Path.Combine(App, "uninstall.lnk")));
        Assert.False(File.Exists(Path.Combine(App, "update.log")));
        Assert.False(Directory.Exists(Path.Combine(root, "CurrentVersionBK")));
        var log = File.ReadAllText(Log);
        Assert.Contains("Start update app from " + Upd, log);
        Assert.DoesNotContain("Update failed", log);
        Assert.Equal("--project x.tpr", File.ReadAllText(Ran).Trim());
    }

    [Fact]
    public void MissingAppAfterCopyRollsBackFromTheBackup()
    {
        // No app.sh anywhere: after the copy the app to run is missing, which must roll the update
        // back.
        RunUpdater(Path.Combine(App, "app.sh"));

        var backup = Path.Combine(root, "CurrentVersionBK");
        Assert.Equal("old", File.ReadAllText(Path.Combine(backup, "a.txt")));
        Assert.Equal("old", File.ReadAllText(Path.Combine(App, "a.txt")));
        Assert.Contains("Update failed", File.ReadAllText(Log));
        Assert.False(File.Exists(Ran));
    }
}
