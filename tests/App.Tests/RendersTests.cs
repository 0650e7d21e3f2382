using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Xunit;

// Renders, panoramas and widgets, from the start: the app's part (the render service is not rebuilt). In 3D,
// Shift+R opens the render window, which the free tariff refuses. Behind the gate (a paid tariff the test gives
// in-process; a room with a chair in it) the window's create button sends the render, its panorama mode the panorama, each
// after the app asks to confirm the payment; the gallery and the window closed, Shift+5 opens the widgets' top view, whose
// export sends its task at the width typed: each reaches the replacement as a paid task whose camera string holds the 3D
// camera's position and rotation, with its preview image, and the project's results (the app's getResults) list them. The
// free user's widgets are locked (Shift+4, Shift+9 open nothing); the paid user's Shift+4, 6, 7, 9, 0 and 8 open the plan,
// 3D, 360, VR, web walk and tour panels, each export sends its task, the web walk's paint sets take a paint of the selected
// chair, then its surfaces taken again from the two rooms' floors and a wall's side, whose lines in its sets editor put a
// lot on all the paint's surfaces and on those of one room, and take a surface out (kept in the flat's paints); the tour
// places a camera in each room and sends them with the plan's map, and the replacement, restarted, lists the tasks.
public class RendersTests
{
    const string SignInAnd3D = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\n" +
        "web OpenProject \"1\"\nwait 120\nweb ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\npress 3DButton\nwait 60\n";
    const string ShiftR = "keydown LeftShift\nkey R\nkeyup LeftShift\nwait 30\n";

    [Fact]
    public void FreeUserIsRefusedThePaidSendsRenderPanoramaAndWidgetTasks()
    {
        using (var free = new CamerasTests.App(null))
        {
            free.Run(SignInAnd3D + ShiftR + Shift("Alpha4") + Shift("Alpha9") + "wait 5\n");
            // For the free user only the web walk's toggle may be interactable; every other toggle
            // must be neither interactable nor on.
            foreach (dynamic toggle in free.Static("WidgetGUICOntroller", "Handler").toggles)   // UpdateToggles: no widget but the web walk's
                Assert.True(toggle.gameObject.name == "webgl" ? toggle.interactable : !toggle.interactable && !toggle.isOn, (string)toggle.gameObject.name);
            Assert.False((bool)free.Static("PlanSettingsGUI", "Opened"));
            Assert.False((bool)free.Static("URGui", "handler").renderSettingsGUI.gameObject.activeSelf, free.Log);
            // The refusal is local: no payment check is ever requested.
            Assert.DoesNotContain("checkProduct", free.Log);
            Assert.Contains("UI: UIInvokeFunction(\"ShowBanner\",{\"alias\":\"locked.canCreateRender\"})", free.Log);   // the page shows the app's banner
        }

        var goods = (JsonArray)JsonNode.Parse(File.ReadAllText(Telromex.Server.DataStore.Shipped("store/goods.json")));
        // Good 14 is added to the shipped goods so that the VR build export has something to
        // charge, 25 tokens.
        goods.Add(new JsonObject { ["id"] = 14, ["alias"] = "buildvr", ["caption"] = "VR build", ["price_in_tokens"] = 25 });   // the VR build: a good of the tariff
        var tariff = new JsonObject { ["alias"] = "pro", ["name"] = "Pro", ["goods"] = goods,
            ["options"] = new JsonObject { ["editor.canCreateRender"] = true, ["editor.allowCreateWidget"] = true } };
        using var app = new CamerasTests.App(tariff);
        // The Replace draws the rooms and drops the chair in 2D before 3DButton, which is pressed
        // at the end of the inserted text.
        app.Run(SignInAnd3D.Replace("press 3DButton", "key Escape\nwait 5\n" + Room(420, 960) + Room(1100, 1500) +   // a 2 m square room and a smaller one beside it
            "press SearchButton\nwait 5\npress SearchButton\nwait 5\ntype Malmo\nkey Return\nwait 30\n" +   // the chair dropped in it
            "mouse 60 1020\nkeydown Mouse0\nwait 2\nmouse 400 800\nwait 5\nmouse 690 540\nwait 10\nkeyup Mouse0\nwait 60\npress 3DButton\nwait 60") + ShiftR);
        dynamic camera = app.Static("CCamera", "main").transform;
        // Read before the widgets, because the top view later moves the camera, and the render and
        // panorama tasks are compared against this position.
        string position = CamString("camPos", camera.position), rotation = CamString("camRot", camera.eulerAngles);
        app.Run("press CreateRender\nwait 30\ntext ConfirmBaloon\npress Confirm\nwait 60\n" +   // the payment confirmed
            "press PanoModeToggle\nwait 5\npress CreateRender\nwait 30\npress Confirm\nwait 30\npress Confirm\nwait 60\n");   // outdoors: go on; pay
        Assert.Contains("TEXT ConfirmBaloon: Confirm the payment", app.Log);
        Assert.Contains("UI: UIInvokeFunction(\"GalleryOpen\",{\"projectId\":\"1\"})", app.Log);
        dynamic flat = app.Static("ProjectsManager", "CurrentFlat");
        dynamic sliceColor() => app.Static("UGlobalParameters", "sliceColor");
        // The colour is not red yet, so the red checked later can only come from the 3D widget's
        // section colour.
        Assert.NotEqual(1f, (float)sliceColor().r);
        app.Run("web GalleryClose true\npress CloseRender\nwait 30\nkeydown LeftShift\nkey Alpha5\nkeyup LeftShift\nwait 60\n" +   // the top view's widget, its width typed
            "press TopViewWidget/Width\ntype 1600\nkey Return\npress ExportTopView\nwait 30\npress Confirm\nwait 60\n");
        string topPosition = CamString("camPos", camera.position);   // the widget's page puts the camera above the plan
        const string Pay = "wait 30\npress Confirm\nwait 30\n";   // each widget's export: the payment confirmed; CloseWidget closes the window's widget
        app.Run("press CloseWidget\n" + Shift("Alpha4") + "wait 60\npress PlanSettings/ExportType\npress Item 2: SVG\npress PlanSettings/ExportButton\n" + Pay +
            "press CloseWidget\n" + Shift("Alpha6") + "wait 60\n" +
            "press View3DWidget/SectionColor\nwait 5\npress Hex\nwait 2\ntype FF0000\nkey Return\nwait 5\npress OK\nwait 5\n" +   // the section red
            "press Export3D\n" + Pay + "press CloseWidget\n" + Shift("Alpha7") + "wait 30\npress Export360\n" + Pay +
            "press CloseWidget\n" + Shift("Alpha9") + "press ExportBuildVR\n" + Pay + "press CloseWidget\n" + Shift("Alpha0") + "wait 5\npress ExportWebGL\n" + Pay +
            "press PaintSets\nwait 5\npress AddPaintGroup\n" +   // a paint of the chair, selected with its paint set's Alt+SelectAll
            "keydown LeftAlt\nwait 1\npress SelectAll\nkeyup LeftAlt\nwait 1\npress AddPaint\npress Surface(Clone)\npress ApplySurfaces\n" +
            "press EditPaint\nwait 10\npress AddSet\npress CloseEditPaint\n");   // the paint's sets edited: a second set added
        Assert.True((bool)app.Static("PaintsListUI", "IsActive"), app.Log);   // the web walk's paint sets, a group and a paint added
        dynamic paints = app.T("PaintsListUI").GetField("handler", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        Assert.Single(paints.paintGroups);
        Assert.Equal((1f, 0f, 0f), ((float)sliceColor().r, (float)sliceColor().g, (float)sliceColor().b));   // the 3D view's section, red
        Hashtable surfaces = Assert.Single(paints.paintsGos).surfacesSets;
        // Two lots: the first set and the one AddSet added.
        Assert.Equal(2, ((ArrayList)((Hashtable)Assert.Single(surfaces.Values.Cast<object>()))["lots"]).Count);
        // nothing selected (a click on the sky), the paint's surfaces taken again from it are refused: the chair then added
        // again makes a new paint (deleted), the first one is not taken for it
        app.Run("mouse 1850 60\nwait 3\nclick 1850 60\nwait 10\npress UpdateObjects\nwait 2\n" +
            "keydown LeftAlt\nwait 1\npress SelectAll\nkeyup LeftAlt\nwait 1\npress AddPaint\npress Surface(Clone)\npress ApplySurfaces\n");
        // Taking the surfaces again made a second paint instead of reusing the first.
        Assert.Equal(2, paints.paintsGos.Count);
        paints.paintsGos[1].OnDelete();
        // SelectAll: the floor's rooms and walls, whose surfaces UpdateObjects lists under the chair's (its rows 100 high from
        // y 790 down): the first room's floor and a wall's side, the second room's floor ticked, the paint's sets editor opened
        // (a line a surface, by room, 100 high from y 940 down; a line's lot fields from x 840, each with its apply buttons at
        // its right, the line's delete and select buttons before them). The second room's floor's lot typed (202) and put on
        // all (ApplyToAll, its lot's upper button), the first line's (232) on its room's (ApplyToAllInRoom, the lower); the
        // second room's floor's material shown (SelectItem), the floor taken out of the paint (DeleteThis)
        app.Run("press SelectAll\nwait 1\npress UpdateObjects\nwait 2\nclick 960 590\nwait 2\nclick 960 490\nwait 2\nclick 960 90\nwait 2\n" +
            "press ApplySurfaces\npress EditPaint\nwait 10\ntext PaintSetsEditor\nclick 870 690\nwait 2\ntype 202\nkey Return\nwait 10\nclick 920 720\nwait 2\n" +
            "text PaintSetsEditor\nclick 870 890\nwait 2\ntype 232\nkey Return\nwait 10\nclick 920 860\nwait 2\ntext PaintSetsEditor\n" +
            "click 820 720\nwait 10\ntext MaterialsUIModule\nclick 780 720\nwait 2\ntext PaintSetsEditor\npress CloseEditPaint\n");
        // each text of the editor: its lines (caption | the lots of its two sets), the room's two in the table's order, so sorted
        var editor = System.Text.RegularExpressions.Regex.Matches(app.Log, "TEXT PaintSetsEditor: (.*)\n").Select(m => string.Join(" ; ",
            m.Groups[1].Value.Split("Living room / ", StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim(' ', '|')).Order(StringComparer.Ordinal)));
        Assert.Equal(new[] { "93_colwall[1] | 201 | 201 ; 94_colfloor[10] | 221 | 221 ; 94_colfloor[5] | 221 | 221",   // their lots
            "93_colwall[1] | 202 | 201 ; 94_colfloor[10] | 202 | 221 ; 94_colfloor[5] | 202 | 221",   // the second floor's, on all
            "93_colwall[1] | 232 | 201 ; 94_colfloor[10] | 202 | 221 ; 94_colfloor[5] | 232 | 221",   // the first room's own
            "93_colwall[1] | 232 | 201 ; 94_colfloor[5] | 232 | 221" }, editor);   // the second floor taken out
        Assert.Contains("TEXT MaterialsUIModule: RAL 9010 / Oak parquet | 2.62m² — 94_colfloor", app.Log);
        app.Run("press ClosePaints\npress CloseWidget\n" + Shift("Alpha8") + "wait 30\npress BuildTour\npress ExportTour\nwait 30\npress Confirm\nwait 60\n");   // the tour: a camera a room, sent
        Hashtable sets = (Hashtable)((Hashtable)Assert.Single((ArrayList)flat.GetOptionA("paints")))["surfacesSets"];   // kept in the flat
        // floor:5 and the wall's side stay. floor:10 was the surface taken out.
        Assert.Equal(new[] { "floor:5", "wall3d_1_p1:1" }, sets.Keys.Cast<string>().Order());
        Assert.All(sets.Values.Cast<Hashtable>(), set => Assert.Equal("232", ((ArrayList)set["lots"])[0]));
        var tasks = File.ReadAllLines(app.DataPath("users/1/orders.jsonl")).Select(l => JsonNode.Parse(l)).ToList();
        // The tasks are listed in the order they were sent.
        Assert.Equal(new[] { "uploadRender", "uploadPanorama", "uploadTopView", "plan", "uploadWidget", "uploadWidget", "exportvrbuild", "exportprojectwebgl", "uploadTour" },
            tasks.Select(t => (string)t["act"]));
        // Only the typed width is checked; the height follows from it.
        Assert.Contains(";res=1600x", (string)tasks[2]["data"]);   // the typed width
        Assert.Contains(";action=uploadTour;useCustomCamsForTour;", (string)tasks[8]["task"]);   // the tour: the room's camera and the plan's map
        Assert.NotNull(tasks[8]["cam_id[0]"]);
        Assert.EndsWith("/map.png", (string)tasks[8]["map_url"]);
        Assert.Contains("/gallery/7/map.svg", tasks[3].ToJsonString());   // the plan's SVG, in the gallery
        Assert.Contains(";action=uploadWidget;", (string)tasks[4]["data"]);   // the 3D and 360 views: RoundView's turntable (View360)
        Assert.Contains(";animCameraAround", (string)tasks[5]["data"]);
        Assert.Contains("-bakeQuality medium", (string)tasks[6]["data"]);
        Assert.Contains("addLightToDarkRooms", (string)tasks[7]["data"]);
        // Only the first three tasks (render, panorama, top view) carry a camera string, in data
        // or in task.
        foreach (var task in tasks.Take(3))
        {
            string camString = (string)(task["data"] ?? task["task"]);
            Assert.Contains((string)task["act"] == "uploadTopView" ? topPosition : position, camString);
            // uploadTopView is written action=uploadTopview in the camera string.
            Assert.Contains("action=" + ((string)task["act"]).Replace("View", "view"), camString);
            string preview = (string)task["render_preview_image_url"];   // the preview JPEG, kept in the user's gallery
            byte[] jpeg = File.ReadAllBytes(app.DataPath("users/1/files/" + preview.Substring(preview.IndexOf("/gallery/") + 1)));
            // FF D8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
        }
        Assert.Contains(rotation, (string)tasks[0]["data"]);   // the render: the camera's own rotation

        Hashtable results = null;
        // GetResults answers through its callback only after frames run, hence the wait before
        // results is read.
        app.T("HiddenControlPanel").GetMethod("GetResults").Invoke(null, new object[] { flat, (Action<Hashtable>)(r => results = r) });
        app.Run("wait 30\n");
        Assert.Equal((string)tasks[2]["render_preview_image_url"], (string)((Hashtable)results["top"])["preview"]);
        Assert.Single((ArrayList)results["renders"]);
        Assert.Single((ArrayList)results["panoramas"]);

        // the replacement restarted on the same data folder lists the widgets' tasks (off the player's thread: its
        // synchronization context runs continuations only in frames)
        var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        port.Start();
        int again = ((System.Net.IPEndPoint)port.LocalEndpoint).Port;
        port.Stop();
        var data = System.Threading.Tasks.Task.Run(async () =>
        {
            var server = Telromex.Server.Program.Create(again, app.DataPath(""), out _);
            await server.StartAsync();
            using var http = new System.Net.Http.HttpClient();
            var ask = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, $"http://127.0.0.1:{again}/en/projects/getResults")
            { Content = new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string> { ["id"] = "1" }) };
            ask.Headers.Host = "telromex.example";
            ask.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "anna");
            string answer = await (await http.SendAsync(ask)).Content.ReadAsStringAsync();
            await server.StopAsync();
            return JsonNode.Parse(answer)["data"];
        }).Result;
        foreach (var kind in new[] { "top", "plan", "video", "vr", "webgl" })
            Assert.Equal(0, (int)data[kind]["task_status"]);   // waiting
    }

    // a room from x to x2, y 270 to 810 (420 to 960: 2 m square): key 2, a click at each corner
    static string Room(int x, int x2) => $"key Alpha2\nwait 10\nclick {x} 270\nwait 5\n" +
        string.Concat(new[] { (x2, 270), (x2, 810), (x, 810), (x, 270) }.Select(p => $"mouse {p.Item1} {p.Item2}\nwait 5\nclick {p.Item1} {p.Item2}\nwait 20\n")) + "wait 10\nkey Escape\nwait 10\n";

    static string Shift(string key) => $"keydown LeftShift\nkey {key}\nkeyup LeftShift\nwait 5\n";

    static string CamString(string name, dynamic v) => $"{name}=({F4((float)v.x)}, {F4((float)v.y)}, {F4((float)v.z)})";
    /// <summary>
    /// Only an all-zero value loses its sign: "-0.0000" becomes "0.0000", while "-1.5000" is kept.
    /// </summary>
    static string F4(float f) { string s = f.ToString("f4"); return s.Trim('-', '0', '.') == "" ? s.TrimStart('-') : s; }   // a zero without its sign, as Unity's runtime writes it
}
