using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static InProcess;

// Doors and windows, from the start: in a new project a room drawn by its corners, the catalogue's door dragged onto
// its bottom wall and flipped (Y), its window onto its left wall, resized in the settings window and flipped; in 3D their
// models load, and the saved project holds them on their walls as they were left.
// In the test's process: a Doors and a Windows lot of the replacement's catalogue dropped on a wall as the drop
// (EndDragLotFunctions.OnEndDragLotHoleIE) creates them (HoleManager.CreateDoor/CreateWindow on the hovered wall), the
// floor's 3D build cuts their openings and stands their models in them; resized and flipped, the rebuild follows.
public class DoorsWindowsTests
{
    const string SignIn = "wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 120\n" +
        "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\n";

    // the lot found by the catalogue's search (the list's first, at its top left) dragged to the plan's point X Y
    static string DragFound(string text, int x, int y) =>
        $"press resetSearchButton\npress SearchButton\nwait 5\ntype {text}\nkey Return\nwait 30\n" +
        $"mouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse {x} {y}\nwait 10\nmouse {x} {y + 1}\nwait 10\nkeyup Mouse0\nwait 60\n";

    [Fact]
    public void ADoorAndAWindowAreDraggedOntoTheWallsOfARoomResizedFlippedAndSaved()
    {
        using var server = ServerAndHost.Start();
        server.CreateProject("Flat");
        string output = server.RunHost(SignIn + "key Alpha2\nwait 10\n" +   // a 2 m room, corners (-2, -1) … (0, 1), 270 pixels a metre
            string.Concat(new[] { (420, 270), (960, 270), (960, 810), (420, 810), (420, 270) }.Select(p => $"mouse {p.Item1} {p.Item2}\nwait 3\nclick {p.Item1} {p.Item2}\nwait 15\n")) +
            "key Escape\nwait 10\npress SearchButton\nwait 5\n" +
            DragFound("door", 690, 270) + "text PlanObjectGUI/Caption\nkey Y\nwait 10\n" +   // onto the bottom wall at (-1, -1), flipped
            DragFound("Window", 420, 540) + "text PlanObjectGUI/Caption\npress widthInput\nwait 2\ntype 1.8\nkey Return\nwait 10\nkey Y\nwait 10\n" +   // the left wall at (-2, 0)
            "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 60\n" +
            "web SetView \"3d\"\nwait 120\nquit\nwait 5\npress Confirm\nwait 150\n", 120000);

        Assert.DoesNotContain("[Exception]", output);
        Assert.Contains("SELECT MS: Door_6_Interior door", output);           // the dropped door, selected
        Assert.Contains("SELECT MS: Window_7_Window two-pane", output);
        Assert.Contains("TEXT PlanObjectGUI/Caption: Door\n", output);      // their settings window headed by their group's word
        Assert.Contains("TEXT PlanObjectGUI/Caption: Window\n", output);
        string log = server.Log;
        Assert.Contains("GET catalog.telromex.example/files/catalog/models/111.pab -> 200", log);   // the 3D build loads their models
        Assert.Contains("GET catalog.telromex.example/files/catalog/models/121.pab -> 200", log);
        string saved = Directory.GetFiles(server.DataPath("projects/1"), "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1))).Last();
        var walls = ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(saved)).floors.Single().walls;
        var door = walls.SelectMany(w => w.doors ?? new List<FSDoor>()).Single();
        var window = walls.SelectMany(w => w.windows ?? new List<FSWindow>()).Single();
        Assert.Equal("111", door.lotID);
        Assert.Equal(0.9f, door.width, 3);
        Assert.Equal(3, door.openType);                                        // flipped: it opens the other way (1 as dropped)
        Assert.Equal("121", window.lotID);
        Assert.Equal(1.8f, window.width, 3);                                   // resized
        Assert.True(window.mirrored);
        Assert.Equal(0.9f, window.over_floor, 3);                              // the lot's SetupBeginOverfloor
        Assert.NotEqual(walls.Single(w => w.doors?.Count > 0).id, walls.Single(w => w.windows?.Count > 0).id);
    }

    [Fact]
    public void ADoorAndAWindowDroppedOnAWallStandInTheirOpeningsAndFollowResizeAndFlip()
    {
        UGlobalParameters handlerBefore = UGlobalParameters.handler;
        WithServer(null, (dir, data) =>   // the signed-in user, whose catalogue the drop's lots come from
        {
            try
            {
                List<Lot> lots = null;
                RunLive(CatalogObjectStatic.GetLotsByIds(new List<string> { "111", "121" }, r => lots = r.lots));
                Lot doorLot = lots.Find(l => l.id == "111"), windowLot = lots.Find(l => l.id == "121");

                var globals = new GameObject("UGlobalParameters");   // the scene's object, asleep (no settings panel here)
                globals.SetActive(false);
                UGlobalParameters.handler = globals.AddComponent<UGlobalParameters>();

                Floor floor = new Floor("1");
                new Project().Flat.AddFloor(floor);
                SimplePoint a = new GameObject("a").AddComponent<SimplePoint>(), b = new GameObject("b").AddComponent<SimplePoint>();
                b.transform.position = new Vector3(4f, 0f, 0f);
                UFWallsPlan wall = new GameObject("wall").AddComponent<UFWallsPlan>();
                wall.pointStart = a;
                wall.pointEnd = b;
                a.walls.Add(wall);
                b.walls.Add(wall);
                wall.width = 0.2f;
                wall.height = 2.7f;
                wall.length = 4f;   // as the plan's wall build counts it
                wall.p1 = new Vector3(0f, 0f, -0.1f);
                wall.p2 = new Vector3(0f, 0f, 0.1f);
                wall.p3 = new Vector3(4f, 0f, 0.1f);
                wall.p4 = new Vector3(4f, 0f, -0.1f);
                wall.myFloor = floor;
                floor.walls.Add(wall);

                PlanManager.hoveredWall = wall;   // the drop: the lot let go over the wall, at 1 m and at 3 m along it
                UFDoor door = HoleManager.CreateDoor(doorLot, new Vector3(1f, 0f, 0f), null, false);
                PlanManager.hoveredWall = wall;
                UFWindow window = HoleManager.CreateWindow(windowLot, new Vector3(3f, 0f, 0f));
                Assert.NotNull(door);
                Assert.NotNull(window);
                Assert.Equal(new object[] { door }, wall.Doors.ToArray());
                Assert.Equal(new object[] { window }, wall.Windows.ToArray());

                Run(UFWallsSolid.Build(Vector3.zero, floor, null));
                Transform doorModel = door.instanceGO.transform, windowModel = window.instanceGO.transform;
                Assert.Same(floor.root3DObject.transform, doorModel.parent);
                Assert.True((doorModel.localPosition - new Vector3(1f, door.over_floor, 0f)).magnitude < 0.05f, doorModel.localPosition.ToString());   // models made from their bottom
                Assert.True((windowModel.localPosition - new Vector3(3f, window.over_floor, 0f)).magnitude < 0.05f, windowModel.localPosition.ToString());
                Assert.True(Mathf.Abs(windowModel.localScale.x - 1f) < 1e-3f, windowModel.localScale.ToString());

                window.width = 1.8f;   // resized to 1.8 m and flipped
                window.MirrorObject();
                Run(UFWallsSolid.Build(Vector3.zero, floor, null));
                windowModel = window.instanceGO.transform;
                Assert.True(Mathf.Abs(windowModel.localScale.x + 1.5f) < 1e-3f, windowModel.localScale.ToString());
            }
            finally
            {
                UGlobalParameters.handler = handlerBefore;
                PlanManager.hoveredWall = null;
            }
        });
    }

    // A door lot with the add-platband modifier and no parametric platband is built with a platband on each side.
    [Fact]
    public void ADoorLotWithAddPlatbandIsBuiltWithItsPlatband()
    {
        WithServer(null, (dir, data) =>
        {
            List<Lot> lots = null;
            RunLive(CatalogObjectStatic.GetLotsByIds(new List<string> { "111" }, r => lots = r.lots));
            Lot doorLot = new Lot(lots[0]);
            doorLot.Set2DModifierValues("AddPlatband", new List<string> { "" });
            GameObject built = null;
            RunLive(BuildLotsManager.BuildLot(doorLot, Vector3.zero, Quaternion.identity, go => built = go));
            Transform platband = built.transform.Find("Platband");
            Assert.NotNull(platband);
            Bounds bounds = platband.GetComponent<MeshRenderer>().bounds;   // a frame on the door's front (z 0.05) and back
            Assert.True(Mathf.Abs(bounds.center.z) < 0.001f && bounds.extents.z > 0.05f && bounds.size.y > 2f, bounds.ToString());
            Assert.Contains(built.GetComponent<MaterialSetter>().confs, c => c.id == "platband" && c.mr == platband.GetComponent<MeshRenderer>());
        });
    }

    // Behind the tariff gate: the window editor, opened from a user library category's add window, edits a window (a preset
    // of two panes, a profile picked, the right frame line dragged, a vertical line added by its button, it and the drag
    // undone and redone, the 3D view on and off, a horizontal line, both sizes typed, a pane made a door and one opening to
    // the left by its type menu, a sill, two moldings, one's size typed, a molding net) and saves it as a lot of that category
    // (TestWBuild.SaveAsNewLot), then closes without asking; started again, the lot's card opens it in the editor, which asks
    // before closing it changed, and updates the lot with its new width (TestWBuild.SaveLot); started again, the lot dragged
    // from the library onto a wall is a window of that size there.
    [Fact]
    public void TheWindowEditorIsLockedOnTheFreeTariffAndSavesAWindowAsAUserLotOnAPaidOne()
    {
        using var server = ServerAndHost.StartInProcess();
        string signIn = "wait 120\nweb TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
            "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 180\npress UserCatButton\nwait 10\n";
        string category = "press add-category-button\nwait 5\ntype My windows\nkey Return\nwait 30\npress AddButton\nwait 5\n";
        string free = server.RunHost(signIn + category + "press AddWindowButton/RootPanel\nwait 10\n", 120000);
        Assert.Matches("UI: UIInvokeFunction\\(\"QuickStoreOpen\",.*\"bannerAlias\":\"locked.windowEditor\"", free);   // the lock offers the store

        server.GivePaidTariff(new System.Text.Json.Nodes.JsonObject { ["options"] = new System.Text.Json.Nodes.JsonObject { ["editor.windowEditor"] = true } });
        string paid = server.RunHost(signIn + "press AddButton\nwait 5\npress AddWindowButton\nwait 30\n" +
            "mouse 200 200\nwait 2\npress PresetTwoPanes\nclick 200 200\nwait 5\npress Confirm\nwait 10\n" +   // 1.2 × 1.4 m, 108 pixels a metre
            "press ChooseProfileButton\nwait 3\npress Profiles/Profile(Clone)\nwait 3\n" +   // a 5 cm frame round it
            "mouse 1025 540\nwait 3\nkeydown Mouse0\nwait 3\nmouse 1050 540\nwait 3\nmouse 1079 540\nwait 3\nkeyup Mouse0\nwait 10\n" +   // the right line 0.5 m out
            "press VerticalLineButton\nclick 1019 600\nwait 10\n" +   // in the right pane; it and the drag undone, then redone
            "press UndoButton\nwait 5\npress UndoButton\nwait 5\ntext horInpit\npress RedoButton\nwait 5\npress RedoButton\nwait 5\ntext horInpit\n" +
            "press t_3d\nwait 30\npress t_2d\nwait 10\n" +
            "press HorizontalLineButton\nclick 900 560\nwait 10\n" +   // in the left pane
            "press horInpit\ntype 1.9\nkey Return\nwait 5\npress vertInput\ntype 1.6\nkey Return\nwait 5\n" +
            "mouse 928 508\nwait 3\nclick 928 508 1\nwait 5\npress DoorSection\nwait 3\nmouse 1052 459\nwait 3\npress SillButton\nwait 10\n" +   // a pane made a door, a sill on the bottom
            "mouse 990 540\nwait 3\nclick 990 540 1\nwait 5\npress OpenLeft\nwait 3\n" +   // a pane that opens to the left
            "mouse 1052 560\nwait 3\npress VertMaldingButton\nwait 5\nmouse 924 591\nwait 3\npress HorMaldingButton\nwait 5\n" +   // a molding across a pane each way
            "press HMalding(Clone)/Malding\nwait 3\ntext MaldingEditor\npress MaldingWidth\ntype 0.05\nkey Return\npress MaldingDepth\ntype 0.03\nkey Return\nwait 3\n" +
            "mouse 990 600\nwait 3\npress MaldingNetButton\nwait 5\npress NetHorInput\ntype 2\nkey Return\npress NetVertInput\ntype 1\nkey Return\npress CreateNetButton\nwait 5\n" +
            "press CreateLotButton\nwait 5\npress newLotName\nwait 2\ntype Arched window\nkey Return\npress OkButton\nwait 60\n" +
            "press ExitEditorButton\nwait 5\ntext ConfirmBaloon\ntext EditorUI\n", 120000);
        Assert.DoesNotContain("[Exception]", paid);
        Assert.Contains("TEXT horInpit: 1.3\nTEXT horInpit: 1.8\n", paid);     // undone: the preset's 1.2 m in its frame; redone: 1.7 m
        Assert.Contains("TEXT MaldingEditor: 0.02 | 0.02", paid);         // the molding's size before it is typed
        Assert.Contains("No UI element named ConfirmBaloon", paid);       // saved, the editor closes without asking
        Assert.Contains("No UI element named EditorUI", paid);
        Assert.Contains("libraries/editlot/ (", paid);
        var library = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(server.DataPath("users/1/library.json")));
        var lot = library["lots"].AsArray().Single();
        Assert.Equal("Arched window", (string)lot["caption"]);
        Assert.Equal("Windows", (string)lot["lotGroup"]);
        var hole = System.Text.Json.Nodes.JsonNode.Parse((string)lot["allModifiers"]["ParametricHole"][0]);
        Assert.Equal(10, hole["points"].AsArray().Count);                  // the preset's 6, 2 for each new line
        Assert.Equal(new[] { 0, 0, 0, 1 }, hole["sections"].AsArray().Select(sec => (int)sec["type"]).Order());   // its two panes, each split in two
        Assert.Equal(2, hole["sillLines"].AsArray().Count);
        Assert.Equal("pvc70", (string)hole["profileAlias"]);
        var open = hole["sections"].AsArray().Single(sec => (int)sec["openType"] != 0);
        Assert.Equal(2, (int)open["openType"]);                              // opens to the left, the molding net's 2 + 1 across it
        Assert.Equal(3, open["moldings"].AsArray().Count);
        Assert.Equal(3, hole["sections"].AsArray().Count(sec => sec["moldings"] != null));
        Assert.Contains(hole["sections"].AsArray().SelectMany(sec => sec["moldings"]?.AsArray() ?? new System.Text.Json.Nodes.JsonArray()),
            m => (float)m["size"]["x"] == 0.05f && (float)m["size"]["y"] == 0.03f);   // the molding's typed width and depth
        var x = hole["points"].AsArray().ToDictionary(p => (int)p["id"], p => (float)p["pos"]["x"]);
        Assert.Equal(0.6f / 1.7f, (x[3] - x[1]) / (x[4] - x[1]), 2);       // the preset's middle line, 0.6 m of 1.7 after the drag
        var cut = ((string)lot["allModifiers"]["CutContourData"][0]).Split('|').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        Assert.Equal(1.9f, cut.Where((v, i) => i % 2 == 0).Max() - cut.Where((v, i) => i % 2 == 0).Min(), 3);   // the sizes typed, with the frame
        Assert.Equal(1.6f, cut.Where((v, i) => i % 2 == 1).Max() - cut.Where((v, i) => i % 2 == 1).Min(), 3);
        Assert.EndsWith("/preview.png", (string)lot["preview"]);           // of the window the 3D view built
        Assert.Equal((string)lot["id"], (string)library["categories"].AsArray().Single(c => (string)c["name"] == "My windows")["lotsId"]);

        string edit = server.RunHost(signIn + "click 100 1060\nwait 60\npress LotsListRoot/InfoButton\nwait 10\npress ReloadLot\nwait 30\n" +   // its card's edit
            "press ChooseProfileButton\nwait 3\npress Profiles/Profile(Clone)\nwait 3\npress horInpit\nkey Backspace\nkey Return\ntext horInpit\n" +   // an empty width
            "press horInpit\ntype 2.1\nkey Return\nwait 5\n" +
            "press ExitEditorButton\nwait 3\ntext ConfirmBaloon\npress No\nwait 3\n" +   // changed: it asks, and stays
            "press CreateLotButton\nwait 5\npress UpdateLotButton\nwait 60\npress ExitEditorButton\nwait 5\ntext EditorUI\n", 120000);
        Assert.DoesNotContain("[Exception]", edit);
        Assert.Contains("TEXT ConfirmBaloon: Warning | close windows editor", edit);
        Assert.Contains("No UI element named EditorUI", edit);
        library = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(server.DataPath("users/1/library.json")));
        Assert.Equal((string)lot["id"], (string)library["lots"].AsArray().Single()["id"]);   // the same lot, updated
        Assert.Contains("TEXT horInpit: 0.11", edit);                                 // an empty width: the smallest, 1 cm in the frame
        var x2 = System.Text.Json.Nodes.JsonNode.Parse((string)library["lots"].AsArray().Single()["allModifiers"]["ParametricHole"][0])["points"].AsArray().ToDictionary(p => (int)p["id"], p => (float)p["pos"]["x"]);
        Assert.Equal(2.0f, x2[4] - x2[1], 2);                               // 2.1 with the frame, its panes not swapped

        server.CreateProject("Flat");
        string again = server.RunHost(signIn.Replace("press UserCatButton\nwait 10\n", "") +   // started again, the user library lists it
            "web OpenProject \"1\"\nwait 120\nweb ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\nkey Alpha2\nwait 10\n" +
            "mouse 420 270\nwait 3\nclick 420 270\nwait 15\nmouse 960 270\nwait 3\nclick 960 270\nwait 15\nkey Escape\nwait 10\n" +
            "press UserCatButton\nwait 30\nclick 100 1060\nwait 60\n" +
            "mouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse 690 270\nwait 10\nmouse 690 271\nwait 10\nkeyup Mouse0\nwait 60\ntext widthInput\n" +
            "web SetView \"3d\"\nwait 90\nkeydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 60\n", 120000);
        Assert.Contains("SELECT MS: Window_2_Arched window", again);                   // ... and it goes into a wall as a window, built in 3D
        Assert.Contains("TEXT widthInput: 2.1", again);                               // its settings window's width
        Assert.DoesNotContain("[Exception]", again);
        string saved = Directory.GetFiles(server.DataPath("projects/1"), "v*.u3d").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1))).Last();
        var window = ProjectSaverStatic.DeserializeProject(File.ReadAllBytes(saved)).floors.Single().walls.Single().windows.Single();
        Assert.Equal((string)lot["id"], window.lotID);
        Assert.Equal(2.1f, window.width, 3);                                // the size it was updated to
        Assert.Equal(1.6f, window.height, 3);
        Assert.Contains("\"name\":\"My windows\",\"icon\":\"\",\"options\":\"\",\"hidden\":false,\"lotsId\":\"1000001\"", again);
    }

}
