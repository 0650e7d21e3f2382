using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Job 23, the hidden developer panel's exports, from the start: in a new project, a 2 m room of four walls with a chair
// from the catalogue in it, in 3D, Ctrl+Shift+8 while holding 2 opens the panel; its OBJ export writes the floor's 3D
// meshes (the walls' sides and tops, the room's floor and ceiling, the chair) to the file the save dialog answers, its
// XML export writes the project XML to the app's Data folder, and its send puts the same XML on the user's drive of the
// replacement (/projects/sendFile). Its lists: a step undone (Ctrl+Z takes the chair away) is redone from the history
// list's entry, the furniture list selects the chair, the materials' list lists the scene's surfaces, the paint sets open,
// the custom favourites' set kept in the user's settings is listed, renamed and saved.
public class DevPanelTests
{
    [Fact]
    public void PanelOpensByItsChordAndExportsTheSceneToObjAndTheProjectToXml()
    {
        using var server = ServerAndHost.Start();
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
            "web SetView \"3d\"\nwait 150\n" +
            "keydown Alpha2\nkeydown LeftControl\nkeydown LeftShift\nkey Alpha8\nkeyup LeftShift\nkeyup LeftControl\nkeyup Alpha2\nwait 5\n" +
            $"file {obj}\npress SaveSceneObj\nwait 30\npress ResaveProjectXML\nwait 5\npress ExportToU3D\nwait 60\n" +
            "keydown LeftControl\nkey Z\nkeyup LeftControl\nwait 30\npress ShowFurnList\ntext FurnitureList\npress CloseFurnList\n" +   // the chair undone
            "press ShowURList\ntext URList\npress URLabel(Clone)\nwait 30\npress HideURList\n" +   // the history's first entry redoes it
            "press ShowFurnList\ntext FurnitureList\npress SelectFurn(Clone)\npress CloseFurnList\npress ShowMatList\ntext HiddenMatLister\npress CloseMatList\n" +
            "press ShowPaintsList\nwait 5\ntext PaintsList\npress ClosePaintsList\ntext PaintsList\n" +
            "press ShowCustomFavs\nwait 20\ntext CustomFavs\npress CustomFav(Clone)/InputField\ntype Reading corner\nkey Return\npress SaveFavs\npress CloseCustomFavs\n" +
            "quit\nwait 5\npress Confirm\nwait 150\n");

        Assert.Contains("VPN connection", output);   // the panel's OnEnable ran: the chord opened it
        // its lists: the furniture (empty after the undo), the history (the undone step first, a redo), the furniture again
        // (the chair back, selected by its item), the scene's materials (a row each), the paint sets (opened, then closed)
        Assert.Matches("TEXT FurnitureList: \n[\\s\\S]*TEXT URList: undo.actions\nundo.object.add <color=#9e9e9eff>Chair Malmo[\\s\\S]*" +
            "TEXT FurnitureList: Chair Malmo\nSELECT MS: 2DFurn_\\d+_104_Chair Malmo\n", output);
        Assert.Matches("TEXT HiddenMatLister: RAL 9010 / Oak parquet \\| [\\d.]+m² — \\d+_colfloor \\| .*RAL 9010 / White paint \\| [\\d.]+m² — \\d+_colwall", output);
        Assert.Matches("TEXT PaintsList: \n[\\s\\S]*No UI element named PaintsList", output);
        // the favourites' set listed, renamed and saved: the user's settings keep the new name
        Assert.Contains("TEXT CustomFavs: Chair Malmo; cols: 0 | Corner", output);
        string favs = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(server.DataPath("users/1/settings.json")))["settings"]["custom_favourite_lots"].ToString();
        Assert.Contains("\n\u000eReading corner\u0012\u0003104", System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(favs)));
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
}
