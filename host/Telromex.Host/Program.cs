// The start: a short host that does the Unity player's part for the app's scripts (Assets) on the Unity stand-in.
// It runs the [RuntimeInitializeOnLoadMethod]s, loads the start scene (its root MonoBehaviours created by type, plus the
// plain scene objects the code uses but does not create; again when the app loads it), runs frames at 60 a second until
// the app quits or the input ends, and delivers the user's input read as plain lines (see README).
//   dotnet telromex.dll [--input FILE] [--home DIR] [--server URL] [app arguments: -lang=ru, -usetestserver, -disablecheckupdate, telromex:...]
//   --input FILE  read the input lines from FILE instead of standard input
//   --home DIR    root of Application.persistentDataPath (DIR/persistent), dataPath (DIR/Data), temporaryCachePath
//                 (DIR/cache) and of the app's own settings folder (DIR/config: prefs.dat); default ~/.telromex
//   --server URL  send the web stand-ins' requests for the product's host names (and their subdomains) to URL, e.g.
//                 http://127.0.0.1:5080 (path and query kept, the original host name in the Host header)
//   Input lines:  key K | keydown K | keyup K (KeyCode names)   mouse X Y   click X Y [button]   scroll DY   type TEXT
//                 press NAME (click the UI element named NAME, or A/B: B inside A)   text NAME (print the texts it shows)
//                 file [PATH...] (answers the next open/save dialog; none: cancel)
//                 wait N (frames)   quit (close the window: the app asks, answer press Confirm or press No)
//                 web NAME [JSON] (the HTML interface calls EditorInvokeFunction(NAME, JSON))
// Resources.Load reads Assets/Resources (found above the program's folder, or env TELROMEX_RESOURCES).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UIElements;
using ZenFulcrum.EmbeddedBrowser;

static partial class Program
{
    /// <summary>
    /// A "wait N" line therefore lasts N/60 seconds.
    /// </summary>
    const float FrameTime = 1f / 60f;

    static int Main(string[] args)
    {
        string inputFile = null;
        // Stops one short of the end so every option has a value; an option given as the last
        // argument is ignored.
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--input") inputFile = args[i + 1];
            else if (args[i] == "--home") Player.HomePath = Path.GetFullPath(args[i + 1]);
            else if (args[i] == "--server")
            {
                // Throws UriFormatException for a relative URL.
                ServerRedirect.Target = new Uri(args[i + 1], UriKind.Absolute);
                ServerRedirect.Hosts.AddRange(ProductHosts);
            }
        }
        // Only an explicit --home moves the app's settings folder; without it the user's usual
        // config folder is kept.
        if (Array.IndexOf(args, "--home") >= 0)   // the app keeps prefs.dat in the user's application data folder
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Player.HomePath, "config")).FullName);

        var app = Assembly.Load("Assembly-CSharp");
        // These phases run in Unity's load order, with AfterSceneLoad only after the start scene
        // exists.
        Player.RunInitializeOnLoadMethods(app, RuntimeInitializeLoadType.SubsystemRegistration);
        Player.RunInitializeOnLoadMethods(app, RuntimeInitializeLoadType.AfterAssembliesLoaded);
        Player.RunInitializeOnLoadMethods(app, RuntimeInitializeLoadType.BeforeSplashScreen);
        Player.RunInitializeOnLoadMethods(app, RuntimeInitializeLoadType.BeforeSceneLoad);
        LoadStartScene(app);
        Player.RunInitializeOnLoadMethods(app, RuntimeInitializeLoadType.AfterSceneLoad);
        // the app loads the start scene again (sign-out: ProjectsViewer.ResetAll): built anew once the frame has destroyed the old one
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => afterFrame.Enqueue(() => LoadStartScene(app));

        var lines = new BlockingCollection<string>();
        var reader = inputFile != null ? new StreamReader(inputFile) : Console.In;
        // Input is read on its own thread so frames keep running while no line arrives.
        // CompleteAdding signals the end of input to the loop.
        new Thread(() => { string l; while ((l = reader.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();

        int wait = 0;
        var clock = System.Diagnostics.Stopwatch.StartNew();   // frames keep real time, so network replies and timeouts fit them
        long frames = 0;
        while (!Player.QuitRequested)
        {
            // Lines apply in the same frame until one asks to wait.
            while (wait == 0 && lines.TryTake(out var line))
            {
                try { wait = Apply(line.Trim()); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException || e is JsonException)
                {
                    Debug.LogWarning("Bad input: " + line);
                }
                catch (Exception e) { Debug.LogException(e); }   // thrown by the app's handler of the input (a page's call): logged, as Unity does
            }
            // Stops only once all input is used and no wait is pending.
            if (wait == 0 && lines.IsCompleted) break;
            Player.Frame(FrameTime);
            while (afterFrame.Count > 0) afterFrame.Dequeue()();
            if (wait > 0) wait--;
            // For example, after frame 120 the target is 2000 ms; at 1990 ms elapsed it sleeps 10.
            // When behind, it does not sleep, and no frames are skipped.
            int ahead = (int)(++frames * FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
        }
        Debug.Log(Player.QuitRequested ? "Application quit." : "Input ended.");
        Environment.Exit(0);   // as the player ends, with the threads the scripts started (ErrorManager's log writer)
        return 0;
    }

    // One input line; returns the number of frames to wait before the next line.
    //   key K | keydown K | keyup K   mouse X Y   click X Y [button]   scroll DY   type TEXT   press NAME   text NAME   file [PATH...]   wait N   quit   web NAME [JSON]
    static int Apply(string line)
    {
        // Blank lines and lines starting with # are ignored.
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
            case "text": ShowText(rest); return 0;
            case "file":   // the paths the user picks in the next open/save dialog; none: cancel
                Crosstales.FB.FileBrowser.Instance.Answers.Enqueue(nums.Select(Path.GetFullPath).ToArray());
                return 0;
            // A wait is at least one frame, so "wait 0" still advances.
            case "wait": return Math.Max(1, int.Parse(rest));
            // Waits one frame so the app can handle the quit request before the next line.
            case "quit": Application.Quit(); return 1;
            case "web": WebCall(rest); return 0;
            default: Debug.LogWarning("Unknown input: " + line); return 0;
        }
    }

    static readonly Queue<Action> afterFrame = new Queue<Action>();

    // The product's host names (WWWHelper.urlServer's: normal and test server, Telromex and Pelmerel) that --server points here.
    static readonly string[] ProductHosts = { "telromex.example", "pp.test.example", "pelmerel.example", "pelmerel.test.example" };

    // A call the page makes: EditorInvokeFunction(NAME, data), the function UIAPI registered in the browser.
    static void WebCall(string rest)
    {
        var call = rest.Split(' ', 2);
        // A FormatException is reported as bad input by the main loop.
        if (call[0].Length == 0) throw new FormatException("no function name");
        var args = new List<JSONNode> { new JSONNode(call[0]) };
        if (call.Length > 1 && call[1].Trim().Length > 0)
        {
            using var data = JsonDocument.Parse(call[1]);
            args.Add(Node(data.RootElement));
        }
        foreach (var browser in UnityEngine.Object.FindObjectsOfType<Browser>())
            if (browser.CallFromPage("EditorInvokeFunction", new JSONNode(args))) return;
        Debug.LogWarning("The page has not loaded or registered no EditorInvokeFunction: web " + rest);
    }

    static JSONNode Node(JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.Object => new JSONNode(e.EnumerateObject().ToDictionary(p => p.Name, p => Node(p.Value))),
        JsonValueKind.Array => new JSONNode(e.EnumerateArray().Select(Node).ToList()),
        JsonValueKind.String => new JSONNode(e.GetString()),
        JsonValueKind.Number => new JSONNode(e.GetDouble()),
        JsonValueKind.True => new JSONNode(true),
        JsonValueKind.False => new JSONNode(false),
        _ => JSONNode.NullNode,
    };

    /// <summary>
    /// Case-insensitive. An unknown name throws ArgumentException, which the loop logs as bad
    /// input.
    /// </summary>
    static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);

    // A click on a UI element by name or path (A/B: the element B inside A): a UI Toolkit element in a UIDocument, or a uGUI object.
    static void PressUI(string name)
    {
        var element = FindElement(name);
        if (element != null)
        {
            // The pooled event is returned by the using block.
            using (var e = ClickEvent.GetPooled()) { e.target = element; element.SendEvent(e); }
            return;
        }
        var go = GameObject.Find(name);
        if (go != null)
        {
            var data = new PointerEventData(EventSystem.current);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);   // the press first: a field or button selects itself (typing goes to a field)
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
            return;
        }
        Debug.LogWarning("No UI element named " + name);
    }

    // A UI Toolkit element of a UIDocument by name, or by a path of names (UserBlok/SettingsToggle: each inside the one before).
    static VisualElement FindElement(string path)
    {
        foreach (var doc in UnityEngine.Object.FindObjectsOfType<UIDocument>())
        {
            var element = doc.rootVisualElement;
            foreach (var name in path.Split('/'))
                element = element?.Q(name);
            // Q searches descendants at any depth, and the first document where the whole path
            // resolves wins.
            if (element != null) return element;
        }
        return null;
    }

    // What the user reads in a UI element: the texts of the UI Toolkit element (or uGUI/TMP object) of that name and its children.
    static void ShowText(string name)
    {
        var element = FindElement(name);
        var go = element == null ? GameObject.Find(name) : null;
        var texts = element != null
            ? element.Query<TextElement>().ToList().Where(t => Shown(t, element)).Select(t => t.text)
            : go?.GetComponentsInChildren<Component>().Select(c => c is TMPro.TMP_Text t ? t.text : (c as UnityEngine.UI.Text)?.text).Where(t => t != null);
        if (texts == null) Debug.LogWarning("No UI element named " + name);
        else Debug.Log($"TEXT {name}: " + string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t))));
    }

    static bool Shown(VisualElement e, VisualElement top)
    {
        // The walk includes top itself and stops above it; one hidden ancestor in that range hides
        // the text.
        for (; e != null && e != top.parent; e = e.parent)
            if (e.resolvedStyle.display == DisplayStyle.None) return false;
        return true;
    }
}
