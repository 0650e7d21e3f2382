using System.Collections;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Job 22, the plan's export. From the start the unpaid user's export is refused; behind the gate (a paid tariff given by
// the test in-process) the plan export (SimpleExportGUI.CreatePlanP, as PlanSettingsGUI.Export starts it) sends the floor's
// SVG plan, which the replacement keeps in the user's gallery.
public class PlanExportTests
{
    // From the start, signed in with a project open (the page's lines), the unpaid user: Shift+E (GLobalUI.ShowExportMenu)
    // is refused by the tariff (AllowPlanExport); the top panel's PlanToggle opens the export window.
    [Fact]
    public void FromTheStartShiftERefusesTheUnpaidUserAndThePlanToggleOpensTheWindow()
    {
        using var server = ServerAndHost.Start();
        using (var http = new System.Net.Http.HttpClient())   // the page's cabinet creates the project
        {
            var create = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, server.Url + "/en/projects/create/")
                { Content = new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string> { ["name"] = "Flat" }) };
            create.Headers.Host = "telromex.example";
            create.Headers.Add("Authorization", "Bearer anna");
            http.Send(create).EnsureSuccessStatusCode();
        }
        string output = server.RunHost("wait 120\n" +
            "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
            "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\nweb OpenProject \"1\"\nwait 60\nweb CloseProjects true\nwait 60\n" +
            "keydown LeftShift\nkey E\nkeyup LeftShift\nwait 1\ntext HintsParent\n" +
            "press RenderBlok/PlanToggle\nwait 10\ntext PlanSettings\nquit\nwait 30\n");
        Assert.Contains("TEXT HintsParent: Not allowed on your tariff", output);
        Assert.Contains("TEXT PlanSettings: 2d plan settings", output);
    }

    // A floor with a 4 m x 3 m room of four 0.2 m walls joined at their points (as the plan's wall drawing leaves them).
    static Floor FloorWithARoom(Project project)
    {
        Floor floor = new Floor("1");
        project.Flat.AddFloor(floor);
        Vector3[] corners = { new Vector3(0f, 0f, 0f), new Vector3(4f, 0f, 0f), new Vector3(4f, 0f, 3f), new Vector3(0f, 0f, 3f) };
        SimplePoint[] points = new SimplePoint[4];
        for (int i = 0; i < 4; i++)
        {
            points[i] = new GameObject("point" + i).AddComponent<SimplePoint>();
            points[i].transform.position = corners[i];
            points[i].myFloor = floor;
            floor.points.Add(points[i]);
        }
        for (int i = 0; i < 4; i++)
        {
            UFWallsPlan wall = new GameObject("wall" + i).AddComponent<UFWallsPlan>();
            wall.pointStart = points[i];
            wall.pointEnd = points[(i + 1) % 4];
            points[i].walls.Add(wall);
            points[(i + 1) % 4].walls.Add(wall);
            wall.width = 0.2f;
            wall.height = 2.7f;
            Vector3 side = Vector3.Cross(Vector3.up, corners[(i + 1) % 4] - corners[i]).normalized * 0.1f;
            wall.p1 = corners[i] - side;
            wall.p2 = corners[i] + side;
            wall.p3 = corners[(i + 1) % 4] + side;
            wall.p4 = corners[(i + 1) % 4] - side;
            wall.myFloor = floor;
            floor.walls.Add(wall);
        }
        return floor;
    }

    [Fact]
    public void BehindTheGateTheSvgPlanOfAFloorWithARoomIsMadeAndKept()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string dir = Path.Combine(Path.GetTempPath(), "telromex-plan-" + System.Guid.NewGuid().ToString("N"));
        var server = Telromex.Server.Program.Create(port, dir, out var data);
        server.StartAsync().Wait();
        ServerRedirect.Target = new System.Uri("http://127.0.0.1:" + port);
        ServerRedirect.Hosts.Add("telromex.example");
        GameObject asleep = new GameObject("scene"), scene = new GameObject("scene");
        try
        {
            Telromex.Server.Shop.GivePaidTariff(data, "anna", new JsonObject { ["options"] = new JsonObject { ["editor.exportPlan"] = "1" } });
            UserObject user = UserObject.CreateNew();
            UGlobalParameters.CurrentUser = user;
            user.APITelromex.SetDomain(APITelromex.RootDomain);
            user.APITelromex.Init("anna", "anna", 86400f);
            RunLive(user.InitParamsFromWeb(null, true));

            // the start scene's objects the path reads (ScenePlanExport.cs: StandClient keeps the scene's TypeOfRun)
            asleep.SetActive(false);
            URGui.handler = asleep.AddComponent<URGui>();
            UGlobalParameters.handler = asleep.AddComponent<UGlobalParameters>();
            UGlobalParameters.clientConfig = new ClientConfig { showApllyZeroPayWindow = false };
            MultiselectManager.handler = asleep.AddComponent<MultiselectManager>();
            scene.SetActive(false);
            scene.AddComponent<StandClient>().src = scene.AddComponent<ScanRoomContainer>();
            scene.GetComponent<StandClient>().type = UGlobalParameters.TypeOfRun;
            scene.AddComponent<Camera>().tag = "MainCamera";
            StoreManager store = scene.AddComponent<StoreManager>();
            scene.SetActive(true);
            Project project = new Project();
            Floor floor = FloorWithARoom(project);
            ProjectsManager.SetupCurrentProject(project);
            RunLive(store.UpdateStore());
            HiddenControlPanel.InitWidgetSettings(project.Flat, false);   // as the export window does when it opens

            bool done = false;
            SimpleExportGUI.CreatePlanP(floor, 1000f, 800f, 0f, false, true, () => done = true);
            FramesUntil(() => done);

            Assert.True(done);
            JsonNode order = JsonNode.Parse(File.ReadAllLines(Path.Combine(dir, "users/1/orders.jsonl"))[0]);
            Assert.Equal(("eplan", "svg", "map.svg"), ((string)order["act"], (string)order["file_ext"], (string)order["file"]));
            string svg = File.ReadAllText(Path.Combine(dir, "users/1/files/gallery/1/map.svg"));
            Assert.StartsWith("<?xml", svg);
            Assert.Equal(4, System.Text.RegularExpressions.Regex.Matches(svg, "<polygon id=\"wall_\\d+\" points=\"[-0-9., ]+\" class =\"Wall\"/>").Count);   // the four walls, drawn by FloorToSVG
        }
        finally
        {
            Object.Destroy(scene);
            Object.Destroy(asleep);
            ProjectsManager.SetupCurrentProject(null);
            URGui.handler = null;
            UGlobalParameters.handler = null;
            MultiselectManager.handler = null;
            ServerRedirect.Target = null;
            ServerRedirect.Hosts.Clear();
            server.StopAsync().Wait();
            Directory.Delete(dir, true);
        }
    }

    static void FramesUntil(System.Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++, System.Threading.Thread.Sleep(20))
            Player.Frame(0.02f);
    }

    static void RunLive(IEnumerator routine)
    {
        bool end = false;
        CommonHelper.RunCoroutine(routine, () => end = true);
        FramesUntil(() => end);
    }
}
