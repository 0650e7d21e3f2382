/*
 * Bootstraps the application and opens projects. Start logs build details and, in render builds,
 * requests init data from the server with a signed timestamp, falling back to built-in defaults
 * when the request or parse fails. Both that path and InitParamsFromWeb end in InitParamsIE, which
 * copies an InitData into global settings, then loads language, user settings, store goods and
 * color tables, and starts loading the skybox environment in the background. InitProject resets
 * scene state through PreInitProject, fetches substrates when none are given, sends the current
 * project to the background, initializes a new Project and makes it current. InitData turns the
 * server's decoded hashtable into typed fields, and its constructor also changes global language
 * and room-type state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using static SpaceLimiter;
using static UGlobalParameters;
using static ProjectsManager;

public class ProjectInicializator : MonoBehaviour
{
    public List<string> validDomens;
    public string       currDomen;

    public List<LotsCategory> DI_lotsCategorys = new List<LotsCategory>();

    /// <summary>
    /// Static instance, assigned in Awake; the last Awake to run wins.
    /// </summary>
    public static ProjectInicializator handler;

    /// <summary>
    /// Logged in Start next to the product name and application version.
    /// </summary>
    private const int CODE_VERSION = 7;

#region ÍÀÑÒÐÎÉÊÈ

    /// <summary>
    /// Reset to zero before the render-mode startup coroutine begins.
    /// </summary>
    private       int reinitCount;

    public enum LotConvertMode
    {
        fileRender,
        fileWeb,
        fileWebgl,
        fileIos,
        fileAndroid,
        fileSource
    };

    /// <summary>
    /// Overwritten in InitParamsIE from InitData.ATtype, so this initializer only holds until init
    /// data arrives.
    /// </summary>
    public static AppType applicationType = AppType.telromex;

#endregion

    /// <summary>
    /// Set back to zero partway through InitParamsIE.
    /// </summary>
    public static float         initProgress                            =  0f;
    public static bool          useCatalogUserTextures                  = false;
    public static LotConvertMode lotConvertMode                         = LotConvertMode.fileRender;

    public        Color         colorFrom;
    /// <summary>
    /// Used as the main camera's background color during InitParamsIE.
    /// </summary>
    public        Color         colorTo;

    /// <summary>
    /// Depth-first search of a category tree. The node itself is checked first, then each child
    /// subtree in order, and the first match is returned. For a root "a" with children "b" and "c",
    /// looking up "c" checks a, then b's whole subtree, then c. Returns null when no node in the
    /// tree has the id.
    /// </summary>
    private static category FindOldCategoryById(string catId, category c)
    {
        if (c.id == catId)
        {
            return c;
        }

        foreach (category subC in c.categories)
        {
            category subCategory = FindOldCategoryById(catId, subC);
            if (subCategory != null)
            {
                return subCategory;
            }
        }

        return null;
    }

    private void Awake()
    {
        handler = this;

        // Fixes the thread culture to en-US so that float parsing and formatting use '.' as the
        // decimal separator. The SpaceLimitArea setting parsed in InitParamsIE depends on this.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", false);

        var urlStart = Application.absoluteURL.IndexOf('/', Application.absoluteURL.IndexOf('/', Application.absoluteURL.IndexOf('/', 0) + 1) + 1);
        // The domain is stored only when running as a web player; elsewhere currDomen keeps its
        // serialized value.
        if (CApplication.IsWebPlayer)
        {
            currDomen = Application.absoluteURL.Substring(0, urlStart);
        }
    }

    /// <summary>
    /// Writes the current ambient light, sky color and intensity from RenderSettings to the log as
    /// one multi-line message.
    /// </summary>
    public static void PrintEnvValues()
    {
        var sb = new StringBuilder();
        sb.AppendLine("Environment variable values:");
        sb.AppendLine(string.Format("Light: {0}",       RenderSettings.ambientLight));
        sb.AppendLine(string.Format("Sky color: {0}",       RenderSettings.ambientSkyColor));
        sb.AppendLine(string.Format("Intensity: {0}",       RenderSettings.ambientIntensity));
        Debug.Log(sb.ToString());
    }

    private void Start()
    {
        Debug.LogFormat("{0} v{1}, code: {2}", Application.productName, Application.version, CODE_VERSION);
        // Formats the start time with the es-ES culture, giving day-before-month order no matter
        // which culture Awake set.
        Debug.LogFormat("Start time {0}", DateTime.Now.ToString("G", CultureInfo.CreateSpecificCulture("es-ES")));

        Debug.Log("Fingerprint: " + WWWHelper.Fingerprint);

        // Renames this object to "uroot".
        gameObject.name = "uroot";

        // Only render builds start init on their own here; other run types reach InitParamsIE
        // through InitParamsFromWeb.
        if (TypeOfRun == TypeWork.BuildForRender)
        {
            reinitCount = 0;
            StartCoroutine(PrepareToRunStandalonInRenderMode());
        }
    }

    /// <summary>
    /// Render-mode startup. It posts a signed request for init data, builds InitData from the reply
    /// or from defaults, initializes the user's catalog, waits for materials, and then runs
    /// InitParamsIE.
    /// </summary>
    private IEnumerator PrepareToRunStandalonInRenderMode()
    {
        var url = WWWHelper.ServerApi + "/api/initdata";

        WWWForm form = new WWWForm();

        var timestamp = PostUtility.TimeStamp;

        // The signature is the MD5 of the timestamp joined with WWWHelper.SUM. The timestamp
        // itself is sent in "ts" so that the two arrive together.
        form.AddField("sign", CEncrypt.Md5Sum(timestamp + WWWHelper.SUM));
        form.AddField("ts", timestamp);
        var headers = WWWHelper.GetStandaloneReuesrtHeaders(form.headers);

        byte[] _ = form.data;
        Debug.Log("URL " + url);

        UnityWebRequest www = WWWHelper.GetUWR(url, form, headers, false);
        yield return www.SendWebRequest();

        Debug.Log("INIT DATA: " + www.downloadHandler.text);

        // Any request error or undecodable body leaves iData null, and the defaults below are used
        // instead.
        var initHash = WWWHelper.IsUWRError(www) ? null : JSON.JsonDecodeH(www.downloadHandler.text);
        var iData = initHash != null ? new InitData(initHash) : null;
        if (iData == null)
        {
            // Fallback init data: the current unityXML URL, Russian language, and i18n XML URLs
            // built from ServerApi and the "ru" code.
            iData = new InitData
            {
                unityXML      = UGlobalParameters.handler.unityXMLUrl,
                lang          = "ru",
                i18nUnity     = WWWHelper.ServerApi + "upload/i18n/unity3d_"  + "ru" + ".xml",
                i18nCatalog   = WWWHelper.ServerApi + "upload/i18n/catalog_" + "ru" + ".xml"
            };
        }

        // Catalog access keys may be null here when the fallback InitData was built, because the
        // default constructor leaves them unset.
        yield return UGlobalParameters.CurrentUser.InitCatalogFrom(iData.catalogAccessKeys, false);

        // Blocks until MaterialsVersion reports it is initialized, polling each frame.
        yield return new WaitUntil(() => MaterialsVersion.Inited);

        // Passes "0" as the user id, so iData.userId stays "0" when the server did not send one.
        yield return InitParamsIE(iData, true, "0");
    }

    private void InitWebProgress(float p)
    {
    }

    /// <summary>
    /// Applies init data to global state in a fixed order. Plain flags and config values come
    /// first, then the XML URL, store manager and language load. It then awaits user settings and
    /// goods, waits for the language, applies saved limits and file format, and finally builds the
    /// color tables. The environment and notifications are started without being awaited.
    /// </summary>
    public IEnumerator InitParamsIE(InitData iData, bool initProjectFrom, string userId)
    {
        ErrorManager.outInfo     = iData.ToString();
        Debug.Log(ErrorManager.outInfo);
        InitWebProgress(0);
        // These targets are statics brought in by the using-static directives; each new call
        // overwrites them.
        app_type                 = iData.type;
        // Server integer flags count as true only when equal to exactly 1.
        god                      = iData.godMode == 1;
        sourceString             = iData.source;
        allowLotCreate           = iData.allowLotCreate == 1;
        Surveyed                 = iData.surveyed;

        estimateURL              = iData.estimateURL;

        DevDebug.Log("CLIENT CONFIG:\n" + iData.cfg);

        // The cfg string is decoded as JSON into the client config, and its project file format
        // becomes the default save format. A user setting read later can replace that format.
        var clientConfig = new ClientConfig(JSON.JsonDecodeH(iData.cfg));
        if (clientConfig != null)
        {
            UGlobalParameters.clientConfig       = clientConfig;
            ProjectSaverStatic.FileFormat        = clientConfig.projectFileFormat;

            if (UGlobalParameters.clientConfig.showPROThings && iData.type != APITelromex.RootDomain)
            {
                // Grants extra pro time ten million timestamp units past the current integer
                // timestamp. This happens only when the config shows pro features and the type
                // differs from the root domain constant.
                UGlobalParameters.additionalProTime   = PostUtility.TimeStampInteger + 10000000L;
            }
        }
        else
        {
            UnityEngine.Debug.Log("WRONG LOAD CONFIG");
        }

        // OR-ed with the server flag, so allowWidgetUI can turn the panel on but never off. The
        // "ewp" token below can also turn it on.
        UGlobalParameters.clientConfig.showWidgetPanel = UGlobalParameters.clientConfig.showWidgetPanel || iData.allowWidgetUI == 1;
        HiddenControlPanel.InitParams();

        // Tokens are found by substring search anywhere in the config string. Each one only ever
        // sets its flag to true, so a later call with fewer tokens does not clear flags that an
        // earlier call set.
        if (iData.config.Contains("stw"))  DisableEditWalls                   = true;
        if (iData.config.Contains("dlct")) DisableLoadCustomTextures          = true;
        if (iData.config.Contains("dlm"))  DisableBeginnerTutorial            = true;
        if (iData.config.Contains("lcc"))  DisableCustomizationFurniture      = true;
        if (iData.config.Contains("dff"))  DisableFabricatorFilter            = true;
        if (iData.config.Contains("defu")) DisableEditInFlatFurniture         = true;
        if (iData.config.Contains("dcf"))  DisableCustomizationFloors         = true;
        if (iData.config.Contains("dcc"))  DisableCustomizationCeils          = true;
        if (iData.config.Contains("dcwd")) DisableCustomizationWinDoors       = true;
        if (iData.config.Contains("dsd"))  DisableSelectDoors                 = true;
        if (iData.config.Contains("dmd"))  DisableMoveDoors                   = true;
        if (iData.config.Contains("mimp")) MasterInMasterProject              = true;
        if (iData.config.Contains("ewp"))  UGlobalParameters.clientConfig.showWidgetPanel = true;
        if (iData.config.Contains("dtr"))  DisableTypeRoomSelector            = true;

        initProgress                      = 0;

        // The server's "0" default is replaced by the caller's id. A non-zero id from the server
        // wins over the argument.
        if (iData.userId == "0")
        {
            iData.userId = userId;
        }

        applicationType = iData.ATtype;

        // Outside the editor, a non-empty server URL replaces the configured unityXML URL.
        if (!string.IsNullOrEmpty(iData.unityXML) && !Application.isEditor)
        {
            UGlobalParameters.handler.unityXMLUrl = iData.unityXML;
        }

        // Standalone and render builds take the server value unconditionally, even when it is
        // empty and even in the editor.
        if (TypeOfRun == TypeWork.StandaloneClient || TypeOfRun == TypeWork.BuildForRender)
        {
            UGlobalParameters.handler.unityXMLUrl = iData.unityXML;
        }

        // Makes sure a StoreManager exists before UpdateGoods is called further down.
        if (StoreManager.handler == null)
        {
            var storeManagerObj = new GameObject("StoreManager");
            storeManagerObj.AddComponent<StoreManager>();
        }

        UGlobalParameters.lang = iData.lang;
        if (!string.IsNullOrEmpty(iData.i18nUnity))
        {
            // The language file is loaded in a separate coroutine. Completion is awaited later
            // through the LanguageManager.initilized loop, so user settings and goods load in the
            // meantime.
            if (!LanguageManager.initilized)
            {
                StartCoroutine(LanguageManager.LoadLanguageUnity(iData.i18nUnity));
            }
        }
        else
        {
            Debug.LogErrorFormat("Can't get player languge  {0}", iData.i18nUnity);
        }

        InitWebProgress(0.4f);

        CCamera.main.backgroundColor = colorTo;

        yield return ProfileManager.InitUserSettingsIE();

        // UpdateGoods reports completion through a callback. The flag is polled once per frame
        // until it runs, and the disk-usage refresh started inside it is not awaited.
        bool endUpdateGoods = false;
        StoreManager.UpdateGoods(() =>
        {
            StartCoroutine(ProfileManager.DiskUsage.UpdateDiskInfo());
            endUpdateGoods = true;
        });

        while (!endUpdateGoods)
        {
            yield return null;
        }

        while (!LanguageManager.initilized)
        {
            yield return null;
        }

        // Применяем лимиты.
        if (ProfileManager.HasSettings("SpaceLimitArea"))
        {
            // LimitArea is written directly by TryParse. EnableLimit is set only when the stored
            // text parses, for example "12.5" under the en-US culture set in Awake.
            if (float.TryParse(ProfileManager.GetSetting("SpaceLimitArea", ""), out LimitArea))
            {
                EnableLimit = true;
            }
        }

        if (ProfileManager.HasSettings("projectFileFormat"))
        {
            // Starts from the current format, so an unparsable setting leaves the server default
            // in place.
            var savedFormat = ProjectSaverStatic.FileFormat;
            try
            {
                // Enum.Parse throws on a name that is not in ProjectFileFormat, which sends
                // control to the catch. It also accepts numeric strings such as "1".
                savedFormat = (ProjectFileFormat)Enum.Parse(typeof(ProjectFileFormat), ProfileManager.GetSetting("projectFileFormat", ""));
            }
            catch (Exception ex)
            {
                savedFormat = ProjectSaverStatic.FileFormat;
                Debug.LogWarningFormat("Then try parse projectFileFormat from user settings error: {0}", ex.Message);
                Debug.LogFormat("Setup format to {0}", savedFormat.ToString());
            }

            ProjectSaverStatic.FileFormat = savedFormat;
        }

        // The temperature-to-color table is awaited before the color tables manager is
        // initialized.
        yield return ColorHelper.InitTemperatureToColorTable();

        ColorTablesManager.Init();

        // Started without waiting. The skybox coroutine itself waits until the current project's
        // scene is loaded.
        StartCoroutine(InitEnvironment(UGlobalParameters.handler.unityXMLUrl));

        // Drops the filters XML from this InitData once the rest of init has run.
        iData.filtersXML = null;


        NotificationManager.Start();
    }

    /// <summary>
    /// Fire-and-forget wrapper around InitProject. It passes a last-modified time of 0, no fallback
    /// path, view-only off and the temporary check on. Release notes are checked once the coroutine
    /// finishes.
    /// </summary>
    public static void InitProjectFrom(
        string pathFile,
        string projName,
        string projectId,
        string panoramaFile,
        string showingLotId,
        string substrateFile,
        string widgetURL,
        Hashtable substrates,
        long projLastModified = 0)
    {
        CommonHelper.RunCoroutine(InitProject(
            pathFile,
            projName,
            projectId,
            panoramaFile,
            showingLotId,
            substrateFile,
            widgetURL,
            substrates,
            0,
            null,
            false,
            true),
            ()=>
        {
            ReleaseNoteManager.CheckForNews(true);
        }
            );
    }

    /// <summary>
    /// Requests the environment description. Only a non-error response that decodes, has success
    /// true and carries a "data" hash reaches BuildEnvironment. Every other case logs a warning and
    /// leaves environmentLoaded untouched.
    /// </summary>
    private IEnumerator InitEnvironment(string unityXMLUrl)
    {
        var uwr = WWWHelper.GetUWR(WWWHelper.ServerApi + "/environments/", null, null, false);

        yield return uwr.SendWebRequest();

        if (WWWHelper.IsUWRError(uwr))
        {
            Debug.LogWarning("Environment init error!");
            yield break;
        }

        var responce = JSON.JsonDecodeH(uwr.downloadHandler.text);
        if (responce != null)
        {
            if (CUtility.TryGetBool(responce, "success", false))
            {
                var data = CUtility.TryGetHash(responce, "data");
                if (data != null)
                {
                    BuildEnvironment(data);
                }
                else
                {
                    Debug.LogWarningFormat("Error deserialize environment data from: {0}, data is NULL!", uwr.downloadHandler.text);
                }
            }
            else
            {
                Debug.LogWarningFormat("Error deserialize environment data from: {0}, success false!", uwr.downloadHandler.text);
            }
        }
        else
        {
            Debug.LogWarningFormat("Error deserialize environment data from: {0}, responce is NULL", uwr.downloadHandler.text);
        }
    }

    /// <summary>
    /// Resets per-project global state before a new project loads. If the editor is in 3D it first
    /// returns to 2D, then clears the last-modified time and expiry timer, binds ReadCreateManager
    /// to the new project, disables substrates and notifies the UI layer.
    /// </summary>
    public static IEnumerator PreInitProject(Project project, string projectId, string projName)
    {
        if (URGui.in3D)
        {
            yield return URGui.handler.GoTo2D();
        }

        lastModified = 0;
        TimeExpiredCalculator.Reset();

        ReadCreateManager.Init(project);

        SubstrateControl.Disable();

        // The environment loader is kept in the editor and in render builds and reset everywhere
        // else.
        if (!Application.isEditor && TypeOfRun != TypeWork.BuildForRender)
        {
            EnvLoader.Reset();
        }
        UIAPI.ProjectWasOpened(projectId, projName, currentProjectFolderId.ToString());
    }

    /// <summary>
    /// Начинает работу с новым проектом. Создаёт и инициализирует новый проект. Переключается на него и делает текущим в менеджере проектов.
    /// </summary>
    public static IEnumerator InitProject(
        string pathFile,
        string projName,
        string projectId,
        string panoramaFile,
        string showingLotId,
        string substrateFile,
        string widgetURL,
        Hashtable substrates,
        long projLastModified,
        string pathFileFallback = null,
        bool viewOnly = false,
        bool checkTemporary = true)
    {
        Debug.LogFormat("Start open project {0}, name {1}, from {2}", projectId, projName, pathFile);
        // The Project is created before PreInitProject, because ReadCreateManager is initialized
        // with it there.
        var newProject = new Project();

        yield return PreInitProject(newProject, projectId, projName);

        if (substrates == null)
        {
            // Fetched only when the caller gave none. After a failed fetch the substrates passed
            // to Initialize stay null.
            yield return TryGetSubstrates(projectId, delegate (Hashtable res)
            {
                substrates = res;
            });
        }

        DevDebug.Log("!!!!!!!!!!!!!!!!!!!!!!!!! Here you can hide the current project for a while. When there will be a separate saving.");
        // The currently open project is moved to the background before the new one is initialized,
        // and both objects exist during initialization.
        yield return MoveToBackground(ProjectsManager.CurrentProject);

        // The progress bar is sized from the step count for one 2D flat build. It is stopped after
        // Initialize, before AfterInitProjectAndSetupAsCurrent hides the bar.
        ProgressBarController pbc = new ProgressBarController(Flat2DBuilder.Build2DFlatProgressStepsCount(1));
        yield return newProject.Initialize(
            pathFile,
            projName,
            projectId,
            panoramaFile,
            showingLotId,
            substrateFile,
            widgetURL,
            substrates,
            projLastModified,
            pathFileFallback,
            viewOnly,
            null,
            pbc,
            checkTemporary,
            UGlobalParameters.CurrentUser);

        pbc.Stop();

        AfterInitProjectAndSetupAsCurrent(newProject);
    }

    /// <summary>
    /// Makes the project current and then applies its view state: grid visibility, hidden progress
    /// bar, centered camera and the animation ring turned off. It also requests a status update for
    /// the project id and logs the ambient settings.
    /// </summary>
    public static void AfterInitProjectAndSetupAsCurrent(Project project)
    {
        ProjectsManager.SetupCurrentProject(project);

        GraphicSetting.ShowGrid(project.Flat.showGrid);

        ProgressBarManager.HideProgressBar();
        FUtilities.CenterCamera();
        EnableAnimationRing = false;

        StatusManager.UpdateNow("project", new List<string> { project.ProjectId });

        PrintEnvValues();
    }

    /// <summary>
    /// Fetches a project's substrates. The result stays null unless the response decodes, reports
    /// success and holds data.substrates. A 404 error fails silently while other failures show a
    /// translated hint, and the callback is invoked in every case, even with null.
    /// </summary>
    private static IEnumerator TryGetSubstrates(string projectId, Action<Hashtable> callback)
    {
        Hashtable res = null;

        yield return WWWHelper.WWWPop("/projects/substrates/?id=" + projectId, (resp) =>
        {
            Hashtable response = JSON.JsonDecodeH(resp);
            if (response != null)
            {
                if (CUtility.TryGetBool(response, "success", false))
                {
                    var data = CUtility.TryGetHash(response, "data");
                    if (data != null)
                    {
                        res = CUtility.TryGetHash(data, "substrates");
                    }
                }
                else
                {
                    UITHintManager.ShowHintFromTranslation("error then get substrates");
                }
            }
            else
            {
                UITHintManager.ShowHintFromTranslation("error then get substrates");
            }
        },

        (err) =>
        {
            if (!err.Contains("[404]"))
            {
                UITHintManager.ShowHintFromTranslation("error then get substrates");
            }
        }, false);

        callback?.Invoke(res);
    }



    #region LOTS

    /// <summary>
    /// Web-side entry point. A request error calls errorCallback and leaves the response empty, so
    /// InitParamsIE is skipped entirely. StatusManager is started with the status key only after
    /// InitParamsIE has completed.
    /// </summary>
    public IEnumerator InitParamsFromWeb(string userId, Action<string> errorCallback)
    {
        string initResp = "";
        yield return WWWHelper.WWWPop("/users/initdata", (resp) => { initResp = resp; }, (error) =>
        {
            Debug.LogErrorFormat("Init data from web error: {0}", error);
            errorCallback?.Invoke(error);
        }, false);

        InitData iData = !string.IsNullOrEmpty(initResp) ? new InitData(JSON.JsonDecodeH(initResp)) : null;

        if (iData != null)
        {
            yield return InitParamsIE(iData, false, userId);
            StatusManager.Init(iData.statusUpdateKey);
        }
    }


#endregion

    /// <summary>
    /// Linear search that returns the first item whose lang matches exactly, or null when none
    /// does.
    /// </summary>
    private langItem GetLang(string lang, List<langItem> langs)
    {
        for (int i = 0; i < langs.Count; i++)
        {
            if (langs[i].lang == lang)
                return langs[i];
        }

        return null;
    }

    public static void EnableRedactorGUI()
    {
        URGui.handler.enabled = true;
    }

    /// <summary>
    /// Maps a server import status to the text shown for a lot. Finished states give an empty
    /// string, "fail" and "reject" both become the "import error" translation, and any other value
    /// is looked up as "import " plus the status. For example, "queued" becomes the translation of
    /// "import queued".
    /// </summary>
    public static string LotStatusFromServerImportStatus(string serverStatus)
    {
        if (string.IsNullOrEmpty(serverStatus)) return string.Empty;
        switch (serverStatus)
        {
            case "close"   :
            case "cancel"  :
            case "complete": return string.Empty;
            case "fail"    :
            case "reject"  : return LanguageManager.GetTranslateWord("import error");
            default        : return LanguageManager.GetTranslateWord(string.Format("import {0}", serverStatus));
        }
    }

    /// <summary>
    /// Reads the six cube-face URLs, using an empty string for any missing key, and starts the
    /// skybox build coroutine.
    /// </summary>
    private void BuildEnvironment(Hashtable environment)
    {
        if (environment == null) return;

        string back   = CUtility.TryGetString(environment, "back",   "");
        string front  = CUtility.TryGetString(environment, "front",  "");
        string left   = CUtility.TryGetString(environment, "left",   "");
        string right  = CUtility.TryGetString(environment, "right",  "");
        string top    = CUtility.TryGetString(environment, "top",    "");
        string bottom = CUtility.TryGetString(environment, "bottom", "");

        StartCoroutine(BuildEnvironmentIE(back, front, left, right, top, bottom));
    }

    /// <summary>
    /// Filled by the download callbacks in BuildEnvironmentIE. They stay on this component after
    /// the skybox is built.
    /// </summary>
    private Texture back, front, left, right, top, bottom;

    private IEnumerator BuildEnvironmentIE(string urlback, string urlfront, string urlleft, string urlright, string urltop, string urlbottom)
    {
        // Waits each frame until the current project's scene is loaded before downloading any
        // textures.
        while (!ProjectsManager.CurrentProjectSceneLoaded)
        {
            yield return null;
        }

        // Faces are downloaded one after another, each awaited before the next starts.
        yield return StartCoroutine(DownloadTexture(urlback,  delegate (Texture2D tex) { back  = tex; }));
        yield return StartCoroutine(DownloadTexture(urlfront, delegate (Texture2D tex) { front = tex; }));
        yield return StartCoroutine(DownloadTexture(urlleft,  delegate (Texture2D tex) { left  = tex; }));
        yield return StartCoroutine(DownloadTexture(urlright, delegate (Texture2D tex) { right = tex; }));
        yield return StartCoroutine(DownloadTexture(urltop,   delegate (Texture2D tex) { top   = tex; }));
        yield return StartCoroutine(DownloadTexture(urlbottom,delegate (Texture2D tex) { bottom= tex; }));

        // If any face is missing, no skybox is built. environmentLoaded is still set so that
        // anything waiting on it can continue.
        if (back == null || front == null || right == null || left == null || top == null || bottom == null)
        {
            environmentLoaded = true;
            yield break;
        }

        // Clamp stops the cube faces from sampling the opposite edge, which would show seams where
        // faces meet.
        back.wrapMode   = TextureWrapMode.Clamp;
        front.wrapMode  = TextureWrapMode.Clamp;
        left.wrapMode   = TextureWrapMode.Clamp;
        right.wrapMode  = TextureWrapMode.Clamp;
        top.wrapMode    = TextureWrapMode.Clamp;
        bottom.wrapMode = TextureWrapMode.Clamp;

        // Server stand builds download the textures but skip creating the skybox material.
        if (!CApplication.IsStandForServer)
        {
            var skyB = new Material(Shader.Find("RenderFX/Skybox"))
            {
                name = "Environment material_donotdelete"
            };

            skyB.SetTexture("_BackTex",  back);
            skyB.SetTexture("_FrontTex", front);
            skyB.SetTexture("_LeftTex",  left);
            skyB.SetTexture("_RightTex", right);
            skyB.SetTexture("_UpTex",    top);
            skyB.SetTexture("_DownTex",  bottom);

            RenderSettings.skybox = skyB;
        }

        environmentLoaded = true;
    }

    // метод для загрузки текстур окружения
    private IEnumerator DownloadTexture(string url, TextureCallback callback)
    {
        LoadManager.DownloadItem di = new LoadManager.DownloadItem(url, true);

        yield return new WaitUntil(()=>di.isDone);

        callback?.Invoke(di.texture);
    }

}
#region DOWNLOAD DATA в InitData ковырялся
/// <summary>
/// Typed view of the init-data hashtable from the server. Fields keep their initializer defaults
/// unless the hashtable constructor overwrites them.
/// </summary>
public class InitData
{
    public int localUser                     = 1;

    public string userId                     = "0";
    public string pathFile                   = string.Empty;
    public string projectId                  = "0";
    public string userEmail                  = string.Empty;
    public string userName                   = string.Empty;
    public string projName                   = string.Empty;
    public string lang                       = string.Empty;

    public string unityXML                   = string.Empty;

    public string showingLotId               = string.Empty;

    public string lotsXML                    = string.Empty;
    public string filtersXML                 = string.Empty;
    public string config                     = string.Empty;
    public string cfg                        = string.Empty;
    public string substrateFile              = string.Empty;
    public string proXML                     = string.Empty;

    public string proExpired                 = string.Empty;
    public string widgetURL                  = string.Empty;
    public string source                     = string.Empty;
    public string panoramaFile               = string.Empty;

    public string estimateURL                = string.Empty;

    public string panoLotXML                 = string.Empty;

    /// <summary>
    /// A limit of -1 is kept when the server sends no value for it.
    /// </summary>
    public int texturesLimit                 = -1;
    public int lotGroupsLimit                = -1;
    public int modelsLimit                   = -1;
    public int designsLimit                  = -1;

    public string token                      = string.Empty;
    public string userAvatar                 = string.Empty;

    public int godMode;
    public int allowWidgetUI;
    public int userBalance;
    public int allowLotCreate;

    /// <summary>
    /// Parsed from the "AppType" key in the constructor; the root domain constant is the name used
    /// when the key is absent.
    /// </summary>
    public AppType ATtype                    = AppType.telromex;
    public string type                       = APITelromex.RootDomain;

    public bool proDemoAvailable;

    public string userSettingsChecksum       = "";
    public string[] librariesXML;
    public string statusUpdateKey            = string.Empty;

    public bool surveyed;

    public string[] catalogAccessKeys;
    public string[] textures;
    public string[] lotGroups;
    public string[] models;
    public string[] designs;
    public ArrayList categories;
    public ArrayList teams;
    public string configFile;
    public string[][] userSettings;
    public string i18nUnity;
    public string i18nCatalog;
    public string planFile;
    public Hashtable substrates;

    /// <summary>
    /// Multi-line summary used for logging. It shows ids, project file, URLs, config, type and each
    /// catalog access key, then only counts for textures, models and lot groups, with 0 for a null
    /// array.
    /// </summary>
    public override string ToString()
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine("User");
        s.AppendFormat("   User ID:            {0}\n", userId);
        s.AppendLine("Project");
        s.AppendFormat("   Project ID:         {0}\n", projectId);
        s.AppendFormat("   Project name:       {0}\n", projName);
        s.AppendFormat("   Project file:       {0}\n", pathFile);
        s.AppendLine("Init data");
        s.AppendFormat("   UnityXML:           {0}\n", unityXML);
        s.AppendFormat("   Config:             {0}\n", config);
        s.AppendFormat("   Type:               {0}\n", type);
        if (catalogAccessKeys != null && catalogAccessKeys.Length > 0)
        {
            s.Append("   Catalog Acces Keys:               {0}\n");
            for (int i = 0; i < catalogAccessKeys.Length; i++)
            {
                s.AppendFormat("       {0}\n", catalogAccessKeys[i]);
            }
        }
        s.AppendFormat("   Textures:               {0}\n", textures != null ? textures.Length : 0);
        s.AppendFormat("   Models:                 {0}\n", models != null ? models.Length : 0);
        s.AppendFormat("   Lot groups:             {0}\n", lotGroups != null ? lotGroups.Length : 0);
        return s.ToString();
    }

    public InitData()
    { }

    /// <summary>
    /// Numeric flags are read as floats and truncated to int, so 1.9 becomes 1. Values passed
    /// through ToString accept numbers as well as strings, so an id of 42 becomes "42". Fields read
    /// with a direct string cast must hold strings or the cast throws InvalidCastException.
    /// </summary>
    public InitData(Hashtable data)
    {
        localUser         = (int)CUtility.TryCastToFloat(CUtility.TryGetValue(data, "localUser",         0f), 0);
        godMode           = (int)CUtility.TryCastToFloat(CUtility.TryGetValue(data, "godMode",           0f), 0);
        allowWidgetUI     = (int)CUtility.TryCastToFloat(CUtility.TryGetValue(data, "allowWidgetUI",     0f), 0);
        userBalance       = (int)CUtility.TryCastToFloat(CUtility.TryGetValue(data, "userBalance",       0f), 0);
        allowLotCreate    = (int)CUtility.TryCastToFloat(CUtility.TryGetValue(data, "allowLotCreate",    0f), 0);
        token             = CUtility.TryGetValue(data, "token", "").ToString();
        userId            = CUtility.TryGetValue(data, "userId", "0").ToString();
        userAvatar        = CUtility.TryGetString(data, "userAvatar", "");
        pathFile          = (string)CUtility.TryGetValue(data, "pathFile", string.Empty);
        projectId         = CUtility.TryGetValue(data, "projectId", "0").ToString();
        userEmail         = (string)CUtility.TryGetValue(data, "userEmail", string.Empty);
        userName          = CUtility.TryGetString(data, "userName", string.Empty);
        projName          = (string)CUtility.TryGetValue(data, "projName", string.Empty);
        lang              = (string)CUtility.TryGetValue(data, "lang", string.Empty);
        unityXML          = (string)CUtility.TryGetValue(data, "unityXML", string.Empty);
        showingLotId      = (string)CUtility.TryGetValue(data, "showingLotId", string.Empty);
        lotsXML           = (string)CUtility.TryGetValue(data, "lotsXML", string.Empty);
        proXML            = (string)CUtility.TryGetValue(data, "proXML", string.Empty);
        panoLotXML        = (string)CUtility.TryGetValue(data, "panoLotXML", string.Empty);
        filtersXML        = (string)CUtility.TryGetValue(data, "filtersXML", string.Empty);
        config            = (string)CUtility.TryGetValue(data, "config", string.Empty);
        cfg               = (string)CUtility.TryGetValue(data, "cfg", string.Empty);
        substrateFile     = (string)CUtility.TryGetValue(data, "substrateFile", string.Empty);
        proExpired        = CUtility.TryGetValue(data, "proExpired", string.Empty).ToString();
        widgetURL         = (string)CUtility.TryGetValue(data, "widgetURL", string.Empty);
        source            = (string)CUtility.TryGetValue(data, "source", string.Empty);
        panoramaFile      = (string)CUtility.TryGetValue(data, "panoramaFile", string.Empty);
        // The value is unboxed straight to bool, so it must be a JSON boolean when present.
        proDemoAvailable  = (bool)CUtility.TryGetValue(data,   "proDemoAvailable", false);
        // True only when the value is exactly 1.
        surveyed          = CUtility.TryGetInt(data,           "surveyed", 0) == 1;
        type              = (string)CUtility.TryGetValue(data, "type", APITelromex.RootDomain);
        i18nUnity         = (string)CUtility.TryGetValue(data, "i18nUnity", string.Empty);
        i18nCatalog       = (string)CUtility.TryGetValue(data, "i18nCatalog", string.Empty);
        planFile          = (string)CUtility.TryGetValue(data, "planFile", string.Empty);
        categories         = CUtility.TryGetArray(data, "categories");

        // Side effect: building an InitData with a language sets the global language straight
        // away.
        if (!string.IsNullOrEmpty(lang))
        {
            UGlobalParameters.lang = lang;
        }

        // Each room-type entry is passed to AddRoomType. Afterwards plan color names are reset to
        // an empty list, and the default plan colors are checked and reapplied to the current flat
        // when those handlers exist.
        ArrayList billTypes = CUtility.TryGetValue(data, "roomTypes", null) as ArrayList;
        if (billTypes != null)
        {
            for (int i = 0; i < billTypes.Count; i++)
            {
                AddRoomType(billTypes[i] as Hashtable);
            }

            if (UGlobalParameters.handler != null)
            {
                UGlobalParameters.handler.planColorsNames = new List<string>();
            }

            if (CustomPlanColors.handler != null)
            {
                CustomPlanColors.handler.defPlanColors.CheckFloorColors();
                CustomPlanColors.ApplyPlanColorSet(ProjectsManager.CurrentFlat, CustomPlanColors.handler.defPlanColors);
            }
        }

        ArrayList accessKeysArray = CUtility.TryGetValue(data, "catalogAccessKeys",   null) as ArrayList;
        if (accessKeysArray != null)
        {
            // Each key is cast directly, so every entry must be a string. The other id arrays
            // below use ToString and also accept numbers.
            catalogAccessKeys = new string[accessKeysArray.Count];
            for (int i = 0; i < accessKeysArray.Count; i++)
            {
                catalogAccessKeys[i] = (string)accessKeysArray[i];
            }
        }

        ArrayList textArray = CUtility.TryGetValue(data, "textures", null) as ArrayList;
        if (textArray != null)
        {
            textures = new string[textArray.Count];
            for (int i = 0; i < textArray.Count; i++)
            {
                textures[i] = textArray[i].ToString();
            }
        }
        texturesLimit = CUtility.TryGetInt(data, "texturesLimit", -1);

        ArrayList modelsArray = CUtility.TryGetValue(data, "models", null) as ArrayList;
        if (modelsArray != null)
        {
            models = new string[modelsArray.Count];
            for (int i = 0; i < modelsArray.Count; i++)
            {
                models[i] = modelsArray[i].ToString();
            }
        }
        modelsLimit = CUtility.TryGetInt(data, "modelsLimit", -1);

        ArrayList lotGroupsArray = CUtility.TryGetValue(data, "lotGroups", null) as ArrayList;
        if (lotGroupsArray != null)
        {
            lotGroups = new string[lotGroupsArray.Count];
            for (int i = 0; i < lotGroupsArray.Count; i++)
            {
                lotGroups[i] = lotGroupsArray[i].ToString();
            }
        }
        lotGroupsLimit = CUtility.TryGetInt(data, "lotGroupsLimit", -1);

        ArrayList designsArray = CUtility.TryGetValue(data, "designs", null) as ArrayList;
        if (designsArray != null)
        {
            designs = new string[designsArray.Count];
            for (int i = 0; i < designsArray.Count; i++)
            {
                designs[i] = designsArray[i].ToString();
            }
        }
        designsLimit = CUtility.TryGetInt(data, "designsLimit", -1);

        // Enum.Parse throws ArgumentException when the name does not match an AppType member.
        ATtype            = (AppType)Enum.Parse(typeof(AppType), (string)CUtility.TryGetValue(data, "AppType", APITelromex.RootDomain));

        // userSettings array
        ArrayList userSettingsArray = CUtility.TryGetValue(data, "userSettings", null) as ArrayList;
        // A jagged array with one row per setting. An entry that is not an array leaves its row
        // null.
        if (userSettingsArray != null)
        {
            userSettings = new string[userSettingsArray.Count][];
            for (int i = 0; i < userSettingsArray.Count; i++)
            {
                ArrayList userSetting = userSettingsArray[i] as ArrayList;
                if (userSetting != null)
                {
                    userSettings[i] = new string[userSetting.Count];
                    for (int j = 0; j < userSetting.Count; j++)
                    {
                        userSettings[i][j] = (string)userSetting[j];
                    }
                }
            }
        }

        userSettingsChecksum = CUtility.TryGetString(data, "userSettingsChecksum", "");
        // Only logged when present. The hashtable is still stored on this object.
        substrates           = CUtility.TryGetValue(data, "substrates", null) as Hashtable;
        
        if (substrates != null)
        {
            Debug.LogError("Need setup substrates if build project by iData.pathFile!");
        }

        // The server key "status_key" feeds statusUpdateKey, which InitParamsFromWeb passes to
        // StatusManager.Init.
        statusUpdateKey  = CUtility.TryGetString(data, "status_key", "");

        teams            = CUtility.TryGetArray(data, "teams");
    }
}
#endregion
