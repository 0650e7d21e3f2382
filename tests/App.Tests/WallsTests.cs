using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Walls and rooms, from the start: in a new project, a wall of typed length (contour mode), a room by
// four corners (key 2), a wall snapped to a corner, a point dropped on a point (merge) and on a wall (split), a corner
// dragged, a wall's height, width and length from its settings panel, the wall bent, a click on empty space, a wall
// across a room's wall refused, a room template dragged from the catalogue; the project the close flow saves holds them all.
// The plan's camera shows 270 pixels a metre, the floor's origin at the screen's centre (960, 540).
public class WallsTests
{
    /// <summary>
    /// Signs in through web messages, then opens project "1", the one this test creates and whose
    /// saves are read back.
    /// </summary>
    const string SignIn = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 120\n" +
        "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\n";

    /// <summary>
    /// The pointer is moved to each point and frames waited before the click, so the click lands
    /// where the pointer already stands.
    /// </summary>
    static string Clicks(params (int x, int y)[] points) =>
        string.Concat(points.Select(p => $"mouse {p.x} {p.y}\nwait 3\nclick {p.x} {p.y}\nwait 15\n"));

    /// <summary>
    /// Key 2 starts a chain of walls and Escape ends it, so consecutive calls draw separate chains.
    /// </summary>
    static string Walls(params (int x, int y)[] points) => "key Alpha2\nwait 10\n" + Clicks(points) + "key Escape\nwait 10\n";

    // the button held from a to b, a pixel first (a press moved at once is a drag of what is under it)
    static string Drag((int x, int y) a, (int x, int y) b) =>
        $"mouse {a.x} {a.y}\nwait 2\nkeydown Mouse0\nwait 2\nmouse {a.x + 1} {a.y + 1}\nwait 2\n" +
        string.Concat(Enumerable.Range(1, 4).Select(i => $"mouse {a.x + (b.x - a.x) * i / 4} {a.y + (b.y - a.y) * i / 4}\nwait 2\n")) +
        "wait 10\nkeyup Mouse0\nwait 20\n";

    /// <summary>
    /// Presses the input by name, types into it and commits with Return.
    /// </summary>
    static string Field(string name, string value) => $"press {name}\nwait 2\ntype {value}\nkey Return\nwait 10\n";

    [Fact]
    public void WallsAndRoomsAreDrawnEditedAndSaved()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");   // the page's cabinet creates the project
        string output = server.RunHost(SignIn +
            // contour mode, the new project's first: from (-3, -1.8), 1.5 typed, a right click ends it, 0.2 typed its width
            "mouse 150 54\nwait 3\nclick 150 54\nwait 5\nmouse 300 54\nwait 5\ntype 1.5\nkey Return\nwait 5\nclick 300 54 1\nwait 5\n" +
            "type 0.2\nkey Return\nwait 30\nkey Escape\nwait 10\n" +
            Walls((420, 270), (960, 270), (960, 810), (420, 810), (420, 270)) +   // a 2 m room, corners (-2, -1) … (0, 1)
            Walls((965, 274), (1365, 270)) +                                      // started near the corner (0, -1): snapped
            Walls((1365, 675), (1635, 675)) + Drag((1365, 675), (1365, 270)) +   // its end dropped on (1.5, -1): merged
            Walls((1176, 486), (1176, 702)) + Drag((1176, 486), (1176, 270)) +   // its end dropped on the wall at (0.8, -1): split
            Drag((960, 810), (1095, 864)) +                                       // the corner (0, 1) to (0.5, 1.2)
            Clicks((420, 600)) + Field("heightInp", "2.4") + Field("widthInp", "0.2") + Field("WallLength", "2.5") +
            "press bendButton\nwait 5\n" + Drag((420, 540), (312, 540)) +         // the left wall's middle 0.4 m out
            Clicks((1800, 950)) +                                                 // empty space
            "key Alpha4\nwait 10\n" + Clicks((1176, 891), (1662, 1026)) + "key Escape\nwait 10\n" +   // a room by two corners in the screen's top strip
            Walls((1000, 950), (1300, 950)) +                                     // across its wall, into it: refused (the line drawn red)
            "press SearchButton\nwait 5\npress SearchButton\nwait 5\ntype Rectangular\nkey Return\nwait 60\n" +
            "mouse 60 1020\nwait 2\nkeydown Mouse0\nwait 3\nmouse 400 800\nwait 5\nmouse 1770 27\nwait 20\nmouse 1771 27\nwait 5\nkeyup Mouse0\nwait 60\n" +
            "quit\nwait 5\npress Confirm\nwait 150\n", 180000);

        Assert.DoesNotContain("[Exception]", output);
        Assert.Contains("RoomTypesUIModule UpdateStrings 3.6", output);   // the room drawn, selected: its area (1.9 × 1.9 inside)
        // Picks the highest save number after the "v". A string sort would put v10 before v9.
        string saved = Directory.GetFiles(server.DataPath("projects/1"), "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1))).Last();
        var floor = ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(saved)).floors.Single();   // the last save: on quit
        var points = floor.points.ToDictionary(p => p.id, p => new Vector2(p.Position.x, p.Position.z));
        // Matches within 3 cm. Single fails when no point or two points stand there, so a merge or
        // split that left a duplicate point fails here.
        FSPoint At(float x, float z) => floor.points.Single(p => (points[p.id] - new Vector2(x, z)).magnitude < 0.03f);
        int WallsAt(float x, float z) => floor.walls.Count(w => w.pointStart == At(x, z).id || w.pointEnd == At(x, z).id);
        float Length(FSWall w) => (points[w.pointStart] - points[w.pointEnd]).magnitude;

        Assert.Contains(floor.walls, w => Math.Abs(Length(w) - 1.5f) < 0.01f && Math.Abs(w.width - 0.2f) < 0.001f);   // typed
        Assert.Equal(3, WallsAt(0f, -1f));              // the room's corner: its two walls and the snapped one
        Assert.Equal(2, WallsAt(1.5f, -1f));            // merged: one point for the two walls
        Assert.Equal(3, WallsAt(0.8f, -1f));            // split: two halves and the dropped wall
        Assert.Equal(2, WallsAt(0.5f, 1.2f));           // the corner dragged with its walls
        // No two points share a position: the merge left one point, not two stacked.
        Assert.Equal(points.Count, points.Values.Distinct().Count());
        var left = Assert.Single(floor.walls, w => w.curve);
        Assert.Equal(2.4f, left.height, 3);
        Assert.Equal(0.2f, left.width, 3);
        Assert.Equal(2.5f, Length(left), 2);
        // The drag ended at screen x 312, and (312 - 960) / 270 = -2.4.
        Assert.Equal(-2.4f, left.splinePOint.x, 2);    // bent: its middle at x -2.4
        Assert.Equal(3, floor.rooms.Count);
        Assert.Contains(floor.rooms, r => r.pointsIds.Count == 4 && r.pointsIds.All(id => points[id].y > 1.1f));   // by two corners: at z 1.1 … 1.9
        Assert.Contains(floor.rooms, r => r.pointsIds.Count == 4 && r.area > 10f);   // the 4 × 3 m template
        Assert.Equal(17, floor.walls.Count);          // 1 typed, 4 of the room, 2 halves, 2 dropped, 4 by two corners, 4 of the template (none across a wall)
        // Two of the typed wall, 4 of the room, 1 at the snapped wall's end, 1 at the merged
        // wall's far end, 2 of the split wall, 4 by two corners and 4 of the template: 18.
        Assert.Equal(18, floor.points.Count);
    }
}
