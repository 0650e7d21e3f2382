using System.IO;
using Xunit;

// The update, from the start: the server replacement holds a newer version; the host runs with the update check on,
// a project open (the download waits for one), up to the updater's start (this machine can't start updater.exe itself).
public class UpdateTests
{
    [Fact]
    public void NewerVersionIsDownloadedUnzippedAskedAndTheUpdaterStarted()
    {
        using var server = ServerAndHost.Start();
        Directory.CreateDirectory(server.DataPath("updates/1.0.1/Data"));
        File.WriteAllText(server.DataPath("updates/1.0.1/Data/version.txt"), "1.0.1");
        // the app folder (Application.dataPath's parent, the home here) holds updater.exe, as the build puts it beside the host
        string home = Path.Combine(server.Dir, "home");
        Directory.CreateDirectory(home);
        string hostDir = Path.GetDirectoryName(ServerAndHost.BuiltDll("host/Telromex.Host", "telromex.dll"));
        File.Copy(Path.Combine(hostDir, "updater.exe"), Path.Combine(home, "updater.exe"));
        server.CreateProject("Flat");   // the page's cabinet creates the project the user opens

        // the download waits for an open project (checked every 5 s); the unpacking comes with the next check, 60 s later
        string output = server.RunHost(string.Join("\n",
            "wait 120",
            "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}",
            "web ScreenEntrySuccess",
            "web ScreenEntryClose true",
            "wait 120",
            "web OpenProject \"1\"",
            "wait 120",
            "web ProjectAction \"scratch\"",
            "web CloseProjects true",
            "wait 4300",
            "press Confirm",     // "install and reboot": installs now ("install later" stages it for the next start)
            "wait 600", ""), 180000, checkUpdate: true);
        string updateDir = Path.Combine(home, "Updates", "Telromex_1.0.1");

        Assert.Contains("GET standalone.telromex.example/api/editorCheckUpdate?version=1.0.0&file=update&lang=en -> 200", server.Log);
        Assert.Contains("Need update. Wait for project.", output);
        Assert.Contains("GET standalone.telromex.example/updates/Telromex_1.0.1.zip -> 200", server.Log);
        Assert.Contains($"CheckUpdate: SetStatus: ready_for_ask_install_now, ver: 1.0.1, val: '{updateDir}'", output);
        Assert.Equal("1.0.1", File.ReadAllText(Path.Combine(updateDir, "Data", "version.txt")));
        Assert.Contains("CheckUpdate: SetStatus: ready_for_install", output);   // the question was answered
        Assert.Contains($"Run update {home}/updater.exe -updateDir \"{updateDir}\" -appDir \"{home}\" -logFile ", output);
        Assert.Contains($"-afterRunApp \"{home}/telromex.exe\" -afterRunAppArguments \"-popupwindow\" -lang en", output);
        Assert.DoesNotContain("Input ended.", output);                          // the app quit for the updater
    }
}
