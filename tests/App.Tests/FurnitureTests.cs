using System.IO;
using System.Linq;
using Xunit;

// Furniture from the catalogue, from the start: in a new project the user drags the chair Malmo and the composite
// cabinet Nord from the catalogue's search onto the plan, goes to 3D (the models come from their .pab files), clicks the
// chair (its collider takes the click), moves and rotates it in the object settings, replaces it by its analog Chair Visby
// and saves; the host started again opens the project with the analog where the chair stood and the cabinet rebuilt.
// Second: the chair dropped inside a room drawn by its corners stands in it (its saved room id, the room's objects).
public class FurnitureTests
{
    const string SignIn = "wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 180\nweb OpenProject \"1\"\nwait 120\n";
    /// <summary>
    /// The close flow holds the quit until it is confirmed. Without the press, the host would not
    /// exit.
    /// </summary>
    const string Quit = "quit\nwait 5\npress Confirm\nwait 150\n";

    // Text typed in the catalogue's search, and the first lot found (at the top left of the list) dragged to the plan's point X Y.
    static string DragFound(string text, int x, int y) =>
        $"type {text}\nkey Return\nwait 30\nmouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse {x} {y}\nwait 10\nkeyup Mouse0\nwait 60\n";

    [Fact]
    public void ChairIsPlacedMovedRotatedAndReplacedByItsAnalogBesideACompositeAndReopens()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");   // the page's cabinet creates the project

        string first = server.RunHost(SignIn + "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 10\n" +
            "press SearchButton\nwait 5\npress SearchButton\nwait 5\n" + DragFound("Malmo", 960, 540) +     // the plan's centre
            "press resetSearchButton\npress SearchButton\nwait 5\n" + DragFound("Nord", 960, 700) +
            "web SetView \"3d\"\nwait 90\nkey Escape\nwait 10\nclick 960 540\nwait 30\n" +                 // the chair below the 3D view's centre
            "press xShift/units\nwait 2\ntype 2\nkey Return\nwait 10\npress zShift/units\nwait 2\ntype 1\nkey Return\nwait 10\n" +
            "press YRotationInputBlok/90\nwait 30\n" +
            "press RightWindowsParent/ReplaceButton\nwait 60\nmouse 60 900\nclick 60 900\nwait 60\n" +                   // the second analog found
            "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 60\n" + Quit);
        string log = server.Log;

        Assert.Contains("GET catalog.telromex.example/files/catalog/models/104.pab -> 200", log);
        // Output before this line belongs to the first chair, and output after it to the analog.
        int replaced = first.IndexOf("Replace furniture on 105");
        // The whole output is the message, so a failure shows what the host printed.
        Assert.True(replaced > 0, first);
        string beforeReplace = first.Substring(0, replaced);
        Assert.Contains("Instance model 2DFurn_1_104_Chair Malmo from https://catalog.telromex.example/files/catalog/models/104.pab", beforeReplace);
        Assert.Contains("Add to MS3D Chair", beforeReplace);   // the click selects the chair (the 3D build selects the cabinet, dropped last)
        Assert.Contains("catalogue search (filters[0]=13 count=12 offset=0): 2 lots: 104 Chair Malmo, 105 Chair Visby", log);   // the analogs
        Assert.Contains("Chair Visby from https://catalog.telromex.example/files/catalog/models/105.pab", first.Substring(replaced));
        Assert.Contains("GET catalog.telromex.example/api/v2.1/search/units/?lang=en&id[0]=0", log);   // the composite's unit ...
        Assert.Contains("GET catalog.telromex.example/files/catalog/models/106.pab -> 200", log);
        Assert.Contains("\"tableTopHeight\":850", first);                                           // ... built with its options
        Assert.Contains("\"socleHeight\":100", first);

        string saved = Directory.GetFiles(server.DataPath("projects/1"), "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1))).Last();
        var furniture = ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(saved)).floors[0].furnitures;
        // Lot 106 is the cabinet's model, so the one other piece is the chair.
        var chair = furniture.Single(f => f.lotId != "106");
        Assert.Equal("105", chair.lotId);                                                           // the analog stands where the chair was moved
        Assert.Equal(2f, chair.position.x, 2);
        Assert.Equal(1f, chair.position.z, 2);
        Assert.Equal(90f, chair.rotationEuler.y, 1);
        Assert.Contains(furniture, f => f.lotId == "106");

        string second = server.RunHost(SignIn + "web SetView \"3d\"\nwait 90\n" + Quit);
        // The second run must load the last saved version, not an earlier one.
        Assert.Contains($"Start load project 'https://telromex.example/files/projects/1/{Path.GetFileName(saved)}'", second);
        Assert.Contains("Chair Visby from https://catalog.telromex.example/files/catalog/models/105.pab", second);
        Assert.Contains("\"socleHeight\":100", second);
    }

    [Fact]
    public void ChairDroppedInARoomDrawnFromTheStartStandsInIt()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");   // the page's cabinet creates the project
        // Screen to plan is x = (px − 960)/270 and z = (py − 540)/270: 420 → −2, 960 → 0, 270 →
        // −1, 810 → 1. The fifth click repeats the first to close the room.
        server.RunHost(SignIn + "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\nkey Alpha2\nwait 10\n" +   // a 2 m room, (-2, -1) … (0, 1), 270 pixels a metre
            string.Concat(new[] { (420, 270), (960, 270), (960, 810), (420, 810), (420, 270) }.Select(p => $"mouse {p.Item1} {p.Item2}\nwait 3\nclick {p.Item1} {p.Item2}\nwait 15\n")) +
            "key Escape\nwait 10\npress SearchButton\nwait 5\npress SearchButton\nwait 5\n" + DragFound("Malmo", 690, 540) +   // its middle
            "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 60\n" + Quit);

        string saved = Directory.GetFiles(server.DataPath("projects/1"), "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1))).Last();
        var floor = ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(saved)).floors.Single();
        var chair = floor.furnitures.Single();
        Assert.Equal("104", chair.lotId);
        // (690 − 960)/270 = −1 and (540 − 540)/270 = 0, checked to one decimal.
        Assert.Equal(-1f, chair.position.x, 1);
        Assert.Equal(0f, chair.position.z, 1);
        Assert.Equal(floor.rooms.Single().id, chair.roomId);                                          // it stands in the room
        var project = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(server.DataPath("projects.json"))).AsArray().Single();
        var room = System.Text.Json.Nodes.JsonNode.Parse((string)project["fields"]["specification"])["rooms"].AsArray().Single();
        Assert.Equal("104", (string)room["objects"].AsArray().Single()["id"]);                      // the specification lists it among the room's objects
    }
}
