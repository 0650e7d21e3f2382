/*
 * Wraps one of two embedded browser backends behind one API: the constructor that runs decides
 * which field is set, and members forward to whichever backend is non-null. The first backend's
 * events are forwarded in its constructor. The second's are attached in a coroutine once its
 * WebView exists, turning load progress, failures, URL changes and posted messages into the same
 * four events. JavaScript functions registered on the second backend post JSON carrying a numeric
 * id, which is looked up in registeredCallbacks. Calls into JavaScript encode arguments as JSON
 * nodes for the first backend and as script text for the second.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZenFulcrum.EmbeddedBrowser;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;

public class BrowserBroker
{
    /// <summary>
    /// Each constructor sets only one of these; members test them in this order.
    /// </summary>
    private Browser zenBrowser;
    private CanvasWebViewPrefab vupBrowser;

    public BrowserBroker(Browser bro)
    {
        zenBrowser = bro;

        // The lambdas read the broker's events when they fire, so subscribers added later still
        // get them. Load data arrives as JSON and is decoded into a Hashtable to match the other
        // backend's payload.
        zenBrowser.onConsoleMessage += (message, source) => onConsoleMessage(message, source);
        zenBrowser.onLoad += v =>
            onLoad(JSON.JsonDecodeH(v.AsJSON));
        zenBrowser.onFetchError += v => onFetchError((string) v);
        zenBrowser.onNavStateChange += () => onNavStateChange();
        zenBrowser.onClose += () => onClose?.Invoke();

        // Taken from the browser's own object here, but from a named child object for the other
        // backend.
        MainImage = zenBrowser.GetComponent<RawImage>();
    }

    public BrowserBroker(CanvasWebViewPrefab bro)
    {
        vupBrowser = bro;
        
        // Options must be given before the prefab creates its webview; the webview is only used
        // later, in WaitForVupInitialize.
        vupBrowser.SetOptionsForInitialization(new WebViewOptions
        {
            preferredPlugins = new[] { WebPluginType.Windows, WebPluginType.Mac }
        });

        MainImage = vupBrowser.gameObject.GetObjectByName("CanvasWebViewPrefabView").GetComponent<RawImage>();
        
        
        // Chromium settings sit in a try, so a failure only logs. The log file goes under the
        // application root at info level.
        try
        {
            StandaloneWebView.SetCommandLineArguments("--disable-features=WebRtcHideLocalIpsWithMdns");

            string filePath = System.IO.Path.Combine(ApplicationPaths.RootPath, "chromium-log.txt");

            StandaloneWebView.SetChromiumLogPath(filePath);
            StandaloneWebView.SetChromiumLogLevel(ChromiumLogLevel.Info);
            Debug.Log("Set chromium log path: " + filePath);
        }
        catch (Exception exception)
        {
            Debug.Log("Disable WebRtcHideLocalIpsWithMdns, ex: " + exception.Message);
        }

        try
        {
            // Remote debugging opens only when the browser console is allowed, on the port that
            // ShowDevTools later points to; any exception is swallowed.
            if (BrowserAPI.AllowBrowserConsole)
            {
                StandaloneWebView.EnableRemoteDebugging(BrowserAPI.BROWSER_CONSOLE_DEV_TOOLS_PORT);
            }
        }
        catch (Exception)
        {
        }
        
        // Event wiring is deferred because WebView stays null until the prefab finishes
        // initializing.
        CommonHelper.RunCoroutine(WaitForVupInitialize(), null);
    }

    private IEnumerator WaitForVupInitialize()
    {
        // Polls once per frame; for this backend Initialized turns true once WebView is non-null.
        while (!Initialized)
        {
            yield return null;
        }
        
        vupBrowser.WebView.SetDefaultBackgroundEnabled(false);

        vupBrowser.WebView.ConsoleMessageLogged +=
            (sender, eventArgs) => onConsoleMessage(eventArgs.Message, eventArgs.Source);
        
        vupBrowser.WebView.LoadProgressChanged += (sender, eventArgs) =>
        {
            Debug.Log(string.Format("Load progress changed: {0}, {1}", eventArgs.Type, eventArgs.Progress));
            // Only the Finished stage counts. It clears the loading flag and raises onLoad with a
            // Hashtable shaped like the other backend's load data, with status always 200.
            if (eventArgs.Type == ProgressChangeType.Finished)
            {
                isLoadingRaw = false;
                // The page finished loading
                Debug.Log("The page finished loading");
                
                Hashtable htLoad = new Hashtable()
                {
                    {"url", vupBrowser.WebView.Url},
                    {"status", 200}
                };

                onLoad(htLoad);
            }
        };

        vupBrowser.WebView.LoadFailed +=
            (sender, eventArgs) =>
            {
                Debug.Log("Page load failed");
                
                // Failure details reach subscribers as the event args' ToString text.
                onFetchError(eventArgs.ToString());
            };
        
        vupBrowser.WebView.UrlChanged +=
            (sender, eventArgs) =>
            {
                // Any URL change marks a load as in progress until the next Finished event.
                isLoadingRaw = true;
                Debug.Log("URL changed: " + eventArgs.Url);
                // The browser's URL is now eventArgs.Url
                onNavStateChange();
            };
        vupBrowser.WebView.MessageEmitted += (sender, eventArgs) =>
        {
            // Messages come from the stubs defined in RegisterFunction, as JSON with callback_id
            // and arguments. A missing id reads as -1, which no registration uses because ids
            // start at 0.
            Hashtable ht = JSON.JsonDecodeH(eventArgs.Value);
            int callbackId = ht.TryGetInt("callback_id", -1);

            object arguments = ht.TryGetValue("arguments", null);
            ICollection collection = null;
            // A JSON array decodes to an ArrayList and an object to a Hashtable; any other value,
            // such as a lone string, yields null from the as cast.
            if (arguments != null)
            {
                if (arguments is ArrayList)
                {
                    collection = arguments as ArrayList;
                }
                else
                {
                    collection = arguments as Hashtable;
                }
            }

            // Messages with unknown ids, including -1, are dropped.
            if (registeredCallbacks.ContainsKey(callbackId))
            {
                registeredCallbacks[callbackId](collection);
            }
        };

        var popupsWebView = vupBrowser.WebView as IWithPopups;
        if (popupsWebView != null)
        {
            // Opt to load popups into a new CanvasWebViewPrefab, i.e. 2D webview in Unity.
            // This can be really convenient, because it makes it easy to display popups in-app,
            // without needing to send them to the default web browser. 
            popupsWebView.SetPopupMode(PopupMode.LoadInNewWebView);

            popupsWebView.PopupRequested += async (sender, eventArgs) =>
            {
                Debug.Log("Popup opened with URL: " + eventArgs.Url);

                // Each popup gets its own prefab loaded from Resources. It is parented under the
                // handler's web view without keeping world position and bound to the popup's
                // WebView before it initializes.
                var popupsPrefab =
                    UnityEngine.Object.Instantiate((GameObject) Resources.Load("CanvasWebViewPrefab")).GetComponent<
                        CanvasWebViewPrefab>();
                
                popupsPrefab.transform.SetParent(BrowserAPI.handler.webView.transform, false);
                popupsPrefab.SetWebViewForInitialization(eventArgs.WebView);

                // The prefab must be awaited before its WebView is accessed.
                await popupsPrefab.WaitUntilInitialized();
                
                popupsPrefab.WebView.CloseRequested += (popupWebView, closeEventArgs) =>
                {
                    Debug.Log("Closing the popup");

                    // Close and destroy the CanvasWebViewPrefab when JavaScript in the popup calls window.close().
                    popupsPrefab.Destroy();
                };
                
                // The close button is only shown when the prefab contains one.
                GameObject CloseButton = popupsPrefab.gameObject.GetObjectByName("CloseButton");
                
                if (CloseButton != null)
                {
                    CloseButton.SetActive(true);
                }
            };
        }

        vupBrowser.WebView.FocusedInputFieldChanged += (sender, eventArgs) =>
        {
            // Only text-type fields count as focused input; any other type sets this to false.
            InputFieldInFocus = eventArgs.Type == FocusedInputFieldType.Text;
            Debug.Log(string.Format("Focused input field changed. Text input is focused: {0}", InputFieldInFocus));
        };
    }

    public bool InputFieldInFocus { get; private set; }

    /// <summary>
    /// For the second backend, the flag is driven by the UrlChanged and LoadProgressChanged
    /// handlers and starts false.
    /// </summary>
    public bool IsLoadingRaw => zenBrowser != null ? zenBrowser.IsLoadingRaw : isLoadingRaw;

    /// <summary>
    /// This and the accessors below return null when neither backend is set; Url returns an empty
    /// string instead.
    /// </summary>
    public Texture2D Texture
    {
        get
        {
            if (zenBrowser != null)
            {
                return zenBrowser.Texture;
            }

            if (vupBrowser != null)
            {
                return vupBrowser.WebView.Texture;
            }

            return null;
        }
    }

    public RawImage MainImage { get; private set; }

    /// <summary>
    /// A Material exists only for the second backend; the first always yields null.
    /// </summary>
    public Material Material
    {
        get
        {
            if (zenBrowser != null)
            {
                return null;
            }

            if (vupBrowser != null)
            {
                return vupBrowser.Material;
            }

            return null;
        }
    }

    public string Url
    {
        get
        {
            if (zenBrowser != null)
            {
                return zenBrowser.Url;
            }

            if (vupBrowser != null)
            {
                return vupBrowser.WebView.Url;
            }

            return String.Empty;
        }
    }

    public GameObject gameObject
    {
        get
        {
            if (zenBrowser != null)
            {
                return zenBrowser.gameObject;
            }

            if (vupBrowser != null)
            {
                return vupBrowser.gameObject;
            }

            return null;
        }
    }

    public Transform transform
    {
        get
        {
            if (zenBrowser != null)
            {
                return zenBrowser.transform;
            }

            if (vupBrowser != null)
            {
                return vupBrowser.transform;
            }

            return null;
        }
    }

    public IBrowserUI UIHandler
    {
        get
        {
            if (zenBrowser != null)
            {
                return zenBrowser.UIHandler;
            }

            return null;
        }
    }

    /// <summary>
    /// The first backend counts as ready when its GameObject is active, the second once its WebView
    /// exists.
    /// </summary>
    public bool Initialized
    {
        get
        {
            if (zenBrowser != null)
            {
                return zenBrowser.gameObject.activeSelf;
            }

            return vupBrowser != null && vupBrowser.WebView != null;
        }
    }

    /// <summary>
    /// The script's result is discarded, and scriptURL only reaches the first backend.
    /// </summary>
    public void EvalJS(string script, string scriptURL = "scripted command")
    {
        if (zenBrowser != null)
        {
            zenBrowser.EvalJS(script, scriptURL);
        }

        if (vupBrowser != null)
        {
            vupBrowser.WebView.ExecuteJavaScript(script, res => { });
        }
    }

    /// <summary>
    /// Starts at 0 and only increases, so ids never equal the -1 that MessageEmitted uses when
    /// callback_id is missing.
    /// </summary>
    private int nextCallbackId; // To generate a unique webMessagePort ID every time.
    private Dictionary<int, Action<ICollection>> registeredCallbacks = new Dictionary<int, Action<ICollection>>();

    /// <summary>
    /// The first backend binds the name natively. For the second, a global JavaScript function of
    /// that name packs its arguments with an id and posts them. For example, name foo with id 2
    /// makes foo(1,'a') post {"callback_id":2,"arguments":[1,"a"]}, which the MessageEmitted
    /// handler routes back to callback.
    /// </summary>
    public void RegisterFunction(string name, Action<ICollection> callback)
    {
        if (zenBrowser != null)
        {
            zenBrowser.RegisterFunction(name, args => { callback((ICollection) JSON.JsonDecodeA(args.AsJSON)); });
        }

        if (vupBrowser != null)
        {
            // callback methods is a webmessage, that uses a custom id for each callback
            var _callbackPortId = nextCallbackId++;
            // The callback is stored before the stub is defined, so the stub can never post an id
            // that is not yet registered.
            registeredCallbacks.Add(_callbackPortId, (value) => callback((ICollection) value));

            //define callback methods
            var jsCode =
                name + " = function() { " + "var res = {}; " + "res.callback_id = " + _callbackPortId +
                "; " +
                "res.arguments = Array.prototype.slice.call(arguments); " +
                "window.vuplex.postMessage(JSON.stringify(res)); " +
                "};";

            vupBrowser.WebView.ExecuteJavaScript(jsCode, res => { });
        }
    }

    /// <summary>
    /// The first backend receives arguments as JSONNodes. For the second, a call expression is
    /// built as source text and evaluated. In both cases callback receives the result as a string.
    /// </summary>
    public void CallFunction(string name, Action<string> callback, params object[] arguments)
    {
        if (zenBrowser != null)
        {
            List<JSONNode> _arguments = new List<JSONNode>();
            foreach (var argument in arguments)
            {
                _arguments.Add(ObjectToJSONNode(argument));
            }

            // The promise hands the result's JSON text to callback.
            zenBrowser.CallFunction(name, _arguments.ToArray()).Then(jsNode => { callback(jsNode.AsJSON); }).Done();
        }

        string paramsToPass = "";
        if (vupBrowser != null)
        {
            string jsCode = name + "(";

            string separator = "";
            foreach (var argument in arguments)
            {
                // Hashtables and ArrayLists are JSON-encoded, null, bools and strings go through
                // JsonConvert, and anything else uses ToString. For example, name f with arguments
                // "a", true and 3 builds f("a", true, 3);.
                if (argument is Hashtable)
                {
                    paramsToPass = JSON.JsonEncodeH(argument as Hashtable, true);
                }
                else if (argument is ArrayList)
                {
                    paramsToPass = JSON.JsonEncodeA(argument as ArrayList);
                }
                else if (argument == null || argument is bool)
                {
                    paramsToPass = JsonConvert.ToString(argument);
                }
                else if (argument.GetType() == typeof(string))
                {
                    paramsToPass = JsonConvert.ToString((string) argument);
                }
                else
                {
                    paramsToPass = argument.ToString();
                }

                jsCode += separator + paramsToPass;
                separator = ", ";
            }

            jsCode += ");";

            // ExecuteJavaScript passes the script's result string to callback.
            vupBrowser.WebView.ExecuteJavaScript(jsCode, callback);
        }
    }

    /// <summary>
    /// Recurses through ObjectToJSONNode, so nested tables and lists are converted at every depth;
    /// keys become their ToString text.
    /// </summary>
    JSONNode HashtableToJSONNode(Hashtable hash)
    {
        Dictionary<string, JSONNode> _hashAsJSONNodes = new Dictionary<string, JSONNode>();
        foreach (DictionaryEntry entry in hash)
        {
            _hashAsJSONNodes.Add(entry.Key.ToString(), ObjectToJSONNode(entry.Value));
        }

        return new JSONNode(_hashAsJSONNodes);
    }

    JSONNode ArrayListToJSONNode(ArrayList arr)
    {
        List<JSONNode> _arrayListAsJSONNodes = new List<JSONNode>();
        foreach (var el in arr)
        {
            _arrayListAsJSONNodes.Add(ObjectToJSONNode(el));
        }

        return new JSONNode(_arrayListAsJSONNodes);
    }

    /// <summary>
    /// Checks run in order: null, Hashtable, ArrayList, bool, string, numeric, then anything else
    /// as text. Because strings are tested before numbers, "5" stays a string node.
    /// </summary>
    JSONNode ObjectToJSONNode(object obj)
    {
        if (obj == null)
        {
            return JSONNode.NullNode;
        }

        if (obj is Hashtable)
        {
            return HashtableToJSONNode(obj as Hashtable);
        }

        if (obj is ArrayList)
        {
            return ArrayListToJSONNode(obj as ArrayList);
        }

        if (obj is bool)
        {
            return new JSONNode(Convert.ToBoolean(obj));
        }

        if (obj is String)
        {
            return new JSONNode(obj.ToString());
        }

        // Any value whose text parses as a double, such as an int 3 or a float, becomes a numeric
        // node.
        if (IsNumeric(obj))
        {
            return new JSONNode(Convert.ToDouble(obj));
        }

        return new JSONNode(obj.ToString());
    }

    /// <summary>
    /// Parses the value's ToString text with double.Parse; any exception means not numeric.
    /// </summary>
    static bool IsNumeric(object o)
    {
        try
        {
            double.Parse(o.ToString());
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the first backend supports new-window handlers; with the second this does nothing.
    /// </summary>
    public void SetNewWindowHandler(Browser.NewWindowAction action, INewWindowHandler newWindowHandler)
    {
        if (zenBrowser != null)
        {
            zenBrowser.SetNewWindowHandler(action, newWindowHandler);
        }
    }

    public void ClearAll()
    {
        try
        {
            Debug.Log("I need to think about whether to clear the cache!");
        }
        catch (Exception exception)
        {
            Debug.Log("On clear browser data ex: " + exception.Message);
        }
    }

    public Action onClose;

    public event Action<string, string> onConsoleMessage = delegate { };
    public event Action<Hashtable> onLoad = delegate { };
    public event Action<string> onFetchError = delegate { };
    public event Action onNavStateChange = delegate { };

    private bool isLoadingRaw = false;

    private bool browserQuited = false;

    /// <summary>
    /// Resets the flag, then every half second starts another shutdown attempt until one finishes
    /// without throwing. Attempts are not awaited, so an earlier one may still be running when the
    /// next starts.
    /// </summary>
    public IEnumerator QuitBrowser()
    {
        browserQuited = false;
        var wait = new WaitForSeconds(0.5f);

        Debug.Log("QuitBrowser start");
        while (!browserQuited)
        {
            QuitBrowserAsync();    
            yield return wait;
        }

        Debug.Log("QuitBrowser end");
    }

    /// <summary>
    /// Being async void, it reports only through browserQuited. The flag is set only after both
    /// branches complete, and an exception leaves it false, so QuitBrowser retries.
    /// </summary>
    private async void QuitBrowserAsync()
    {
        try
        {
            if (zenBrowser != null)
            {
                StandaloneShutdown.OnQuit();
                await Task.Yield();
            }

            if (vupBrowser != null)
            {
                Debug.Log("QuitBrowser Invoke StandaloneWebView.TerminateBrowserProcess");
                // The prefab object is destroyed before the browser process is terminated.
                UnityEngine.Object.Destroy(vupBrowser.gameObject);
                await StandaloneWebView.TerminateBrowserProcess();
            }

            browserQuited = true;
        }
        catch (System.Exception exception)
        {
            Debug.Log("On quit from browser, ex: " + exception.Message);
        }
    }

    /// <summary>
    /// Returns false only when the process lookup succeeds and finds none; a lookup that throws is
    /// treated as still running.
    /// </summary>
    public bool HasAppRunningCopies(string appName)
    {
        Debug.Log("Count running app: '" + appName + "'");

        try
        {
            System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcessesByName(appName);

            if (procs.Length == 0)
            {
                Debug.Log("Application: '" + appName + "' hasn't any running copies.");
                return false;
            }
        }
        catch (System.Exception exception)
        {
            Debug.Log("When check application copies error: " + exception.Message);
        }

        Debug.Log("Application: '" + appName + "' still running.");
        return true; // exe still running
    }

    public void Stop()
    {
        if (zenBrowser != null)
        {
            zenBrowser.Stop();
        }

        if (vupBrowser != null)
        {
            vupBrowser.WebView.StopLoad();
        }
    }

    public void LoadURL(string url, bool force)
    {
        if (zenBrowser != null)
        {
            zenBrowser.LoadURL(url, force);
        }

        if (vupBrowser != null)
        {
            vupBrowser.WebView.LoadUrl(url);
        }
    }

    /// <summary>
    /// Only the first backend can report completion; with the second, callback is never called.
    /// </summary>
    public void WhenLoaded(Action callback)
    {
        if (zenBrowser != null)
        {
            zenBrowser.WhenLoaded(callback);
        }
    }

    /// <summary>
    /// Keys reach only the second backend, and only once its WebView exists.
    /// </summary>
    public void SendKey(string key)
    {
        Debug.Log("Send key '" + key + "' to browser");
        if (vupBrowser != null && vupBrowser.WebView != null)
        {
            vupBrowser.WebView.SendKey(key);
        }
    }

    public void ShowDevTools()
    {
        if (zenBrowser != null)
        {
            zenBrowser.ShowDevTools(true);
        }

        // The second backend has no in-app dev tools, so the user is pointed to the remote
        // debugging port that the constructor enables when the console is allowed.
        if (vupBrowser != null)
        {
            UITHintManager.ShowHint(("Now open Chrome and navigate to http://localhost:" + BrowserAPI.BROWSER_CONSOLE_DEV_TOOLS_PORT));

            Application.OpenURL("http://localhost:"+ BrowserAPI.BROWSER_CONSOLE_DEV_TOOLS_PORT);
        }
    }

    public void SetUserAgent(string userAgent)
    {
        if (zenBrowser != null)
        {
            try
            {
                // An InvalidOperationException from setting the agent is ignored.
                UserAgent.SetUserAgent(userAgent);
            }
            catch (System.InvalidOperationException)
            {
            }
        }

        if (vupBrowser != null)
        {
            // Webviews that cannot set a user agent keep their own.
            var uaCapableWebView = vupBrowser.WebView as IWithSettableUserAgent;
            if (uaCapableWebView != null)
            {
                // Use mobile user agent
                uaCapableWebView.SetUserAgent(true);
                uaCapableWebView.SetUserAgent(userAgent);
            }
        }
    }
}
