using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Materials on surfaces, from the start: in a room drawn on the plan (its last steps undone and redone in 3D,
// the view kept), material lots of the catalogue dropped in the 3D view on a wall's side (Red brick) and on the floor
// (Blue, then Red, undone with Ctrl+Z); a second wall's side given the brick by the eyedropper and coloured red in the
// colour chooser; each of the three undone with Ctrl+Z (the project saved after each shows the state before it), then
// on back past the first drop and the room's walls, and all redone; the saved project keeps them, and the host
// restarted opens it with them, and after a visit to 2D and 3D again (the second 3D build) shows the side's material in
// its settings, and its brush copies it onto two other walls' sides (undone with Ctrl+Z); the scene's OBJ export lists
// all walls' sides and the room's wall elevations show its walls. The side's row sets its material type (the types'
// menu) and texture rotation (its additional settings), and the colour chooser's sliders, field, saved colours and
// table set its colour; its preview replaces its material from the catalogue; made self-luminous, its light toggle
// switches it off. A paint set of the floor (the web walk's paint sets), its lot taken from the brick, applied to the floor,
// then its surfaces taken again from the right wall's side, its set applied to the side.
public class MaterialsTests
{
    /// <summary>
    /// Sign in as "anna" through the page's web messages, then open project 1. The waits let each
    /// reply arrive.
    /// </summary>
    const string SignIn = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 120\n";
    /// <summary>
    /// Alt+Shift+S saves a version, then quit, and Confirm answers the quit's question so the host
    /// ends.
    /// </summary>
    const string Save = "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\nquit\nwait 5\npress Confirm\nwait 150\n";

    // The lot found by the search, dragged from the list's first place to a screen point of the 3D view.
    static string Drop(string search, int x, int y, bool first = false) =>
        (first ? "press SearchButton\nwait 5\n" : "press resetSearchButton\nwait 5\npress SearchButton\nwait 5\n") +
        $"press SearchButton\nwait 5\ntype {search}\nkey Return\nwait 30\nmouse 60 1020\nwait 2\nkeydown Mouse0\nwait 2\n" +
        $"mouse 400 800\nwait 5\nmouse {x} {y}\nwait 20\nmouse {x + 1} {y}\nwait 5\nkeyup Mouse0\nwait 40\n";

    // The right wall's side clicked in 3D: its material row's eyedropper, then a click on the left wall's brick; the side
    // clicked again, its colour in the colour chooser: the hex typed, OK.
    const string Eyedropper = "mouse 1150 540\nwait 3\nclick 1150 540\nwait 20\ntext MaterialsUIModule\npress MatCont(Clone)/pickerButton\nwait 5\nmouse 700 540\nwait 3\nclick 700 540\nwait 20\n" +
        "mouse 1150 540\nwait 3\nclick 1150 540\nwait 20\npress MatCont(Clone)/colorImage\nwait 5\npress Hex\nwait 2\ntype FF0000\nkey Return\nwait 5\npress OK\nwait 10\n";
    const string Red = "\n\f\b\x80\x80\x80\xfc\x03 \x80\x80\x80\xfc\x03\x12\x06_Color";   // a colour set (1, 0, 0, 1) for _Color

    /// <summary>
    /// Returns the text from the part's name up to the next "wall3d_" or the end of the text, or ""
    /// when the name is absent.
    /// </summary>
    static string Part(byte[] project, string part)   // a wall side's material container, as saved
    {
        // Latin-1 maps each byte to one char, so binary data passes through unchanged and string
        // positions are byte offsets.
        string text = Encoding.Latin1.GetString(project);
        int at = text.IndexOf(part);
        int end = text.IndexOf("wall3d_", at + part.Length);
        return at < 0 ? "" : text.Substring(at, (end < 0 ? text.Length : end) - at);
    }

    static string Surface(byte[] project, string part)   // the lot id of a wall side's material container, or ""
    {
        string text = Encoding.Latin1.GetString(project);
        int at = text.IndexOf(part);
        // An id is read only when the byte right after the name is \x12. It is the three
        // characters starting four after the name; for example, a name at 100 with length 11 gives
        // characters 115 to 117.
        return at >= 0 && text[at + part.Length] == '\x12' ? text.Substring(at + part.Length + 4, 3) : "";
    }

    [Fact]
    public void MaterialsDroppedOnWallAndFloorAreUndoneAndKept()
    {
        // The server replacement and the host share one data directory, whose files the asserts
        // read.
        using var server = ServerAndHost.Start();
        // This is the account's first project, opened below as "1".
        server.CreateProject("Flat");   // the page's cabinet creates the project
        // a 2 m square room (key 2: walls, clicks at its corners), then the 3D view, seen from above: its left wall at x 700
        string room = "web ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\nkey Escape\nwait 5\nkey Alpha2\nwait 10\nclick 420 270\nwait 5\n" +
            string.Concat(new[] { (960, 270), (960, 810), (420, 810), (420, 270) }.Select(p => $"mouse {p.Item1} {p.Item2}\nwait 5\nclick {p.Item1} {p.Item2}\nwait 20\n")) +
            "wait 10\nkey Escape\nwait 10\nweb SetView \"3d\"\nwait 150\n" +
            // in 3D, three undos (the deselection, the selection, the last wall: the room's 3D built again) and three redos
            // leave the 3D view where it was: the drops and clicks below find the floor and the walls' sides there
            "keydown LeftControl\n" + string.Concat(Enumerable.Repeat("key Z\nwait 20\n", 3)) + string.Concat(Enumerable.Repeat("key Y\nwait 20\n", 3)) + "keyup LeftControl\nwait 150\n";
        // saved (Alt+Shift+S) with all three on the walls (v2), then after each undone: the colour (v3), the eyedropper's copy
        // (v4; each click on a side is a selection of the undo list too, so two Ctrl+Z), the brick (v5); then on back past
        // the Blue drop, the room's selections and its four walls (v6: an empty floor), all twelve redone (Ctrl+Y), kept (v7).
        // ScrollLock is held (from the first save) so that the app's own idle save adds no version between them.
        const string Undo = "keydown LeftControl\nkey Z\nkeyup LeftControl\nwait 20\n", SaveNow = "keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\n";
        // Quick presses: a change of the walls undone or redone in 3D builds the 3D view again for many frames; the presses
        // made meanwhile (20 frames apart) are done after it, in order (Long: the frames the last of them take).
        const string Long = "wait 150\n";
        // Twelve redos, to match the undos after v2: 1 + 2 + 2 + 7 = 12.
        string redo = "keydown LeftControl\n" + string.Concat(Enumerable.Repeat("key Y\nwait 20\n", 12)) + "keyup LeftControl\n" + Long;
        // Red is dropped on the floor after Blue and undone at once. That is why projects.json
        // keeps Blue and not Red.
        string first = server.RunHost(SignIn + room + Drop("Blue", 960, 540, true) + Drop("Red", 960, 540) + Undo + Drop("brick", 700, 540) + Eyedropper +
            "keydown ScrollLock\n" + SaveNow + Undo + SaveNow + Undo + Undo + SaveNow + Undo + Undo + SaveNow + Undo + Undo + Undo +
            string.Concat(Enumerable.Repeat(Undo, 4)) + Long + SaveNow + redo + "keyup ScrollLock\n" + Save, 240000);
        Assert.Contains("TEXT MaterialsUIModule: RAL 9010 / White paint | 5.32m² — 93_colwall", first);   // the right wall's side selected
        // Version v of project 1, as the server stored it.
        byte[] Saved(int v) => File.ReadAllBytes(server.DataPath($"projects/1/v{v}.u3d"));
        byte[] saved = Saved(2);
        Assert.Equal("202", Surface(saved, "wall3d_4_p1"));                  // the wall's side: Red brick
        Assert.Equal("201", Surface(saved, "wall3d_4_p2"));                     // its other side: the new wall's White paint
        Assert.Equal("202", Surface(saved, "wall3d_2_p1"));                  // the right wall's side: its brick by the eyedropper
        Assert.Contains(Red, Part(saved, "wall3d_2_p1"));                    // and its colour red from the chooser
        Assert.DoesNotContain(Red, Part(Saved(3), "wall3d_2_p1"));           // the colour undone, the copied brick stays
        Assert.Equal("202", Surface(Saved(3), "wall3d_2_p1"));
        Assert.Equal("201", Surface(Saved(4), "wall3d_2_p1"));                  // the eyedropper's copy undone
        Assert.Equal("202", Surface(Saved(4), "wall3d_4_p1"));
        Assert.Equal("201", Surface(Saved(5), "wall3d_4_p1"));                  // the brick dropped undone
        // v6 holds no wall at all, so no part name appears anywhere in the file.
        Assert.DoesNotContain("wall3d_", Encoding.Latin1.GetString(Saved(6)));   // back to the empty floor: no walls
        Assert.Equal("202", Surface(Saved(7), "wall3d_4_p1"));               // all redone
        Assert.Equal("202", Surface(Saved(7), "wall3d_2_p1"));
        Assert.Contains(Red, Part(Saved(7), "wall3d_2_p1"));
        string projects = File.ReadAllText(server.DataPath("projects.json"));
        // projects.json stores the paint data as a JSON string inside JSON, so its quotes appear
        // escaped.
        Assert.Contains("\\\"name\\\":\\\"Blue\\\"", projects);                    // the floor: Blue, its Red undone
        Assert.DoesNotContain("\\\"name\\\":\\\"Red\\\"", projects);

        // the 3D view, 2D and 3D again (its second build: the walls' inner sides live on under the room); after the undos
        // below, the developer panel's OBJ export of the scene and the room's wall elevations (clicked in 2D)
        string obj = Path.Combine(server.Dir, "out", "scene.obj");
        // The folder must exist before the export writes scene.obj into it.
        Directory.CreateDirectory(Path.GetDirectoryName(obj));
        const string SecondVisit = "web SetView \"2d\"\nwait 60\nweb SetView \"3d\"\nwait 150\n";
        // The `file` line answers the export's save dialog in advance, so it comes before
        // SaveSceneObj is pressed.
        string objAndElevation = "keydown Alpha2\nkeydown LeftControl\nkeydown LeftShift\nkey Alpha8\nkeyup LeftShift\nkeyup LeftControl\nkeyup Alpha2\nwait 5\n" +
            $"file {obj}\npress SaveSceneObj\nwait 30\nweb SetView \"2d\"\nwait 60\nclick 690 540\nwait 20\npress WallsPlanButton\nwait 120\ntext Walls plans\n";

        // the right wall's side clicked again: its row's type image opens the material types' menu where the mouse is, and
        // Glossy (the second, at 1180 540) is set; its colour saved (SaveColor), then changed by the saturation and brightness
        // sliders (clicked at their middles) and a drag on the colour field, OK; its additional settings: rotation 45; saved
        // (v10). The chooser again: the saved colour's image puts it back (red), the saved colour removed, the RAL table's
        // first colour taken (RAL 1000), OK; saved (v11). Its preview opens the catalogue's materials: Blue searched there and
        // its first place clicked replaces the brick; saved (v12). The types' menu again: Self-luminous (the third, at 1240 540)
        // shows the row's light toggle, pressed: the side's light off; saved (v13)
        const string Colours = "keydown ScrollLock\nmouse 1150 540\nwait 3\nclick 1150 540\nwait 20\npress MatCont(Clone)/matTypeImage\nwait 5\ntext Types\nclick 1180 540\nwait 10\n" +
            "press MatCont(Clone)/colorImage\nwait 5\npress SaveColor\nwait 2\nclick 960 240\nwait 3\nclick 960 200\nwait 3\n" +
            "mouse 1360 640\nwait 2\nkeydown Mouse0\nwait 2\nmouse 1400 700\nwait 3\nmouse 1401 700\nwait 3\nkeyup Mouse0\nwait 3\ntext Hex\npress OK\nwait 10\n" +
            "press MatCont(Clone)/settingsButton\nwait 5\npress Rotation\ntype 45\nkey Return\nwait 5\npress Close\nwait 5\n" + SaveNow +
            "press MatCont(Clone)/colorImage\nwait 5\npress SavedColor(Clone)/Image\nwait 3\ntext Hex\npress SavedColor(Clone)/Remove\nwait 3\n" +
            "press Tables\nwait 2\npress Item 1: RAL\nwait 3\npress ColorItem(Clone)/Item\nwait 3\ntext Hex\npress OK\nwait 10\ntext MaterialsUIModule\n" + SaveNow +
            "press MatCont(Clone)/previewImage\nwait 10\npress replSearchInput\ntype Blue\nkey Return\nwait 30\nmouse 60 1020\nwait 2\nclick 60 1020\nwait 20\ntext MaterialsUIModule\n" + SaveNow +
            "mouse 1150 540\nwait 2\npress MatCont(Clone)/matTypeImage\nwait 5\ntext Types\nclick 1240 540\nwait 10\npress MatCont(Clone)/enableMatLight\nwait 5\n" + SaveNow + "keyup ScrollLock\n";
        // the floor clicked, the web walk's paint sets (Shift+0, PaintSets): a paint of the clicked floor, its set's lot taken
        // by the set's eyedropper from the left wall's brick, the set applied to the floor; then the right wall's side clicked,
        // the paint's surfaces taken again from it (UpdateObjects), its set's lot the brick by the eyedropper, applied to the
        // side; kept at the quit's save
        const string PaintSet = "mouse 960 540\nwait 3\nclick 960 540\nwait 20\nkeydown LeftShift\nkey Alpha0\nkeyup LeftShift\nwait 10\npress PaintSets\nwait 5\n" +
            "press AddPaint\npress Surface(Clone)\npress ApplySurfaces\npress EditPaint\nwait 10\ntext PaintSetsEditor\nmouse 860 920\nwait 2\nclick 860 920\nwait 2\nmouse 700 540\nwait 3\nclick 700 540\nwait 10\n" +
            "text PaintSetsEditor\npress ApplySet(Clone)\nwait 20\npress CloseEditPaint\nmouse 1150 540\nwait 3\nclick 1150 540\nwait 5\npress UpdateObjects\n" +
            "press Surface(Clone)\npress ApplySurfaces\npress EditPaint\nwait 5\ntext PaintSetsEditor\npress Picker\nmouse 700 540\nwait 3\nclick 700 540\nwait 5\n" +
            "text PaintSetsEditor\npress ApplySet(Clone)\nwait 10\npress CloseEditPaint\npress ClosePaints\npress CloseWidget\nwait 5\n";

        // the right wall's side clicked: its material; its brush (the row's apply buttons, "to other surfaces") clicked on the
        // top and bottom walls' sides, Escape; saved (v8), then Ctrl+Z three times (the deselection, both copies), saved (v9)
        string second = server.RunHost(SignIn + "wait 60\nweb SetView \"3d\"\nwait 60\n" + SecondVisit +
            "mouse 1150 540\nwait 3\nclick 1150 540\nwait 20\ntext MaterialsUIModule\npress MatCont(Clone)/applyButtonsBlokButton\nwait 5\n" +
            "press ApplyToOtherSurface\nwait 5\nmouse 960 300\nwait 3\nclick 960 300\nwait 20\nmouse 960 780\nwait 3\nclick 960 780\nwait 20\nkey Escape\nwait 10\n" +
            SaveNow + Undo + Undo + Undo + SaveNow + Colours + PaintSet + objAndElevation + "quit\nwait 5\npress Confirm\nwait 150\n", 180000);
        // The second run opens v7, the last version the first run saved.
        Assert.Contains("Start load project 'https://telromex.example/files/projects/1/v7.u3d'", second);
        Assert.Contains("TEXT MaterialsUIModule: Red brick | 5.32m² — 93_colwall", second);   // (red is no colour of the tables)
        byte[] again = Saved(8);
        Assert.Equal("202", Surface(again, "wall3d_4_p1"));                  // kept after reopening
        Assert.Equal("202", Surface(again, "wall3d_2_p1"));
        Assert.Contains(Red, Part(again, "wall3d_2_p1"));
        Assert.Equal("202", Surface(again, "wall3d_1_p1"));                  // the brush's copies: the brick and its red
        Assert.Contains(Red, Part(again, "wall3d_3_p1"));
        Assert.Equal("201", Surface(Saved(9), "wall3d_1_p1"));                  // both undone
        Assert.Equal("201", Surface(Saved(9), "wall3d_3_p1"));
        Assert.Equal("202", Surface(Saved(9), "wall3d_2_p1"));
        Assert.Matches(@"TEXT PaintSetsEditor: .* / \d+_colfloor\[\d+\] \| 232\n", second);   // the floor's Blue kept, its paint's set
        // after the second build the scene keeps every wall's sides (the inner ones under the room), and the room's wall
        // elevations show its walls with their corners
        var walls = File.ReadAllLines(obj).Where(l => l.StartsWith("g wall3d_")).Select(l => Regex.Replace(l.Substring(2), "_\\d+$", "")).OrderBy(n => n);
        // This expects four walls with three sides each, twelve names in sorted order.
        Assert.Equal(Enumerable.Range(1, 4).SelectMany(i => new[] { $"wall3d_{i}_p1", $"wall3d_{i}_p2", $"wall3d_{i}_pu" }), walls);
        Assert.Contains("TEXT Walls plans: D | A | A | B | B | C | C | D", second);

        // the side's material type, colour and rotation set by the row's and the colour chooser's controls
        Assert.Contains("TEXT Types: Matte | Glossy", second);
        Assert.Contains("TEXT Hex: CC3C3CFF", second);                          // saturation 0.7, brightness 0.8 from the drag
        string set = Part(Saved(10), "wall3d_2_p1");
        Assert.Contains("type=Glossy", set);
        Assert.DoesNotContain(Red, set);
        Assert.Contains("\x10\x80\x80\xd0\x91\x04", set);                       // mapingRotate 45 (0x42340000)
        Assert.Contains("TEXT Hex: FF0000FF", second);                          // the saved colour put back
        Assert.Contains("TEXT MaterialsUIModule: RAL 1000 / Red brick | 5.32m² — 93_colwall", second);   // the table's first colour
        Assert.NotEqual(set, Part(Saved(11), "wall3d_2_p1"));                // the table's colour saved with it (neither the
        Assert.DoesNotContain(Red, Part(Saved(11), "wall3d_2_p1"));          // dragged one nor the saved red)
        Assert.Contains("(`colors`=<>)", File.ReadAllText(server.DataPath("users/1/settings.json")));   // the saved colour removed
        Assert.Equal("232", Surface(Saved(12), "wall3d_2_p1"));              // the catalogue's Blue in place of the brick
        string lit = Encoding.Latin1.GetString(Saved(13));                     // made self-luminous (its light's power 710),
        Assert.Contains("type=SelfLuminous", lit);                              // the row's light toggle switches it off
        Assert.Contains("LightCoef_wall3d_2_p1:710", lit);
        Assert.Contains("b_EnableLight_wall3d_2_p1:False", lit);
        Assert.DoesNotContain("b_EnableLight_", Encoding.Latin1.GetString(Saved(12)));
        // the paint set: its lot the brick from the eyedropper, applied to the floor (the save's details); then to the right
        // wall's side (its Blue before), kept in the flat's paints
        Assert.Matches(@"TEXT PaintSetsEditor: .* / \d+_colfloor\[\d+\] \| 202\n", second);
        // The floor's paint is recorded in projects.json with the brick's lot, 202.
        Assert.Matches(@"\d+_floor_202", File.ReadAllText(server.DataPath("projects.json")));
        Assert.Contains("TEXT PaintSetsEditor: Living room / 93_colwall[2] | 232\n", second);
        Assert.Contains("TEXT PaintSetsEditor: Living room / 93_colwall[2] | 202\n", second);
        // The highest version is taken by its number parsed from names like "v13.u3d", so 13 beats
        // 9 where string order would not.
        int last = Directory.GetFiles(server.DataPath("projects/1"), "v*.u3d").Max(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(1)));
        Assert.Equal("202", Surface(Saved(last), "wall3d_2_p1"));
        // The flat's paints list the right wall's side with the brick's lot, in the last saved
        // version.
        Assert.Matches("\"paints\":\\[\\{.*\"wall3d_2_p1:2\":\\{[^}]*\"lots\":\\[\"202\"\\]", Encoding.Latin1.GetString(Saved(last)));
    }
}
