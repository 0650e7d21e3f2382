using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// Floors, from the start: the top panel's floors settings open the floors window. Without a paid tariff a second
// floor is refused with the app's limit message, and the floor's height is set from its field; behind the gate (a paid
// tariff given in this process) floors are copied with their walls, added, reordered and deleted.
public class FloorsTests
{
    const string SignIn = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\n";
    /// <summary>
    /// "scratch" starts the project empty.
    /// </summary>
    const string NewProject = "web OpenProject \"1\"\nwait 120\nweb ProjectAction \"scratch\"\nweb CloseProjects true\nwait 10\n";
    const string Save = "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 60\n";   // Alt+Shift+S

    [Fact]
    public void WithoutATariffASecondFloorIsRefusedAndTheHeightIsSetFromItsField()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject();
        string output = server.RunHost(SignIn + NewProject +
            "press FloorsSettingsButton\nwait 2\npress AddFloor\nwait 2\ntext HintsParent\n" +
            "press Height\ntype 3.2\nkey Return\nwait 2\n" + Save);

        Assert.Contains("TEXT HintsParent: Your tariff does not allow more floors", output);
        // The server's log records every request. The absence of addfloor shows the limit was
        // checked by the app before any call.
        Assert.DoesNotContain("/projects/addfloor", server.Log);   // refused by the app: without a tariff it asks no one
        var floor = Assert.Single(SavedProject(server.DataPath("projects/1")).floors);
        Assert.Equal(3.2f, floor.height);
    }

    // The copy and the add each save the project and ask /projects/addfloor; the move asks /projects/changefloor, the
    // delete (confirmed in its balloon) /projects/deletefloor. The floors window lists the top floor first, so each press
    // below acts on the top floor's row: copy floor 1 (two walls drawn on it) as floor 2, move it down, add floor 3 on top,
    // delete it; then the top floor's height, typed, is applied to all floors.
    [Fact]
    public void BehindAPaidTariffAFloorIsCopiedWithItsWallsMovedDownAndAFloorAddedAndDeleted()
    {
        using var server = ServerAndHost.StartInProcess();
        server.GivePaidTariff(new JsonObject
        {
            ["alias"] = "pro", ["name"] = "Pro", ["options"] = new JsonObject { ["editor.maxFloorCount"] = "3" },
        });
        server.CreateProject();
        string output = server.RunHost(SignIn + NewProject +
            "key Alpha2\nwait 2\nclick 800 400\nwait 10\nclick 1100 400\nwait 10\nclick 1100 700\nwait 10\nkey Escape\nwait 10\n" +
            "press FloorsSettingsButton\nwait 2\npress Copy\nwait 60\n" +
            "press Down\nwait 10\n" +
            "press AddFloor\nwait 60\n" +
            "press Delete\nwait 2\npress Confirm\nwait 10\n" +
            "press Height\ntype 3.2\nkey Return\npress ApplyToAll\nwait 2\n" + Save);

        // the replacement's answers, in this order, as the app logs them
        string Answer(string call, string order) => Regex.Escape($"/projects/{call} (") + @"\d+" +
            Regex.Escape($" bytes) response is [200]{{\"success\":true,\"data\":{{\"floorsOrder\":\"{order}\"}}}}");
        // Joining with [\s\S]* requires the four answers in this order, with any lines between
        // them. Each floorsOrder is the order the server held after that call.
        Assert.Matches(string.Join(@"[\s\S]*", Answer("addfloor", "1,2"), Answer("changefloor", "2,1"), Answer("addfloor", "2,1,3"), Answer("deletefloor", "2,1")), output);
        Assert.DoesNotContain("[Exception]", output);

        var floors = SavedProject(server.DataPath("projects/1")).floors;
        // Floors are saved in floorsOrder: the copy (id 2) comes first, and the added floor 3 is
        // gone after its deletion.
        Assert.Equal(new[] { 2, 1 }, floors.Select(f => f.id));   // the copy below the first floor, the added floor gone
        Assert.Equal(2, floors[1].walls.Count);
        // The copy must carry the same wall points, not only the same wall count.
        Assert.Equal(floors[1].points.Select(p => p.Position), floors[0].points.Select(p => p.Position));
        Assert.Equal(floors[1].walls.Count, floors[0].walls.Count);
        Assert.All(floors, f => Assert.Equal(3.2f, f.height));   // the top floor's height applied to all
        var project = JsonNode.Parse(File.ReadAllText(server.DataPath("projects.json")))[0];
        // The server keeps the order in the project's fields too, so it must match the saved file.
        Assert.Equal("2,1", (string)project["fields"]["floorsOrder"]);
    }

    // The project's last version on the replacement, read as the app reads a project file.
    static FSFlat SavedProject(string dir)
    {
        // Sorted by number, so v10 comes after v9. A string sort would put it before v2.
        string last = Directory.GetFiles(dir, "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1))).Last();
        return ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(last));
    }
}
