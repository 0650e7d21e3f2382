using System.Collections;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Job 22, the plan's export. From the start the unpaid user's export is refused (Shift+E by the tariff, the export window's
// SVG plan by the payment check); behind the gate (a paid tariff given by the test in-process) the export window makes a PNG
// plan of the chosen preset and a wall elevation of a typed width, and the plan export (SimpleExportGUI.CreatePlanP, as
// PlanSettingsGUI.Export starts it) sends the floor's SVG plan; the replacement keeps each in the user's gallery.
public class PlanExportTests
{
    // From the start, signed in with a project open (the page's lines), the unpaid user: Shift+E (GLobalUI.ShowExportMenu)
    // is refused by the tariff (AllowPlanExport); the top panel's PlanToggle opens the export window, whose SVG plan is
    // refused by the payment check (/projects/checkProduct: not allowed on the user's tariff).
    [Fact]
    public void FromTheStartShiftEAndThePlansPaymentAreRefusedToTheUnpaidUser()
    {
        using var server = ServerAndHost.Start();
        SpecificationTests.CreateProject(server.Url);
        string output = server.RunHost(SpecificationTests.SignIn +
            "keydown LeftShift\nkey E\nkeyup LeftShift\nwait 1\ntext HintsParent\n" +
            "press RenderBlok/PlanToggle\nwait 10\ntext PlanSettings\n" +
            "press PlanSettings/ExportType\npress Item 2: SVG\npress PlanSettings/ExportButton\nwait 30\ntext HintsParent\nquit\nwait 30\n");
        Assert.Contains("TEXT HintsParent: Not allowed on your tariff", output);
        Assert.Contains("TEXT PlanSettings: 2d plan settings | JPG", output);
        Assert.Contains("/projects/checkProduct (1146 bytes) response is [200]{\"success\":false,\"errorText\":\"Method not allowed\"", output);
        Assert.Contains("TEXT HintsParent: The plan was not exported | Not allowed on your tariff", output);
    }

    // Behind the gate, from the start: a room drawn; Shift+E opens the export window: its PNG plan at the A4 preset (upright: 1240 x 1754), then
    // the room's wall elevations (its settings window's WallsPlanButton, in 3D) exported as a JPG 1200 pixels wide; each
    // payment confirmed. The images are what the stand-in's camera gives (the renderer is not rebuilt): their size is the app's.
    [Fact]
    public void BehindTheGateAPngPlanAndAWallElevationOfTheAskedSizeAreKept()
    {
        SpecificationTests.WithPaidServer(new JsonObject { ["editor.exportPlan"] = true }, (url, dir) =>
        {
            const string Pay = "press PlanSettings/ExportButton\nwait 60\ntext ConfirmBaloon/Window\npress Confirm\nwait 60\ntext HintsParent\n";
            string output = SpecificationTests.RunHost(url, dir, SpecificationTests.SignIn + SpecificationTests.Room +
                "keydown LeftShift\nkey E\nkeyup LeftShift\nwait 10\ntext PlanSettings\npress PlanSettings/ExportType\npress Item 1: PNG\n" + Pay +
                "press PlanSettings/CloseButton\nwait 10\nclick 500 700\nwait 20\npress WallsPlanButton\nwait 120\n" +
                "press WallsPlanPanel/ExportButton\nwait 10\npress PlanSettings/ExportType\npress Item 0: JPG\n" +
                "press PlanSettings/SizeGroup/ResX\ntype 1200\nkey Return\nwait 5\ntext PlanSettings\n" + Pay + "quit\nwait 30\n");
            Assert.Contains("TEXT PlanSettings: 2d plan settings", output);   // Shift+E opens the window for the paid user
            Assert.Contains("TEXT ConfirmBaloon/Window: Confirm the payment | 1 × Plan export from your goods", output);
            Assert.Contains("TEXT HintsParent: The plan is in the project's gallery", output);
            Assert.Contains("TEXT PlanSettings: Export wall elevations | JPG", output);
            Assert.Contains("TEXT HintsParent: The wall elevations are in the project's gallery", output);
            var orders = File.ReadAllLines(Path.Combine(dir, "data/users/1/orders.jsonl")).Select(l => JsonNode.Parse(l)).ToArray();
            Assert.Equal(new[] { ("eplan", "png", "1240", "1754"), ("wallplan", "jpg", "1200", "1754") },
                orders.Select(o => ((string)o["act"], (string)o["file_ext"], (string)o["w"], (string)o["h"])));
            Assert.Equal((1240, 1754), ImageSize(Path.Combine(dir, "data/users/1/files/gallery/1/map.png")));
            Assert.Equal((1200, 1754), ImageSize(Path.Combine(dir, "data/users/1/files/gallery/2/map.jpg")));
        });
    }

    static (int, int) ImageSize(string file)
    {
        using var stream = File.OpenRead(file);
        var info = StbImageSharp.ImageInfo.FromStream(stream).Value;
        return (info.Width, info.Height);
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
