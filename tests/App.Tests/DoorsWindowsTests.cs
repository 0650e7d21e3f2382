using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Job 9, doors and windows: a Doors and a Windows lot of the replacement's catalogue dropped on a wall as the drop
// (EndDragLotFunctions.OnEndDragLotHoleIE) creates them (HoleManager.CreateDoor/CreateWindow on the hovered wall), the
// floor's 3D build cuts their openings and stands their models in them; resized and flipped, the rebuild follows.
public class DoorsWindowsTests
{
    static void Frames(System.Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++, System.Threading.Thread.Sleep(20))
            Player.Frame(0.02f);
    }

    static void RunLive(IEnumerator routine)
    {
        bool end = false;
        CommonHelper.RunCoroutine(routine, () => end = true);
        Frames(() => end);
    }

    [Fact]
    public void ADoorAndAWindowDroppedOnAWallStandInTheirOpeningsAndFollowResizeAndFlip()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string dir = Path.Combine(Path.GetTempPath(), "telromex-holes-" + System.Guid.NewGuid().ToString("N"));
        var server = Telromex.Server.Program.Create(port, dir, out _);
        server.StartAsync().Wait();
        ServerRedirect.Target = new System.Uri("http://127.0.0.1:" + port);
        ServerRedirect.Hosts.Add("telromex.example");
        UserObject before = UGlobalParameters.CurrentUser;
        UGlobalParameters handlerBefore = UGlobalParameters.handler;
        try
        {
            UserObject user = UserObject.CreateNew();   // the signed-in user, whose catalogue the drop's lots come from
            UGlobalParameters.CurrentUser = user;
            user.APITelromex.SetDomain(APITelromex.RootDomain);
            user.APITelromex.Init("anna", "anna", 86400f);
            RunLive(user.InitParamsFromWeb(null, true));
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

            MendsTestsRun(UFWallsSolid.Build(Vector3.zero, floor, null));
            Transform doorModel = door.instanceGO.transform, windowModel = window.instanceGO.transform;
            Assert.Same(floor.root3DObject.transform, doorModel.parent);
            Assert.True((doorModel.localPosition - new Vector3(1f, door.over_floor + 1.05f, 0f)).magnitude < 0.05f, doorModel.localPosition.ToString());
            Assert.True((windowModel.localPosition - new Vector3(3f, window.over_floor + 0.7f, 0f)).magnitude < 0.05f, windowModel.localPosition.ToString());
            Assert.True(Mathf.Abs(windowModel.localScale.x - 1f) < 1e-3f, windowModel.localScale.ToString());

            window.width = 1.8f;   // resized to 1.8 m and flipped
            window.MirrorObject();
            MendsTestsRun(UFWallsSolid.Build(Vector3.zero, floor, null));
            windowModel = window.instanceGO.transform;
            Assert.True(Mathf.Abs(windowModel.localScale.x + 1.5f) < 1e-3f, windowModel.localScale.ToString());
        }
        finally
        {
            ServerRedirect.Target = null;
            ServerRedirect.Hosts.Clear();
            UGlobalParameters.CurrentUser = before;
            UGlobalParameters.handler = handlerBefore;
            PlanManager.hoveredWall = null;
            server.StopAsync().Wait();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    // Runs a coroutine to its end, nested ones in place, a frame where it waits one, asynchronous operations waited for.
    static void MendsTestsRun(IEnumerator routine)
    {
        Stack<IEnumerator> stack = new Stack<IEnumerator>();
        stack.Push(routine);
        while (stack.Count > 0)
        {
            IEnumerator top = stack.Peek();
            if (!top.MoveNext())
                stack.Pop();
            else if (top.Current is IEnumerator inner)
                stack.Push(inner);
            else if (top.Current is AsyncOperation op)
                while (!op.isDone)
                    System.Threading.Thread.Sleep(5);
            else
                Player.Frame(0.02f);
        }
    }
}
