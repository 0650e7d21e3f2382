// Stand-in for ZenFulcrum Embedded Browser's Browser component: no page is drawn; it holds the URL, checks that the page can be fetched,
// and plays the page's part: once the page has loaded (status 200), each script the app sends is printed ("UI: ...") and answered as
// the page's functions answer (they return nothing), and a call the page makes (CallFromPage) goes to the function the app registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Browser : MonoBehaviour
    {
        public enum NewWindowAction
        {
            Ignore = 1,
            Redirect,
            NewBrowser,
            NewWindow
        }

        public delegate void JSFunction(JSONNode args);

        // A script the app sent to the page, with the promise of its result.
        public class SentScript
        {
            public string Script;
            public string ScriptUrl;
            public Promise<JSONNode> Result;
        }

        static readonly HttpClient http = new HttpClient();

        public event Action<string, string> onConsoleMessage = (message, source) => { };
        public event Action<JSONNode> onLoad = data => { };
        public event Action<JSONNode> onFetchError = data => { };
        public event Action onNavStateChange = () => { };
        public event Action onClose = () => { };

        const int width = 512;
        const int height = 512;

        public readonly List<SentScript> SentScripts = new List<SentScript>();

        readonly Dictionary<string, JSFunction> registeredFunctions = new Dictionary<string, JSFunction>();
        readonly List<Action> whenLoaded = new List<Action>();
        Texture2D texture;
        string url = "";
        int loadNumber;
        Task<int> pendingLoad;
        int pendingLoadNumber;
        bool pageLoaded;
        int answered;

        public string Url => url;

        public bool IsLoadingRaw { get; private set; }

        public Texture2D Texture
        {
            get
            {
                if (texture == null)
                    texture = new Texture2D(width, height);
                return texture;
            }
        }

        public IBrowserUI UIHandler { get; set; }

        NewWindowAction newWindowMode = NewWindowAction.Ignore;
        INewWindowHandler newWindowHandler;
        bool devToolsShown;

        public void LoadURL(string url, bool force)
        {
            if (!force && url == this.url && !IsLoadingRaw)
                return;
            UserAgent.BrowserStarted = true;
            this.url = url ?? "";
            IsLoadingRaw = true;
            pageLoaded = false;
            pendingLoadNumber = ++loadNumber;
            pendingLoad = Fetch(this.url);
            onNavStateChange();
        }

        public void Stop()
        {
            pendingLoad = null;
            IsLoadingRaw = false;
            onNavStateChange();
        }

        public void WhenLoaded(Action callback)
        {
            if (!IsLoadingRaw && url.Length > 0)
                callback();
            else
                whenLoaded.Add(callback);
        }

        public IPromise<JSONNode> EvalJS(string script, string scriptURL = "scripted command")
        {
            var sent = new SentScript { Script = script, ScriptUrl = scriptURL, Result = new Promise<JSONNode>() };
            SentScripts.Add(sent);
            return sent.Result;
        }

        public IPromise<JSONNode> CallFunction(string name, params JSONNode[] arguments)
        {
            var call = new System.Text.StringBuilder(name).Append('(');
            for (int i = 0; i < arguments.Length; i++)
            {
                if (i > 0) call.Append(',');
                call.Append((arguments[i] ?? JSONNode.NullNode).AsJSON);
            }
            call.Append(')');
            return EvalJS(call.ToString(), "CallFunction " + name);
        }

        public void RegisterFunction(string name, JSFunction callback)
        {
            registeredFunctions[name] = callback;
        }

        // A call the page makes to a function the app registered, with its arguments as a JSON array; false when the page
        // has not loaded or the app registered no such function.
        public bool CallFromPage(string name, JSONNode args)
        {
            if (!pageLoaded || !registeredFunctions.TryGetValue(name, out var function))
                return false;
            function(args);
            return true;
        }

        public void SetNewWindowHandler(NewWindowAction action, INewWindowHandler newWindowHandler)
        {
            newWindowMode = action;
            this.newWindowHandler = newWindowHandler;
        }

        public void ShowDevTools(bool show = true)
        {
            devToolsShown = show;
        }

        void Update()
        {
            var load = pendingLoad;
            if (load != null && load.IsCompleted && pendingLoadNumber == loadNumber)
                Loaded(load);
            // the page runs the scripts sent to it in order; its functions return nothing
            while (pageLoaded && answered < SentScripts.Count)
            {
                var sent = SentScripts[answered++];
                Debug.Log("UI: " + sent.Script);
                sent.Result.Resolve(JSONNode.NullNode);
            }
        }

        void Loaded(Task<int> load)
        {
            pendingLoad = null;
            IsLoadingRaw = false;
            if (load.IsFaulted)
            {
                var ex = load.Exception.GetBaseException();
                onFetchError(new JSONNode(ex.Message));
            }
            else
            {
                pageLoaded = load.Result == 200;
                onLoad(new JSONNode(new Dictionary<string, JSONNode>
                {
                    { "url", new JSONNode(url) },
                    { "status", new JSONNode(load.Result) }
                }));
            }
            onNavStateChange();
            var callbacks = whenLoaded.ToArray();
            whenLoaded.Clear();
            foreach (var callback in callbacks)
                callback();
        }

        // Fetches the page to learn its status, as the browser's load event reports it.
        static async Task<int> Fetch(string url)
        {
            int status;
            var uri = new Uri(url, UriKind.Absolute);
            if (uri.IsFile)
            {
                status = File.Exists(uri.LocalPath) ? 200 : 404;
            }
            else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            {
                using (var request = ServerRedirect.Request(HttpMethod.Get, uri))
                {
                    if (!string.IsNullOrEmpty(UserAgent.Current))
                        request.Headers.TryAddWithoutValidation("User-Agent", UserAgent.Current);
                    using (var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                        status = (int)response.StatusCode;
                }
            }
            else
            {
                status = 200;
            }
            return status;
        }
    }
}
