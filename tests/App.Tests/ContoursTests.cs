using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Contours, plinths and roofs, from the start: in a 2 m room drawn on the plan, a contour element (Cornice Arc)
// and a roof (Gable roof) dragged from the catalogue onto the plan are built in 3D (the roof, selected, and the contour,
// clicked, are picked by their 3D meshes; the contour's profile editor shows, and a point of the profile is dragged in its
// picture); a plinth (Skirting Line) dropped on the room's floor is built along its walls, and F7 on a selected wall side
// takes it off that side. The save holds them and the new profile; after eight undos (the 3D selections, the plinth, the
// profile, the roof's drop) the save holds no plinth and no roof, and the first profile.
public class ContoursTests
{
    const string SignIn = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 120\n";
    const string Save = "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\n";
    const string Undo = "keydown LeftControl\nkey Z\nkeyup LeftControl\nwait 40\n";
    // a 2 m square room (key 2, clicks at its corners), its corners (-2, -1) … (0, 1) on the plan
    static readonly string Room = "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\nkey Escape\nwait 5\nkey Alpha2\nwait 10\nclick 420 270\nwait 5\n" +
        string.Concat(new[] { (960, 270), (960, 810), (420, 810), (420, 270) }.Select(p => $"mouse {p.Item1} {p.Item2}\nwait 5\nclick {p.Item1} {p.Item2}\nwait 20\n")) +
        "wait 10\nkey Escape\nwait 10\n";

    // The lot found by the search, dragged from the list's first place to a screen point.
    static string Drop(string search, int x, int y, bool first = false) =>
        (first ? "press SearchButton\nwait 5\n" : "press resetSearchButton\nwait 5\npress SearchButton\nwait 5\n") +
        $"press SearchButton\nwait 5\ntype {search}\nkey Return\nwait 30\nmouse 60 1020\nwait 2\nkeydown Mouse0\nwait 2\n" +
        $"mouse 400 800\nwait 5\nmouse {x} {y}\nwait 20\nmouse {x + 1} {y}\nwait 5\nkeyup Mouse0\nwait 40\n";

    static FSFloor Floor(ServerAndHost server, int version) =>
        ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(server.DataPath($"projects/1/v{version}.u3d"))).floors.Single();

    [Fact]
    public void ContourAndRoofAreBuiltPlinthIsSetAndToggledAndUndone()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");   // the page's cabinet creates the project
        string output = server.RunHost(SignIn + Room +
            Drop("Cornice", 690, 400, true) + Drop("Gable", 1770, 540) +      // the contour in the room, the roof beside it (selected)
            "web SetView \"3d\"\nwait 150\n" +
            "key Escape\nwait 5\nmouse 960 560\nwait 3\nclick 960 560\nwait 10\nclick 960 560\nwait 10\n" +   // the floor, then the contour under it
            "text ContourWindow\n" +                                                     // its profile's editor
            "mouse 960 660\nwait 3\nkeydown Mouse0\nwait 3\nmouse 1000 620\nwait 3\nmouse 1040 580\nwait 3\nkeyup Mouse0\nwait 10\ntext ContourWindow\n" +   // its point (0, 3) dragged to (2, 1)
            "key Escape\nwait 5\n" + Drop("Skirting", 960, 540) +
            "key Escape\nwait 5\nmouse 700 540\nwait 5\nclick 700 540\nwait 20\nkey F7\nwait 30\n" +      // the left wall's inner side
            Save + "web SetView \"2d\"\nwait 60\n" + string.Concat(Enumerable.Repeat(Undo, 8)) + Save +
            "quit\nwait 5\npress Confirm\nwait 150\n", 180000);

        Assert.Contains("Add to MS3D Roof_", output);                       // the roof's 3D object
        Assert.Contains("Add to MS3D ContourElement_", output);             // the contour's mesh, hit by the click
        Assert.Contains("TEXT ContourWindow: 50 | 20", output);             // its profile's width and height in the editor
        Assert.Contains("TEXT ContourWindow: 70 | 40", output);             // after the drag
        int f7 = output.IndexOf("Add to MS3D wall3d_4_p1");
        Assert.True(f7 > 0, output);
        Assert.Contains("Start rebuild plinths ceil", output.Substring(f7)); // F7 rebuilds the room's plinths
        Assert.DoesNotContain("Contour build error!", output);

        // the versions saved (the app also saves by itself): the last one in 3D, and the last one after the undo
        var saves = Regex.Matches(output, @"files/projects/1/v(\d+)\.u3d""\}\}, err").Select(m => (m.Index, int.Parse(m.Groups[1].Value))).ToList();
        int in2D = output.LastIndexOf("on In2D");
        var built = Floor(server, saves.Last(v => v.Index < in2D).Item2);
        Assert.Equal("162", Assert.Single(built.contours).lotid);
        Assert.True(Vector2.Distance(new Vector2(2f, 1f), built.contours[0].points[3]) < 0.01f);   // the profile's point dragged in the picture
        Assert.Equal("163", Assert.Single(built.roofs).lotid);
        Assert.Equal("161", Assert.Single(built.rooms).plinthLot.id);
        Assert.Contains("b_addPinthForPart1", built.walls.Single(w => w.id == 4).options);   // off on that side

        var undone = Floor(server, saves.Last().Item2);   // eight steps back: the 3D selections, the plinth, the profile, the roof's drop
        Assert.True(undone.roofs == null || undone.roofs.Count == 0);
        Assert.True(string.IsNullOrEmpty(Assert.Single(undone.rooms).plinthLot?.id));
        Assert.True(Vector2.Distance(new Vector2(0f, 3f), Assert.Single(undone.contours).points[3]) < 0.01f);   // its drop is not in the undo history (only its changes)
    }

    // A contour element dropped by a wall snaps to it: the save keeps the wall, and so does the project opened again and saved.
    [Fact]
    public void ContourSnappedToAWallKeepsItsWall()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");
        server.RunHost(SignIn + Room + Drop("Cornice", 690, 300, true) + "key Escape\nwait 5\n" + Save + "quit\nwait 5\npress Confirm\nwait 150\n", 180000);   // by the bottom wall (the first)
        Assert.Equal(1, Assert.Single(Floor(server, 1).contours).wallId);
        string again = server.RunHost(SignIn + "web CloseProjects true\nwait 10\nkey G\nwait 5\n" + Save + "quit\nwait 5\npress Confirm\nwait 150\n");
        int saved = int.Parse(Regex.Matches(again, @"files/projects/1/v(\d+)\.u3d""\}\}, err").Last().Groups[1].Value);   // the version saved after the load
        Assert.Equal(1, Assert.Single(Floor(server, saved).contours).wallId);
    }

    // The wall surface's shapes editor: the top wall's inner side selected in 3D, the wall design button opens it; the top
    // panel's shapes dragged onto the surface cut it, each into its own part: a full-height strip typed 0.2 m wide, an
    // ellipse and a polygon typed 0.4 by 0.4 (the polygon typed 5 sides), a rectangle typed 0.6 by 0.5, made 0.2 m higher
    // by its top handle, typed 90° and dragged up; the wall's option s_slicePart1 holds them. The rectangle's part laid
    // with tiles (their start corner, angle, joint, shift, the joints red). Undone step by step, the surface is whole
    // again with no part left. Then the floor's editor: a polygon dropped, typed narrower and undone saves its own area;
    // and the left wall's side (a wall along y): a rectangle dropped and typed narrower cuts it.
    [Fact]
    public void WallSurfaceIsCutIntoAShapeAndUndone()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");
        // a shape's button of the top panel (its y) dragged to a point of the surface, and a value typed into a field of its menu
        static string Onto(int button, int x, int y) => $"mouse 960 {button}\nwait 2\nkeydown Mouse0\nwait 2\nmouse 960 900\nwait 5\nmouse {x} {y}\nwait 10\nmouse {x + 1} {y}\nwait 5\nkeyup Mouse0\nwait 30\n";
        static string Typed(string field, string value) => $"press {field}\ntype {value}\nkey Return\nwait 10\n";
        static string Drag(int x1, int y1, int x2, int y2) => $"mouse {x1} {y1}\nwait 2\nkeydown Mouse0\nwait 2\nmouse {(x1 + x2) / 2} {(y1 + y2) / 2}\nwait 2\nmouse {x2} {y2}\nwait 2\nkeyup Mouse0\nwait 20\n";
        string output = server.RunHost(SignIn + Room + "web SetView \"3d\"\nwait 150\nkey Escape\nwait 5\n" +
            "mouse 960 300\nwait 5\nclick 960 300\nwait 20\npress WallDesignButton\nwait 60\n" +      // the top wall's inner side, its shapes editor
            Onto(940, 840, 540) + Typed("ShapeWidth", "0.2") +                                          // the full-height strip near the side's left end
            Onto(1020, 920, 380) + Typed("ShapeWidth", "0.4") + Typed("ShapeHeight", "0.4") +              // the ellipse
            Onto(980, 1040, 380) + Typed("ShapeWidth", "0.4") + Typed("ShapeHeight", "0.4") + Typed("ShapeSegments", "5") +   // the polygon
            Onto(1060, 1000, 620) + Typed("ShapeWidth", "0.6") + Typed("ShapeHeight", "0.5") +             // the rectangle, its top edge at y 660
            Drag(1000, 660, 1000, 692) + "text ShapeMenu\n" +                                          // its top handle up 32 px (0.2 m)
            Typed("ShapeRotation", "90") + Drag(1000, 620, 1000, 660) + "text ShapeMenu\n" +            // turned, then dragged up 40 px (0.25 m)
            Drag(1057, 628, 1073, 612) + "text ShapeMenu\n" +                                          // a corner handle 16 px right and down (0.1 m each way)
            Drag(916, 668, 946, 731) + "text ShapeMenu\n" +                                            // the rotate handle turned 45° about the middle
            "press patternToggle\nwait 20\npress PatternStart2\nwait 10\n" + Typed("PatternAngle", "45") +     // its pattern from the upper right corner
            Typed("PatternJointWidth", "5") + "press ShiftRight\nwait 20\n" +                          // 5 mm joints, shifted 1 cm
            "press jointColorImage\nwait 5\npress Hex\nwait 2\ntype FF0000\nkey Return\nwait 5\npress OK\nwait 10\n" +   // red joints
            "press MatCont(Clone)(Clone)/previewImage\nwait 10\npress replSearchInput\ntype Blue\nkey Return\nwait 30\nclick 60 1020\nwait 20\ntext ShapeMenu\n" +   // the tile row's preview: the catalogue's Blue
            Save + "text ShapeMenu\n" + string.Concat(Enumerable.Repeat(Undo.Replace("wait 40", "wait 20"), 24)) +
            "press ShapesUICaptionBlok/BackButton\nwait 60\nmouse 960 560\nwait 3\nclick 960 560\nwait 20\npress WallDesignButton\nwait 60\n" +   // the floor's editor
            Onto(980, 960, 540) + Typed("ShapeWidth", "0.8") + Undo.Replace("wait 40", "wait 20") +   // a polygon (a triangle 1 x 1), typed 0.8 wide, undone
            "press ShapesUICaptionBlok/BackButton\nwait 30\nkey Escape\nwait 5\nmouse 700 540\nwait 5\nclick 700 540\nwait 20\npress WallDesignButton\nwait 60\n" +   // the left wall's inner side (a wall along y)
            Onto(1060, 960, 540) + Typed("ShapeWidth", "0.6") + "text ShapeMenu\n" + Save + "quit\nwait 5\npress Confirm\nwait 150\n", 180000);

        Assert.Contains("Add to MS3D wall3d_1_p1", output);
        Assert.Contains("SELECT WALL", output);
        Assert.DoesNotContain("[Exception]", output);
        Assert.Contains("TEXT ShapeMenu: 0.907 | 1.651 | 0.6 | 0.701 | 0 |", output);   // x, y, width, the height the handle made, the angle
        Assert.Contains("TEXT ShapeMenu: 0.91 | 1.9 | 0.6 | 0.701 | 90 |", output);     // turned and moved
        Assert.Contains("TEXT ShapeMenu: 0.91 | 1.799 | 0.7 | 0.801 | 90 |", output);   // resized by its corner
        Assert.Contains("TEXT ShapeMenu: 0.91 | 1.799 | 0.7 | 0.801 | 45 |", output);   // turned by its handle
        Assert.Contains("| 5 | 45 | Blue |", output);                                        // its tiles' joint (mm), angle and tile (Blue)
        // the last version saved before the undos (the app also saves by itself: then Alt+Shift+S may find no change to save)
        var saves = Regex.Matches(output, @"files/projects/1/v(\d+)\.u3d""\}\}, err").Select(m => (m.Index, int.Parse(m.Groups[1].Value))).ToList();
        int left = output.LastIndexOf("Add to MS3D wall3d_4_p1");
        Assert.True(left > 0, output);
        var cut = Floor(server, saves.Last(v => v.Index < output.LastIndexOf("TEXT ShapeMenu", left)).Item2).walls.Single(w => w.id == 1);
        string option = cut.options.Split(';').Single(o => o.StartsWith("s_slicePart1:"));
        var shapes = System.Text.Json.JsonDocument.Parse(System.Net.WebUtility.UrlDecode(option.Substring(13))).RootElement.GetProperty("shapes").EnumerateArray().ToList();
        Assert.Equal(new[] { 2, 0, 1, 2 }, shapes.Select(s => s.GetProperty("type").GetInt32()));   // rectangles, an ellipse, a polygon (Shape.ShapeType)
        Assert.Equal("1", shapes[0].GetProperty("fullHeight").GetString());
        Assert.Equal(5, shapes[2].GetProperty("segments").GetInt32());
        Assert.Equal(45, shapes[3].GetProperty("rot").GetProperty("z").GetDouble(), 0.01);
        // each part holds its shape's area, the side (1.9 × 2.8 m) the rest
        double Area(string id) => cut.myMats.Single(m => m.containerId == id).area;
        Assert.Equal(0.56, Area("part_1_p1"), 0.005);             // 0.2 × 2.8
        Assert.Equal(0.125, Area("part_2_p1"), 0.005);            // the 36-sided ellipse, 0.4 across
        Assert.Equal(0.095, Area("part_3_p1"), 0.005);            // the pentagon, 0.4 across
        Assert.Equal(0.56, Area("part_4_p1"), 0.005);             // 0.7 × 0.8
        Assert.Equal(5.32 - 0.56 - 0.125 - 0.095 - 0.56, Area("wall3d_1_p1"), 0.01);
        // the rectangle's part laid with the default tiles: its start corner, angle, joint and shift
        var pattern = System.Text.Json.JsonDocument.Parse(System.Net.WebUtility.UrlDecode(cut.options.Split(';').Single(o => o.StartsWith("s_Pattern_part_4_p1:")).Substring(20))).RootElement;
        Assert.Equal(2, pattern.GetProperty("align").GetInt32());   // TextAnchor.UpperRight
        Assert.Equal(45, pattern.GetProperty("angle").GetDouble(), 0.01);
        Assert.Equal(0.005, pattern.GetProperty("jointWidth").GetDouble(), 0.0001);
        Assert.Equal(0.01, pattern.GetProperty("shift").GetProperty("x").GetDouble(), 0.0001);
        var joint = cut.myMats.Single(m => m.containerId == "part_4_p1").matMod.colorSets.Single(c => c.propertyName == "_Color").color;
        Assert.Equal((1f, 0f, 0f), (joint.r, joint.g, joint.b));
        // the tile row's lot picked in the catalogue: the pattern's tile is Blue (lot 232)
        Assert.Equal("232", pattern.GetProperty("materials")[0].GetProperty("lotId").GetString());

        var undone = Floor(server, saves.Last().Item2).walls.Single(w => w.id == 1);
        Assert.DoesNotContain("s_slice", undone.options);
        Assert.DoesNotContain("s_Pattern", undone.options);
        Assert.DoesNotContain(undone.myMats, m => m.containerId.StartsWith("part_"));
        Assert.Equal(5.32, undone.myMats.Single(m => m.containerId == "wall3d_1_p1").area, 0.01);
        // the floor's triangle back to 1 x 1 by the undo: its part holds the triangle's area (3√3/16), the floor the rest
        var floor = Assert.Single(Floor(server, saves.Last().Item2).rooms).colors;
        Assert.Equal(0.325, floor.Single(m => m.containerId.StartsWith("part_")).area, 0.005);
        Assert.Equal(3.61 - 0.325, floor.Single(m => m.containerId == "floor").area, 0.01);

        // a side of a wall drawn along y faces the editor too: a rectangle dropped on it, typed 0.6 wide, cuts it
        Assert.Contains("TEXT ShapeMenu: 0.656 | 0.9 | 0.6 | 1 | 0 |", output.Substring(left));
        var side = Floor(server, saves.Last().Item2).walls.Single(w => w.id == 4);
        Assert.Contains("s_slicePart1:", side.options);
        Assert.Equal(0.6, side.myMats.Single(m => m.containerId.StartsWith("part_")).area, 0.005);
        Assert.Equal(5.32 - 0.6, side.myMats.Single(m => m.containerId == "wall3d_4_p1").area, 0.01);
    }
}
