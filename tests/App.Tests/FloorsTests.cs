using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// Job 10, floors, from the start: the top panel's floors settings open the floors window. Without a paid tariff a second
// floor is refused with the app's limit message, and the floor's height is set from its field; behind the gate (a paid
// tariff given in this process) floors are copied with their walls, added, reordered and deleted.
public class FloorsTests
{
    const string SignIn = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\n";
    const string NewProject = "web OpenProject \"1\"\nwait 120\nweb ProjectAction \"scratch\"\nweb CloseProjects true\nwait 10\n";
    const string Save = "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 60\n";   // Alt+Shift+S

    [Fact]
    public void WithoutATariffASecondFloorIsRefusedAndTheHeightIsSetFromItsField()
    {
        using var server = ServerAndHost.Start();
        CreateProject(server.Url);
        string output = server.RunHost(SignIn + NewProject +
            "press FloorsSettingsButton\nwait 2\npress AddFloor\nwait 2\ntext HintsParent\n" +
            "press Height\ntype 3.2\nkey Return\nwait 2\n" + Save);

        Assert.Contains("TEXT HintsParent: Your tariff does not allow more floors", output);
        Assert.DoesNotContain("/projects/addfloor", server.Log);   // refused by the app: without a tariff it asks no one
        var floor = Assert.Single(SavedProject(server.DataPath("projects/1")).floors);
        Assert.Equal(3.2f, floor.height);
    }

    // The copy and the add each save the project and ask /projects/addfloor; the move asks /projects/changefloor, the
    // delete (confirmed in its balloon) /projects/deletefloor. The floors window lists the top floor first, so each press
    // below acts on the top floor's row: copy floor 1 (two walls drawn on it) as floor 2, move it down, add floor 3 on top,
    // delete it.
    [Fact]
    public async System.Threading.Tasks.Task BehindAPaidTariffAFloorIsCopiedWithItsWallsMovedDownAndAFloorAddedAndDeleted()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string dir = Path.Combine(Path.GetTempPath(), "telromex-floors-" + System.Guid.NewGuid().ToString("N"));
        var server = Telromex.Server.Program.Create(port, Path.Combine(dir, "data"), out var data);
        await server.StartAsync();
        string url = "http://127.0.0.1:" + port;
        try
        {
            Telromex.Server.Shop.GivePaidTariff(data, "anna", new JsonObject
            {
                ["alias"] = "pro", ["name"] = "Pro", ["options"] = new JsonObject { ["editor.maxFloorCount"] = "3" },
            });
            CreateProject(url);
            string output = RunHost(url, dir, SignIn + NewProject +
                "key Alpha2\nwait 2\nclick 800 400\nwait 10\nclick 1100 400\nwait 10\nclick 1100 700\nwait 10\nkey Escape\nwait 10\n" +
                "press FloorsSettingsButton\nwait 2\npress Copy\nwait 60\n" +
                "press Down\nwait 10\n" +
                "press AddFloor\nwait 60\n" +
                "press Delete\nwait 2\npress Confirm\nwait 10\n" + Save);

            // the replacement's answers, in this order, as the app logs them
            string Answer(string call, string order) => Regex.Escape($"/projects/{call} (") + @"\d+" +
                Regex.Escape($" bytes) response is [200]{{\"success\":true,\"data\":{{\"floorsOrder\":\"{order}\"}}}}");
            Assert.Matches(string.Join(@"[\s\S]*", Answer("addfloor", "1,2"), Answer("changefloor", "2,1"), Answer("addfloor", "2,1,3"), Answer("deletefloor", "2,1")), output);
            Assert.DoesNotContain("[Exception]", output);

            var floors = SavedProject(Path.Combine(dir, "data", "projects", "1")).floors;
            Assert.Equal(new[] { 2, 1 }, floors.Select(f => f.id));   // the copy below the first floor, the added floor gone
            Assert.Equal(2, floors[1].walls.Count);
            Assert.Equal(floors[1].points.Select(p => p.Position), floors[0].points.Select(p => p.Position));
            Assert.Equal(floors[1].walls.Count, floors[0].walls.Count);
            var project = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "data", "projects.json")))[0];
            Assert.Equal("2,1", (string)project["fields"]["floorsOrder"]);
        }
        finally
        {
            await server.StopAsync();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    // The host against the server at url, with these input lines, until the input ends (as ServerAndHost.RunHost, for a
    // server in this process); returns its console.
    static string RunHost(string url, string dir, string input)
    {
        string home = Path.Combine(dir, "home");
        Directory.CreateDirectory(home);
        string inputFile = Path.Combine(home, "input.txt");
        File.WriteAllText(inputFile, input);
        var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { ServerAndHost.BuiltDll("host/Telromex.Host", "telromex.dll"), "--input", inputFile, "--home", home, "--server", url, "-disablecheckupdate" })
            start.ArgumentList.Add(a);
        start.Environment["TMPDIR"] = home;
        using var host = System.Diagnostics.Process.Start(start);
        var stdout = host.StandardOutput.ReadToEndAsync();
        var stderr = host.StandardError.ReadToEndAsync();
        bool exited = host.WaitForExit(90000);
        if (!exited) host.Kill(true);
        Assert.True(exited, "The host did not end: " + stdout.Result + stderr.Result);
        return stdout.Result + stderr.Result;
    }

    // The page's cabinet creates project 1, which the lines above open.
    static void CreateProject(string url)
    {
        using var http = new HttpClient();
        var create = new HttpRequestMessage(HttpMethod.Post, url + "/en/projects/create/") { Content = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("name", "House") }) };
        create.Headers.Host = "telromex.example";
        create.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "anna");
        Assert.True((bool)JsonNode.Parse(http.Send(create).Content.ReadAsStringAsync().Result)["success"]);
    }

    // The project's last version on the replacement, read as the app reads a project file.
    static FSFlat SavedProject(string dir)
    {
        string last = Directory.GetFiles(dir, "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1))).Last();
        return ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(last));
    }
}
