using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;
using V = (float x, float y, float z);

// The views and cameras, from the start. The host runs in this process (its build output in a load context of its
// own, its input lines applied and its frames run as its Main does), so the test can read the camera where the app logs
// nothing of it; the server replacement runs here too, so a test can give its user a paid tariff.
public class CamerasTests
{
    /// <summary>
    /// Signs in as anna, the bearer the constructor's project request uses, then opens project "1"
    /// and starts on a scratch plan. Each "wait n" gives the app n frames to handle the step before
    /// the next line is applied.
    /// </summary>
    const string SignInAndNewProject = "wait 120\n" +
        "web TokensUpdate {\"access_token\":\"anna\",\"refresh_token\":\"anna\",\"expires_in\":86400}\n" +
        "web ScreenEntrySuccess\nweb ScreenEntryClose true\nwait 120\n" +
        "web OpenProject \"1\"\nwait 120\nweb ProjectAction \"scratch\"\nweb CloseProjects true\nwait 30\n";

    [Fact]
    public void ViewsSwitchOrbitZoomWalkAndCentre()
    {
        using var app = new App(null);
        app.Run(SignInAndNewProject + "key Escape\nwait 5\nkey Alpha2\nwait 10\nclick 420 270\nwait 5\n" +   // a 2 m square room
            string.Concat(new[] { (960, 270), (960, 810), (420, 810), (420, 270) }.Select(p => $"mouse {p.Item1} {p.Item2}\nwait 5\nclick {p.Item1} {p.Item2}\nwait 20\n")) +
            "key Escape\nwait 10\n");
        dynamic camera = app.Static("CCamera", "main");
        Assert.True((bool)camera.orthographic, app.Log);   // the plan: top-down, orthographic
        // Kept to check that the 3D view does not stay at the plan's place.
        V plan = app.Position(camera.transform);

        app.Run("press 3DButton\nwait 60\n");
        Assert.True((bool)app.Static("URGui", "in3D"), app.Log);
        Assert.False((bool)camera.orthographic);
        Assert.False((bool)app.Static("CameraControl", "Enable"));
        dynamic orbit = app.Static("MouseOrbit", "handler");
        Assert.True((bool)orbit.enabled);
        V target = app.Position(orbit.target), view = app.Position(camera.transform);   // the orbit's camera looks down at its target
        // V is a tuple, so != compares the three floats exactly.
        Assert.True(Aims(app, camera, target) && view.y > target.y && view != plan, view + " " + target);

        // a drag with the left button turns the camera around its target, the wheel brings it closer
        float yaw = (float)camera.transform.eulerAngles.y;
        // The drag is spread over several frames, 200 px per frame, so the orbit sees movement in
        // more than one frame.
        app.Run("mouse 960 540\nkeydown Mouse0\nwait 1\nmouse 1160 540\nwait 1\nmouse 1360 540\nwait 1\nkeyup Mouse0\nwait 40\n");
        // The angles are compared rounded to one decimal place, so a turn under about 0.05 degrees
        // counts as no turn.
        Assert.NotEqual(yaw, (float)camera.transform.eulerAngles.y, 1);
        Assert.True(Aims(app, camera, target));
        float far = Distance(app.Position(camera.transform), target);
        app.Run("scroll 1\nwait 40\n");
        // The 0.1 margin keeps rounding in the orbit's distance from passing as a zoom.
        Assert.True(Distance(app.Position(camera.transform), target) < far - 0.1f, far + " " + app.Position(camera.transform));

        // Shift+3: the walker stands on the plan with the camera at its eyes; W walks it forward
        app.Run("keydown LeftShift\nkey Alpha3\nkeyup LeftShift\nwait 45\n");
        Assert.True((bool)app.Static("URGui", "walking"), app.Log);
        // The walker is the camera's grandparent; the parent between them carries the
        // CameraSurrogate tag.
        dynamic walker = camera.transform.parent.parent;
        Assert.Equal("CameraSurrogate", (string)camera.transform.parent.tag);
        V stand = app.Position(walker);
        // This is the facing before the walk. Measuring along it means a sideways slide does not
        // count. The 30 frames are half a second of game time.
        V forward = app.Position(walker, "forward");
        app.Run("keydown W\nwait 30\nkeyup W\nwait 2\n");
        V walked = app.Position(walker);
        Assert.True(Dot(Sub(walked, stand), forward) > 1f, stand + " " + walked);

        // back to the plan: the walker is gone, the camera is orthographic and looks down again
        app.Run("press 2DButton\nwait 40\n");
        Assert.False((bool)app.Static("URGui", "walking"));
        Assert.True((bool)camera.orthographic);
        Assert.Null((object)camera.transform.parent);
        // 90 degrees about x is straight down, compared at one decimal place.
        Assert.Equal(90f, (float)camera.transform.eulerAngles.x, 1);

        // a drag with the right button moves the plan away; the centre button brings it back in view
        V before = app.Position(camera.transform);
        app.Run("mouse 960 540\nkeydown Mouse1\nwait 1\nmouse 700 400\nwait 1\nmouse 500 300\nwait 1\nkeyup Mouse1\nwait 30\n");
        V moved = app.Position(camera.transform);
        // Flat drops y, so only a move over the ground counts, not a change of height.
        Assert.True(Distance(Flat(moved), Flat(before)) > 1f, before + " " + moved);
        app.Run("press CenterButton\nwait 45\n");
        var bounds = app.Static("MouseOrbit", "DI_CenterBB");
        V centre = app.Position(camera.transform);
        // bounds is a Unity Bounds from the app's load context, so its centre is read through
        // Vector.
        Assert.True(Distance(Flat(centre), Flat(app.Vector(bounds.center))) < 0.01f, centre + " " + bounds);
        Assert.InRange((float)bounds.size.x, 2f, 3f);   // the room's walls
        // orthographicSize is half the view's height, so a plan 2.4 m deep fills the height at
        // 1.2.
        Assert.Equal((float)bounds.size.z * 0.5f, (float)camera.orthographicSize, 2);   // the (square) plan fills the view's height

        // the free tariff holds no user cameras: the add button is locked, its lock offers the store
        app.Static("CamerasManager", "handler").proPanelGUI.ShowCamsList();   // the render window opens the cameras list
        app.Run("press AddCameraButton\nwait 1\npress AddCameraLocked\nwait 1\n");
        Assert.Empty(app.Static("ProjectsManager", "CurrentFlat").cameras);
        Assert.Contains("UI: UIInvokeFunction(\"QuickStoreOpen\"", app.Log);
        // Only exceptions after the project opened count. If that line is missing, IndexOf gives
        // -1 and Substring throws, which also fails the test.
        Assert.DoesNotContain("[Exception]", app.Log.Substring(app.Log.IndexOf("ProjectAction scratch")));
    }

    [Fact]
    public void PaidUserSavesCamerasAndGoesBackToThem()
    {
        // A tariff that allows user cameras, three at most; the test later fills all three.
        var tariff = new JsonObject { ["alias"] = "pro", ["name"] = "Pro", ["options"] = new JsonObject { ["editor.userCameras"] = true, ["editor.maxCamerasCount"] = "3" } };
        using var app = new App(tariff);
        app.Run(SignInAndNewProject + "press 3DButton\nwait 60\n");
        dynamic camera = app.Static("CCamera", "main");
        app.Static("CamerasManager", "handler").proPanelGUI.ShowCamsList();   // the render window opens the cameras list

        // The drag between adds gives each saved camera a different view.
        const string Orbit = "mouse 960 540\nkeydown Mouse0\nwait 1\nmouse 1160 600\nwait 1\nkeyup Mouse0\nwait 40\n";
        app.Run("press AddCameraButton\nwait 1\n");
        // Position and angles at the moment of each add, to compare with the later jumps.
        var first = (app.Position(camera.transform), app.Position(camera.transform, "eulerAngles"));
        app.Run(Orbit + "press AddCameraButton\nwait 1\n");
        var second = (app.Position(camera.transform), app.Position(camera.transform, "eulerAngles"));
        app.Run(Orbit);
        // The camera must have moved away from the second view, or the jump back to it would pass
        // without doing anything.
        Assert.True(Distance(app.Position(camera.transform), second.Item1) > 0.5f, app.Log);

        // C with ] goes to the user's cameras in turn, in the order the project keeps them: the newest, then the first
        const string Next = "keydown C\nkey RightBracket\nkeyup C\nwait 45\n";
        app.Run(Next);
        Assert.True(Distance(app.Position(camera.transform), second.Item1) < 0.01f, second + " " + app.Position(camera.transform));
        Assert.True(Distance(app.Position(camera.transform, "eulerAngles"), second.Item2) < 0.1f);
        app.Run(Next);
        Assert.True(Distance(app.Position(camera.transform), first.Item1) < 0.01f, first + " " + app.Position(camera.transform));

        // the tariff's three cameras, listed in the project's order (the newest first) with their names; a fourth is
        // refused (the lock over the button offers the store)
        app.Run("press AddCameraButton\nwait 1\ntext CamsList\npress AddCameraButton\nwait 1\n");
        Assert.Contains("TEXT CamsList: Camera 3 | Camera 2 | Camera 1\n", app.Log);
        dynamic flat = app.Static("ProjectsManager", "CurrentFlat");
        Assert.Equal(3, (int)flat.cameras.Count);
        Assert.False((bool)app.Static("CamerasManager", "canAddCamera"));
        Assert.True((bool)app.Static("CamerasManager", "handler").proPanelGUI.camsList.transform.Find("AddCameraButton/AddCameraLocked").gameObject.activeSelf);

        // the rows clicked at their places: the middle row's (Camera 2, from y 900 to 860) ShowCam shows the camera, the
        // last row's (Camera 1) Caption takes a new name
        app.Run("click 180 880\nwait 45\n");
        Assert.True(Distance(app.Position(camera.transform), second.Item1) < 0.01f, second + " " + app.Position(camera.transform));
        app.Run("click 340 840\nwait 1\ntype Kitchen\nkey Return\nwait 1\ntext CamsList\n");
        Assert.Contains("TEXT CamsList: Camera 3 | Camera 2 | Kitchen\n", app.Log);

        // the pointer away over the 3D view hides the rows' buttons; moved back to the middle row's Delete place, the row
        // shows them: the click there asks, No keeps the camera, the confirm deletes it; the view is not turned
        var view = app.Position(camera.transform, "eulerAngles");
        app.Run("mouse 960 540\nwait 1\nmouse 540 880\nwait 1\nclick 540 880\nwait 1\ntext ConfirmBaloon\npress No\nwait 1\n");
        Assert.Contains("confirm delete custom camera", app.Log);
        Assert.Equal(3, (int)flat.cameras.Count);
        Assert.True(Distance(app.Position(camera.transform, "eulerAngles"), view) < 0.01f, view + " " + app.Position(camera.transform, "eulerAngles"));
        app.Run("click 540 880\nwait 1\npress Confirm\nwait 1\ntext CamsList\n");
        Assert.Equal(new[] { "Camera 3", "Kitchen" }, ((IEnumerable)flat.cameras).Cast<dynamic>().Select(c => (string)c.name));
        Assert.Contains("TEXT CamsList: Camera 3 | Kitchen\n", app.Log);

        // saved with the project (Alt+Shift+S): the replacement keeps the project's file with the renamed camera
        app.Run("keydown LeftAlt\nkeydown LeftShift\nkey S\nkeyup LeftShift\nkeyup LeftAlt\nwait 120\n");
        // Sorting by length, then by name, puts v10.u3d after v9.u3d, so Last is the highest
        // number.
        string saved = Directory.GetFiles(app.DataPath("projects/1"), "v*.u3d").OrderBy(f => f.Length).ThenBy(f => f).Last();
        // Read as UTF-8 text, so the check only finds names the file stores as plain text.
        string file = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(saved));
        Assert.Contains("Kitchen", file);
        Assert.DoesNotContain("Camera 1", file);
        Assert.DoesNotContain("Camera 2", file);
        Assert.Contains("Camera 3", file);

        // the deleted camera freed its place: the add button, unlocked, adds one again
        app.Run("press AddCameraButton\nwait 1\n");
        // Two cameras were left after the delete, so one more gives three again.
        Assert.Equal(3, (int)flat.cameras.Count);
        Assert.DoesNotContain("[Exception]", app.Log.Substring(app.Log.IndexOf("ProjectAction scratch")));
    }

    // (x, y, z) of a Unity Vector3 from the app's load context
    static V Sub(V a, V b) => (a.x - b.x, a.y - b.y, a.z - b.z);
    static float Dot(V a, V b) => a.x * b.x + a.y * b.y + a.z * b.z;
    static float Distance(V a, V b) { var d = Sub(a, b); return MathF.Sqrt(Dot(d, d)); }
    static V Flat(V a) => (a.x, 0f, a.z);
    static bool Aims(App app, dynamic camera, V target)
    {
        V to = Sub(target, app.Position(camera.transform));
        // The forward axis must be within about 2.6 degrees of the target (cos 2.6° ≈ 0.999).
        return Dot(to, app.Position(camera.transform, "forward")) > 0.999f * Distance(target, app.Position(camera.transform));
    }

    // The server replacement and the host, both in this process; the host loaded apart with its app and Unity stand-in.
    internal sealed class App : IDisposable
    {
        /// <summary>
        /// Loads only the DLLs found in the host's build folder. Returning null lets the default
        /// context resolve everything else, such as the framework and the server assemblies.
        /// </summary>
        sealed class HostContext : AssemblyLoadContext
        {
            readonly string dir;
            public HostContext(string dir) : base("cameras") { this.dir = dir; }
            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(dir, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        const BindingFlags Static_ = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// A fresh folder for each App, holding the server's data and the player's home; Dispose
        /// deletes it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "telromex-cameras-" + Guid.NewGuid().ToString("N"));
        readonly Microsoft.AspNetCore.Builder.WebApplication server;
        readonly StringWriter log = new StringWriter();
        readonly TextWriter stdout = Console.Out, stderr = Console.Error;
        readonly string[] env = { "TMPDIR", "XDG_CONFIG_HOME" };
        readonly string[] savedEnv;
        /// <summary>
        /// Taken before the constructor clears the context, so Dispose can put it back.
        /// </summary>
        readonly SynchronizationContext savedContext = SynchronizationContext.Current;
        readonly Assembly app, unity;
        readonly Type program, player;
        readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// Frames run so far. Run uses it to pace the frames against the clock.
        /// </summary>
        long frames;

        public Telromex.Server.DataStore Data;
        public string Url { get; }   // the server replacement's address
        public string DataPath(string relative) => Path.Combine(dir, "data", relative);
        public string Log { get { lock (log) return log.ToString(); } }

        // paid: the tariff the server gives the user anna (Shop.GivePaidTariff), or null for the free one
        public App(JsonObject paid)
        {
            // Port 0 lets the OS pick a free port. The listener is stopped so the server can bind
            // that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = Telromex.Server.Program.Create(port, DataPath(""), out Data);
            // Blocks until the server listens, so the request below has something to reach.
            server.StartAsync().Wait();
            string url = Url = "http://127.0.0.1:" + port;
            if (paid != null)
                Telromex.Server.Shop.GivePaidTariff(Data, "anna", paid);
            using (var http = new HttpClient())   // the page's cabinet creates the project the user opens
            {
                var create = new HttpRequestMessage(HttpMethod.Post, url + "/en/projects/create/") { Content = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("name", "Flat") }) };
                create.Headers.Host = "telromex.example";
                create.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "anna");
                http.Send(create).EnsureSuccessStatusCode();
            }

            string home = Path.Combine(dir, "home");
            // Saved before being overwritten, so Dispose can restore them.
            savedEnv = Array.ConvertAll(env, Environment.GetEnvironmentVariable);
            // Points the player's temp and config files into the home folder, which is removed
            // with dir.
            Environment.SetEnvironmentVariable("TMPDIR", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(home, "config")).FullName);
            SynchronizationContext.SetSynchronizationContext(null);   // the player's own (its awaits go on in its frames)
            // Output from the host and from the test collects in log, which the assertions search.
            var sync = TextWriter.Synchronized(log);
            Console.SetOut(sync);
            Console.SetError(sync);

            string hostDll = ServerAndHost.BuiltDll("host/Telromex.Host", "telromex.dll");
            // Each App loads the host anew in its own context, so the app's and Unity's static
            // fields start fresh for every test.
            var context = new HostContext(Path.GetDirectoryName(hostDll));
            var host = context.LoadFromAssemblyPath(hostDll);
            app = context.LoadFromAssemblyName(new AssemblyName("Assembly-CSharp"));
            unity = context.LoadFromAssemblyName(new AssemblyName("UnityEngine"));
            program = host.GetType("Program");
            player = T("UnityEngine.Player");
            // Set before any initialize method runs, since those may read it.
            player.GetProperty("HomePath").SetValue(null, home);
            // as the host's --server: the product's host names go to the replacement
            var redirect = T("UnityEngine.Networking.ServerRedirect");
            redirect.GetProperty("Target").SetValue(null, new Uri(url));
            ((List<string>)redirect.GetField("Hosts").GetValue(null)).AddRange((string[])program.GetField("ProductHosts", Static_).GetValue(null));

            var when = T("UnityEngine.RuntimeInitializeLoadType");
            // The same order Unity uses: these four stages, then the scene load, then
            // AfterSceneLoad.
            foreach (var stage in new[] { "SubsystemRegistration", "AfterAssembliesLoaded", "BeforeSplashScreen", "BeforeSceneLoad" })
                Call(player, "RunInitializeOnLoadMethods", app, Enum.Parse(when, stage));
            Call(program, "LoadStartScene", app);
            Call(player, "RunInitializeOnLoadMethods", app, Enum.Parse(when, "AfterSceneLoad"));
        }

        /// <summary>
        /// The app's assembly is searched first, so its type wins over a Unity type with the same
        /// full name.
        /// </summary>
        public Type T(string name) => app.GetType(name) ?? unity.GetType(name);

        public dynamic Static(string type, string member)
        {
            var t = T(type);
            var p = t.GetProperty(member, Static_);
            // A property is tried first, then a field. If neither exists, GetField gives null and
            // the call throws.
            return p != null ? p.GetValue(null) : t.GetField(member, Static_).GetValue(null);
        }

        /// <summary>
        /// Read through dynamic because the app's Vector3 is a different type from any this test
        /// could reference.
        /// </summary>
        public V Vector(dynamic v) => ((float)v.x, (float)v.y, (float)v.z);
        /// <summary>
        /// member names a Vector3 property of the transform, such as "forward" or "eulerAngles".
        /// </summary>
        public V Position(dynamic transform, string member = "position") =>
            Vector(transform.GetType().GetProperty(member).GetValue(transform));

        static object Call(Type t, string method, params object[] args) =>
            t.GetMethods(Static_).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(null, args);

        // The input lines as the host's Main takes them: each line applied, then its frames, at 60 frames a second.
        public void Run(string input)
        {
            // A trailing newline leaves an empty last line, which is applied too.
            var lines = new Queue<string>(input.Split('\n'));
            var afterFrame = (Queue<Action>)program.GetField("afterFrame", Static_).GetValue(null);
            int wait = 0;
            while (true)
            {
                // Lines are applied until one asks for frames; the number it returns is how many
                // frames to run.
                while (wait == 0 && lines.Count > 0)
                    wait = (int)Call(program, "Apply", lines.Dequeue().Trim());
                // Reached only when no frames are owed and no lines are left, so Run ends after
                // the last wait's frames.
                if (wait == 0)
                    return;
                // A fixed step of 1/60 s, whatever the real time taken.
                Call(player, "Frame", 1f / 60f);
                while (afterFrame.Count > 0) afterFrame.Dequeue()();
                wait--;
                // Frame n is due n·1000/60 ms after the App started: frame 60 at 1000 ms, so at
                // 950 ms the loop sleeps 50. A late frame gets no sleep, which keeps game time
                // from running ahead of the clock.
                int ahead = (int)(++frames * 1000 / 60 - clock.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
            }
        }

        public void Dispose()
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
            SynchronizationContext.SetSynchronizationContext(savedContext);
            for (int i = 0; i < env.Length; i++) Environment.SetEnvironmentVariable(env[i], savedEnv[i]);
            server.StopAsync().Wait();
            // A file still held open leaves the folder behind instead of failing the test.
            try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
