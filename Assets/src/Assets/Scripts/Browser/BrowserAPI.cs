/*
 * Wraps one embedded browser behind a BrowserBroker and chooses between two backends: the Vuplex
 * CanvasWebViewPrefab or the ZenFulcrum Browser. Awake stores the component in the static handler,
 * builds the broker, sets a user agent, activates the broker and sets up the cache folder. The
 * static members all go through that handler. GoToURLInput stores per-call callbacks, and the
 * broker event handlers subscribed in OnEnable forward load, fetch-error and navigation events to
 * them. Whether the page image catches raycasts depends on two flags, which are combined with OR.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZenFulcrum.EmbeddedBrowser;
using Vuplex.WebView;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

public class BrowserAPI : MonoBehaviour {
    public Browser browser;
    public CanvasWebViewPrefab webView;
    public Button btnClose;

    /// <summary>
    /// Either flag overrides the OS check in UseNewWebView; the new-backend flag wins if both are
    /// set.
    /// </summary>
    public static bool UseNewWebViewPermanently;
    public static bool UseOldWebViewPermanently;

    /// <summary>
    /// Without either flag this is true only when the lowercased OS description contains "windows
    /// 11". It is evaluated on every access, both in Awake and in InitCachPath.
    /// </summary>
    public static bool UseNewWebView { get {
        if(UseNewWebViewPermanently) {
            return true;
        }

         if(UseOldWebViewPermanently) {
            return false;
        }

        if(SystemInfo.operatingSystem.ToLower().Contains("windows 11")) {
            return true;
        }

        return false;

    } }

    public static bool AllowBrowserConsole { get; set; }
    /// <summary>
    /// Gives 9000 normally and 9100 when WWWHelper.IsPelmerel is true.
    /// </summary>
    public static int BROWSER_CONSOLE_DEV_TOOLS_PORT {get{
        int incr = WWWHelper.IsPelmerel ? 100 : 0;
        return 9000 + incr;
    }}

    /// <summary>
    /// Set in Awake to the last awakened instance; most static members that use it return early
    /// while it or its broker is null.
    /// </summary>
    public static BrowserAPI handler;

    BrowserBroker browserBroker;


    /// <summary>
    /// Per-navigation callbacks, replaced on every GoToURLInput call and invoked by the broker
    /// event handlers below.
    /// </summary>
    Action <string> OnFetchError;
    Action<Hashtable> OnLoad;
    Action <string> OnLoadError;
    Action OnNavStateChange;
    
    Action OnClose;

    public static Texture RenderedTexture
    {
        get
        {
            if(handler==null || handler.browserBroker==null)
                return null;
            return handler.browserBroker.Texture;
        }
    }

    public static BrowserBroker MainBrowser {
        get {
            if(handler==null)
                return null;
            return handler.browserBroker;
        }
    }

    public static bool Initialized {
        get {
            return handler != null && handler.browserBroker!=null && handler.browserBroker.Initialized;
        }
    }

    public RawImage MainImage {
        get {
            return browserBroker != null ? browserBroker.MainImage : null;
        }
    }

    /// <summary>
    /// The broker is created here so that OnEnable, which Unity calls after Awake, can subscribe to
    /// its events. If the backend throws InvalidOperationException, the user-agent override is
    /// skipped silently.
    /// </summary>
    void Awake()
    {
        handler = this;

        if(UseNewWebView)
        {
            webView.DragMode = DragMode.DragWithinPage;
            browserBroker = new BrowserBroker(webView);
        }
        else
        {
            browserBroker = new BrowserBroker(browser);
        }

        try
        {
            browserBroker.SetUserAgent("Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:88.0) Gecko/20100101 Firefox/88.0");
        }
        catch(InvalidOperationException) {
        }

        // Must come after handler is assigned, because PreActivateMainBrowser goes through the
        // static handler.
        PreActivateMainBrowser();

        InitCachPath();
    }

    /// <summary>
    /// Combined with blokingByRectsOnScreen in UpdateRaycastTarget; it starts true, so the page
    /// image catches raycasts until told otherwise.
    /// </summary>
    bool blokingRaycastBeWebUI = true;

    private static bool cachePathSetuped = false;

    /// <summary>
    /// The body runs once per process. It builds the cache folder under Application.dataPath,
    /// becoming BrowserCacheN for the new backend and BrowserCacheDevN when the test server is also
    /// used. It creates the folder if missing, only logging a failure, and passes the path to
    /// whichever backend UseNewWebView selects at that moment.
    /// </summary>
    public static void InitCachPath()
    {
        if(!cachePathSetuped)
        {
            string dir = "";

            dir = Path.Combine(Application.dataPath, "BrowserCache");

            if(UseNewWebView) {
                dir = dir.Replace("BrowserCache", "BrowserCacheN");
            }

            if(WWWHelper.useTestServer) {
                dir = dir.Replace("BrowserCache", "BrowserCacheDev");
            }

            try {
                if(!Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }
            } catch(Exception ex) {
                Debug.Log("When create cache directory(" + dir + "), ex: " + ex.Message);
            }

            if(UseNewWebView) {
                StandaloneWebView.SetCachePath(dir);
            }
            else {
                BrowserNative.ProfilePath = dir;
            }

            Debug.LogFormat("Set browser cache to {0}", dir);
        }

        cachePathSetuped = true;
    }

    /// <summary>
    /// Paired with OnDisable, so a disabled component stops forwarding broker events.
    /// </summary>
    public void OnEnable()
    {
        browserBroker.onLoad += OnLoadCallback;
        browserBroker.onFetchError += OnFetchErrorCallBack;
        browserBroker.onNavStateChange += OnNavStateChangeCallback;
    }
    public void OnDisable()
    {
        browserBroker.onLoad -= OnLoadCallback;
        browserBroker.onFetchError -= OnFetchErrorCallBack;
        browserBroker.onNavStateChange -= OnNavStateChangeCallback;
    }


    private void OnFetchErrorCallBack(string err)
    {
        Debug.LogFormat("OnFetchError: {0}", err);

        if(OnFetchError!=null)
            OnFetchError(err);
    }

    /// <summary>
    /// A null response counts as success. A non-200 status, for example 404, reaches OnLoadError as
    /// the string "404"; with no OnLoadError set, the browser is closed instead. The page image is
    /// re-enabled first, which undoes Stop.
    /// </summary>
    void OnLoadCallback(Hashtable resp)
    {
        Debug.LogFormat("OnLoad({0})", browserBroker.Url);

        MainImage.enabled = true;

        if(resp!=null && CUtility.TryGetInt(resp, "status") != 200)
        {
            if(OnLoadError!=null) {
                OnLoadError(CUtility.TryGetString(resp, "status"));
            } else {
                CloseBrowser();
            }
        }else
        {
            if(OnLoad != null) {
                OnLoad(resp);
            }
        }   
    }

    void OnNavStateChangeCallback()
    {
        Debug.LogFormat("OnNavStateChange to {0}", browserBroker.Url);


        if(OnNavStateChange!=null)
            OnNavStateChange();
    }

    /// <summary>
    /// Hides the broker's object, not this component, so the OnEnable subscriptions stay in place;
    /// GoToURLInput reactivates it.
    /// </summary>
    public void CloseBrowser()
    {
        handler.browserBroker.gameObject.SetActive(false);
        GLobalUI.DropCursor();
    }

    /// <summary>
    /// Clears browser data through the broker when one exists. The file pass below runs only after
    /// InitCachPath has run and when clearFiles is true.
    /// </summary>
    public static void ClearCache(bool clearFiles=false)
    {
        if(handler != null && handler.browserBroker != null)
        {
            Debug.Log("ClearCache Cookie");

            handler.browserBroker.ClearAll();
        }

        if(cachePathSetuped & clearFiles)
        {
            string[] files = null;
            string[] folders = null;

            try{
                DevDebug.LogError("Need clear tut!");
            }catch(Exception) { }

            Debug.Log("ClearCache Files");
            if(files!=null) for(int i=0; i<files.Length; i++)
            {
                try{
                    File.Delete(files[i]);
                }catch(Exception) { }
            }

            Debug.Log("ClearCache Folders");
            if(folders!=null) for(int i=0; i<folders.Length; i++)
            {
                try{
                    Directory.Delete(folders[i], true);
                }catch(Exception) { }
            }
        }
    }

    public static void Close()
    {
        if(handler == null) {
            return;
        }

        handler.CloseBrowser();
    }

    /// <summary>
    /// The image hidden here is shown again by OnLoadCallback on the next load.
    /// </summary>
    public static void Stop()
    { 
        if(handler==null || handler.browserBroker==null) {
            return;
        }

        handler.browserBroker.Stop();
        handler.MainImage.enabled = false;
    }

    public static void PreActivateMainBrowser()
    {
        handler.browserBroker.gameObject.SetActive(true);
    }

    /// <summary>
    /// Each callback argument replaces the one from the previous call, so passing null clears it.
    /// Returns the broker, or null before Awake has run. blockRaycasts is written straight to the
    /// image and is overwritten when either BlokingRaycasts method next calls UpdateRaycastTarget.
    /// </summary>
    public static BrowserBroker GoToURLInput(string url, Action<string> onFetchError = null, Action<Hashtable> onLoad = null, Action onNavStateChange = null, Action<string> onLoadError = null, Action onClose = null, bool showCloseButton=true, bool blockRaycasts = true)
    {
        if(handler == null || handler.browserBroker == null)
            return null;

        handler.OnFetchError = onFetchError;
        handler.OnLoad = onLoad;
        handler.OnLoadError = onLoadError;
        handler.OnNavStateChange = onNavStateChange;
        //Закрытие браузера, например нажатием кнопки "Назад".
        handler.browserBroker.onClose = onClose;

        if(handler.browserBroker.gameObject.activeSelf==false)
            handler.browserBroker.gameObject.SetActive(true);

        handler.browserBroker.LoadURL(url, true);
        handler.browserBroker.WhenLoaded(()=>{
            Debug.Log("Url loaded.");
        });

        handler.MainImage.raycastTarget = blockRaycasts;

        if(handler.btnClose!=null) {
            handler.btnClose.gameObject.SetActive(showCloseButton);
        }

        return handler.browserBroker;
    }

    /// <summary>
    /// Sets one of the two flags whose OR decides whether the page image catches raycasts.
    /// </summary>
    public static void BlokingRaycastsByWebUIEvent(bool val)
    {
        if(handler == null) {
            return;
        }

        handler.blokingRaycastBeWebUI = val;
        handler.UpdateRaycastTarget();
    }

    bool blokingByRectsOnScreen;
    public static void BlokingRaycastsByScreenRects(bool val)
    {
        if(handler == null) {
            return;
        }

        handler.blokingByRectsOnScreen = val;
        handler.UpdateRaycastTarget();
    }


    void UpdateRaycastTarget()
    {
        handler.MainImage.raycastTarget = blokingRaycastBeWebUI || blokingByRectsOnScreen;
    }

    public static void AddBrowser(BrowserBroker bro)
    {
        if(browsers == null) {
            browsers = new List<BrowserBroker>();
        }

        browsers.Add(bro);
    }

    static List<BrowserBroker> browsers;

    /// <summary>
    /// Does nothing unless a main broker exists and AllowBrowserConsole has been set to true.
    /// </summary>
    public static void ShowDevTools()
    {
        if(MainBrowser != null && AllowBrowserConsole) {
            MainBrowser.ShowDevTools();
        }
    }
}
