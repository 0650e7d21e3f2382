// Stand-in for Vuplex 3D WebView's StandaloneWebView (Chromium on Windows and macOS): no page is drawn; it holds the URL,
// checks that the page can be fetched, raises the events the page would, and plays the page's part: once the page has loaded, each
// script the app sends is printed ("UI: ...") and answered as the page's functions answer (they return nothing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Vuplex.WebView
{
    public class StandaloneWebView : IWebView, IWithPopups, IWithSettableUserAgent
    {
        // A script the app sent to the page, with the callback that takes its result.
        public class SentScript
        {
            public string Script;
            public Action<string> Callback;
        }

        static readonly HttpClient http = new HttpClient();
        static readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        static bool browserProcessRunning;

        public event EventHandler CloseRequested;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessageLogged;
        public event EventHandler<FocusedInputFieldChangedEventArgs> FocusedInputFieldChanged;
        public event EventHandler<LoadFailedEventArgs> LoadFailed;
        public event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        public event EventHandler<EventArgs<string>> MessageEmitted;
        public event EventHandler<PopupRequestedEventArgs> PopupRequested;
        public event EventHandler<UrlChangedEventArgs> UrlChanged;

        public readonly List<SentScript> SentScripts = new List<SentScript>();
        public readonly List<string> SentKeys = new List<string>();

        PopupMode popupMode = PopupMode.LoadInOriginalWebView;
        string userAgent;
        bool defaultBackgroundEnabled = true;
        int loadNumber;
        bool pageLoaded;
        int answered;

        public StandaloneWebView()
        {
            WebViewDispatcher.Ensure();
        }

        public bool IsInitialized { get; private set; }

        public Vector2Int Size { get; private set; }

        public Texture2D Texture { get; private set; }

        public string Url { get; private set; } = "";

        static void SetBeforeStart(string key, string value)
        {
            if (browserProcessRunning)
                throw new InvalidOperationException(key + " must be set before the browser process starts");
            settings[key] = value;
        }

        public static void SetCommandLineArguments(string args) => SetBeforeStart("command-line", args);

        public static void SetChromiumLogPath(string path) => SetBeforeStart("log-path", path);

        public static void SetChromiumLogLevel(ChromiumLogLevel level) => SetBeforeStart("log-level", level.ToString());

        public static void SetCachePath(string path) => SetBeforeStart("cache-path", path);

        public static void EnableRemoteDebugging(int port) => SetBeforeStart("remote-debugging-port", port.ToString());

        public static Task TerminateBrowserProcess()
        {
            browserProcessRunning = false;
            return Task.CompletedTask;
        }

        public Task Init(int width, int height)
        {
            browserProcessRunning = true;
            Resize(width, height);
            IsInitialized = true;
            return Task.CompletedTask;
        }

        public void Resize(int width, int height)
        {
            Size = new Vector2Int(width, height);
            Texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        }

        public void LoadUrl(string url)
        {
            int number = ++loadNumber;
            Url = url;
            pageLoaded = false;
            WebViewDispatcher.Post(() => LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Started, 0f)));
            Fetch(url).ContinueWith(task => WebViewDispatcher.Post(() =>
            {
                if (number != loadNumber)
                    return;
                if (task.IsFaulted || task.Result >= 400)
                {
                    string error = task.IsFaulted ? task.Exception.GetBaseException().Message : "HTTP " + task.Result;
                    LoadFailed?.Invoke(this, new LoadFailedEventArgs(url, error));
                    LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Failed, 1f));
                    return;
                }
                UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
                LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Finished, 1f));
                pageLoaded = true;
                RunScripts();
            }));
        }

        // The page runs the scripts sent to it in order; its functions return nothing.
        void RunScripts()
        {
            while (pageLoaded && answered < SentScripts.Count)
            {
                var sent = SentScripts[answered++];
                Debug.Log("UI: " + sent.Script);
                sent.Callback?.Invoke("");
            }
        }

        public void StopLoad()
        {
            loadNumber++;
        }

        public void ExecuteJavaScript(string javaScript, Action<string> callback)
        {
            SentScripts.Add(new SentScript { Script = javaScript, Callback = callback });
            WebViewDispatcher.Post(RunScripts);
        }

        public void SendKey(string key)
        {
            SentKeys.Add(key);
        }

        public void SetDefaultBackgroundEnabled(bool enabled)
        {
            defaultBackgroundEnabled = enabled;
        }

        // The view's pixels, 4 bytes (RGBA) a pixel, rows bottom first.
        public Task<byte[]> GetRawTextureData()
        {
            var pixels = Texture.GetPixels32();
            var data = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                data[i * 4] = pixels[i].r;
                data[i * 4 + 1] = pixels[i].g;
                data[i * 4 + 2] = pixels[i].b;
                data[i * 4 + 3] = pixels[i].a;
            }
            return Task.FromResult(data);
        }

        public void SetPopupMode(PopupMode mode)
        {
            popupMode = mode;
        }

        public void SetUserAgent(bool mobile)
        {
            userAgent = mobile
                ? "Mozilla/5.0 (Linux; Android 10) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/100.0 Mobile Safari/537.36"
                : null;
        }

        public void SetUserAgent(string agent)
        {
            userAgent = agent;
        }

        async Task<int> Fetch(string url)
        {
            var uri = new Uri(url, UriKind.Absolute);
            if (uri.IsFile)
                return File.Exists(uri.LocalPath) ? 200 : 404;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return 200;
            using (var request = ServerRedirect.Request(HttpMethod.Get, uri))
            {
                if (!string.IsNullOrEmpty(userAgent))
                    request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                using (var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    return (int)response.StatusCode;
            }
        }
    }
}
