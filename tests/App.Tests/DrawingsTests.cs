using System.IO;
using System.Text.Json.Nodes;
using Xunit;

// Drawings on the plan, from the start: in an open project the ruler (Ctrl+6, not gated) measures between two
// clicks and shows the distance; a dimension line (M) is refused on the free tariff. Behind the gate (the test gives
// the user a paid tariff in-process, on the replacement started in this process) a dimension line, polyline, label,
// note, table, figure and image (a picture file, uploaded as the user's lot) are made by their keys and clicks, the
// label's and note's texts typed, saved with the project (Alt+Shift+S); a figure is dragged, its line set dashed and red
// in its settings (the colour chooser), the dimension line, polyline, note, label and table dragged, the label's size and
// colour and the dimension line's length typed in their settings, its end and indent dragged by their handles, the image
// deleted, the polyline's middle point dragged (a point added), then its end; all is there after reopening; then a frame drawn over the
// plan selects the drawings and Delete deletes them, and Ctrl+Z brings them all back.
public class DrawingsTests
{
    /// <summary>
    /// Signs in by sending the web interface's token and entry messages, then opens project "1" and
    /// closes the projects window. The waits are frames, so the host can react between the steps.
    /// </summary>
    const string SignIn = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 60\nweb CloseProjects true\nwait 60\n";
    /// <summary>
    /// Alt+Shift+S. The modifiers are released in the reverse order they were pressed.
    /// </summary>
    const string Save = "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\n";

    [Fact]
    public void RulerMeasuresAndDrawingsAreRefusedOnTheFreeTariff()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");
        string output = server.RunHost(SignIn +
            "mouse 400 300\nkeydown LeftControl\nkey Alpha6\nkeyup LeftControl\nwait 5\nclick 400 300\nwait 5\n" +
            "mouse 500 300\nwait 5\nmouse 600 300\nwait 5\ntext RulerText\nkey Escape\nwait 5\n" +
            "key M\nwait 2\ntext HintsParent\n");
        // The plan shows about 270 pixels a metre, so the 200 pixels from 400 to 600 give 200/270
        // ≈ 0.741 m. The regex fixes only the first decimal.
        Assert.Matches(@"TEXT RulerText: 0\.7\d+m", output);   // 200 pixels of the plan's view
        Assert.Contains("TEXT HintsParent: Not allowed on your tariff", output);
    }

    [Fact]
    public void PaidDrawingsAreMadeSavedAndReopened()
    {
        // The in-process start is needed because GivePaidTariff changes the server state in this
        // process. The other test's separate server keeps the free tariff.
        using var server = ServerAndHost.StartInProcess();   // "anna" given a paid tariff with the drawings' options (the test's own call)
        server.GivePaidTariff(new JsonObject { ["options"] = new JsonObject { ["editor.drawings"] = true, ["editor.addingtable"] = true, ["editor.imageDrawing"] = true } });
        server.CreateProject("Flat");
        string first = server.RunHost(SignIn +
            "key M\nwait 3\nclick 300 300\nwait 3\nmouse 500 300\nwait 3\nclick 500 300\nwait 3\nmouse 500 350\nwait 3\nclick 500 350\nwait 3\nkey Escape\nwait 3\ntext DrawingObjects\n" +
            "key L\nwait 3\nclick 300 400\nwait 3\nmouse 500 400\nwait 3\nclick 500 400\nwait 3\nkey Escape\nwait 3\n" +
            "key T\nwait 3\nmouse 300 200\nwait 3\nclick 300 200\nwait 3\ntype Hall\nwait 3\nkey Escape\nwait 3\n" +
            "key O\nwait 3\nclick 600 200\nwait 3\nmouse 650 150\nwait 3\nclick 650 150\nwait 3\ntype Door\nwait 3\nkey Escape\nwait 3\n" +
            "key C\nwait 3\nclick 200 500\nwait 5\nkey Escape\nwait 3\n" +
            "key R\nwait 3\nmouse 700 300\nwait 3\nclick 700 300\nwait 5\nkey Escape\nwait 3\n" +
            $"file {Image}\nkey P\nwait 60\nmouse 700 600\nwait 3\nclick 700 600\nwait 5\nkey Escape\nwait 3\n" + Save +
            // edited: the figure dragged 100 pixels right, its line made dashed and red (the colour chooser: its hex typed, OK)
            // in its settings; the image picked and deleted
            "click 100 100\nwait 5\nmouse 700 300\nwait 3\nkeydown Mouse0\nwait 2\nmouse 720 300\nwait 2\nmouse 760 300\nwait 2\nmouse 800 300\nwait 3\nkeyup Mouse0\nwait 5\n" +
            "press LineDashed\nwait 5\npress lineColButton\nwait 5\npress Hex\nwait 2\ntype FF0000\nkey Return\nwait 5\npress OK\nwait 5\n" +
            Drag(400, 350, 0, 30) + Drag(400, 400, 0, 40) + Drag(625, 175, 0, -40) +   // the dimension line, polyline and note dragged
            "click 100 100\nwait 5\nmouse 700 600\nwait 3\nclick 700 600\nwait 5\nkey Delete\nwait 5\n" +
            // the label dragged by its text, its size and colour set; the table dragged; the dimension line's length typed
            Drag(330, 200, 0, -30) + "press i_size\nwait 2\ntype 30\nkey Return\nwait 3\npress colorImage\nwait 5\npress Hex\nwait 2\ntype 0000FF\nkey Return\nwait 5\npress OK\nwait 5\n" +
            Drag(200, 500, 0, 40) + "click 100 100\nwait 5\nclick 400 380\nwait 5\npress lengthInput\nwait 2\ntype 1.5\nkey Return\nwait 5\n" +
            // its handles: its second point's dragged 27 pixels right (1.6 m), its indent's 20 pixels down from where the drag begins
            "mouse 705 330\nwait 3\nkeydown Mouse0\nwait 2\nmouse 720 330\nwait 2\nmouse 732 330\nwait 3\nkeyup Mouse0\nwait 5\n" +
            "mouse 516 380\nwait 3\nkeydown Mouse0\nwait 2\nmouse 516 390\nwait 2\nmouse 516 410\nwait 3\nkeyup Mouse0\nwait 5\n" +
            // the polyline selected, its middle point pressed and dragged 40 pixels: a point added there; then its end dragged 40
            // pixels (a quarter second on: a press before is the middle point's double click, which deletes it)
            "click 100 100\nwait 5\nclick 400 440\nwait 5\nmouse 400 441\nwait 3\nkeydown Mouse0\nwait 2\nmouse 400 460\nwait 2\nmouse 400 480\nwait 3\nkeyup Mouse0\nwait 20\n" +
            "mouse 500 440\nwait 3\nkeydown Mouse0\nwait 2\nmouse 500 420\nwait 2\nmouse 500 400\nwait 3\nkeyup Mouse0\nwait 5\n" + Save);
        // The dimension line runs from 300 to 500: 200/270 = 0.741 m.
        Assert.Contains("TEXT DrawingObjects: 0.741", first);   // the dimension line's size over 200 pixels of the plan
        var floor = SavedFloor(server);
        Assert.Single(floor.dimensionLines);
        Assert.Single(floor.polygonalChains);
        Assert.Single(floor.labels);
        Assert.Single(floor.noteObjects);
        Assert.Single(floor.tables);
        // The image was made after the figure, so it is expected second.
        Assert.Equal(2, floor.figures.Count);                                    // the figure and the image (its uploaded lot)
        Assert.Contains("s_textureLot:1000001", floor.figures[1].options);
        // Counting the files, rather than fixing a version number, lets extra saves in between
        // pass. The reopening's first save is then saved + 1.
        int saved = Versions(server);   // the edits' save (the app may save on its own in between)
        // reopened: all there (saved again), then a frame drawn over the plan selects them and Delete deletes them
        string second = server.RunHost(SignIn + "text DrawingObjects\n" + Save +
            "click 10 10\nwait 5\nkeydown Mouse0\nwait 2\nmouse 25 25\nwait 2\nmouse 1910 1070\nwait 3\nkeyup Mouse0\nwait 5\nkey Delete\nwait 5\n" + Save +
            "keydown LeftControl\nkey Z\nkeyup LeftControl\nwait 30\n" + Save);   // the deletion undone
        Assert.Contains("TEXT DrawingObjects: 1.6 | Hall | Door", second);   // the length typed and dragged, the label's and note's texts
        Assert.Contains("Selected 6 count", second);
        floor = SavedFloor(server, saved + 1);   // saved again after reopening: each drawing loaded back
        // The plan's z is (y − 540) / 270. The dimension line from 300 to 330 gives −0.778; the
        // polyline from 400 to 440 gives −0.370; the note's first point from 200 to 160 gives
        // −1.407.
        Assert.Equal((-0.778f, -0.37f, -1.407f), (F(floor.dimensionLines[0].p1.pos.z), F(floor.polygonalChains[0].points[0].pos.z), F(floor.noteObjects[0].p1.pos.z)));   // dragged 30, 40, -40 pixels
        // The label goes from y 200 to 170 (−1.370). The table goes from 500 to 540 (0).
        Assert.Equal((-1.37f, 0f), (F(floor.labels[0].pos.z), F(floor.tables[0].pos.z)));   // from -1.259 and -0.148: -30, 40 pixels
        // The handle's 27 pixels are 27/270 = 0.1 m, which added to the typed 1.5 makes 1.6.
        Assert.Equal(1.6f, F(floor.dimensionLines[0].p2.pos.x) - F(floor.dimensionLines[0].p1.pos.x), 3);   // typed 1.5, then its end's handle
        // The indent was set by the 50 pixels between 300 and 350 (0.185 m). The handle's 20
        // pixels add 0.074, giving 0.259.
        Assert.Equal(0.259f, System.BitConverter.Int32BitsToSingle(floor.dimensionLines[0].indent), 3);   // from 0.185: its indent's handle
        // The middle point (400, 440) dragged to 480 gives (480 − 540)/270 = −0.222. The end (500,
        // 440) dragged to 400 gives −0.519. The added point makes three.
        Assert.Equal((3, -0.222f, -0.519f), (floor.polygonalChains[0].points.Count, F(floor.polygonalChains[0].points[1].pos.z), F(floor.polygonalChains[0].points[2].pos.z)));   // its middle point, then its end dragged 40 pixels
        // Colour channels are stored as float bits. Blue 0000FF gives b = 1.
        Assert.Equal(("Hall", 30, 1f, "Door"), (floor.labels[0].caption, floor.labels[0].size, System.BitConverter.Int32BitsToSingle(floor.labels[0].color.b), floor.noteObjects[0].text));
        Assert.Single(floor.dimensionLines);
        Assert.Single(floor.polygonalChains);
        Assert.Single(floor.labels);
        Assert.Single(floor.noteObjects);
        Assert.Single(floor.tables);
        AssertEditedFigure(floor);
        // This assumes the deletion's save and the undo's save are the last two versions, with no
        // save of the app's own after them.
        floor = SavedFloor(server, Versions(server) - 1);   // deleted
        Assert.Empty(floor.dimensionLines);
        Assert.Empty(floor.polygonalChains);
        Assert.Empty(floor.labels);
        Assert.Empty(floor.noteObjects);
        Assert.Empty(floor.tables);
        Assert.Empty(floor.figures);
        floor = SavedFloor(server, Versions(server));   // undone (Ctrl+Z): each back, the label with its text
        Assert.Equal(("Hall", "Door"), (Assert.Single(floor.labels).caption, Assert.Single(floor.noteObjects).text));
        Assert.Single(floor.dimensionLines);
        Assert.Single(floor.polygonalChains);
        Assert.Single(floor.tables);
        AssertEditedFigure(floor);
    }

    /// <summary>
    /// Rounding to 3 decimals lets tuples of floats be compared with plain equality.
    /// </summary>
    static float F(int bits) => (float)System.Math.Round(System.BitConverter.Int32BitsToSingle(bits), 3);
    // a drawing picked under the mouse and dragged by (dx, dy) pixels
    static string Drag(int x, int y, int dx, int dy) =>
        $"click 100 100\nwait 5\nmouse {x} {y}\nwait 3\nkeydown Mouse0\nwait 2\nmouse {x + dx / 2} {y + dy / 2}\nwait 2\nmouse {x + dx} {y + dy}\nwait 3\nkeyup Mouse0\nwait 5\n";

    /// <summary>
    /// The picture is copied next to the test binaries. The image drawing uploads it as a lot,
    /// which is checked as 1000001 above.
    /// </summary>
    static readonly string Image = Path.Combine(System.AppContext.BaseDirectory, "data", "catalog", "images", "101.png");   // a catalogue picture

    static void AssertEditedFigure(MainScene.PFloor floor)   // the image deleted, the figure moved, dashed and red
    {
        var figure = Assert.Single(floor.figures);
        Assert.Equal(1, figure.lineType);
        Assert.Equal((1f, 0f), (System.BitConverter.Int32BitsToSingle(figure.lineColor.r), System.BitConverter.Int32BitsToSingle(figure.lineColor.g)));
        // 100 pixels are 100/270 = 0.370 m, so −0.963 + 0.370 = −0.593.
        Assert.Equal(-0.593f, System.BitConverter.Int32BitsToSingle(figure.pos.x), 2);   // from -0.963: 100 pixels of the plan
    }

    /// <summary>
    /// This assumes versions are numbered from 1 with no gaps, so the count is the last version's
    /// number.
    /// </summary>
    static int Versions(ServerAndHost server) => Directory.GetFiles(server.DataPath("projects/1"), "v*.u3d").Length;

    // The project's first floor as saved on the replacement (projects/1/v1.u3d, the app's binary format).
    static MainScene.PFloor SavedFloor(ServerAndHost server, int version = 1)
    {
        using var file = File.OpenRead(server.DataPath($"projects/1/v{version}.u3d"));
        // Only the first floor is read. These projects have one floor.
        return ProtoBuf.Serializer.Deserialize<MainScene.CommonFlatConf>(file).floors[0];
    }
}
