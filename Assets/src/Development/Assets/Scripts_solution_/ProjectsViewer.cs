/*
 * Starts the desktop application, signs the user in and opens projects. Awake registers the
 * instance as the static handler, reads command-line flags into global settings and stored prefs,
 * and prepares the window. Start then picks one sign-in route, in this order: a project hash, an
 * "open" deep link carrying a token or a social-login code, or a saved refresh token.
 * InitOtherProgramComponents finishes startup, restores the window and may open the project named
 * in the deep link. Static coroutines fetch, open and rename projects and folders, and logout
 * wipes the stored login, resets the static managers and reloads the first scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;
using Rendering;
using Debug = UnityEngine.Debug;

public class ProjectsViewer : MonoBehaviour
{
    /// <summary>
    /// Hidden in Start once the web interface reports it is initialised, and only when the web auth
    /// form is in use.
    /// </summary>
    public GameObject preloaderControl;

    /// <summary>
    /// Serializable so Unity can show and store the event in the inspector.
    /// </summary>
    [Serializable()]
    public class NoParamsEvent : UnityEvent
    {
    }

    private UserProjects searchedProjs = null;

    private UFolder currentFolder = null;

    private Dictionary<GameObject, UFolder> folderPath = new Dictionary<GameObject, UFolder>();

    bool projectsSearched_local = false;

    public string uName { get; set; }

    public static ProjectsViewer handler;

    /// <summary>
    /// Returns 0 when no instance has woken yet or no folder is selected, so callers get a number
    /// in every case.
    /// </summary>
    public static int CurrentFolderId
    {
        get
        {
            if (handler == null || handler.currentFolder == null)
                return 0;

            return handler.currentFolder.id;
        }
    }

    /// <summary>
    /// Holds the catalog lot id passed to ContinueCreateProjectIE, which reads it in the typal-room
    /// branch.
    /// </summary>
    string typalRoomCatalogLotId = null;

    private const string localUrl = "telromex.local";

    /// <summary>
    /// Does nothing when no instance exists. The work runs through CommonHelper.RunCoroutine, not
    /// through this component's own StartCoroutine.
    /// </summary>
    public static void ContinueCreateProject(int type = 0, string lotId = null)
    {
        if (handler == null)
            return;


        CommonHelper.RunCoroutine(handler.ContinueCreateProjectIE(type, lotId));
    }


    /// <summary>
    /// Sets Busy for the whole creation step and clears it on every path. The cases that end with
    /// break fall through to the final Busy = false. Case 4 clears Busy itself before its yield
    /// break. For example, type 2 with a null lot id shows the "error create project" hint, breaks
    /// out, and leaves Busy false. Types 0 and 1 run the same reset of the construct mode.
    /// </summary>
    IEnumerator ContinueCreateProjectIE(int type = 0, string lotId = null)
    {
        typalRoomCatalogLotId = lotId;

        UGlobalParameters.Busy = true;
        switch (type)
        {
            case 0: //fromWE
                URGui.ResetConstructModeToDefault();
                break;
            case 1: //outWall
                URGui.ResetConstructModeToDefault();
                break;
            case 2: //typalRoom
                if (string.IsNullOrEmpty(typalRoomCatalogLotId))
                {
                    UITHintManager.ShowHintFromTranslation("error create project");
                    break;
                }
                // Waits for the lot request to finish before the lookup below. A null lookup
                // result means the lot could not be obtained, which is reported with the same hint
                // as a missing id.
                yield return CatalogObjectStatic.GetLotsByIds(new List<string>() { typalRoomCatalogLotId });
                var lot = CatalogObjectStatic.GetLotById(typalRoomCatalogLotId);
                if (lot == null)
                {
                    UITHintManager.ShowHintFromTranslation("error create project");
                    break;
                }

                yield return EndDragLotFunctions.handler.CreateTypalRoomFromLot(lot);
                break;
            case 3://backModel
                // Wall building is stopped, and one frame passes before the substrate loader
                // starts.
                PlanManager.StopBuildWalls = true;

                yield return null;
                URGui.handler.StartSubstrateLoader();

                break;
            case 4://global new
                // Waits one frame and clears Busy before the dialog opens. The yield break skips
                // the shared Busy reset at the end.
                yield return null;

                UGlobalParameters.Busy = false;
                UIAPI.ShowProjectCreateDialog();
                yield break;

        }

        UGlobalParameters.Busy = false;
    }

    /// <summary>
    /// hash and openProjectLink are filled by InitArgs from a deep link, or by Start from values
    /// persisted in LocalPrefs.
    /// </summary>
    private string hash = string.Empty;
    private string openProjectLink = string.Empty;

    public string sUID = "0";

    /// <summary>
    /// handler is assigned before InitArgs so the static members work from this point on. InitArgs
    /// must finish before Start reads hash and openProjectLink.
    /// </summary>
    void Awake()
    {
        // The render log goes under the temp folder, in a subfolder per company and product name.
        RenderLogger.LogPath = Path.Combine(Path.GetTempPath(), Application.companyName, LocalPrefs.ProductName, $"render_log.txt");
        handler = this;
        InitArgs();
        WindowApplicationHandler.SetBeginWindow();
        WindowApplicationHandler.RemoveMenu();
        StartCoroutine(EnableAfterFrame());
        GLobalUI.DropCursor();
        DownFloorSnapPointsManager.Init();
    }

    /// <summary>
    /// Waits one frame, then re-enables the component only for the StandaloneClient run type.
    /// Random is seeded with the current second, so the seed is one of 60 values, 0 to 59.
    /// </summary>
    IEnumerator EnableAfterFrame()
    {
        yield return null;
        if (UGlobalParameters.TypeOfRun == TypeWork.StandaloneClient)
            enabled = true;

        UnityEngine.Random.InitState(DateTime.Now.Second);
    }

    /// <summary>
    /// Returns "" both for null input and on success, and returns error text otherwise. It reads
    /// the "unityParams" hashtable, marks the session as opened by hash, and hands the project
    /// fields to ProjectInicializator.InitProjectFrom. It then disables this component and restores
    /// the saved window layout.
    /// </summary>
    string InitByHash(System.Collections.Hashtable initByHashData)
    {
        if (initByHashData == null)
            return "";

        var unityPArams = new InitData((Hashtable)initByHashData.TryGetValue("unityParams", null));
        if (unityPArams == null)
        {
            Debug.Log("Error init: init data is NULL!");
            return "Init data is NULL!";
        }

        UGlobalParameters.projectOpenedByHash = true;
        ProjectInicializator.InitProjectFrom(unityPArams.pathFile, unityPArams.projName, unityPArams.projectId, unityPArams.panoramaFile, unityPArams.showingLotId, unityPArams.substrateFile, unityPArams.widgetURL, unityPArams.substrates);
        enabled = false;

        RevertSavedWindow();
        return "";
    }

    /// <summary>
    /// Null when no instance exists, otherwise the hash taken from the arguments or from prefs.
    /// </summary>
    public static string InitHash => handler == null ? null : handler.hash;

    /// <summary>
    /// Flags are matched with Contains, so a flag is found anywhere inside an argument;
    /// "--disablegc" also matches "-disablegc". Flags that take a value read the next argument and
    /// advance i past it. If such a flag is the last argument, it is ignored.
    /// </summary>
    private void InitArgs()
    {
        List<string> args = new List<string>(Environment.GetCommandLineArgs());
        // Any deep-link argument is logged as just the protocol, so the link's parameters are not
        // written to the log.
        Debug.Log($"ARGS: {string.Join(' ', args.ConvertAll(arg => arg.StartsWith(DeepLink.protocol) ? DeepLink.protocol : arg))}");

        for (int i = 0; i < args.Count; i++)
        {
            // Also stored in prefs, so the test-server choice persists beyond this run.
            if (args[i].Contains("-usetestserver"))
            {
                LocalPrefs.SetInt("useTestServer", 1);
                WWWHelper.useTestServer = true;
            }

            if (args[i].Contains("-usewebauthform"))
            {
                UGlobalParameters.UseWebAuthForm = true;
            }

            if (args[i].Contains("-usenewwebview"))
            {
                BrowserAPI.UseNewWebViewPermanently = true;
            }

            if (args[i].Contains("-useoldwebview"))
            {
                BrowserAPI.UseOldWebViewPermanently = true;
            }

            if (args[i].Contains("-ignorearhisturl"))
            {
                WWWHelper.ignorePelmerelCom = true;
                Debug.Log($"WWWHelper.ignorePelmerelCom = {WWWHelper.ignorePelmerelCom}");
            }

            if (args[i].Contains("-disablegc"))
            {
                ResourceCollector.Enabled = false;
                Debug.Log("Resource collector disabled.");
            }

            if (args[i].Contains("-allowbrowserconsole"))
            {
                BrowserAPI.AllowBrowserConsole = true;
            }

            if (args[i].Contains("-webgaclientid"))
            {
                if (i < args.Count - 1)
                {
                    AnalyticsManager.Web_GA_ClientID = args[i + 1];
                    i++;
                }
            }

            if (args[i].Contains("-installername"))
            {
                if (i < args.Count - 1)
                {
                    AnalyticsManager.TryInitGAFromInstallerName(args[i + 1]);
                    i++;
                }
            }

            // The default is the local host URL. An argument with a colon replaces it with the
            // segment that follows "uselocalhost". For example, "-uselocalhost:myhost" gives
            // "myhost".
            if (args[i].Contains("-uselocalhost"))
            {
                UIAPI.webUIUrl = "http://telromex.local";
                if (args[i].Contains(":"))
                {
                    string[] vars = args[i].Split(':');
                    for (int j = 0; j < vars.Length; j++)
                    {
                        if (vars[j].Contains("uselocalhost"))
                        {
                            if (j < vars.Length - 1)
                                UIAPI.webUIUrl = vars[j + 1];
                        }
                    }
                }

            }

            // Deep links are skipped for the first parse after a logout. The second
            // colon-separated segment decides the route. If it contains "open", the "open?" prefix
            // is removed and the rest is kept as the open-project link and persisted under
            // "projectOpen". Any other value is kept as the project hash and persisted under
            // "projectHash".
            if (args[i].StartsWith(DeepLink.protocol) && !DropArgsByLogout)
            {
                string[] hashVar = args[i].Split(':');

                if (hashVar.Length > 1)
                {
                    if (hashVar[1].Contains("open"))
                    {
                        openProjectLink = hashVar[1].Replace("open?", "");
                        if (!string.IsNullOrEmpty(openProjectLink))
                        {
                            LocalPrefs.SetString("projectOpen", openProjectLink);
                            // The email parameter falls back to the stored login, so with no email
                            // in the link the stored value is simply written back.
                            var newUserLogin = FUtilities.GetValueFromString("email", openProjectLink, '&', '=', LocalPrefs.GetString("userLogin", "user@email.com"));

                            if (!string.IsNullOrEmpty(newUserLogin))
                                LocalPrefs.SetString("userLogin", newUserLogin);
                        }

                    }
                    else
                    {
                        hash = hashVar[1];
                        if (!string.IsNullOrEmpty(hash))
                        {
                            Debug.Log("Set projectHash to player prefs.");
                            LocalPrefs.SetString("projectHash", hash);
                        }
                    }
                }
            }
            else if (args[i].StartsWith("-disablecheckupdate"))
            {
                UpdateManager.DisableCheckUpdate = true;
            }
            else if (args[i].StartsWith("-lang"))
            {
                if (args[i].Contains("="))
                {
                    var dat = args[i].Split('=');
                    if (dat.Length > 1)
                    {
                        LocalPrefs.SetString("language", dat[1]);
                    }
                }
            }
        }

        // Cleared after one pass, so only the parse straight after a logout ignores the launch
        // link.
        DropArgsByLogout = false;
    }

    /// <summary>
    /// Static, so it keeps its value across the scene reload done in ResetAll. It is set during
    /// logout, and the next InitArgs does not reapply the deep link the application was launched
    /// with.
    /// </summary>
    public static bool DropArgsByLogout { get; set; } = false;

    /// <summary>
    /// Filled from social-login deep-link parameters in Start, and cleared by ResetAll.
    /// </summary>
    public static Hashtable SocialObject { get; private set; } = null;

    /// <summary>
    /// Startup sequence: create an empty user, load languages, set the window title, and restore
    /// the hash or link from prefs. It then signs in by hash, deep link or refresh token, waits for
    /// the web interface when it is used, and sends the one-time system info. Last, it either opens
    /// the hash project and stops, or starts the plan recognition watcher.
    /// </summary>
    IEnumerator Start()
    {
        UGlobalParameters.CurrentUser = UserObject.CreateNew();

        // The language lookup is skipped for render builds. The stored language, or the one chosen
        // from the system language, is used otherwise.
        if (UGlobalParameters.TypeOfRun != TypeWork.BuildForRender)
        {
            yield return LanguageManager.GetAvailiableLanguages();
            if (!LocalPrefs.HasKey("language"))
            {
                LocalPrefs.SetString("language", LanguageManager.GetAvailiableApplicationLanguageByCurrentSystemLanguage());
            }

            UGlobalParameters.lang = LocalPrefs.GetString("language", "");
        }

        string addString = "";


        // addString is empty, so the title is the localized product name, the version, and a
        // test-server marker when that flag is on.
        WindowApplicationHandler.SetWindowTitle(CApplication.GetLocalizedProductName(UGlobalParameters.lang) + addString + " v." + Application.version + (WWWHelper.useTestServer ? " TEST SERVER" : ""));

        string cacheVersion = LocalPrefs.GetString("cacheVersion", "");

        Debug.Log("Start web interface. CacheVersion: " + cacheVersion + ", appVer: " + Application.version);
        // When the version changes, only the stored version is updated. No cache is cleared here.
        if (!cacheVersion.Equals((Application.version)))
        {
            Debug.Log("Clear browser cache on change version disabled.");
            LocalPrefs.SetString("cacheVersion", Application.version);
        }

        UnityEngine.Networking.UnityWebRequest.ClearCookieCache();

        ReleaseNoteManager.CheckForNews(true);
        UpdateManager.StartCheckUpdateCycle();

        if (LocalPrefs.HasKey("userLogin"))
        {
            UGlobalParameters.CurrentUser.email = LocalPrefs.GetString("userLogin", "");
        }

        yield return null;

        // A value from the command line wins. Otherwise a hash or link persisted earlier, for
        // example by a previous launch, is used.
        if (string.IsNullOrEmpty(hash) && LocalPrefs.HasKey("projectHash"))
        {
            Debug.Log("Get projectHash from LocalPrefs");
            hash = LocalPrefs.GetString("projectHash", "");
        }

        if (string.IsNullOrEmpty(openProjectLink) && LocalPrefs.HasKey("projectOpen"))
        {
            Debug.Log("Get projectOpen from LocalPrefs");
            openProjectLink = LocalPrefs.GetString("projectOpen", "");
        }


        bool autoLogined = false;
        System.Collections.Hashtable initByHashData = null;
        // Only one route runs. A hash beats an open link, and an open link beats a stored
        // autologin.
        if (!string.IsNullOrEmpty(hash))
        {
            // Stored autologin data is dropped so a hash session does not reuse an old refresh
            // token.
            ClearAutologinPlyerPrefsData();

            string someErrors = null;
            yield return UGlobalParameters.CurrentUser.AuthorizeAndInitializeByHash(hash, (System.Collections.Hashtable res) => { initByHashData = res; }, (string err) => { someErrors = err; });
            // On failure the user is replaced with a fresh object and the stored hash is deleted.
            // hash is set to null, so the hash branch later in Start is skipped.
            if (!string.IsNullOrEmpty(someErrors))
            {
                Debug.LogError("Initialize by hash error: " + someErrors);
                UGlobalParameters.CurrentUser = new UserObject();
                ClearAutologinPlyerPrefsData();
                LocalPrefs.DeleteKey("projectHash");
                hash = null;
            }
        }
        else if (!string.IsNullOrEmpty(openProjectLink))
        {
            // The persisted link is deleted once it is consumed so the next launch does not replay
            // it. The openProjectLink field keeps it for InitOtherProgramComponents.
            LocalPrefs.DeleteKey("projectOpen");
            string token = FUtilities.GetValueFromString("token", openProjectLink, '&', '=');
            string domain = FUtilities.GetValueFromString("domain", openProjectLink, '&', '=', APITelromex.RootDomain);
            string email = FUtilities.GetValueFromString("email", openProjectLink, '&', '=', LocalPrefs.GetString("userLogin", "user@email.com"));
            string code = FUtilities.GetValueFromString("code", openProjectLink, '&', '=', null);
            string authMode = FUtilities.GetValueFromString("mode", openProjectLink, '&', '=', null);
            string method = FUtilities.GetValueFromString("method", openProjectLink, '&', '=', null);
            string data = FUtilities.GetValueFromString("data", openProjectLink, '&', '=', null);

            // Token route. Autologin, domain and email are stored, and any old refresh token is
            // removed before signing in with the token.
            if (!string.IsNullOrEmpty(token))
            {
                LocalPrefs.SetInt("autologin", 1);
                LocalPrefs.SetString("userDomain", domain);
                LocalPrefs.SetString("userLogin", email);

                Debug.Log("Save userDomain: " + domain + " to LocalPrefs from openProjectLink");

                if (LocalPrefs.HasKey("refreshToken"))
                {
                    LocalPrefs.DeleteKey("refreshToken");
                }

                yield return UGlobalParameters.CurrentUser.AuthorizeAndInitializeBySat(token, domain);
            }
            else if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(authMode) && !string.IsNullOrEmpty(method))
            {
                SocialObject = new Hashtable { { "code", code }, { "mode", authMode }, { "method", method } };
                if (!string.IsNullOrEmpty(data))
                    SocialObject.Add("data", data);

                var pairs = FUtilities.GetValuesFromString(openProjectLink, '&', '=');
                if (pairs != null)
                    foreach (var pair in pairs)
                        if (!SocialObject.ContainsKey(pair.Key))
                            SocialObject.Add(pair.Key, pair.Value);

                ClearAutologinPlyerPrefsData();
            }
            else
            {
                // A link with neither a token nor social parameters only clears autologin data and
                // remembers the email.
                ClearAutologinPlyerPrefsData();
                LocalPrefs.SetString("userLogin", email);
            }
        }
        else if (LocalPrefs.HasKey("autologin"))
        {
            yield return UGlobalParameters.CurrentUser.AuthorizeAndInitialize(LocalPrefs.GetString("refreshToken", ""), LocalPrefs.GetString("userDomain", APITelromex.RootDomain));
        }

        // Authorized decides the outcome of whichever route ran. On success, the user parameters
        // load in the background, and an "invalid_grant" error there resets the API object and
        // clears the stored login.
        if (!UGlobalParameters.CurrentUser.Authorized)
            ClearAutologinPlyerPrefsData();
        else
        {
            autoLogined = true;
            CommonHelper.RunCoroutine(UGlobalParameters.CurrentUser.InitParamsFromWeb((err) =>
            {
                if (!string.IsNullOrEmpty(err) && err.Contains("invalid_grant"))
                {
                    UGlobalParameters.CurrentUser.APITelromex.Reset();
                    ClearAutologinPlyerPrefsData();
                }
            }, true));
        }

        // With the web auth form, Start blocks until the HTML interface reports Inited. An init
        // error is only logged.
        if (UGlobalParameters.UseWebAuthForm)
        {
            UIAPI.ShowHTMLInterface(autoLogined);
            while (!UIAPI.Inited)
                yield return null;

            preloaderControl.SetActive(false);

            if (UIAPI.InitError)
            {
                Debug.LogError("Init interface error!");
            }
        }

        UITMain.handler?.Init();

        StoreManager.OnUpdateStore += OnUpdateStore;

        // The system-information analytics event is sent only while the "USI_sended" key is
        // absent. The key is written right after sending.
        if (!LocalPrefs.HasKey("USI_sended"))
        {
            Dictionary<string, object> eventParams = new Dictionary<string, object>();
            eventParams.Add("deviceModel", SystemInfo.deviceModel);
            eventParams.Add("deviceType", SystemInfo.deviceType);
            eventParams.Add("operatingSystem", SystemInfo.operatingSystem);
            eventParams.Add("operatingSystemFamily", SystemInfo.operatingSystemFamily);
            eventParams.Add("processorCount", SystemInfo.processorCount);
            eventParams.Add("processorType", SystemInfo.processorType);
            eventParams.Add("graphicsDeviceName", SystemInfo.graphicsDeviceName);
            eventParams.Add("graphicsMemorySize", SystemInfo.graphicsMemorySize);
            eventParams.Add("graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor);
            eventParams.Add("systemMemorySize", SystemInfo.systemMemorySize);
            Analytics.CustomEvent("userSystemInformation", eventParams);


            LocalPrefs.SetInt("USI_sended", 1);
        }

        Debug.Log(UGlobalParameters.UserSystemInfo);

        if (UGlobalParameters.TypeOfRun != TypeWork.BuildForRender)
        {
            yield return StartCoroutine(LanguageManager.ChangeLanguage(UGlobalParameters.lang));

            // A stored test token is applied once against the root domain and then deleted.
            if (LocalPrefs.HasKey("testToken"))
            {
                string tmpToken = LocalPrefs.GetString("testToken", "");
                if (!string.IsNullOrEmpty(tmpToken))
                {
                    UGlobalParameters.CurrentUser.APITelromex.SetDomain(APITelromex.RootDomain);
                    UGlobalParameters.CurrentUser.APITelromex.Init(tmpToken);
                    LocalPrefs.SetInt("autologin", 1);
                    LocalPrefs.DeleteKey("testToken");
                }
            }

            // Init by hash
            if (!String.IsNullOrEmpty(hash))
            {
                yield return new WaitUntil(() => UGlobalParameters.CurrentUser.CatalogInitialized);

                string res = InitByHash(initByHashData);

                Debug.Log("Delete projectHash from player prefs.");
                LocalPrefs.DeleteKey("projectHash");

                Debug.Log("Wait for web UI inited....");
                while (!UIAPI.Inited)
                    yield return null;

                Debug.Log("Web UI inited....");

                UIAPI.CallUI("TokensUpdate", UGlobalParameters.CurrentUser.TokenObject);

                yield return new WaitForSeconds(1f);
                // Up to three attempts. Each one resends "ScreenEntryClose" once a second and
                // gives up when more than 3 seconds have passed, which is about 3 to 4 seconds per
                // attempt. The loop stops early once screenEntryClosed is true.
                for (int i = 0; i < 3; i++)
                {
                    UIAPI.CallUI(() => UIAPI.screenEntryFinish, "ScreenEntryClose");
                    Debug.Log("Wait for screen entry closed");
                    float time = Time.realtimeSinceStartup;
                    while (!UIAPI.screenEntryClosed)
                    {
                        yield return new WaitForSeconds(1);
                        if (!UIAPI.screenEntryClosed)
                            UIAPI.CallUI("ScreenEntryClose");

                        if (Time.realtimeSinceStartup - time > 3)
                        {
                            Debug.Log("Wait for screen entry time out!");
                            break;
                        }
                    }

                    if (UIAPI.screenEntryClosed)
                        break;
                }

                UIAPI.CallUI("CloseCabinet");
                yield break;
            }
        }

        Debug.LogFormat("Version: {0}", Application.version);

        CommonHelper.RunCoroutine(PlanRecognitionWatcher.StartWatch());
    }

    /// <summary>
    /// Removes only the autologin, domain and refresh-token keys. "userLogin" stays, so the email
    /// is kept for the next sign-in.
    /// </summary>
    private void ClearAutologinPlyerPrefsData()
    {
        if (LocalPrefs.HasKey("autologin"))
            LocalPrefs.DeleteKey("autologin");

        if (LocalPrefs.HasKey("userDomain"))
            LocalPrefs.DeleteKey("userDomain");

        if (LocalPrefs.HasKey("refreshToken"))
            LocalPrefs.DeleteKey("refreshToken");
    }

    void OnUpdateStore(Hashtable data) { }


    /// <summary>
    /// Fetches the current project again to refresh its edit lock. A "Method not allowed" error
    /// marks it view-only. When the project is returned, ViewOnly becomes true for every mode other
    /// than Edit, and listeners of the project change are notified.
    /// </summary>
    public static IEnumerator UpdateProjectLockedInfo()
    {
        if (ProjectsManager.CurrentProject == null)
            yield break;

        UProject proj = null;
        yield return GetProject(ProjectsManager.CurrentProject.ProjectId, (up, err) =>
        {
            proj = up;
            if (err.Equals("Method not allowed"))
                ProjectsManager.CurrentProject.ViewOnly = true;
        });

        if (proj == null)
            yield break;

        ProjectsManager.CurrentProject.ViewOnly = !(proj.mode == UProject.OpenProjectMode.Edit);
        ProjectsManager.CallOnCurrentProjectChange(ProjectsManager.CurrentProject);
    }

    /// <summary>
    /// Does nothing without an instance. The global UI stays disabled while help content and store
    /// goods start loading and the entry screen is closed. The UI is then re-enabled, the window is
    /// restored, and lighting presets are initialised. A link with "project_id" opens that project;
    /// otherwise news are checked.
    /// </summary>
    public static IEnumerator InitOtherProgramComponents()
    {
        if (handler == null)
            yield break;

        float sInitTime = Time.realtimeSinceStartup;

        GLobalUI.enableGlobalUI = false;

        if (!string.IsNullOrEmpty(UGlobalParameters.CurrentUser.email))
        {
            LocalPrefs.SetString("userLogin", UGlobalParameters.CurrentUser.email);
        }

        CommonHelper.RunCoroutine(HelperContent.Init());

        StoreManager.UpdateGoods();

        if (UGlobalParameters.UseWebAuthForm)
        {
            AnalyticsManager.CustomEvent("standalone", "login");
            UIAPI.CallUI(() => UIAPI.screenEntryFinish, "ScreenEntryClose");
            Debug.Log("Wait for screen entry closed");
            float time = Time.realtimeSinceStartup;
            // Checks every 3 seconds. The close request is resent, and the 600-second limit is
            // measured, only on rounds where screenEntryFinish is true.
            while (!UIAPI.screenEntryClosed)
            {
                yield return new WaitForSeconds(3);
                if (UIAPI.screenEntryFinish)
                {
                    if (!UIAPI.screenEntryClosed)
                        UIAPI.CallUI("ScreenEntryClose");

                    if (Time.realtimeSinceStartup - time > 600)
                    {
                        Debug.Log("Wait for screen entry time out!");
                        break;
                    }
                }
            }
        }
        else
            Debug.Log("Start display projects");


        GLobalUI.enableGlobalUI = true;

        GLobalUI.handler.CheckStandalone();

        RevertSavedWindow();

        LightingPresetsManager.Init();

        if (!String.IsNullOrEmpty(handler.openProjectLink) && handler.openProjectLink.Contains("project_id"))
        {
            yield return handler.OpenProjectLink(handler.openProjectLink);
        }
        else
        {
            ReleaseNoteManager.CheckForNews(true);
        }

        StoreManager.Tariff.CheckIfTariffChange();

        Debug.LogFormat("Process init done in {0} sec", Time.realtimeSinceStartup - sInitTime);
        AnalitycsSender.AddAction("user.startsession", AnalitycsSender.SessionUID, true);
    }


    /// <summary>
    /// Splits the link into "&amp;"-separated "key=value" pairs. Pairs without exactly one "=" are
    /// ignored, and a non-numeric team_id leaves teamId at -1. For example,
    /// "project_id=42&amp;team_id=7" switches to team 7 and then opens project "42". An inactive
    /// team shows the license notice and stops. Busy is cleared on both exits.
    /// </summary>
    IEnumerator OpenProjectLink(string pLink)
    {
        string opId = string.Empty;
        int teamId = -1;
        string[] vars = pLink.Split('&');
        foreach (var row in vars)
        {
            string[] keyVal = row.Split('=');
            if (keyVal.Length == 2)
            {
                if (keyVal[0].Equals("project_id"))
                    opId = keyVal[1];
                else if (keyVal[0].Equals("team_id"))
                {
                    int tid = 0;
                    if (int.TryParse(keyVal[1], out tid))
                    {
                        teamId = tid;
                    }
                }
            }
        }

        if (String.IsNullOrEmpty(opId))
            yield break;

        UGlobalParameters.Busy = true;

        if (teamId >= 0)
        {
            yield return ProfileManager.ChangeTeam(teamId);
            if (!UGlobalParameters.CurrentUser.CurrentTeam.IsActive)
            {
                UIAPI.CallUI("shortageTeamLicense");
                UGlobalParameters.Busy = false;
                yield break;
            }
        }

        yield return OpenProject(opId);

        UGlobalParameters.Busy = false;
    }

    public void OnPolicyChange(bool val)
    {
    }

    /// <summary>
    /// Renames the current project, both locally and on the server, through RenameProject.
    /// </summary>
    public void OnProjectNameChange(string _name)
    {
        StartCoroutine(RenameProject(ProjectsManager.CurrentProject, _name));
    }

    public static string WindowRect => WindowApplicationHandler.GetWindowRectString();

    /// <summary>
    /// The maximize flag takes priority over a saved rectangle. When neither exists, the window is
    /// maximized and the flag is stored, so later calls maximize again.
    /// </summary>
    public static void RevertSavedWindow()
    {
        WindowApplicationHandler.ReturnMenu();
        if (LocalPrefs.HasKey("appMaximizeFlag") && LocalPrefs.GetInt("appMaximizeFlag", 0) == 1)
        {
            WindowApplicationHandler.MaximizeWindow();
        }
        else
        {
            if (LocalPrefs.HasKey("windowRect"))
            {
                WindowApplicationHandler.SetWindowRect(LocalPrefs.GetString("windowRect", ""));
            }
            else
            {
                WindowApplicationHandler.MaximizeWindow();
                LocalPrefs.SetInt("appMaximizeFlag", 1);
            }
        }
    }

    /// <summary>
    /// The page size is passed to UserProjects. currentProjectsPage is set back to 0 by ResetAll.
    /// </summary>
    public static int projectsCountOnPage = 20;

    public static int currentProjectsPage = 0;

    /// <summary>
    /// Asks the server for one item more than count; for example, count 30 sends 31. The callback
    /// receives null when the request fails.
    /// </summary>
    public static IEnumerator GetProjects(Action<UserProjects> callback, int _folder, int count = 30, int offset = 0)
    {
        Dictionary<string, System.Object> parameters = new Dictionary<string, object>();
        parameters.Add("folder_id", _folder);
        parameters.Add("count", count + 1);
        parameters.Add("offset", offset);

        yield return WWWHelper.WWWPop("/api/projects/", parameters, (resp) =>
        {
            UserProjects upr = new UserProjects(JSON.JsonDecodeH(resp), projectsCountOnPage);
            callback?.Invoke(upr);
        }, (error) =>
        {
            callback?.Invoke(null);
        }, false, true, false);
    }

    /// <summary>
    /// Invokes the callback once on each path: with the project and "", or with null and a message.
    /// The message is "" when there is no initializer or id, "Request error!" when the response
    /// check fails, and otherwise names the missing success flag, data, project or JSON.
    /// </summary>
    public static IEnumerator GetProject(string pid, Action<UProject, string> callback)
    {
        if (ProjectInicializator.handler == null || string.IsNullOrEmpty(pid))
        {
            callback?.Invoke(null, "");
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("project_id", pid);

        var resq_headers = WWWHelper.GetStandaloneReuesrtHeaders(form.headers);
        WWWHelper.AddCommonPartToRequest(form, null);

        var www_uploadPlan = WWWHelper.GetUWR(WWWHelper.ServerApi + "/api/project", form, resq_headers);
        yield return www_uploadPlan.SendWebRequest();

        // A non-empty result from AnalizeResponse counts as a failed request. The underlying
        // request error is logged.
        string _error = CommonAPI.AnalizeResponse(www_uploadPlan);

        if (!string.IsNullOrEmpty(_error))
        {
            Debug.LogError(www_uploadPlan.error);
            callback?.Invoke(null, "Request error!");
            yield break;
        }

        Hashtable parsedResponce;

        parsedResponce = JSON.JsonDecodeH(www_uploadPlan.downloadHandler.text);

        if (parsedResponce != null)
        {
            if (parsedResponce.TryGetBool("success", false))
            {
                Hashtable data = parsedResponce.TryGetHash("data");
                if (data != null)
                {
                    Hashtable projJSON = data.TryGetHash("project");

                    if (projJSON != null)
                    {
                        callback?.Invoke(new UProject(projJSON), "");
                        yield break;
                    }
                    else
                        _error = "Response hasn't project.";
                }
                else
                    _error = "Response hasn't data.";
            }
            else
                _error = parsedResponce.TryGetString("errorText", "Response success false.");
        }
        else
            _error = "Response is not JSON.";

        callback?.Invoke(null, _error);
    }

    public void UpdateProjectName(string _id, string _name)
    {
    }

    private UFolder GetParentFolder(UFolder _f)
    {
        return null;
    }

    /// <summary>
    /// Depth-first search that returns the folder whose id matches, or null. Each folder's children
    /// are searched before its next sibling. For example, in [A(1, children [B(2)]), C(3)],
    /// searching for 2 returns B before C is looked at.
    /// </summary>
    private UFolder FindParentById(UFolder[] _folders, int _id)
    {
        UFolder t = null;


        for (int i = 0; i < _folders.Length; i++)
        {

            if (_folders[i].id == _id)
            {
                return _folders[i];
            }
            else
            {
                if (_folders[i].children != null)
                {
                    t = FindParentById(_folders[i].children, _id);
                    if (t != null)
                        return t;
                }
            }
        }

        return t;
    }


    /// <summary>
    /// Returns at once when the project is already open. Otherwise it waits for MaterialsVersion,
    /// refuses when the user's team is inactive, and sets Busy. It leaves the active editor, closes
    /// open windows, and clears selection, undo history and widgets. It then swaps in a background
    /// project or loads one from the server, and finally resets the cameras.
    /// </summary>
    public static IEnumerator OpenProject(string projectId, System.Action<UProject> callback = null, System.Action errorCallback = null)
    {
        if (UGlobalParameters.ProjectId == projectId)
            yield break;

        while (!MaterialsVersion.Inited)
            yield return null;

        if (UGlobalParameters.CurrentUser.InTeam && !UGlobalParameters.CurrentUser.CurrentTeam.IsActive)
        {
            UIAPI.CallUI("shortageTeamLicense");
            yield break;
        }

        UGlobalParameters.Busy = true;

        // Only the first active mode in this chain is exited: shapes, then the WE editor, then
        // wall plans, then the importer. A frame passes after each exit.
        if (ShapesUI.isActive && ShapesUI.handler != null)
        {
            ShapesUI.handler.ExitFromEditor();
            yield return null;
        }
        else if (WECommonGUI.isActive && WECommonGUI.handler != null)
        {
            WECommonGUI.handler.ExitFromEditor();
            yield return null;
        }
        else if (WallsPlanUI.isActive && WallsPlanUI.handler != null)
        {
            WallsPlanUI.handler.ExitFromMode();
            yield return null;
        }
        else if (UITObjImporter.IsActive)
        {
            UITMain.HideImportModelUI();
            yield return null;
        }

        if (ActiveWindowController.currentActiveWindow != null)
            ActiveWindowController.currentActiveWindow.CloseThisWindow();

        if (PaintsListUI.IsActive)
        {
            PaintsListUI.CloseStatic();
            yield return null;
        }

        if (HiddenControlPanel.handler != null)
            HiddenControlPanel.handler.HideURList();

        MultiselectManager.Unselect();
        // Undo history is cleared so no steps from the previous project remain.
        UndoRedo.Clear();
        WidgetGUICOntroller.Close();

        // A project already held in the background is pre-initialised first. The current project
        // is then moved to the background before the requested one is brought back and set as
        // current.
        var backgorundProj = ProjectsManager.GetFromBackgound(projectId);
        if (backgorundProj != null)
        {
            yield return ProjectInicializator.PreInitProject(backgorundProj, backgorundProj.ProjectId, backgorundProj.ProjectName);

            yield return ProjectsManager.MoveToBackground(ProjectsManager.CurrentProject);
            ProjectsManager.ReturnFromBackground(backgorundProj);
            ProjectInicializator.AfterInitProjectAndSetupAsCurrent(backgorundProj);
        }
        else
        {
            UProject up = null;
            yield return UGlobalParameters.CurrentUser.APITelromex.GetProjectById(projectId, res => up = res, err => { });
            // The id is compared as text. For example, a request for "042" returns a project whose
            // id is 42, and "42" does not equal "042", so the error callback runs and Busy is
            // cleared.
            if (up == null || up.id.ToString() != projectId)
            {
                errorCallback?.Invoke();
                UGlobalParameters.Busy = false;
                yield break;
            }

            // The project opens read-only for every mode other than Edit.
            yield return ProjectInicializator.InitProject(up.pathFile, up.name, up.id.ToString(), up.panoramaFile, "", up.substrateFile, up.widgetURL, up.substrates, up.lastModified, up.pathFileFallback, up.mode != UProject.OpenProjectMode.Edit, true);
            callback?.Invoke(up);
        }

        // A view-only flat forces the select-and-move mouse mode.
        if (ProjectsManager.CurrentFlat.ViewOnly)
            MouseModeManager.SetupMode(MouseMode.SelectAndMove);

        CamerasManager.ExitFromCam();
        CamerasManager.ResetCommonValues();

        if (URGui.handler != null)
        {
            URGui.handler.ResetSavedCameraPosition();
            URGui.handler.RestoringSavedConstructModeLock();
        }

        UGlobalParameters.Busy = false;
    }

    public void LoadProject(string pid)
    {
        throw new NotSupportedException("Is Old method.");
    }

    /// <summary>
    /// Reads the query of an absolute URL; new Uri throws for text it cannot parse. A later match
    /// overwrites an earlier one, and only the text between the first and second "=" is kept. For
    /// example, "?a=1&amp;b=2&amp;a=3" with "a" gives "3". A missing parameter gives null.
    /// </summary>
    private string GetParametrFromURLString(string url, string param)
    {
        string value = null;
        string[] vars = new Uri(url).Query.TrimStart('?').Split('&');
        for (int i = 0; i < vars.Length; i++)
        {
            if (vars[i].StartsWith(string.Format("{0}=", param)))
            {
                value = vars[i].Split('=')[1];
            }
        }

        return value;
    }

    /// <summary>
    /// Opens the server's sign-up page in the system browser by appending the "#signup" fragment.
    /// </summary>
    public void GoToSignup()
    {
        Application.OpenURL(String.Format("https://{0}#signup", WWWHelper.urlServer));
    }

    public void GoToRestorePass()
    {
        Application.OpenURL(String.Format("https://{0}#restore", WWWHelper.urlServer));
    }

    /// <summary>
    /// Records the session end only for an initialised user. The actual logout then runs as a
    /// coroutine on this instance.
    /// </summary>
    public void Logout()
    {
        if (UGlobalParameters.CurrentUser.Initialized)
            AnalitycsSender.AddAction("user.endsession", AnalitycsSender.EndsessionID, true);

        StartCoroutine(LogoutIE());
    }

    /// <summary>
    /// Without an instance, the server logout starts in the background and is not awaited; the
    /// prefs reset and scene reload happen right away. With an instance, the full LogoutIE sequence
    /// runs.
    /// </summary>
    public static void LogoutNow()
    {
        if (handler == null)
        {
            if (UGlobalParameters.CurrentUser.Initialized)
            {
                AnalitycsSender.AddAction("user.endsession", AnalitycsSender.EndsessionID, true);
                CommonHelper.RunCoroutine(UGlobalParameters.CurrentUser.Logout(null, null));
            }

            ResetAll();
        }
        else
        {
            handler.Logout();
        }
    }

    bool logoutInProcess = false;
    /// <summary>
    /// Sends pending statistics and switches a team user back to team 0. It then saves settings on
    /// the server, saves and closes all unsaved projects, and logs out on the server before
    /// ResetAll.
    /// </summary>
    IEnumerator LogoutIE()
    {
        if (logoutInProcess)
            yield break;

        AnalyticsManager.CustomEvent("standalone", "logout");

        yield return null;

        yield return AnalitycsSender.SendStatNow();

        logoutInProcess = true;
        UGlobalParameters.Busy = true;

        if (UGlobalParameters.CurrentUser.InTeam)
            yield return UGlobalParameters.CurrentUser.ChangeCurrentTeam(0);

        yield return ProfileManager.SaveSettingsOnServer();

        // Set before ResetAll reloads the scene, so the next argument parse ignores the deep link
        // the application was launched with.
        DropArgsByLogout = true;


        yield return ProjectsManager.SaveAndCloseAllUnsavedOpenedProjects();

        if (UGlobalParameters.CurrentUser.Initialized)
            yield return UGlobalParameters.CurrentUser.Logout(null, null);

        ResetAll();
        UGlobalParameters.Busy = false;
        logoutInProcess = false;
    }

    /// <summary>
    /// Deletes the stored login keys and saves prefs before LocalPrefs.Reset is called. It then
    /// clears the social-login data and the page index, resets the managers, loads scene 0, and
    /// returns the window to its starting state.
    /// </summary>
    private static void ResetAll()
    {
        if (LocalPrefs.HasKey("autologin"))
            LocalPrefs.DeleteKey("autologin");

        if (LocalPrefs.HasKey("userDomain"))
            LocalPrefs.DeleteKey("userDomain");

        if (LocalPrefs.HasKey("refreshToken"))
            LocalPrefs.DeleteKey("refreshToken");

        LocalPrefs.Save();

        LocalPrefs.Reset();
        SocialObject = null;
        currentProjectsPage = 0;
        ResetAllManagers();

        SceneManager.LoadScene(0);

        WindowApplicationHandler.SetBeginWindow();
        WindowApplicationHandler.RemoveMenu();
    }

    /// <summary>
    /// Unity calls this before the first scene loads. The same manager reset therefore runs at
    /// launch and again on each logout through ResetAll.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void ResetAllManagers()
    {
        UGlobalParameters.Reset();
        URGui.Reset();
        ProjectsManager.Reset();
        FloorsManager.Reset();
        LanguageManager.Reset();
        StoreManager.Reset();

        EndDragLotManager.Reset();
        EnvLoader.Reset();

        HiddenControlPanel.Reset();
        ProfileManager.Reset();
        NotificationManager.Reset();

        WECommonGUI.Reset();

        ErrorManager.Reset();
        UpdateManager.Reset();
        ResizeOption.Reset();
        LockedElementManager.Reset();
        RenderSettingsGUI.Reset();
        StatusManager.Reset();
        BindingDataStatic.Reset();

        UITTranslationsManager.Reset();
        WallsPlansManager.Reset();
        UITObjectsList.Reset();
        SnapsManager.Reset();
    }

    public void ApplicationExit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Waits until the id-based overload signals completion through the RunCoroutine callback.
    /// </summary>
    public static IEnumerator RenameProject(Project project, string _name)
    {
        bool end = false;
        CommonHelper.RunCoroutine(RenameProject(project, _name, project.ProjectId), () => end = true);
        while (!end)
            yield return null;
    }
    /// <summary>
    /// The project name is changed locally before the request is sent. The server response is not
    /// inspected, and the coroutine ends once the request completes.
    /// </summary>
    public static IEnumerator RenameProject(Project project, string _name, string _id)
    {
        Dictionary<string, System.Object> parameters = new Dictionary<string, object>();
        parameters.Add("id", _id);
        parameters.Add("name", _name);

        bool end = false;
        project.ProjectName = _name;
        CommonHelper.RunCoroutine(WWWHelper.WWWPop("/projects/edit/", parameters, (resp) =>
        {
        }, (error) =>
        {
        }, false, true, false), () => end = true);

        while (!end)
            yield return null;
    }



    /// <summary>
    /// The loading ring is shown and the global UI is disabled only until the rename request
    /// completes. The folder id is sent as text.
    /// </summary>
    public static IEnumerator RenameFolder(string _name, int _id)
    {
        Dictionary<string, System.Object> parameters = new Dictionary<string, object>();
        parameters.Add("folder_id", _id.ToString());
        parameters.Add("name", _name);

        UGlobalParameters.EnableAnimationRing = true;
        GLobalUI.enableGlobalUI = false;
        bool end = false;
        CommonHelper.RunCoroutine(WWWHelper.WWWPop("/api/renameFolder/", parameters, (resp) =>
        {
        }, (error) =>
        {

        }, false, true, false), () => end = true);

        while (!end)
            yield return null;

        UGlobalParameters.EnableAnimationRing = false;
        GLobalUI.enableGlobalUI = true;
    }
}
