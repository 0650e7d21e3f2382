using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The hidden developer panel's exports, from the start: in a new project, a 2 m room of four walls with a chair
// from the catalogue in it, in 3D, Ctrl+Shift+8 while holding 2 opens the panel; its OBJ export writes the floor's 3D
// meshes (the walls' sides and tops, the room's floor and ceiling, the chair) to the file the save dialog answers, its
// XML export writes the project XML to the app's Data folder, and its send puts the same XML on the user's drive of the
// replacement (/projects/sendFile). Its lists: two steps undone (Ctrl+Z takes the room's selection and the chair away) are
// redone from the history list's entry, one after the other, the furniture list selects the chair, the materials' list lists
// the scene's surfaces, a row's colour is changed, a row cleared and all cleared (clicks at their places), the paint sets
// open, the custom favourites' set kept in the user's settings is listed, renamed and saved. Behind the drawings' gate (the
// test's in-process tariff), in 2D a label is drawn; the chair and the label make a custom set, placed at a click, removed.
public class DevPanelTests
{
    const string Chord = "keydown Alpha2\nkeydown LeftControl\nkeydown LeftShift\nkey Alpha8\nkeyup LeftShift\nkeyup LeftControl\nkeyup Alpha2\nwait 5\n";

    static string Click(int x, int y) => $"mouse {x} {y}\nwait 3\nclick {x} {y}\nwait 10\n";

    [Fact]
    public void PanelOpensByItsChordAndExportsTheSceneToObjAndTheProjectToXml()
    {
        using var server = ServerAndHost.StartInProcess();   // behind the drawings' gate (the label of the custom set)
        server.GivePaidTariff(new System.Text.Json.Nodes.JsonObject { ["options"] = new System.Text.Json.Nodes.JsonObject { ["editor.drawings"] = true } });
        server.CreateProject("Flat");   // the page's cabinet creates the project
        string obj = Path.Combine(server.Dir, "out", "house.obj");
        Directory.CreateDirectory(Path.GetDirectoryName(obj));
        // a custom favourites' set the user keeps in the settings (as the old object window adds it): "Corner", the chair
        Directory.CreateDirectory(server.DataPath("users/1"));
        File.WriteAllText(server.DataPath("users/1/settings.json"), "{\"checksum\":\"1\",\"settings\":{\"custom_favourite_lots\":\"" +
            System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("\n\r\n\u0006Corner\u0012\u0003104")) + "\"}}");

        string output = server.RunHost("wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
            "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 120\n" +
            "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\nkey Alpha2\nwait 10\n" +   // a room by its corners (-2, -1) … (0, 1)
            string.Concat(new[] { (420, 270), (960, 270), (960, 810), (420, 810), (420, 270) }.Select(p => $"mouse {p.Item1} {p.Item2}\nwait 3\nclick {p.Item1} {p.Item2}\nwait 15\n")) +
            "key Escape\nwait 10\npress SearchButton\nwait 5\npress SearchButton\nwait 5\ntype Malmo\nkey Return\nwait 30\n" +
            "mouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse 690 540\nwait 10\nkeyup Mouse0\nwait 60\n" +   // the chair at (-1, 0)
            Click(550, 400) + "web SetView \"3d\"\nwait 150\n" +   // the room selected (the chair's deselection a step of its own)
            Chord + $"file {obj}\npress SaveSceneObj\nwait 30\npress ResaveProjectXML\nwait 5\npress ExportToU3D\nwait 60\n" +
            "keydown LeftControl\nkey Z\nwait 30\nkey Z\nkeyup LeftControl\nwait 30\npress ShowFurnList\ntext FurnitureList\npress CloseFurnList\n" +   // both undone
            "press ShowURList\ntext URList\n" + Click(1560, 920) + "wait 50\npress HideURList\n" +   // the history's first entry, clicked at its place, redoes both
            "press ShowFurnList\ntext FurnitureList\npress SelectFurn(Clone)\npress CloseFurnList\npress ShowMatList\ntext HiddenMatLister\n" +
            // the materials: the first row's (the floor's) colour made green, the third's (the walls' White paint) cleared, all cleared
            Click(1360, 920) + "press Hex\ntype 00FF00\nkey Return\npress OK\nwait 5\n" + Click(1760, 840) + "wait 30\ntext HiddenMatLister\n" +
            Click(1560, 400) + "wait 60\ntext HiddenMatLister\npress CloseMatList\n" +
            "press ShowPaintsList\nwait 5\ntext PaintsList\npress ClosePaintsList\ntext PaintsList\n" +
            "press ShowCustomFavs\nwait 20\ntext CustomFavs\npress CustomFav(Clone)/InputField\ntype Reading corner\nkey Return\npress SaveFavs\npress CloseCustomFavs\n" +
            // in 2D a label drawn (T); the chair and the label selected, added as a custom set (its adder cancelled once), a second
            // add with nothing selected refused, the set placed at a click and removed; saved
            "web SetView \"2d\"\nwait 60\nkey T\nwait 3\n" + Click(560, 340) + "type Hall\nwait 3\nkey Escape\nwait 3\n" +
            Click(690, 540) + "keydown LeftControl\n" + Click(565, 340) + "keyup LeftControl\n" + Chord + "press ShowCustomSets\nwait 5\n" +
            Click(1460, 400) + Click(1650, 330) + "text AddSet\n" + Click(1460, 400) + Click(1500, 330) + "type Corner set\nkey Return\nwait 5\ntext CustomSets\n" +
            Click(200, 950) + Click(1460, 400) + "text HintsParent\n" + Click(1620, 920) + Click(300, 500) + "wait 60\n" + Click(1710, 920) + "text CustomSets\n" +
            Click(1610, 400) + "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\n" +
            "quit\nwait 5\npress Confirm\nwait 150\n");

        Assert.Contains("VPN connection", output);   // the panel's OnEnable ran: the chord opened it
        // its lists: the furniture (empty after the undo), the history (the undone step first, a redo), the furniture again
        // (the chair back, selected by its item), the scene's materials (a row each), the paint sets (opened, then closed)
        // (the history's two steps redone one after the other: the chair's model there before its deselection)
        Assert.Matches("TEXT FurnitureList: \n[\\s\\S]*TEXT URList: undo.actions\nundo.object.select.remove <color=#9e9e9eff>Chair Malmo[\\s\\S]*" +
            "undo.object.add <color=#9e9e9eff>Chair Malmo[\\s\\S]*Instance model 2DFurn_\\d+_104_Chair Malmo .*\n[\\s\\S]*Remove from MS3D Chair\n[\\s\\S]*" +
            "TEXT FurnitureList: Chair Malmo\nSELECT MS: 2DFurn_\\d+_104_Chair Malmo\n", output);
        Assert.DoesNotContain("[Exception]", output);
        Assert.Matches("TEXT HiddenMatLister: RAL 9010 / Oak parquet \\| [\\d.]+m² — \\d+_colfloor \\| .*RAL 9010 / White paint \\| [\\d.]+m² — \\d+_colwall", output);
        // the floor's colour no longer white, the walls' paint cleared (all their sides: one row), then all cleared (one row a side's kind)
        Assert.Matches("TEXT HiddenMatLister: Oak parquet \\| [\\d.]+m² — \\d+_colfloor \\| Ceiling white \\| .* \\| RAL 9010 \\| [\\d.]+m² — \\d+_colwall\n", output);
        Assert.Matches("TEXT HiddenMatLister: RAL 9010 \\| [\\d.]+m² — \\d+_colfloor \\| RAL 9010 \\| [\\d.]+m² — \\d+_colwall\n", output);
        Assert.Matches("TEXT PaintsList: \n[\\s\\S]*No UI element named PaintsList", output);
        // the favourites' set listed, renamed and saved: the user's settings keep the new name
        Assert.Contains("TEXT CustomFavs: Chair Malmo; cols: 0 | Corner", output);
        string favs = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(server.DataPath("users/1/settings.json")))["settings"]["custom_favourite_lots"].ToString();
        Assert.Contains("\n\u000eReading corner\u0012\u0003104", System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(favs)));
        // the custom set: the chair and the label added, refused with nothing selected, placed at the click, removed
        Assert.Matches("add set with 1 furns and 1 labels\nTEXT CustomSets: Corner set\nTEXT HintsParent: Select more than one object.[\\s\\S]*" +
            "create 1 furns and 1 labels[\\s\\S]*TEXT CustomSets: \n", output);
        Assert.Contains("No UI element named AddSet", output);   // its adder cancelled
        string last = Directory.GetFiles(server.DataPath("projects/1"), "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1))).Last();
        var floor = ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(last)).floors.Single();
        Assert.Equal(new[] { "104", "104" }, floor.furnitures.Select(f => f.lotId));
        Assert.Equal(new[] { "Hall", "Hall" }, floor.labels.Select(l => l.caption));
        string saved = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(last));   // the surfaces' materials: the default one
        Assert.Contains("\n\u0005floor\u0012\t\n\u0007default", saved);
        Assert.Equal(4, Regex.Matches(saved, "wall3d_\\d_p1\u0012\t\n\u0007default").Count);
        // the OBJ's objects, each with its vertices (before its group line) and triangles (after it)
        var groups = new List<(string name, int v, int f)>();
        int v = 0;
        foreach (string line in File.ReadAllLines(obj))
            if (line.StartsWith("v ")) v++;
            else if (line.StartsWith("g ")) { groups.Add((line.Substring(2), v, 0)); v = 0; }
            else if (line.StartsWith("f ")) groups[^1] = (groups[^1].name, groups[^1].v, groups[^1].f + 1);
        var names = groups.Select(g => Regex.Replace(g.name, "_\\d+$", "")).ToList();
        Assert.Equal(new[] { "floor", "ceil" }.Concat(Enumerable.Range(1, 4).Select(i => $"wall3d_{i}_p1"))   // the room's, with its walls' inner sides
            .Concat(Enumerable.Range(1, 4).SelectMany(i => new[] { $"wall3d_{i}_p2", $"wall3d_{i}_pu" })).Concat(new[] { "chair" }), names);
        foreach (var g in groups.Where(g => !g.name.StartsWith("chair")))
            Assert.True(g.f == g.v - 2 && g.v >= 4, g.name);   // each wall side, wall top, floor and ceiling: one flat polygon
        Assert.All(groups.Where(g => g.name.Contains("Part") || g.name.StartsWith("floor") || g.name.StartsWith("ceil")), g => Assert.Equal(4, g.v));
        Assert.Equal((8, 12), (groups[^1].v, groups[^1].f));   // the chair's box model: its 8 corners (the 24 vertices merged by place, as the exporter merges them), 12 triangles

        string xml = File.ReadAllText(Path.Combine(server.Dir, "home", "Data", "tempProj.xml"));
        Assert.StartsWith("<CommonFlatConf", xml.Substring(xml.IndexOf('\n') + 1));
        Assert.Equal(4, Regex.Matches(xml, "<PWall>").Count);
        Assert.Single(Regex.Matches(xml, "<PFurniture>"));
        string sent = server.DataPath("users/1/drive/project_1.xml");
        Assert.True(File.Exists(sent), output);
        Assert.Equal(4, Regex.Matches(File.ReadAllText(sent), "<PWall>").Count);
    }

    // The single-file JSON export of a selection ends within a few frames: its file closed, its progress done.
    [Fact]
    public void SingleFileJsonExportEnds()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "telromex-json-" + System.Guid.NewGuid().ToString("N"))).FullName;
        var export = ObjExporter.ExportSelectionToSingleTreeWebGLJSON(new UnityEngine.Transform[0], "house", dir, 0);
        int frames = 0;
        while (export.MoveNext() && ++frames < 100) { }
        Assert.True(frames < 100, "the export did not end");
        Assert.Equal(1f, ObjExporter.exportProgress);
        using (File.Open(Path.Combine(dir, "house.js"), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }   // closed
        Directory.Delete(dir, true);
    }
}
