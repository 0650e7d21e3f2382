using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

// The start scene as the host loads it (host/Telromex.Host: Scene.cs, SceneManagers.cs), then a new project opened as
// ProjectsViewer.OpenProject opens a project whose file is empty. The host, the app and the Unity stand-in are loaded
// into a load context of their own, so this scene and its statics stay apart from the other tests' app.
public class StartSceneTests
{
    // Loads the host's build output (the host, the app, the stand-ins, their packages) apart from the default context.
    sealed class HostContext : AssemblyLoadContext
    {
        readonly string dir;
        public HostContext(string dir) : base("start-scene") { this.dir = dir; }
        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(dir, name.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    static object Call(Type t, string method, params object[] args)
    {
        foreach (var m in t.GetMethods(Static))
            if (m.Name == method && m.GetParameters().Length == args.Length)
                return m.Invoke(null, args);
        throw new MissingMethodException(t.Name, method);
    }

    static object Get(object o, string member)
    {
        var t = o as Type ?? o.GetType();
        var flags = (o is Type ? Static : BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var p = t.GetProperty(member, flags);
        return p != null ? p.GetValue(o is Type ? null : o) : t.GetField(member, flags).GetValue(o is Type ? null : o);
    }

    [Fact]
    public void NewProjectOpensWithOneFloorPlanClicksMapToTheFloorAndCtrlZUndoes()
    {
        string home = Path.Combine(Path.GetTempPath(), "telromex-scene-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        var env = new[] { "TMPDIR", "XDG_CONFIG_HOME" };
        var saved = Array.ConvertAll(env, Environment.GetEnvironmentVariable);
        var (stdout, stderr) = (Console.Out, Console.Error);
        var log = new StringWriter();
        Assembly app = null;
        var syncContext = SynchronizationContext.Current;   // the player's own goes on this thread for the test: the app's
        SynchronizationContext.SetSynchronizationContext(null);   // awaits come back in its frames, and stop with them
        try
        {
            Environment.SetEnvironmentVariable("TMPDIR", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(home, "config")).FullName);
            Console.SetOut(log);
            Console.SetError(log);

            string hostDll = ServerAndHost.BuiltDll("host/Telromex.Host", "telromex.dll");
            var context = new HostContext(Path.GetDirectoryName(hostDll));
            var host = context.LoadFromAssemblyPath(hostDll);
            app = context.LoadFromAssemblyName(new AssemblyName("Assembly-CSharp"));
            var unity = context.LoadFromAssemblyName(new AssemblyName("UnityEngine"));
            Type T(string name) => app.GetType(name) ?? unity.GetType(name);
            var player = T("UnityEngine.Player");
            player.GetProperty("HomePath").SetValue(null, home);
            void Frames(int n) { for (int i = 0; i < n; i++) Call(player, "Frame", 1f / 60f); }

            // the player's start, as the host's Main does it
            var when = T("UnityEngine.RuntimeInitializeLoadType");
            foreach (var stage in new[] { "SubsystemRegistration", "AfterAssembliesLoaded", "BeforeSplashScreen", "BeforeSceneLoad" })
                Call(player, "RunInitializeOnLoadMethods", app, Enum.Parse(when, stage));
            Call(host.GetType("Program"), "LoadStartScene", app);
            Call(player, "RunInitializeOnLoadMethods", app, Enum.Parse(when, "AfterSceneLoad"));
            Frames(30);

            // ProjectsViewer.OpenProject → ProjectInicializator.InitProject with the server's project: no file yet
            var open = Call(T("ProjectInicializator"), "InitProject", "", "New project", "1", "", "", "", "", new Hashtable(), 0L, null, false, true);
            Call(T("CommonHelper"), "RunCoroutine", open, null);
            var projects = T("ProjectsManager");
            for (int i = 0; i < 600 && Get(projects, "CurrentFlat") == null; i++) Frames(1);
            Frames(10);
            var flat = Get(projects, "CurrentFlat");
            Assert.True(flat != null, log.ToString());
            Assert.Single((IEnumerable)Get(flat, "floors"));

            // a point on the screen maps to the floor plane (the scene's MainPlane under the top-down plan camera)
            var input = T("UnityEngine.Input");
            var vector3 = T("UnityEngine.Vector3");
            object Screen(float x, float y) => Activator.CreateInstance(vector3, x, y, 0f);
            var utilities = T("FUtilities");
            var a = Call(utilities, "ScreenPointToPlanePos", Screen(100, 100));
            var b = Call(utilities, "ScreenPointToPlanePos", Screen(300, 100));
            Assert.Equal(0f, (float)Get(a, "y"));
            Assert.True((float)Get(b, "x") > (float)Get(a, "x"), a + " " + b);
            Assert.Equal((float)Get(a, "z"), (float)Get(b, "z"), 3);

            // an edit, then Ctrl+Z: HotKeysManager hands it to UndoRedo
            var floor = Get(flat, "currentFloor");
            float height = (float)Get(floor, "Height");
            floor.GetType().GetMethod("ApplyNewHeight").Invoke(floor, new object[] { height + 0.4f });
            Call(T("UndoRedo"), "InsertIntoUndoRedo", Activator.CreateInstance(T("URChangeFloorHeight"), floor, height, height + 0.4f));
            var key = T("UnityEngine.KeyCode");
            Call(input, "SetKey", Enum.Parse(key, "LeftControl"), true);
            Call(input, "SetKey", Enum.Parse(key, "Z"), true);
            Frames(1);
            Call(input, "SetKey", Enum.Parse(key, "Z"), false);
            Call(input, "SetKey", Enum.Parse(key, "LeftControl"), false);
            Frames(10);
            Assert.Equal(height, (float)Get(floor, "Height"));
            Assert.Equal(0, (int)Get(T("UndoRedo"), "UndoCount"));

            Assert.False(log.ToString().Contains("[Exception]"), log.ToString());
        }
        finally
        {
            app?.GetType("ErrorManager").GetMethod("Reset").Invoke(null, null);   // the app's reset stops its log writer's thread
            SynchronizationContext.SetSynchronizationContext(syncContext);
            Console.SetOut(stdout);
            Console.SetError(stderr);
            for (int i = 0; i < env.Length; i++) Environment.SetEnvironmentVariable(env[i], saved[i]);
            try { Directory.Delete(home, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
