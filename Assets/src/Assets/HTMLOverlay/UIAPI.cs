/*
 * Connects the Unity scene to a web interface running in an embedded browser, in both directions.
 * Unity-side calls go through CallUI, CallWebGLLoader or CallWeb, which pass a method name and its
 * arguments to a JavaScript entry function. The page answers through EditorInvokeFunction, which
 * uses SendMessage to route each call by name to the private handlers in the Web Functions region.
 * One static handler instance holds the browser and the loading flags, so the static API does
 * nothing, or fails, until Awake has run. Opening any full-screen widget first runs
 * ShowInterfaceIE, which navigates, waits for OnLoad to set doInit, sends InterfaceInit and waits
 * up to 90 seconds for the reply before the widget call goes out.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using System.Collections;
using ZenFulcrum.EmbeddedBrowser;
using System.Collections.Generic;

using Newtonsoft.Json;

/// <summary>
/// A component whose GameObject is also the SendMessage target for calls coming from the page, so
/// handlers for page calls must live on this object.
/// </summary>
public class UIAPI : MonoBehaviour
{
    /// <summary>
    /// Singleton assigned in Awake. Every static member reaches instance state through it, and the
    /// last instance to wake replaces any earlier one.
    /// </summary>
    static UIAPI handler;
    /// <summary>
    /// Stays null until ShowInterfaceIE navigates. While it is null, every CallUI, CallWebGLLoader
    /// and CallWeb call returns without doing anything.
    /// </summary>
    private BrowserBroker browser;
    /// <summary>
    /// Set to true before the loader opens. It is cleared by the page's LoaderReady call, or by the
    /// 5-second limit in ShowWebglLoaderIE.
    /// </summary>
    private bool waitForLoaderReady = true;
    /// <summary>
    /// Set by OnLoad when a URL containing the interface address finishes loading. ShowInterfaceIE
    /// polls it before sending InterfaceInit.
    /// </summary>
    private bool doInit = false;
    /// <summary>
    /// Becomes true only in the InterfaceInit reply. OnLoad clears it when the browser leaves the
    /// interface URL, so the next Show call reloads the page.
    /// </summary>
    private bool inited = false;
    /// <summary>
    /// Read by Init only when a token object exists, then cleared, so later inits do not send
    /// autoInput again.
    /// </summary>
    private bool autoInput = false;
    private bool initError = false;
    /// <summary>
    /// Set to true by the Show coroutines and the quick-store openers. It is cleared by the page's
    /// close callbacks and by both outcomes of OpenProject.
    /// </summary>
    private bool fullScreenWidgetOpened = false;
    private bool loaderIsOpened = false;
    /// <summary>
    /// Follows the current project through OnCurrentProjectChange and is null while no project is
    /// open. SetView, ShowGrid and the render path read it.
    /// </summary>
    private Flat currentFlat = null;
    private float startInitTime;

    static string _webUIUrl = null;
    /// <summary>
    /// Both flags are reset by ShowHTMLInterface. The page sets them through the ScreenEntrySuccess
    /// and ScreenEntryClose callbacks, and other code polls them.
    /// </summary>
    public static bool screenEntryFinish = false;
    public static bool screenEntryClosed = false;
    /// <summary>
    /// A predicate that CallUIIE polls once per frame until it returns true, and only then is the
    /// call sent.
    /// </summary>
    public delegate bool ActionApprove();

    /// <summary>
    /// The extension, without its dot, of the last model sent to the loader, or "zip" once
    /// ImportModelIE has packed files. ImportModelIE passes it as the file type when the model is
    /// saved.
    /// </summary>
    private static string lastSendedFileExt = "fbx";
    /// <summary>
    /// Set by ShowWebglLoder and read later by ImportModelIE as the category for the saved model.
    /// </summary>
    private static Category categoryForSaveWebglModel = null;


    /// <summary>
    /// Starts loading the interface. dropInited clears inited first, because ShowInterfaceIE ends
    /// at once while inited is true. If there is no handler, the call does nothing.
    /// </summary>
    public static void ShowHTMLInterface(bool _autoInput = false, bool dropInited = false)
    {
        if (handler == null) return;
        screenEntryFinish = false;
        screenEntryClosed = false;
        if (dropInited) handler.inited = false;
        handler.autoInput = _autoInput;
        Debug.Log("=========================== Start ShowInterfaceIE");
        CommonHelper.RunCoroutine(handler.ShowInterfaceIE());
    }

    /// <summary>
    /// Each of these properties reports false until a handler exists.
    /// </summary>
    public static bool Inited { get { if (handler == null) return false; return handler.inited; } }
    public static bool InitError { get { if (handler == null) return false; return handler.initError; } }
    public static bool FullScreenWidgetOpened { get { return handler != null && handler.fullScreenWidgetOpened; } }
    public static bool LoaderIsOpened { get { return handler != null && handler.loaderIsOpened; } }

    void Awake()
    {
        handler = this;
    }

    /// <summary>
    /// The subscription keeps currentFlat in step with the active project while the component is
    /// enabled.
    /// </summary>
    void OnEnable() => ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, true);
    void OnDisable() => ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);

    void OnCurrentProjectChange(Project project)
    {
        currentFlat = project?.Flat;
    }

    /// <summary>
    /// Builds the InterfaceInit payload (locale, platform, ids, tariff, user, team, paths,
    /// languages, zoom, and tokens or a social object) and sends it. It registers
    /// EditorInvokeFunction just before the call so the page can answer. inited becomes true only
    /// inside the reply callback, which WaitForInit polls.
    /// </summary>
    void Init()
    {
        Hashtable _data = new Hashtable() {
            { "locale", UGlobalParameters.lang},
            { "platform", AnalyticsManager.PlatformDimension},
            { "unity_clientID",  WWWHelper.Fingerprint },
            { "showEntry", UGlobalParameters.UseWebAuthForm },
            { "app_id", UGlobalParameters.AppId },
        };
        // The store basket is included only when a non-empty value was saved in the profile
        // settings.
        string _storeB = ProfileManager.GetSetting("store_basket", "");
        if (!string.IsNullOrEmpty(_storeB))
            _data.Add("storeBasket", _storeB);

        if (!string.IsNullOrEmpty(StoreManager.Tariff.Name))
            _data.Add("tariff_name", StoreManager.Tariff.Name);

        if (!string.IsNullOrEmpty(StoreManager.Tariff.Alias))
            _data.Add("tariff_alias", StoreManager.Tariff.Alias);

        if (!string.IsNullOrEmpty(UGlobalParameters.CurrentUser.Id))
        {
            _data.Add("user_id", UGlobalParameters.CurrentUser.Id);
            // The stored team id is sent only when the user id is known and the value is positive;
            // the -1 default is left out.
            int _teamId = LocalPrefs.GetInt("teamIdOnClose", -1);
            if (_teamId > 0)
                _data.Add("team_id", _teamId);
        }

        if (!string.IsNullOrEmpty(AnalyticsManager.Web_GA_ClientID))
            _data.Add("web_clientID", AnalyticsManager.Web_GA_ClientID);

        _data.Add("installer_filename", AnalyticsManager.InstallerFileName);
        _data.Add("executing_assembly_location", (Path.GetDirectoryName(Application.dataPath))); // для отслеживания местонахождения exe при запуске

        var _appLanguages = new ArrayList();
        foreach (var l in LanguageManager.AvailiableAppLanguages) _appLanguages.Add(l);
        _data.Add("appLanguages", _appLanguages);

        // updateStatus goes out only while inited is false. When ReturnToStore re-runs Init on an
        // already initialised page, the key is left out.
        if (!inited)
            _data.Add("updateStatus", "notRequired");

        _data.Add("zoom", GLobalUI.InterfaceScale);
        _data.Add("firstEntry", LocalPrefs.FirstEntry);
        _data.Add("appAlias", APITelromex.RootDomain);

        Hashtable _socialObject = ProjectsViewer.SocialObject;
        var tokenObject = UGlobalParameters.CurrentUser.TokenObject;
        // Tokens take priority: the social object is sent only when the current user has no token
        // object.
        if (tokenObject != null)
        {
            _data.Add("tokens", tokenObject);

            if (autoInput)
            {
                _data.Add("autoInput", true);
                // subDomain is an empty string for the root domain and the user's domain
                // otherwise. It is added only when UGlobalParameters.handler exists and the domain
                // is non-empty.
                if (UGlobalParameters.handler != null && !string.IsNullOrEmpty(UGlobalParameters.CurrentUser.APITelromex.Domain))
                    _data.Add("subDomain", UGlobalParameters.CurrentUser.APITelromex.IsRootDomain ? "" : UGlobalParameters.CurrentUser.APITelromex.Domain);
                autoInput = false;
            }


        }
        else if (_socialObject != null)
            _data.Add("social", _socialObject);


        Debug.Log("Web interface loaded, send InterfaceInit.");

        RegistryCallback();
        CallUI("InterfaceInit", (res) =>
        {
            inited = true;
        }, _data);

        // SetZoom is queued right after InterfaceInit is dispatched, without waiting for the init
        // reply.
        SetBodyZoom(GLobalUI.InterfaceScale);


        if (browser != null)
            browser.SendKey("q");

    }

    // Для обновления токенов в браузере
    public static void UpdateTokenInWeb(string accessToken, string refreshToken, float expireIn)
    {
        // Both tokens are required; if either is empty, nothing is sent to the page.
        if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(refreshToken)) return;

        Hashtable _tKens = new Hashtable()
        {            
            { "access_token", accessToken },
            { "expires_in", expireIn },
            { "refresh_token", refreshToken }
        };          

        Debug.Log("Token update, send TokensUpdate.");
        CallUI("TokensUpdate", _tKens);
    }

    static string JSONNodeDictToString(Hashtable data, string prefix = "\t")
    {
        return JSON.JsonEncodeH(data, true);
    }

    /// <summary>
    /// Does nothing until the browser exists, which matches the check CallUI does itself.
    /// </summary>
    public static void SetBodyZoom(float zoom)
    {
        if (handler == null || handler.browser == null) return;
        CallUI("SetZoom", zoom);
    }

    public static  void SetWebGLBodyZoom(float zoom)
    {
    }

    public static string webUIUrl
    {
        get
        {
            if (string.IsNullOrEmpty(_webUIUrl))
            {
                if (WWWHelper.IsPelmerel)
                {
                    _webUIUrl = "https://" + WWWHelper.urlServer + "/ui/editor/";                    
                    return _webUIUrl;
                }
                string testUrl = "";
                if (WWWHelper.useTestServer)
                {
                    testUrl = "";
                }
                _webUIUrl = "https://" + WWWHelper.urlServer + "/" + testUrl + "interfaces/";
            }
            return _webUIUrl;
        }
        set { _webUIUrl = value; }
    }

    static string webUIUrlCropped => webUIUrl.Replace("https://", "").Replace("http://", "").TrimEnd('/');

    /// <summary>
    /// Loads the interface page and sends InterfaceInit, or ends at once when inited is already
    /// true. Every Show coroutine yields on this first, so widget calls go out only after this
    /// finishes or times out.
    /// </summary>
    IEnumerator ShowInterfaceIE()
    {
        if (inited)
            yield break;

        // Clears the flags so that a doInit or inited left over from an earlier load cannot skip
        // the waits below.
        startInitTime = Time.realtimeSinceStartup;
        doInit = false;
        inited = false;
        initError = false;

        while (!BrowserAPI.Initialized) yield return null;

        Debug.Log("Show web interface from url: " + string.Format(webUIUrl, WWWHelper.HostUrl));

        // The zoom travels as a query parameter. The returned broker replaces browser, and the
        // four callbacks wired here drive doInit, inited and onInterfacePage.
        browser = BrowserAPI.GoToURLInput($"{webUIUrl}?zoom={GLobalUI.InterfaceScale}", OnFetchError, OnLoad, OnNavStateChange, OnLoadError, null, false, false);

        // ждем чтобы браузер отправил сообщение о закрытии Инициатора, иначе если закрыть сразу будет падать
        yield return new WaitForSeconds(1f);

        while (!doInit) yield return null;

        Init();

        yield return WaitForInit();

        // On timeout this only logs. Callers such as ShowStoreIE still go on and send their widget
        // call.
        if (!inited)
        {
            Debug.LogFormat("Open interface time out!");
            yield break;
        }

        yield return null;
    }

    /// <summary>
    /// Waits at most 90 seconds of real time, which Time.timeScale does not affect. It ends
    /// silently either way, so the caller must check inited.
    /// </summary>
    IEnumerator WaitForInit()
    {
        float t = Time.realtimeSinceStartup;
        while (!inited)
        {
            yield return null;
            if (Time.realtimeSinceStartup - t > 90)
            {
                Debug.LogFormat("Open store time out!");
                yield break;
            }
        }
    }
    
    /// <summary>
    /// Loads the interface if needed, then sends StoreOpen with the data and, for team users,
    /// team_id. data must not already hold team_id, since Hashtable.Add throws on a duplicate key.
    /// The animation ring stays on only while loading.
    /// </summary>
    IEnumerator ShowStoreIE(Hashtable data = null)
    {
        UGlobalParameters.EnableAnimationRing = true;
        Debug.Log("===========================2 Start ShowInterfaceIE");
        yield return ShowInterfaceIE();

        if (data == null) data = new Hashtable();
        if (UGlobalParameters.CurrentUser.InTeam)
            data.Add("team_id", TeamObject.CurrentTeamId);

        CallUI("StoreOpen", data);
        fullScreenWidgetOpened = true;

        UGlobalParameters.EnableAnimationRing = false;
    }

    /// <summary>
    /// Same sequence as ShowStoreIE, but it ends with GalleryOpen.
    /// </summary>
    IEnumerator ShowGalleryIE(Hashtable data = null)
    {
        UGlobalParameters.EnableAnimationRing = true;
        yield return ShowInterfaceIE();
        
        if (data == null) data = new Hashtable();
        if (UGlobalParameters.CurrentUser.InTeam)
            data.Add("team_id", TeamObject.CurrentTeamId);

        CallUI("GalleryOpen", data);
        fullScreenWidgetOpened = true;

        UGlobalParameters.EnableAnimationRing = false;
    }

    /// <summary>
    /// Same sequence as ShowStoreIE, but it ends with DesignProjectOpen.
    /// </summary>
    IEnumerator ShowDesignProjectIE(Hashtable data = null)
    {
        UGlobalParameters.EnableAnimationRing = true;
        yield return ShowInterfaceIE();

        if (data == null) data = new Hashtable();
        if (UGlobalParameters.CurrentUser.InTeam)
            data.Add("team_id", TeamObject.CurrentTeamId);

        CallUI("DesignProjectOpen", data);
        fullScreenWidgetOpened = true;

        UGlobalParameters.EnableAnimationRing = false;
    }

    /// <summary>
    /// Unlike the other Show methods, this one is not a coroutine and does not load the interface.
    /// OpenAssistant is dropped if the browser does not exist yet, and a disableHelpAssistant
    /// client setting blocks it entirely.
    /// </summary>
    void ShowUIHelperIE(Hashtable data = null)
    {
        if (UGlobalParameters.clientConfig.HasSettingsByName("disableHelpAssistant"))
        {
            Debug.Log("Assistant disabled by settings.");
            return;
        }

        if (data == null) data = new Hashtable();
        if (UGlobalParameters.CurrentUser.InTeam)
            data.Add("team_id", TeamObject.CurrentTeamId);

        CallUI("OpenAssistant", data);
    }

    /// <summary>
    /// Same sequence as ShowStoreIE, but it ends with ImageEditorOpen and the source image data.
    /// </summary>
    IEnumerator ShowTextureEditorIE(Hashtable data = null)
    {
        UGlobalParameters.EnableAnimationRing = true;
        yield return ShowInterfaceIE();

        if (data == null) data = new Hashtable();
        if (UGlobalParameters.CurrentUser.InTeam)
            data.Add("team_id", TeamObject.CurrentTeamId);

        CallUI("ImageEditorOpen", data);
        fullScreenWidgetOpened = true;

        UGlobalParameters.EnableAnimationRing = false;
    }

    /// <summary>
    /// Opens the loader widget and, when both an extension and model data are given, waits for the
    /// page's LoaderReady before sending the model.
    /// </summary>
    IEnumerator ShowWebglLoaderIE(string fileModelExt, Hashtable uiData, params object[] loaderData)
    {
        UGlobalParameters.EnableAnimationRing = true;
        // Reset before loading so that only a LoaderReady arriving after this point ends the wait
        // below.
        waitForLoaderReady = true;
        yield return ShowInterfaceIE();

        if (uiData == null) uiData = new Hashtable();
        if (UGlobalParameters.CurrentUser.InTeam)
            uiData.Add("team_id", TeamObject.CurrentTeamId);

        CallUI("LoaderOpen", uiData);
        fullScreenWidgetOpened = true;
        loaderIsOpened = true;

        UGlobalParameters.EnableAnimationRing = false;

        // Without an extension or data, the loader only opens empty.
        if (!string.IsNullOrEmpty(fileModelExt) && loaderData != null)
        {
            // The 5-second limit counts scaled game time through Time.deltaTime, unlike
            // WaitForInit's real-time limit.
            float t = 5f;
            while (waitForLoaderReady)
            {
                yield return null;
                t -= Time.deltaTime;
                if (t <= 0)
                {
                    waitForLoaderReady = false;
                    break;
                }
            }

            yield return SendLoaderModelIE(fileModelExt, loaderData);
        }
    }

    /// <summary>
    /// Sends ProjectsOpen with the current project nested under "project", as in {"project": {"id":
    /// ..., "name": ...}}.
    /// </summary>
    IEnumerator ShowProjectsOpenIE()
    {
        UGlobalParameters.EnableAnimationRing = true;
        yield return ShowInterfaceIE();

        Hashtable createNewProjData = new Hashtable();
        Hashtable projectData = new Hashtable();
        projectData.Add("id", UGlobalParameters.ProjectId);
        projectData.Add("name", UGlobalParameters.ProjectName);
        createNewProjData.Add("project", projectData);

        CallUI("ProjectsOpen", createNewProjData);
        fullScreenWidgetOpened = true;

        UGlobalParameters.EnableAnimationRing = false;

        Debug.Log("Display create new project web menu");
    }

    /// <summary>
    /// The order is fixed: a 0.5-second pause, then Language, PreLoadModel, a 0.1-second pause, and
    /// LoadModel. loaderData is passed as the params array itself, so each element becomes its own
    /// argument after "LoadModel".
    /// </summary>
    public static IEnumerator SendLoaderModelIE(string fileModelExt, params object[] loaderData)
    {
        yield return new WaitForSeconds(0.5f);
        SetWebGLBodyZoom(GLobalUI.InterfaceScale);
        CallWebGLLoader("Language", null, UGlobalParameters.lang);

        CallWebGLLoader("PreLoadModel", null);

        yield return new WaitForSeconds(0.1f);
        CallWebGLLoader("LoadModel", null, loaderData);

        // Dots are removed, so ".gltf" becomes "gltf". A null extension leaves the previous value
        // in place.
        if (!string.IsNullOrEmpty(fileModelExt))
            lastSendedFileExt = fileModelExt.Replace(".", "");
    }

    /// <summary>
    /// Lets the user pick a model file and sends it to the loader as base64 data URIs. With
    /// modelReload the loader is assumed to be open already and the data is sent straight in;
    /// without it, the loader is opened first.
    /// </summary>
    public static IEnumerator ContinueWebglLoader(bool modelReload = false)
    {
        string file = string.Empty;
        yield return UserLotManager.StartSelectFile(LanguageManager.GetTranslateWord("Select model"), UserLotManager.ModelExtensions, (res) => { file = res; });

        if (string.IsNullOrEmpty(file))
        {
            // A cancelled pick during a reload still sends LoadModel, but with no model arguments.
            if (modelReload)
                CommonHelper.RunCoroutine(SendLoaderModelIE(null));

            yield break;
        }

        Debug.LogFormat("Try upload {0}", file);

        byte[] bytes = null;
        try { bytes = File.ReadAllBytes(file); }
        catch (Exception exp)
        {
            UITHintManager.ShowHintFromTranslation("cant open file");
            Debug.LogFormat("Can't read file from {0}, error: {1}", file, exp.Message);
        }
        if (bytes == null)
        {
            // If the file cannot be read during a reload, the loader reopens with no model,
            // because a null extension skips the send.
            if (modelReload)
                ShowWebglLoder(null, null);

            yield break;
        }

        string ext = Path.GetExtension(file);
        // The payload has three items: the whole file as an octet-stream data URI, the file name,
        // and the user's access keys joined with commas.
        object[] loaderData = new object[] {
            string.Format("data:application/octet-stream;base64,{0}", Convert.ToBase64String(bytes)),
            Path.GetFileName(file), // имя модели
            Path.GetFileName(string.Join(",", UGlobalParameters.CurrentUser.CatalogObject.AccessKeys))
        };

        // Extension matching is a substring test, so ".gltf" goes down this path and ".glb" does
        // not.
        if (ext.Contains("gltf"))
        {
            try
            {
                Hashtable hTable = JSON.JsonDecodeH(File.ReadAllText(file));
                if (hTable != null)
                {
                    var buffs = new List<string>();
                    // Collects every "uri" value found anywhere in the parsed JSON, each treated
                    // as a path relative to the .gltf file's folder.
                    CUtility.GetValuesByTargetKey(hTable, "uri", ref buffs);
                    Debug.Log($"In file {file} count {buffs.Count} uri values");
                    if (buffs.Count > 0)
                    {
                        var bufsData = new ArrayList();
                        bufsData.AddRange(loaderData);
                        for (int i = 0; i < buffs.Count; i++)
                        {
                            var bufferpath = Path.Combine(Path.GetDirectoryName(file), buffs[i]);
                            Debug.Log($"Try load data from {bufferpath}");
                            var bufferAray = File.ReadAllBytes(bufferpath);
                            var bufferExt = Path.GetExtension(buffs[i]);
                            var bufferType = "image";
                            // For example, "tex.png" becomes
                            // "data:image/png;filename=tex.png;base64,…", and "scene.bin" becomes
                            // "data:application/octet-stream;filename=scene.bin;base64,…".
                            if (!bufferExt.Contains("jpg") && !bufferExt.Contains("jpeg") && !bufferExt.Contains("png"))
                            {
                                bufferType = "application";
                                bufferExt = "octet-stream";
                            }
                            else bufferExt = bufferExt.Replace(".", "");
                                        
                            bufsData.Add($"data:{bufferType}/{bufferExt};filename={Path.GetFileName(bufferpath)};base64,{Convert.ToBase64String(bufferAray)}");
                        }
                        // The payload is replaced only after every buffer has been read. Any
                        // exception, such as a missing buffer file, is logged and leaves the
                        // original three-item payload.
                        loaderData = bufsData.ToArray();
                    }
                }
            }
            catch(Exception exp)
            {
                Debug.Log($"When try parse {file}, err: {exp.Message}");
            }
        }

        if (modelReload)
            CommonHelper.RunCoroutine(SendLoaderModelIE(ext, loaderData));
        else
            ShowWebglLoder(ext, null, loaderData);
    }

    /// <summary>
    /// The single entry point for calls from the page. The first array item is a method name and
    /// the optional second item is its argument, sent through SendMessage to this GameObject.
    /// </summary>
    void EditorInvokeFunctionCallback(ICollection data)
    {
        var funcName = string.Empty;
        object funcData = null;
        // Calls are ignored, and not logged, unless the browser is on the interface URL.
        if (!onInterfacePage) return;
        if (data is ArrayList _data && _data.Count > 0)
        {
            funcName = _data[0].ToString();
            if (_data.Count > 1)
            {
                // A null argument is replaced by an empty string so the overload that takes a
                // value is still used.
                funcData = _data[1] != null ? _data[1] : "";
                // SendMessage calls the named method on every component of this GameObject, and
                // the argument type must match that method's parameter. For example, ["SetView",
                // "2d"] calls SetView("2d"). DontRequireReceiver makes unknown names no-ops.
                SendMessage(funcName, funcData, SendMessageOptions.DontRequireReceiver);
            }
            else
                SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
        }

        // The argument's text is cut to 300 characters in the log by ObjectToLimitString.
        Debug.LogFormat("Callback from WEB: EditorInvokeFunction('{0}', [{2}]{1})", funcName, ObjectToLimitString(funcData), funcData != null ? funcData.GetType().ToString() : "NULL");
    }

    string ObjectToLimitString(object obj)
    {
        if (obj == null)
            return "null";
        return CommonAPI.LimitString(obj.ToString(), 300);
    }

    /// <summary>
    /// A map from alias to callback, created on first use. Registering an existing alias again
    /// replaces the earlier callback.
    /// </summary>
    static Dictionary<string, Action<object>> functions;
    public static void AddUICalbackFunction(string alias, Action<object> func)
    {
        if (functions == null)
            functions = new Dictionary<string, Action<object>>();

        if (!functions.ContainsKey(alias))
            functions.Add(alias, func);
        else
            functions[alias] = func;
    }

    /// <summary>
    /// Releases the pointer flag and raycast blocking so that a failed fetch does not leave Unity
    /// input blocked.
    /// </summary>
    void OnFetchError(string err)
    {
        Debug.Log("OnFetchError: " + err);
        if (handler != null)
            handler.PointerOnInterface(0);
    }

    void OnNavStateChange()
    {
    }

    private bool returnToStoreInProgress = false;
    private bool onInterfacePage = false;
    /// <summary>
    /// Runs on every page load and keeps three flags in step with the loaded URL: onInterfacePage,
    /// doInit and inited.
    /// </summary>
    void OnLoad(Hashtable obj)
    {
        // Registers EditorInvokeFunction again on each load so every newly loaded page has it.
        RegistryCallback();

        var url = CUtility.TryGetString(obj, "url", "");
        if (string.IsNullOrEmpty(url)) return;

        // This needs the URL to begin with the interface address, which is stricter than the
        // Contains test below. A URL that only carries the address later on sets doInit but leaves
        // onInterfacePage false.
        onInterfacePage = url.StartsWith("https://" + webUIUrlCropped) || url.StartsWith("http://" + webUIUrlCropped);

        if (url.Contains(webUIUrlCropped))
        {
            doInit = true;

            // Проврека для перехода в магаз при загрузке в почте ссылки 
            if (url.Contains("orderid=") && url.Contains("store=1"))
                CommonHelper.RunCoroutine(ReturnToStore(url));
        }
        else
        {
            // Leaving the interface clears inited, so the next ShowInterfaceIE navigates back and
            // initialises again.
            inited = false;

            // Проврека для перехода в магаз при загрузке в почте ссылки, но если редирект на стороне веб страницы
            if (url.Contains("/cabinet") && url.Contains("orderid=") && url.Contains("store=1"))
                CommonHelper.RunCoroutine(ReturnToStore(url));
        }
    }

    /// <summary>
    /// Needs browser to be non-null; both callers run only after ShowInterfaceIE has navigated.
    /// </summary>
    void RegistryCallback()
    {
        browser.RegisterFunction("EditorInvokeFunction", new Action<ICollection>(EditorInvokeFunctionCallback));
        if (ProfileManager.HasSettings("enableBrowserLogging"))
            browser.onConsoleMessage += (message, source) => Debug.Log(source + ": " + message);
    }

    void OnLoadError(string err)
    {
    }
    
    /// <summary>
    /// Reopens the store after a payment link loads, passing the orderid taken from the URL.
    /// </summary>
    IEnumerator ReturnToStore(string url)
    {
        // Both OnLoad branches can start this, so the flag stops runs from overlapping.
        if (returnToStoreInProgress)
            yield break;
        returnToStoreInProgress = true;

        var paymentSystem = WWWHelper.GetParametrValueFromUri(url, "orderid");
        Hashtable htable = new Hashtable();
        if (!string.IsNullOrEmpty(paymentSystem))
            htable.Add("orderid", paymentSystem);

        // The page is still the interface: Init runs again, the code waits for the reply, and the
        // entry screen is closed before the store opens.
        if (url.Contains(webUIUrlCropped))
        {
            Init();

            yield return WaitForInit();

            if (!inited)
            {
                Debug.LogFormat("Reopen store time out!");
                yield break;
            }

            CallUI("ScreenEntryClose");
        }
        else
        {
            // The page is somewhere else: the browser stops and three frames pass, then
            // ShowStoreIE navigates back, since OnLoad already cleared inited.
            BrowserAPI.Stop();
            yield return null;
            yield return null;
            yield return null;
        }

        yield return ShowStoreIE(htable);

        returnToStoreInProgress = false;
    }

    /// <summary>
    /// Sends the flag as the single argument of UserWidgetSetIsProcessing.
    /// </summary>
    public static void ShowUserWidgetAnimation(bool show)
    {
        CallUI("UserWidgetSetIsProcessing", show);
    }

    #region Send to UI

    #endregion

    #region Web Functions

    /// <summary>
    /// Every method from here to the end of the region is reached only by name through
    /// EditorInvokeFunctionCallback. Renaming one, or changing its parameter type, silently breaks
    /// the page call that targets it.
    /// </summary>
    void DebugLog(string msg)
    {
        Debug.Log("UILOG: " + msg);
    }

    /// <summary>
    /// Hands the page's rectangle data unchanged to WebUIRectsController.
    /// </summary>
    void BlockingRectsUpdate(Hashtable data)
    {
        DevDebug.Log("BlockingRectsUpdate");
        WebUIRectsController.SetUIRectsForControl(data);
    }

    void ScreenEntrySuccess()
    {
        DevDebug.Log("ScreenEntrySuccess");
        screenEntryFinish = true;
    }


    /// <summary>
    /// Applies tokens sent by the page to the current user. Missing values default to a 600 expiry
    /// and the root domain.
    /// </summary>
    void TokensUpdate(Hashtable data)
    {
        string _accessToken = CUtility.TryGetString(data, "access_token", "");
        string _refreshToken = CUtility.TryGetString(data, "refresh_token", "");
        float _expiresIn = CUtility.TryGetFloat(data, "expires_in", 600);
        string domain = CUtility.TryGetString(data, "domain", APITelromex.RootDomain);

        // An empty domain is rejected as well, though the default makes that case unlikely.
        if (string.IsNullOrEmpty(_accessToken) || string.IsNullOrEmpty(_refreshToken) || string.IsNullOrEmpty(domain))
        {
            Debug.LogErrorFormat("Auth data error!");
            return;
        }
        Debug.Log("TokensUpdate: dom " + domain);
        UGlobalParameters.CurrentUser.APITelromex.SetDomain(domain);
        UGlobalParameters.CurrentUser.APITelromex.Init(_accessToken, _refreshToken, _expiresIn);
        // Autologin data is stored unless the disableAutologin key exists.
        if (!LocalPrefs.HasKey("disableAutologin"))
        {
            LocalPrefs.SetString("refreshToken", _refreshToken);
            LocalPrefs.SetInt("autologin", 1);
            LocalPrefs.SetString("userDomain", domain);
            Debug.Log("Save userDomain: " + domain + " to LocalPrefs from TokensUpdate");
        }
        // The user's parameters are loaded from the web only when the user is not initialised yet,
        // so repeated token refreshes do not start a new login.
        if (!UGlobalParameters.CurrentUser.Initialized)
        {
            CommonHelper.RunCoroutine(UGlobalParameters.CurrentUser.InitParamsFromWeb(null, true));
            Debug.Log("Start Login");
        }

    }

    void BalanceUpdate()
    {
        Debug.Log("BalanceUpdate-> Start update goods.");
        StoreManager.UpdateGoods();
    }

    /// <summary>
    /// The app stays Busy until the LanguageManager coroutine finishes; only then is the language
    /// saved to LocalPrefs.
    /// </summary>
    void ChangeLanguage(string lang)
    {
        DevDebug.LogPopDebug("Change language " + lang);
        UGlobalParameters.lang = lang;
        UGlobalParameters.Busy = true;
        CommonHelper.RunCoroutine(LanguageManager.ChangeLanguage(lang), () =>
        {
            LocalPrefs.SetString("language", UGlobalParameters.lang);
            UGlobalParameters.Busy = false;
        });
    }

    /// <summary>
    /// Starts the import and closes the loader at once, without waiting for the save to finish.
    /// </summary>
    void ImportModel(string data)
    {
        CommonHelper.RunCoroutine(ImportModelIE(data));
        CallUI("LoaderClose");
    }
    
    /// <summary>
    /// Decodes the loader's JSON, packs the model into bytes, and saves it as a new library item.
    /// The keys it does not read are kept as JSON metadata.
    /// </summary>
    public static IEnumerator ImportModelIE(string data)
    {
        if (string.IsNullOrEmpty(data)) yield break;

        Hashtable hData = JSON.JsonDecodeH(data);
        if (hData == null) yield break;

        string modelFileStr = CUtility.TryGetString(hData, "modelFile", string.Empty);
        string modelName = CUtility.TryGetString(hData, "modelName", LanguageManager.GetTranslateWord("new model"));
        ArrayList textures = CUtility.TryGetArray(hData, "textures");
        if (string.IsNullOrEmpty(modelFileStr))
        {
            Debug.LogErrorFormat("ImportModel error. File string is empty!");
            yield break;
        }

        byte[] modelFile = null;
        // With textures present, the model string is added last and all entries are zipped
        // together, so the saved type is "zip".
        if (textures != null && textures.Count > 0)
        {
            textures.Add(modelFileStr);
            yield return FilesZip.ZipUtil.ZipFiles(textures, (res) => modelFile = res);
            lastSendedFileExt = "zip";
            hData.Remove("textures");
        }
        else
        {
            // Without textures, a zip payload is kept as it is, and a payload that carries a file
            // name is zipped. Otherwise the raw bytes are saved with lastSendedFileExt from the
            // last SendLoaderModelIE.
            modelFile = FUtilities.GetBytesFromBase64(modelFileStr, out string modelFileType, out string modelFileName);
            if (modelFileType.Contains("zip"))
                lastSendedFileExt = "zip";
            else if (!string.IsNullOrEmpty(modelFileName))
            {
                yield return FilesZip.ZipUtil.ZipFiles(new ArrayList() { modelFileStr }, (res) => modelFile = res);
                lastSendedFileExt = "zip";
            }
        }

        if (modelFile == null)
        {
            Debug.LogErrorFormat("ImportModel error. Failed convert from base64!");
            yield break;
        }

        // The preview defaults to png. A decoded type that does not contain "png" is saved as jpg.
        string previewFileStr = CUtility.TryGetString(hData, "previewFile", string.Empty);
        byte[] previewFile = null;
        string previewExt = "png";
        if (!string.IsNullOrEmpty(previewFileStr))
        {
            previewFile = FUtilities.GetBytesFromBase64(previewFileStr, out string previewFileType);
            previewExt = previewFileType.Contains("png") ? "png" : "jpg";
        }

        // These keys are removed so they are not repeated in the metadata JSON passed to
        // CreateLot.
        hData.Remove("modelFile");
        hData.Remove("modelName");
        hData.Remove("previewFile");

        Vector3 modelSize = CUtility.TryGetVector3(hData, "modelSize", Vector3.one);

        // Busy covers the whole CreateLot call and is cleared after it returns, whether the save
        // succeeded or failed.
        UGlobalParameters.Busy = true;
        yield return UGlobalParameters.CurrentUser.CurrentElibrary.CreateLot((l) =>
        {
            UITHintManager.ShowHintFromTranslation("models.save.success");
            AnalitycsSender.AddAction("uicatalog.model", "", true);
        },
        (err) =>
        {
            // Errors that contain "Out of limit" show a balloon whose text key depends on
            // isPartner, plus a limit hint. Any other error shows the generic save error hint.
            if (err.Contains("Out of limit"))
            {
                URGui.ShowBaloonCreateRenderLate("", LanguageManager.GetTranslateWord(UGlobalParameters.isPartner ? "out_of_cash" : "out_of_count"));
                UITHintManager.ShowHintFromTranslation("models.save.outoflimit");
                return;
            }

            UITHintManager.ShowHintFromTranslation("models.save.error");
        }, modelName, categoryForSaveWebglModel, null, false, null, null, null, JSON.JsonEncodeH(hData, true), modelFile, lastSendedFileExt, previewFile, previewExt);
        UGlobalParameters.Busy = false;
    }

    void LoaderReady()
    {
        // Ends ShowWebglLoaderIE's wait before its 5-second limit.
        waitForLoaderReady = false;
    }

    void PauseTrack()
    {
        DevDebug.Log("PauseTrack call.");
        ScreenCaptureController.PauseCapture();
    }

    void ResumeTrack()
    {
        DevDebug.Log("ResumeTrack call.");
        ScreenCaptureController.ResumeCapture();
    }

    void ApplicationClose()
    {
    }
    void ApplicationLogout()
    {
        Debug.Log("Start Logout");
        ProjectsViewer.LogoutNow();
    }
    /// <summary>
    /// Records an analytics page for the current project and clears the full-screen flag.
    /// </summary>
    void CloseStore(bool val)
    {
        AnalyticsManager.CustomPage("projects/" + UGlobalParameters.ProjectId + "/", "«" + UGlobalParameters.ProjectName + "» - Мои проекты (standalone)");
        fullScreenWidgetOpened = false;
    }

    /// <summary>
    /// Ignored unless both userTexture and image are present. The extension passed on comes from
    /// the name found in the base64 header, and mode "new" saves the image as a new texture.
    /// </summary>
    void ImageGallerySave(Hashtable data)
    {
        if (!data.ContainsKey("userTexture") || !data.ContainsKey("image"))
            return;

        byte[] imageDataBytes = FUtilities.GetBytesFromBase64(CUtility.TryGetString(data, "image", ""), out string type, out string name);

        bool saveAsNew = false;
        if (data.ContainsKey("mode"))
            saveAsNew = CUtility.TryGetString(data, "mode", "").Equals("new");

        UserLotManager.OnEndEditUserTexture(imageDataBytes, saveAsNew, Path.GetExtension(name));
    }

    void GalleryClose(bool val)
    {
        fullScreenWidgetOpened = false;
    }

    void CloseLoader(bool val)
    {
        Debug.Log("CloseLoader " + val.ToString());
        fullScreenWidgetOpened = false;
        // Clears both widget flags, unlike the other close callbacks, which clear only the
        // full-screen flag.
        loaderIsOpened = false;
    }

    void ImageGalleryClose(object data)
    {
        fullScreenWidgetOpened = false;
    }

    void ScreenEntrySignup(object data)
    {
        // Signup uses the login path. A non-Hashtable argument reaches ScreenEntryLogin as null.
        ScreenEntryLogin(data as Hashtable);
    }

    void ScreenEntryLogin(Hashtable data)
    {
        string _accessToken = CUtility.TryGetString(data, "access_token", "");
        string _refreshToken = CUtility.TryGetString(data, "refresh_token", "");
        float _expiresIn = CUtility.TryGetFloat(data, "expires_in", 600);
        // Unlike TokensUpdate, a missing domain falls back to the user's current domain and not to
        // the root domain.
        string domain = CUtility.TryGetString(data, "domain", UGlobalParameters.CurrentUser.APITelromex.Domain);

        if (string.IsNullOrEmpty(_accessToken) || string.IsNullOrEmpty(_refreshToken) || string.IsNullOrEmpty(domain))
        {
            Debug.LogErrorFormat("Auth data error!");
            return;
        }
        UGlobalParameters.CurrentUser.APITelromex.SetDomain(domain);
        UGlobalParameters.CurrentUser.APITelromex.Init(_accessToken, _refreshToken, _expiresIn);
        if (!LocalPrefs.HasKey("disableAutologin"))
        {
            LocalPrefs.SetString("refreshToken", _refreshToken);
            LocalPrefs.SetInt("autologin", 1);
            LocalPrefs.SetString("userDomain", domain);
            Debug.Log("Save userDomain: " + domain + " to LocalPrefs from ScreenEntryLogin");
        }
        if (!UGlobalParameters.CurrentUser.Initialized)
            CommonHelper.RunCoroutine(UGlobalParameters.CurrentUser.InitParamsFromWeb(null, true));
        DevDebug.Log("ScreenEntryLogin");
    }

    /// <summary>
    /// Only 1 counts as true; every other value releases the pointer flag and raycast blocking.
    /// </summary>
    void PointerOnInterface(int val)
    {
        DevDebug.Log("PointerOnInterface " + val.ToString());
        GLobalUI.PointerOnHTMLInterface = (val == 1);
        BrowserAPI.BlokingRaycastsByWebUIEvent(val == 1);
    }

    void SetCameraZoom(float val)
    {
        DevDebug.Log("SetCameraZoom " + val.ToString());
        URGui.handler.OnGScrollChange(val);
    }

    void ShowCustomCams(bool val)
    {
        Debug.Log("ShowCustomCams " + val.ToString());
    }

    /// <summary>
    /// "2d" and "3d" start their transitions and return, "walk" drops through to compute a target,
    /// and any other value is ignored.
    /// </summary>
    void SetView(string val)
    {
        Debug.Log("SetView " + val);
        switch (val)
        {
            case "2d":
                StartCoroutine(URGui.handler.GoTo2D());
                return;
            case "3d":
                StartCoroutine(URGui.handler.GoTo3D());
                return;
            case "walk":
                break;
            default:
                return;
        }


        // The walk start point is the camera's orbit target while the pointer is over the HTML
        // interface, and otherwise the point where the mouse ray meets the plane.
        Vector3 targetPos = Vector3.zero;
        if (GLobalUI.PointerOnHTMLInterface)
            targetPos = MouseOrbit.TargetCamPosition;
        else
            targetPos = FUtilities.MouseRayToPlanePos;
        // The height is set 1.7 units above the current floor's total Y.
        targetPos.y = currentFlat.CurrentFloorTotalY + 1.7f;
        StartCoroutine(URGui.handler.GoToWalk(targetPos));
    }

    void SetCameraToCenter()
    {
        StartCoroutine(CameraControlFunctions.CenterCamera(CameraControl.GetBoundsOfCurrentFloor(true, true), true, -1, true));
    }

    void ShowGrid(bool val)
    {
        // Has no effect while no project flat is loaded.
        if (currentFlat == null) return;
        currentFlat.showGrid = val;
    }

    // Открыть ссылку в браузере
    void UrlOpen(string url)
    {
        if (string.IsNullOrEmpty(url)) return;
        URGui.OpenURLStatic(url, true);
    }

    void UnauthUrlOpen(string url)
    {
        // Same as UrlOpen, except that it passes false as OpenURLStatic's second argument.
        if (string.IsNullOrEmpty(url)) return;
        URGui.OpenURLStatic(url, false);
    }

    //===================
    // Галерея

    void GallerySavePDF(string dataPDFb64)
    {
        // Logs the first 30 characters of the payload, then saves the decoded bytes under the name
        // from the base64 header with a ".pdf" extension.
        Debug.Log("GallerySavePDF: " + dataPDFb64.Substring(0, 30) + "...");
        byte[] bytes = FUtilities.GetBytesFromBase64(dataPDFb64, out string _, out string _name);
        FileSaveManager.SaveDataOnDisk(bytes, _name, ".pdf");
    }

    /// <summary>
    /// Collects a URL from each gallery item, including nested scenes, and saves them all in one
    /// call. Nothing is saved when none is found.
    /// </summary>
    void GalleryDownloadImages(ArrayList items)
    {
        Debug.Log("GalleryDownloadImages " + items.ToString());
        var imagesUrl = new List<string>();
        foreach (Hashtable htbl in items)
        {
            AddUrlFromItem(htbl, ref imagesUrl);
        }
        if (imagesUrl.Count <= 0)
            return;

        FileSaveManager.SaveImagesOnDisk(imagesUrl.ToArray());
    }

    /// <summary>
    /// Takes "original" first and "file" second. A string becomes a URL, while a nested Hashtable
    /// is searched again, along with each entry of its "scenes" table.
    /// </summary>
    void AddUrlFromItem(Hashtable item, ref List<string> urls)
    {
        if (item == null)
            return;
        string url = null;
        var urlObj = CUtility.TryGetValue(item, "original", null);
        if (urlObj == null)
            urlObj = CUtility.TryGetString(item, "file", null);
        // A nested table adds no URL itself; only the recursive calls add URLs.
        if (urlObj is Hashtable)
        {
            AddUrlFromItem(urlObj as Hashtable, ref urls);
            var scenes = CUtility.TryGetHash(urlObj as Hashtable, "scenes");
            if (scenes != null)
                foreach (DictionaryEntry entry in scenes)
                {
                    AddUrlFromItem(entry.Value as Hashtable, ref urls);
                }
        }
        else
            url = urlObj?.ToString();

        if (!string.IsNullOrEmpty(url))
            urls.Add(url);
    }

    /// <summary>
    /// Parses a gallery render task (values separated by ';' with '=' between key and value) into
    /// camera, lighting and cut settings, then reopens the project and renders from it.
    /// </summary>
    void GalleryCreateRender(Hashtable item)
    {
        string task = CUtility.TryGetString(item, "task_data", "");
        Debug.Log("GalleryCreateRender " + task);
        if (string.IsNullOrEmpty(task)) return;

        string projectId = CUtility.TryGetString(item, "project_id", "");
        string sPos = FUtilities.GetValueFromString("camPos", task);
        Vector3 camPos = sPos.ParseVector();
        Vector3 camEul = FUtilities.GetValueFromString("camRot", task).ParseVector();
        // The look target is 5 units ahead along the rotated forward axis. For example, a rotation
        // of (0, 90, 0) gives a forward of (1, 0, 0), so the target is camPos + (5, 0, 0).
        Vector3 camTarget = camPos + Quaternion.Euler(camEul) * Vector3.forward * 5.0f;
        float camFov = CUtility.ToFloat(FUtilities.GetValueFromString("camFov", task, ';', '=', "60"), 60);
        // A task counts as a panorama unless it contains "uploadRender".
        bool isPano = !task.Contains("uploadRender");

        string camPosBase64 = FUtilities.GetValueFromString("camPos", task);

        float outCashSum;
        float outCash;
        // The two out values are used as aperture and focal distance, and the returned bool turns
        // depth of field on.
        bool dofEnabled = StandClient.GetDOFFromTaskString(task, out outCashSum, out outCash);
        float dofAper = outCashSum;
        float dofFocal = outCash;

        // A clip value of -1 is kept when no clip value is present; the coroutine then turns
        // custom clipping off.
        float camFarClip = CUtility.ToFloat(FUtilities.GetValueFromString("camFarClip", task, ';', '=', "-1"), -1);
        float camNearClip = CUtility.ToFloat(FUtilities.GetValueFromString("camNearClip", task, ';', '=', "-1"), -1);

        bool addLightToDarkRooms = task.Contains("addLightToDarkRooms");
        bool cutScene = task.Contains("cutScene");
        string cutHeight = FUtilities.GetValueFromString("cutHeight", task, ';', '=', HiddenControlPanel.cutHeight);
        string cutColor = FUtilities.GetValueFromString("sliceColor", task, ';', '=', HiddenControlPanel.sSliceColor);

        Vector3 sunRot = FUtilities.GetValueFromString("sunRot", task, ';', '=', SunPositionManager.SunRotation.ToString("f3")).ParseVector();
        // Each intensity starts from the current flat, or from 0.25, 0.25 and 0 when there is
        // none, and the task value overrides it when present.
        float sunInt = currentFlat != null ? currentFlat.sunIntensity : 0.25f;
        float envInt = currentFlat != null ? currentFlat.EnvironmentIntensity : 0.25f;
        float addInt = currentFlat != null ? currentFlat.AddEnvironmentIntensity : 0f;

        sunInt = CUtility.ToFloat(FUtilities.GetValueFromString("sunInt", task, ';', '=', sunInt.ToString()), sunInt);
        envInt = CUtility.ToFloat(FUtilities.GetValueFromString("envInt", task, ';', '=', envInt.ToString()), envInt);
        addInt = CUtility.ToFloat(FUtilities.GetValueFromString("addInt", task, ';', '=', addInt.ToString()), addInt);

        // Validation happens after parsing: without a project id or camera position, only a hint
        // is shown.
        if (string.IsNullOrEmpty(projectId) || string.IsNullOrEmpty(sPos))
        {
            UITHintManager.ShowHintFromTranslation("cant create render from this");
            return;
        }

        // The gallery and cabinet close before the project opens, so they do not cover the render.
        CallUI("GalleryClose");
        CallUI("CloseCabinet");
        CommonHelper.RunCoroutine(GalleryCreateRenderIE(projectId, camPos, camEul, camTarget, camFov, isPano, dofEnabled, dofAper, dofFocal, camFarClip, camNearClip, addLightToDarkRooms, cutScene, cutHeight, cutColor, sunRot, sunInt, envInt, addInt));
    }

    IEnumerator GalleryCreateRenderIE(string projectId, Vector3 pos, Vector3 eul, Vector3 target, float fov, bool isPano, bool dofEnabled, float aper, float focalDist, float camFarClip, float camNearClip, bool addLightToDarkRooms, bool cutScene, string cutHeight, string sliceColor, Vector3 sunEul, float sunInt, float envInt, float addInt)
    {
        UGlobalParameters.Busy = true;
        yield return ProjectsViewer.OpenProject(projectId);

        // The project is treated as opened only if the global project id now matches the requested
        // one.
        if (UGlobalParameters.ProjectId != projectId)
        {
            UITHintManager.ShowHintFromTranslation("error then open project");
            UGlobalParameters.Busy = false;
            yield break;
        }
        // Depth of field is written only when enabled, so otherwise the earlier DOF setting stays
        // in effect.
        if (dofEnabled)
            CamerasManager.dof = new DOFValue() { aperture = aper, focalDistance = focalDist, enabled = true };

        // Clipping is enabled only when both planes are zero or more. For example, near 0.1 and
        // far 500 enables it, while the -1 defaults turn it off.
        if (camFarClip >= 0 && camNearClip >= 0)
        {
            CamerasManager.clipping = new ClippingValue() { enabled = true, far = camFarClip, near = camNearClip };
            CCamera.current.farClipPlane = camFarClip;
            CCamera.current.nearClipPlane = camNearClip;
        }
        else CamerasManager.clipping = new ClippingValue() { enabled = false };

        HiddenControlPanel.addLightToDarkRooms = addLightToDarkRooms;
        // Cut settings are applied only when cutScene is true, while addLightToDarkRooms is always
        // written.
        if (cutScene)
        {
            HiddenControlPanel.cutScene = cutScene;
            HiddenControlPanel.cutHeight = cutHeight;
            HiddenControlPanel.sSliceColor = sliceColor;
        }
        SunPositionManager.SunRotation = sunEul;
        currentFlat.sunIntensity = sunInt;
        currentFlat.EnvironmentIntensity = envInt;
        currentFlat.AddEnvironmentIntensity = addInt;

        // The screenshot starts once the camera arrives, with 1 for a panorama and 0 otherwise,
        // and Busy clears only then.
        CamerasManager.GoToCameraPosition(pos, eul, target, fov, () =>
        {
            URGui.handler.StartCreateScreenShotNew(isPano ? 1 : 0);
            UGlobalParameters.Busy = false;
        });
    }

    void CabinetOpen()
    {
        OpenCabinet("layouts");
    }

    void SetUser(Hashtable user)
    {
        // A missing team_id gives -1 to ChangeTeam.
        int _teamId = -1;
        if (user.ContainsKey("team_id"))
        {
            _teamId = CUtility.TryGetInt(user, "team_id", -1);
        }
        CommonHelper.RunCoroutine(ProfileManager.ChangeTeam(_teamId), () => { });
    }

    void ChangeTeam(int teamId)
    {
        Debug.Log($"Start change team to {teamId}");
        // The page receives TeamChanged with the resulting team id once the switch finishes.
        CommonHelper.RunCoroutine(ProfileManager.ChangeTeam(teamId), () =>
        {
            CallUI("TeamChanged", TeamObject.CurrentTeamId);
        });
    }

    void AppClose(object val)
    {

        GLobalUI.StartCloseApplication(false);
    }

    void InterfaceIsReady(object data)
    {
        Debug.Log("=============================== InterfaceIsReady");
    }

    void SelectModelFile()
    {
        // Lets the user pick a file in reload mode, meaning the loader is already open.
        CommonHelper.RunCoroutine(ContinueWebglLoader(true));
    }

    void ScreenEntryClose(bool val)
    {
        Debug.Log("ScreenEntryClose " + val.ToString());
        screenEntryClosed = val;
    }

    void ProjectAction(string val)
    {
        Debug.Log("ProjectAction " + val);
        // "scratch" maps to creation mode 1 and "upload" to mode 3. Any other value creates
        // nothing but still closes the dialog.
        switch (val)
        {
            case "scratch":
                ProjectsViewer.ContinueCreateProject(1);
                break;
            case "upload":
                ProjectsViewer.ContinueCreateProject(3);
                break;
        }
        CloseCreateNewProjectDialog();
    }

    void ProjectOpen(string val)
    {
        Debug.Log("ProjectOpen " + val);
        // Mode 2 carries the selected project value. Mode 4 in DisplayInterface carries none.
        ProjectsViewer.ContinueCreateProject(2, val); // Если проект открывается, то передается локальный проекта
        CloseCreateNewProjectDialog();
    }

    void CloseProjects(bool val)
    {
        Debug.Log($"Create new project dialog closed with status: {val}");
        fullScreenWidgetOpened = false;
    }

    void DisplayInterface(bool val)
    {
        Debug.Log("DisplayInterface " + val.ToString());
        ProjectsViewer.ContinueCreateProject(4, null);
        CloseCreateNewProjectDialog();
    }

    void PaymentSuccessful()
    {
        Debug.Log("PaymentSuccessful-> Start update goods.");
        StoreManager.UpdateGoods();
    }

    void OpenProject(string projectId)
    {
        Debug.Log("OpenProject " + projectId);
        // Empty ids and the literal "undefined" are ignored.
        if (string.IsNullOrEmpty(projectId) || projectId.Equals("undefined"))
            return;

        CommonHelper.RunCoroutine(ProjectsViewer.OpenProject(projectId,
        (UProject proj) =>
        {
            fullScreenWidgetOpened = false;
            
            // A project with no file path opens the create-project dialog.
            if (string.IsNullOrEmpty(proj.pathFile))
                ShowProjectCreateDialog();
        },
        () =>
        {
            fullScreenWidgetOpened = false;
            Debug.Log("Open project error!");
            UITHintManager.ShowHintFromTranslation("error open project");
        }));
    }

    void IssueLicense()
    {
        // Only team users are handled. An active team gets its current license at once; otherwise
        // a license is issued first and then sent.
        if (UGlobalParameters.CurrentUser.InTeam)
        {
            if (UGlobalParameters.CurrentUser.CurrentTeam.IsActive)
            {
                CallUI("LicenseUpdate", UGlobalParameters.CurrentUser.CurrentTeam.License);
                return;
            }

            CommonHelper.RunCoroutine(UGlobalParameters.CurrentUser.CurrentTeam.IssueLicense(), () =>
            {
                CallUI("LicenseUpdate", UGlobalParameters.CurrentUser.CurrentTeam.License);
            });
        }
    }
    #endregion

    #region Send to ui
    /// <summary>
    /// Queues a UI call that waits until approve returns true; a null approve sends it on the next
    /// coroutine step.
    /// </summary>
    public static void CallUI(ActionApprove approve, string method, Action<string> callback = null, params object[] pars)
    {
        CommonHelper.RunCoroutine(CallUIIE(approve, method, callback, pars));
    }
    private static IEnumerator CallUIIE(ActionApprove approve, string method, Action<string> callback = null, params object[] pars)
    {
        // The predicate is also called for both log lines, so it must tolerate extra calls.
        Debug.LogFormat("Start wait approve({0}) for {1}", (approve?.Invoke()), method);
        if (approve != null)
        {
            // Polled once per frame with no time limit.
            while (!approve.Invoke())
                yield return null;
        }

        Debug.LogFormat("Approve is {0} cal {1}", approve?.Invoke(), method);

        CallUI(method, callback, pars);
    }

    public static void CallUI(string method, params object[] pars)
    {
        CallUI(method, null, pars);
    }

    /// <summary>
    /// Вызов из Unity методов в веб интерфейсе
    /// </summary>
    /// <param name="method">Имя вызываемого метода в UIFunctions</param>
    /// <param name="callback">Коллбэк функция, кторая прийдет после выполнения функции</param>
    /// <param name="pars">Ассоциативный массив параметров функции</param>
    public static void CallUI(string method, Action<string> callback, params object[] pars)
    {
        // Calls before the browser exists are dropped without queuing.
        if (handler == null || handler.browser == null) return;

        // The method name goes first. For example, CallUI("SetZoom", 1.25f) becomes
        // UIInvokeFunction("SetZoom", 1.25).
        object[] _pars = new object[(pars != null ? pars.Length : 0) + 1];
        _pars[0] = method;
        if (pars != null)
        {
            for (int p = 0; p < pars.Length; p++)
            {
                _pars[p + 1] = pars[p];
            }
        }
        
        // The page's result string is logged and then passed to the optional callback.
        handler.browser.CallFunction("UIInvokeFunction", (string ret) =>
        {
            Debug.LogFormat("{0} result: {1}", method, ret);
            callback?.Invoke(ret);
        }, _pars);
    }

    /// <summary>
    /// Вызов из Unity методов в веб интерфейсе
    /// </summary>
    /// <param name="method">Имя вызываемого метода в UIFunctions</param>
    /// <param name="callback">Коллбэк функция, кторая прийдет после выполнения функции</param>
    /// <param name="pars">Ассоциативный массив параметров функции</param>
    public static void CallWebGLLoader(string method, Action<string> callback, params object[] pars)
    {
        // Built the same way as CallUI, but it targets UI2WebglInvokeFunction, which LoadModel and
        // the other loader messages use.
        if (handler == null || handler.browser == null) return;

        object[] _pars = new object[(pars != null ? pars.Length : 0) + 1];
        _pars[0] = method;
        if (pars != null)
        {
            for (int p = 0; p < pars.Length; p++)
            {
                _pars[p + 1] = pars[p];
            }
        }

        handler.browser.CallFunction("UI2WebglInvokeFunction", (string ret) =>
        {
            Debug.LogFormat("{0} result: {1}", method, ret);
            callback?.Invoke(ret);
        }, _pars);
    }

    /// <summary>
    /// Вызов из Unity методов в веб интерфейсе
    /// </summary>
    /// <param name="method">Имя вызываемого метода в UIFunctions</param>
    /// <param name="callback">Коллбэк функция, кторая прийдет после выполнения функции</param>
    /// <param name="pars">Ассоциативный массив параметров функции</param>
    public static void CallWeb(string method, Action<string> callback, params object[] pars)
    {
        if (handler == null || handler.browser == null) return;

        // Calls the named page function directly, without the method-name prefix that CallUI adds.
        handler.browser.CallFunction(method, (string ret) =>
        {
            Debug.LogFormat("{0} result: {1}", method, ret);
            callback?.Invoke(ret);
        }, pars);
    }

    public static bool HideBrowsers
    {
        set
        {
            // Hides or shows only the main browser's GameObject; the setter is the only accessor.
            if (BrowserAPI.MainBrowser.gameObject != null)
                BrowserAPI.MainBrowser.gameObject.SetActive(!value);
        }
    }


    [Obsolete("Deprecated, after move app close to web")]
    public static void CloseFullScreenWidget()
    {
        // Sends the close calls for gallery, loader, store, banner and project dialog, in that
        // order.
        CloseGallery();
        CloseLoader();
        CloseStore();
        CloseBanner();
        CloseCreateNewProjectDialog();
    }
    #region Controll
    public static void ShowStoreWithTarif(string tariffAlias, string promoсode = "")
    {
        // For example, ("pro", "X1") sends {"cartTariff": "pro", "promocode": "X1"}.
        Hashtable data = new Hashtable() { { "cartTariff", tariffAlias } };
        if (!string.IsNullOrEmpty(promoсode)) data.Add("promocode", promoсode);
        ShowStore(data);
    }

    /// <summary>
    /// Показать браузер с магазином
    /// </summary>
    /// <param name="data"> initialScreen (string) - На какой экран открыть магазин; initialScreen, cloud - На тарифы, render - На рендеры; item (int) - storeGoodId, открывает конкретный товар; onlyItem (bool) - При открытии через <code>item</code> будет отобажен только 1 товар и не будут отрисованы остальные; tariffAlias (string(alias), SocialObject(alias:string, lptl:float, hash:string)) - Если задано будет сгенерерованна корзинка с тарифом, если в аккаунте нет лицензии, то по умолчанию выбирается стандартный тариф; hideClosedBtn (hool) - Если true кнопка закрыть не будет отображатся; event (SocialObject)</param>
    public static void ShowStore(Hashtable data = null)
    {
        // Dereferences handler without a check, so it needs Awake to have run first.
        CommonHelper.RunCoroutine(handler.ShowStoreIE(data));
    }

    [Obsolete("Deprecated, after move app close to web")]
    public static void CloseBanner()
    {
        CallUI("BannerClose");
    }

    [Obsolete("Deprecated, after move app close to web")]
    public static void CloseStore()
    {
        CallUI("StoreClose");
    }

    public static void CloseInterview()
    {
        CallUI("InterviewClose");
    }

    public static void ShowWebglLoder(string fileModelExt, Category category, params object[] data)
    {
        // The category is saved for ImportModelIE, which runs later when the page sends
        // ImportModel.
        categoryForSaveWebglModel = category;
        CommonHelper.RunCoroutine(handler.ShowWebglLoaderIE(fileModelExt, null, data));
    }

    [Obsolete("Deprecated, after move app close to web")]
    public static void CloseLoader()
    {
        CallUI("LoaderClose");
    }

    public static void ShowGallery(string projectId, string openImageId = null, string imageUrl = null, string previewUrl = null)
    {
        // projectId is always sent; the optional ids and URLs are added only when non-empty.
        Hashtable galleryData = new Hashtable();
        galleryData.Add("projectId", projectId);
        if (!string.IsNullOrEmpty(openImageId))
            galleryData.Add("openImageId", openImageId);
        if (!string.IsNullOrEmpty(imageUrl))
            galleryData.Add("imageUrl", imageUrl);
        if (!string.IsNullOrEmpty(previewUrl))
            galleryData.Add("previewUrl", previewUrl);
        CommonHelper.RunCoroutine(handler.ShowGalleryIE(galleryData));
    }

    public static void ShowDesignProject(string projectId)
    {
        Hashtable galleryData = new Hashtable();
        galleryData.Add("projectId", projectId);
        CommonHelper.RunCoroutine(handler.ShowDesignProjectIE(galleryData));
    }

    public static void ShowWebAssistant(string _alias = "", bool _activate = false)
    {
        Hashtable _data = new Hashtable();
        // The run flag is sent as the string "true", not as a boolean.
        if (_activate)
            _data.Add("run", "true");

        if (!string.IsNullOrEmpty(_alias))
            _data.Add("alias", _alias);

        handler.ShowUIHelperIE(_data);
    }

    public static void ShowTextureEditor(string _base64, string _lotid = "")
    {
        // For example, ("b64", "7") sends {"src": {"origin": "b64"}, "params": {"lotid": "7",
        // "userTexture": "1"}}.
        Hashtable _data = new Hashtable();

        Hashtable _src = new Hashtable();
        if (!string.IsNullOrEmpty(_base64))
            _src.Add("origin", _base64);
        _data.Add("src", _src);

        if (!string.IsNullOrEmpty(_lotid))
        {
            Hashtable _param = new Hashtable();
            _param.Add("lotid", _lotid);
            _param.Add("userTexture", "1");
            _data.Add("params", _param);
        }

        CommonHelper.RunCoroutine(handler.ShowTextureEditorIE(_data));
    }

    [Obsolete("Deprecated, after move app close to web")]
    public static void CloseGallery()
    {
        CallUI("GalleryClose");
    }

    public static void ShowStoreWithGoods(string productId, string promoсode = "")
    {
        // An empty product id opens nothing.
        if (string.IsNullOrEmpty(productId))
            return;

        Hashtable data = new Hashtable() {
            { "openProduct",  productId}
        };
        if (!string.IsNullOrEmpty(promoсode)) data.Add("promocode", promoсode);
        ShowStore(data);
    }

    public static void OpenCloud(StoreManager.StoreGood _storeGood = null)
    {
        // Opens the store on its "cloud" screen.
        ShowStore(new Hashtable() { { "initialScreen", "cloud" }, });
    }

    public static void OpenCabinet(string page = "")
    {
        Hashtable data = new Hashtable();
        data.Add("path", "/balance");

        if (UGlobalParameters.CurrentUser.InTeam)
            data.Add("teamId", TeamObject.CurrentTeamId);

        if (!string.IsNullOrEmpty(page))
            data.Add("page", page);

        // A project id of "0" is treated like no project and left out.
        if (!string.IsNullOrEmpty(UGlobalParameters.ProjectId) && !UGlobalParameters.ProjectId.Equals("0"))
            data.Add("projectId", UGlobalParameters.ProjectId);

        CallUI("OpenCabinet", data);
    }

    public static void OpenQuickStore(int storeGoodId, string bannerAlias = null)
    {
        // Team and project keys are always present, with an empty string standing in when the user
        // has no team.
        Hashtable data = new Hashtable
        {
            { "goods", storeGoodId },
            { "bannerAlias", string.IsNullOrEmpty(bannerAlias) ? "" : bannerAlias },
            { "team_id", UGlobalParameters.CurrentUser.InTeam ? TeamObject.CurrentTeamId : "" },
            { "project_id", UGlobalParameters.ProjectId }
        };

        // The flag is set even if CallUI then drops the call because the browser does not exist.
        handler.fullScreenWidgetOpened = true;
        CallUI("QuickStoreOpen", data);
    }

    public static void OpenQuickStoreByTariff(string tarifAlias, string bannerAlias = null)
    {
        Hashtable data = new Hashtable
        {
            { "tariffAlias", tarifAlias },
            { "bannerAlias", string.IsNullOrEmpty(bannerAlias) ? "" : bannerAlias },
            { "team_id", UGlobalParameters.CurrentUser.InTeam ? TeamObject.CurrentTeamId : "" },
            { "project_id", string.IsNullOrEmpty(UGlobalParameters.ProjectId) ? "" : UGlobalParameters.ProjectId }
        };

        handler.fullScreenWidgetOpened = true;
        CallUI("QuickStoreOpen", data);
    }

    public static void OpenBuyRenders(StoreManager.StoreGood _storeGood = null, string bannerAlias = "")
    {
        // A good with a store id seeds the cart with quantity 1; otherwise the store opens on its
        // renders screen.
        Hashtable data = new Hashtable();
        if (_storeGood != null && !string.IsNullOrEmpty(_storeGood.storeId))
            data.Add("initialCart", new Hashtable() { { _storeGood.storeId, 1 } });
        else
            data.Add("initialScreen", "renders");

        data.Add("onlyInitialCart", true);
        data.Add("closeAfterPay", true);

        ShowStore(data);
    }

    public static void ProjectWasOpened(string projectId, string projectName, string folderId)
    {
        Hashtable data = new Hashtable()
        {
            { "id", projectId },
            { "name", projectName },
            { "folderId", folderId }
        };
        // Tells the page which project, and which folder, is now open.
        CallUI("ProjectWasOpened", data);
    }

    public static void ShowProjectCreateDialog()
    {
        CommonHelper.RunCoroutine(handler.ShowProjectsOpenIE());
    }

    public static void CloseCreateNewProjectDialog()
    {
        // Sends ProjectsClose. ProjectAction, ProjectOpen and DisplayInterface call this after
        // they act.
        CallUI("ProjectsClose");
    }

    public static void UISetView(string mode)
    {
        // Passes the mode string unchanged to the page's SetView.
        CallUI("SetView", mode);
    }

    public static void UISetCameraZoom(float p)
    {
    }

    public static void UIShowGrid(bool show)
    {
        // Passes the grid visibility flag unchanged to the page's ShowGrid.
        CallUI("ShowGrid", show);
    }

    public static void UIShowBanner(string alias)
    {
        // The string overloads chain through UIShowBannerAlias into UIShowBanner(Hashtable). For
        // example, "promo" ends as ShowBanner({"alias": "promo"}).
        UIShowBannerAlias(alias);
    }

    public static void UIShowBannerAlias(string alias)
    {
        if (string.IsNullOrEmpty(alias)) return;

        UIShowBannerAlias(new Hashtable() {
            { "alias", alias }
        });
    }

    public static void UIShowBannerAlias(Hashtable data)
    {
        if (data == null) return;

        UIShowBanner(data);
    }

    public static void UIShowBannerGroup(List<string> groupAlias)
    {
        if (groupAlias == null) return;

        // The aliases are copied into an ArrayList under "groups"; an empty list is still sent.
        var _list = new ArrayList(0);
        foreach (string a in groupAlias)
        {
            _list.Add(a);
        }

        UIShowBanner(new Hashtable() {
            { "groups", _list }
        });
    }

    public static void UIShowBannerAction(string alias, string actionName, string arg, string caption)
    {
        // alias, actionName and arg must be non-empty, while caption may be empty or null.
        if (string.IsNullOrEmpty(alias) || string.IsNullOrEmpty(actionName) || string.IsNullOrEmpty(arg)) return;

        var _hAction = new Hashtable() {
            { "name",  actionName},
            { "arg",  arg },
            { "caption", caption }
        };

        UIShowBanner(new Hashtable() {
            { "alias", alias },
            { "action", _hAction }
        });
    }

    public static void UIShowBanner(Hashtable data)
    {
        // Every banner path ends here; a null table sends nothing.
        if (data == null) return;

        CallUI("ShowBanner", data);
    }
    #endregion

    #endregion

}
