// The start: a short host that does the Unity player's part for the app's scripts (002_Assets) on the Unity stand-in.
// It runs the [RuntimeInitializeOnLoadMethod]s, loads the start scene (its root MonoBehaviours created by type, plus the
// plain scene objects the code uses but does not create), runs frames at 60 a second until the app quits or the input
// ends, and delivers the user's input read as plain lines (see README).
//   dotnet telromex.dll [--input FILE] [--home DIR] [app arguments: -lang=ru, -usetestserver, -disablecheckupdate, telromex:...]
//   --input FILE  read the input lines from FILE instead of standard input
//   --home DIR    root of Application.persistentDataPath (DIR/persistent), dataPath (DIR/Data), temporaryCachePath
//                 (DIR/cache) and of the app's own settings folder (DIR/config: prefs.dat); default ~/.telromex
//   Input lines:  key K | keydown K | keyup K (KeyCode names)   mouse X Y   click X Y [button]   scroll DY   type TEXT
//                 press NAME (click the UI element named NAME)   wait N (frames)   quit (close the window: the app asks,
//                 answer press Confirm or press No)
// Resources.Load reads 002_Assets/Resources (found above the program's folder, or env TELROMEX_RESOURCES).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UIElements;

static class Program
{
    // The roots of the app's start scene: the MonoBehaviours whose static handler the start path reads before anything
    // creates them. UGlobalParameters, ProjectsViewer (Awake reads the arguments, Start signs in and opens the HTML
    // interface), URGui and UITMain (the editor's uGUI and UI Toolkit interface), UIAPI and BrowserAPI (ProjectsViewer.Start
    // waits for UIAPI.Inited; the interface shows in BrowserAPI's browser), GLobalUI, ConfirmBaloonGUI and AnalitycsSender
    // (the close flow that GLobalUI puts on Application.wantsToQuit). Not here: CommonHelper (CommonHelper.CheckHandler
    // creates it) and LocalUserAuth (a development scene's login: it replaces UGlobalParameters.CurrentUser with its
    // serialized user, which this scene does not have).
    static readonly string[] SceneRoots =
    {
        "UGlobalParameters", "ProjectsViewer", "GLobalUI", "ConfirmBaloonGUI", "AnalitycsSender", "BrowserAPI", "UIAPI", "URGui", "UITMain",
    };

    const float FrameTime = 1f / 60f;

    static int Main(string[] args)
    {
        string inputFile = null;
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--input") inputFile = args[i + 1];
            else if (args[i] == "--home") Player.HomePath = Path.GetFullPath(args[i + 1]);
        }
        if (Array.IndexOf(args, "--home") >= 0)   // the app keeps prefs.dat in the user's application data folder
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Player.HomePath, "config")).FullName);

        var app = Assembly.Load("Assembly-CSharp");
        Player.RunInitializeOnLoadMethods(app, RuntimeInitializeLoadType.SubsystemRegistration);
        Player.RunInitializeOnLoadMethods(app, RuntimeInitializeLoadType.AfterAssembliesLoaded);
        Player.RunInitializeOnLoadMethods(app, RuntimeInitializeLoadType.BeforeSplashScreen);
        Player.RunInitializeOnLoadMethods(app, RuntimeInitializeLoadType.BeforeSceneLoad);
        LoadStartScene(app);
        Player.RunInitializeOnLoadMethods(app, RuntimeInitializeLoadType.AfterSceneLoad);

        var lines = new BlockingCollection<string>();
        var reader = inputFile != null ? new StreamReader(inputFile) : Console.In;
        new Thread(() => { string l; while ((l = reader.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();

        int wait = 0;
        var clock = System.Diagnostics.Stopwatch.StartNew();   // frames keep real time, so network replies and timeouts fit them
        long frames = 0;
        while (!Player.QuitRequested)
        {
            while (wait == 0 && lines.TryTake(out var line))
            {
                try { wait = Apply(line.Trim()); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    Debug.LogWarning("Bad input: " + line);
                }
            }
            if (wait == 0 && lines.IsCompleted) break;
            Player.Frame(FrameTime);
            while (afterFrame.Count > 0) afterFrame.Dequeue()();
            if (wait > 0) wait--;
            int ahead = (int)(++frames * FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
        }
        Debug.Log(Player.QuitRequested ? "Application quit." : "Input ended.");
        return 0;
    }

    // Loads the start scene as the player does: every object first, then Awake/OnEnable as they become active.
    static void LoadStartScene(Assembly app)
    {
        var roots = new List<GameObject>();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };   // CCamera.main → Camera.main: the first camera tagged MainCamera
        camera.SetActive(false);
        camera.AddComponent<Camera>();
        roots.Add(camera);
        foreach (var name in SceneRoots)
        {
            var type = app.GetType(name);
            if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
            {
                Debug.LogWarning($"Start scene: {name} is not in the build, its root is not created.");
                continue;
            }
            var go = new GameObject(name);
            go.SetActive(false);
            SceneObjects(go.AddComponent(type));
            roots.Add(go);
        }
        foreach (var go in roots) go.SetActive(true);
    }

    // The scene objects a root uses that the code does not create itself (the root is not awake yet).
    static void SceneObjects(Component root)
    {
        switch (root)
        {
            case UITMain _:   // UITMain takes the UIDocument beside it; its view ships in 002_Assets/Resources
                root.gameObject.AddComponent<UIDocument>().visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/MainDocument");
                break;
            case ConfirmBaloonGUI confirm:
                Balloon(confirm);
                break;
            case URGui urGui:   // the uGUI controls URGui.Start sets up
                urGui.tutorialButton = UIButton(root.gameObject, "TutorialButton", "Text", urGui.OpenTutorial);
                urGui.navigationArrows = UIObject(root.gameObject, "NavigationArrows");
                urGui.infoIcon = UIObject(UIObject(root.gameObject, "InfoButton"), "InfoIcon");
                urGui.downFloorAlphaSlider = UIObject(root.gameObject, "DownFloorAlphaSlider").AddComponent<UnityEngine.UI.Slider>();
                urGui.downFloorAlphaInput = UIObject(root.gameObject, "DownFloorAlphaInput").AddComponent<UnityEngine.UI.InputField>();
                break;
            case BrowserAPI browserApi:   // the embedded browser that shows the HTML interface (its stand-in draws nothing)
                var browser = UIObject(root.gameObject, "Browser");
                browser.AddComponent<UnityEngine.UI.RawImage>();
                browserApi.browser = browser.AddComponent<ZenFulcrum.EmbeddedBrowser.Browser>();
                break;
        }
    }

    // ConfirmBaloonGUI's balloon: a window with the caption, the description and the buttons its methods name.
    static void Balloon(ConfirmBaloonGUI confirm)
    {
        var baloon = UIObject(confirm.gameObject, "ConfirmBaloon");
        baloon.SetActive(false);
        baloon.AddComponent<GUIElementSetter>().shouldCollectElements = true;
        var window = UIObject(baloon, "Window");
        ((RectTransform)window.transform).sizeDelta = new Vector2(300, 150);
        UIText(window, "Caption");
        UIText(window, "Description");
        UIButton(window, "Confirm", "_confirmText", confirm.ConfirmAction);
        UIButton(window, "No", "_noText", confirm.NoOrCancel);
        UIButton(window, "Cancel", "_cancelText", confirm.CancelAction);
        confirm.baloon = baloon;
        confirm.baloonObject = (RectTransform)window.transform;
    }

    static GameObject UIObject(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject UIText(GameObject parent, string name)
    {
        var go = UIObject(parent, name);
        go.AddComponent<UnityEngine.UI.Text>();
        return go;
    }

    static GameObject UIButton(GameObject parent, string name, string textName, UnityEngine.Events.UnityAction onClick)
    {
        var go = UIObject(parent, name);
        go.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(onClick);
        UIText(go, textName);
        return go;
    }

    // One input line; returns the number of frames to wait before the next line.
    //   key K | keydown K | keyup K   mouse X Y   click X Y [button]   scroll DY   type TEXT   press NAME   wait N   quit
    static int Apply(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return 0;
        var parts = line.Split(' ', 2);
        var rest = parts.Length > 1 ? parts[1] : "";
        var nums = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0].ToLowerInvariant())
        {
            case "key":
                Input.SetKey(Key(rest), true);
                afterFrame.Enqueue(() => Input.SetKey(Key(rest), false));
                return 1;
            case "keydown": Input.SetKey(Key(rest), true); return 0;
            case "keyup": Input.SetKey(Key(rest), false); return 0;
            case "mouse": Input.SetMousePosition(new Vector3(float.Parse(nums[0]), float.Parse(nums[1]), 0)); return 0;
            case "click":
                int button = nums.Length > 2 ? int.Parse(nums[2]) : 0;
                Input.SetMousePosition(new Vector3(float.Parse(nums[0]), float.Parse(nums[1]), 0));
                Input.SetMouseButton(button, true);
                afterFrame.Enqueue(() => Input.SetMouseButton(button, false));
                return 1;
            case "scroll": Input.SetScrollDelta(new Vector2(0, float.Parse(rest))); return 0;
            case "type": Input.AddInputString(rest); return 0;
            case "press": PressUI(rest); return 0;
            case "wait": return Math.Max(1, int.Parse(rest));
            case "quit": Application.Quit(); return 1;
            default: Debug.LogWarning("Unknown input: " + line); return 0;
        }
    }

    static readonly Queue<Action> afterFrame = new Queue<Action>();

    static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);

    // A click on a UI element by name: a UI Toolkit element in a UIDocument, or a uGUI object.
    static void PressUI(string name)
    {
        foreach (var doc in UnityEngine.Object.FindObjectsOfType<UIDocument>())
        {
            var element = doc.rootVisualElement?.Q(name);
            if (element == null) continue;
            using (var e = ClickEvent.GetPooled()) { e.target = element; element.SendEvent(e); }
            return;
        }
        var go = GameObject.Find(name);
        if (go != null)
        {
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            return;
        }
        Debug.LogWarning("No UI element named " + name);
    }
}
