using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// The plan's export. From the start the unpaid user's export is refused (Shift+E by the tariff, the export window's
// SVG plan by the payment check); behind the gate (a paid tariff given by the test in-process) the export window makes a PNG
// plan of the chosen preset, the SVG plan and a wall elevation of a typed width; the replacement keeps each in the user's gallery.
public class PlanExportTests
{
    // From the start, signed in with a project open (the page's lines), the unpaid user: Shift+E (GLobalUI.ShowExportMenu)
    // is refused by the tariff (AllowPlanExport); the top panel's PlanToggle opens the export window, whose SVG plan is
    // refused by the payment check (/projects/checkProduct: not allowed on the user's tariff).
    [Fact]
    public void FromTheStartShiftEAndThePlansPaymentAreRefusedToTheUnpaidUser()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");
        string output = server.RunHost(SpecificationTests.SignIn +
            "keydown LeftShift\nkey E\nkeyup LeftShift\nwait 1\ntext HintsParent\n" +
            "press RenderBlok/PlanToggle\nwait 10\ntext PlanSettings\n" +
            "press PlanSettings/ExportType\npress Item 2: SVG\npress PlanSettings/ExportButton\nwait 30\ntext HintsParent\nquit\nwait 30\n");
        // Shift+E alone is refused by the tariff before any window opens, so the export window
        // checked next can only be reached through PlanToggle.
        Assert.Contains("TEXT HintsParent: Not allowed on your tariff", output);
        Assert.Contains("TEXT PlanSettings: 2d plan settings | JPG", output);
        // The server answers with status 200 and success false, so the refusal is in the body and
        // not in the status code. The byte count varies, hence \d+.
        Assert.Matches(@"/projects/checkProduct \(\d+ bytes\) response is \[200\]\{""success"":false,""errorText"":""Method not allowed""", output);
        Assert.Contains("TEXT HintsParent: The plan was not exported | Not allowed on your tariff", output);
    }

    // Behind the gate, from the start: an L-shaped room drawn; Shift+E opens the export window: its PNG plan at the A4 preset (upright:
    // 1240 x 1754) and its SVG plan (ScanRoomContainer.FloorToSVG, the scene's StandClient: the walls as polygons), then
    // the room's wall elevations (its settings window's WallsPlanButton, in 3D: each wall named by its two corners) exported as a JPG 1200 pixels wide; each
    // payment confirmed; the standard colour scheme (a tariff with plan colours) copied, the copy's wall and text colours
    // chosen by its colour buttons (the colour chooser), its room type by the types' menu, the standard scheme chosen
    // by its toggle and the copy again by its own, the plans made with it (the SVG's walls red), the copy kept when the
    // window closes (its colours shown again by its buttons; its room type's colour changed and cancelled, the chooser closed)
    // and, the app started again, kept with that colour and deleted. The images are what the stand-in's camera gives (the renderer is not rebuilt): their size is the app's.
    [Fact]
    public void BehindTheGatePngAndSvgPlansAndAWallElevationOfTheAskedSizeAreKept()
    {
        using var server = ServerAndHost.StartInProcess();
        // The options go on the tariff before RunHost starts the host, so the first Shift+E
        // already finds the export allowed.
        server.GivePaidTariff(new JsonObject { ["options"] = new JsonObject { ["editor.exportPlan"] = true, ["editor.planColors"] = true, ["editor.drawings"] = true } });
        server.CreateProject("Flat");
        // Each export waits for the payment balloon, confirms it and reads the hint. It is used
        // three times, so three orders are expected below.
        const string Pay = "press PlanSettings/ExportButton\nwait 60\ntext ConfirmBaloon/Window\npress Confirm\nwait 60\ntext HintsParent\n";
        // an L-shaped room (key 2, its six corners; the notch at the top right)
        string room = "key Alpha2\nwait 10\n" + string.Concat(new[] { (500, 300), (900, 300), (900, 520), (720, 520), (720, 760), (500, 760), (500, 300) }
            .Select(p => $"mouse {p.Item1} {p.Item2}\nwait 3\nclick {p.Item1} {p.Item2}\nwait 15\n")) + "key Escape\nwait 10\n";
        // The seventh click returns to the first corner and closes the contour. Six corners give
        // the six walls that the polygon count and the twelve corner names check.
        string output = server.RunHost(SpecificationTests.SignIn + room +
            "key T\nwait 3\nmouse 300 600\nwait 3\nclick 300 600\nwait 3\ntype Hall & kitchen\nwait 3\nkey Escape\nwait 3\n" +   // a label, its text with an ampersand
            "keydown LeftShift\nkey E\nkeyup LeftShift\nwait 10\ntext PlanSettings\n" +
            "press Scheme(Clone)/Copy\n" +   // the standard colour scheme copied (the first row); its wall, text, room type and type's colours
            "wait 2\nclick 120 710\n" + Color("FF0000") + "click 360 710\n" + Color("0000FF") +
            "click 190 850\nwait 2\nclick 240 850\nwait 2\nclick 120 850\n" + Color("00FF00") + "click 380 850\n" +
            "click 850 850\nwait 2\nclick 350 850\nwait 2\nclick 350 850\nwait 2\n" +   // the standard scheme chosen, then the copy (its toggle off, on)
            "press PlanSettings/ExportType\npress Item 1: PNG\n" + Pay +
            "press PlanSettings/ExportType\npress Item 2: SVG\n" + Pay +
            "press PlanSettings/CloseButton\nwait 10\n" +
            "web GalleryClose true\nkeydown LeftShift\nkey E\nkeyup LeftShift\nwait 10\ntext SchemesGroup\n" +
            "click 320 710\nwait 5\ntext Hex\npress Cancel\nwait 5\nclick 560 710\nwait 5\ntext Hex\npress Cancel\nwait 5\n" +   // the copy now third
            "click 320 850\nwait 5\ntext Hex\npress Hex\nwait 2\ntype FFFF00\nkey Return\nwait 5\npress Cancel\nwait 5\ntext ColorPicker\n" +   // its room type's colour
            "press PlanSettings/CloseButton\nwait 10\nclick 600 400\nwait 20\npress WallsPlanButton\nwait 120\ntext Walls plans\n" +
            "press WallsPlanPanel/ExportButton\nwait 10\npress PlanSettings/ExportType\npress Item 0: JPG\n" +
            "press PlanSettings/SizeGroup/ResX\ntype 1200\nkey Return\nwait 5\ntext PlanSettings\n" + Pay + "quit\nwait 30\n", 120000);
        Assert.Contains("TEXT PlanSettings: 2d plan settings", output);   // Shift+E opens the window for the paid user
        // (.*\n)* lets other log lines sit between the reads. The Hex reads must come in the order
        // red, blue, green, and the warning shows the chooser was closed after Cancel.
        Assert.Matches(@"TEXT SchemesGroup: Standard colors copy \| Living room \| Standard colors \| 4\n(.*\n)*TEXT Hex: FF0000FF\n(.*\n)*TEXT Hex: 0000FFFF\n(.*\n)*TEXT Hex: 00FF00FF\n(.*\n)*\[Warning\] No UI element named ColorPicker\n", output);   // copied, its room type and colours kept
        Assert.Contains("TEXT ConfirmBaloon/Window: Confirm the payment | 1 × Plan export from your goods", output);
        Assert.Contains("TEXT HintsParent: The plan is in the project's gallery", output);
        Assert.Contains("TEXT Walls plans: F | A | A | B | B | C | C | D | D | E | E | F", output);   // each wall's two corners
        Assert.Contains("TEXT PlanSettings: Export wall elevations | JPG", output);
        Assert.Contains("TEXT HintsParent: The wall elevations are in the project's gallery", output);
        var orders = File.ReadAllLines(server.DataPath("users/1/orders.jsonl")).Select(l => JsonNode.Parse(l)).ToArray();
        // The SVG order carries the preset's PNG size. The elevation keeps the height 1754 while
        // its width is the typed 1200, since only ResX is typed.
        Assert.Equal(new[] { ("eplan", "png", "1240", "1754"), ("eplan", "svg", "1240", "1754"), ("wallplan", "jpg", "1200", "1754") },
            orders.Select(o => ((string)o["act"], (string)o["file_ext"], (string)o["w"], (string)o["h"])));
        // 1240 x 1754 is A4 upright at 150 dpi: 210 mm / 25.4 × 150 ≈ 1240 and 297 mm / 25.4 × 150
        // ≈ 1754.
        Assert.Equal((1240, 1754), ImageSize(server.DataPath("users/1/files/gallery/1/map.png")));
        string svg = File.ReadAllText(server.DataPath("users/1/files/gallery/2/map.svg"));   // the six walls, drawn by FloorToSVG
        Assert.Contains(".Wall{stroke:rgb(255,0,0);fill:rgb(255,0,0)", svg);   // the copy's wall colour
        // The pattern keeps the space before "=" exactly as FloorToSVG writes it.
        Assert.Matches("class =\"Room room_\\d+\" stroke =\"rgb\\(213,200,183\\)\"", svg);   // the room in its type's colour (the served living room)
        // Exactly six polygons, one for each wall of the L-shaped room.
        Assert.Equal(6, System.Text.RegularExpressions.Regex.Matches(svg, "<polygon id=\"wall_\\d+\" points=\"[-0-9., ]+\" class =\"Wall\"/>").Count);
        Assert.Contains(">Hall &amp; kitchen</text>", svg);   // the label's text escaped
        Assert.Equal((1200, 1754), ImageSize(server.DataPath("users/1/files/gallery/3/map.jpg")));
        // This is a second host run on the same server. The copy's green room type read here shows
        // the scheme outlived the restart before it is deleted.
        output = server.RunHost(SpecificationTests.SignIn + "keydown LeftShift\nkey E\nkeyup LeftShift\nwait 10\ntext SchemesGroup\nclick 320 850\nwait 5\ntext Hex\npress Cancel\nwait 5\n" +
            "press Scheme(Clone)/Delete\nwait 2\npress Confirm\nwait 2\ntext SchemesGroup\nquit\nwait 30\n");   // the copy deleted
        Assert.Matches(@"TEXT SchemesGroup: Standard colors copy \| Living room \| Standard colors \| 4\n(.*\n)*TEXT Hex: 00FF00FF\n(.*\n)*TEXT SchemesGroup: Standard colors \| 4\n", output);
    }

    /// <summary>
    /// The hex is typed without alpha, and the chooser reads it back with FF appended (FF0000
    /// becomes FF0000FF).
    /// </summary>
    static string Color(string hex) => $"wait 5\npress Hex\nwait 2\ntype {hex}\nkey Return\nwait 5\npress OK\nwait 10\n";   // in the colour chooser

    static (int, int) ImageSize(string file)
    {
        using var stream = File.OpenRead(file);
        // Only the header is read. Value throws InvalidOperationException when the format is not
        // recognised.
        var info = StbImageSharp.ImageInfo.FromStream(stream).Value;
        return (info.Width, info.Height);
    }
}
