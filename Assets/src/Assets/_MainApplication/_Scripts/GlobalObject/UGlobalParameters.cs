/*
 * Holds application-wide settings, shared prefabs and small helpers, exposed mostly through static
 * members. Awake stores the single component in the static handler, so static accessors that reach
 * inspector-set colors, URLs or GUI references depend on it having run first. Reset runs before
 * the first scene loads and returns most static flags, sizes and session values to their defaults,
 * then creates a fresh current user. Awake reads command-line switches into LocalPrefs, fills the
 * furniture-lot table and subscribes to project changes, so opening a project pushes its metric
 * system through OnNumberTypeChange to every numeric label. Counters behind Busy and controlCamera
 * let nested callers push and pop state, and Update keeps a running FPS average and clears the
 * per-frame pointer-over-UI cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;

public class UGlobalParameters : MonoBehaviour
{
    /// <summary>
    /// Static default shared by all code that checks the run mode; Reset does not reassign it.
    /// </summary>
    public static TypeWork TypeOfRun = TypeWork.WebClient;
    /// <summary>
    /// Inspector-set endpoints; the static serverUserUrl and serverUrl properties read the first
    /// two through handler.
    /// </summary>
    public string userActionUrl;
    public string projectActionUrl;
    public string unityXMLUrl;

    public string currentDB;
    public string tempFAVS;


    /// <summary>
    /// Searched linearly by GetCatalogTexture, which returns the preview of the first entry whose
    /// id equals the key.
    /// </summary>
    public List<CatalogPreview> userCatalogPreviews;
    public AnimationClip hiddanCamAnimation;
    public HiddenControlPanel hcp;
    public GameObject simpleText;
    public GameObject furNumber;
    public GameObject simpleSizePrefab;
    public GameObject typeLabelPrefab;
    public GameObject labelPrefab;
    public GameObject rotateOptionCPrefab;
    public GameObject resizeOptionCPrefab;
    public GameObject resizeOptionCPrefab_small;
    public GameObject widthOptionCPrefab;
    public GameObject openDirPrefab;
    public GameObject cursor_slider_helper;
    public GameObject wallsPlanBGPrefab;
    public UILines settingsFrame;
    public HiddenMatLister hiddenMatLister;
    public PlanObjectGUI planObjectGUI;
    public SimpleSizeUI simpleSizeUI;
    public GameObject tooltipPrefab;

    public GameObject size3d;
    public GameObject numTypeSelector;
    public GUIElementSetter floorTopNumber;
    public GameObject canvas3DPrefabForFloorLines;
    
    /// <summary>
    /// Invoked last by OnNumberTypeChange, after every label has been refreshed; Reset drops all
    /// subscribers.
    /// </summary>
    public static Action onNumTypeChange;

    public DimLineControlDrawer dimLineControlDrawer;
    public PolyLineControlDrawer pLineControlDrawer;
    public LabelFrameDrawer labelFrameDrawer;
    public ShapeFrameDrawer shapeFrameDrawer;
    public TableFrameDrawer tableFrameDrawer;
    public ImageUploadHelper imageUploadHelper;
    public ObjUploadHelper objUploadHelper;
    public UITLogoAnimator logoAnimator;
    public MatTypesGUI matTypesGUI;
    public MaterialAdditionalSettingsGUI materialAdditionalSettingsGUI;
    public ApplyButtonsBlok applyButonBlok;

    public static ClientConfig clientConfig;

    public Font old_font;
    public Font new_font;
    public TMP_FontAsset tmproFont;
    /// <summary>
    /// Chooses between the two inspector fonts from the current flat's useOldFont option, so with
    /// no flat open it is always new_font.
    /// </summary>
    public Font textFont { get { return useOldFont ? old_font : new_font; } }

    /// <summary>
    /// Stored as an option on the current flat rather than globally: the getter returns false with
    /// no flat, and the setter does nothing then.
    /// </summary>
    public static bool useOldFont
    {
        get
        {
            return ProjectsManager.CurrentFlat != null && ProjectsManager.CurrentFlat.GetOption("useOldFont", false);
        }
        set
        {
            if (ProjectsManager.CurrentFlat != null)
                ProjectsManager.CurrentFlat.SetOption("useOldFont", value);
        }
    }

    /// <summary>
    /// Returns null until Awake has assigned handler, so callers that run early must check for
    /// null.
    /// </summary>
    public static PlanObjectGUI PlanObjectGUI { get { return handler == null ? null : handler.planObjectGUI; } }

    public static ResolutionType RenderResolution = ResolutionType.VGA;

    public float eWallHeight;
    /// <summary>
    /// Copied from the inspector value eWallHeight in Awake and set back to zero by Reset.
    /// </summary>
    public static float balconWallHeight = 0f;
    public float glueCoef;

    public Color doorColor;
    public Color windowColor;
    public Color pointColor;
    public Color wallColor;
    public Color hoverColor;
    public Color wrongColor;
    public Color selectedColor;
    public Color altSelectedColor;
    public Color multiSelectColor;
    public Color floorPlanColor;
    public Color shiftColor;
    public Color balkonWall;
    public Color disabledColor;
    public Color dragHintColor;
    public Color downWallsColor;
    public Color downWallObjectsColor;
    public Color wrongInputColor;
    public Color uncutedColor;
    public Color commonBlue;
    public Color commonGrey;
    public Color light_grey;

    public static Color sliceColor = new Color(0.2422f, 0.28125f, 0.3203f);
    

    /// <summary>
    /// Falls back to black when no UGlobalParameters component has run Awake yet.
    /// </summary>
    public static Color WallColor
    {
        get
        {
            if (handler != null)
                return handler.wallColor;
            return Color.black;
        }
    }


    public List<string> planColorsNames;

    public List<CustomFavElement> temp = new List<CustomFavElement>();

    public List<PlanColorSet> planColorSets = new List<PlanColorSet>();
    
    public Color furnitureColor = Color.white;

    public string domain = string.Empty;

    /// <summary>
    /// Base start-window size; the retina pair doubles it to 2136 x 1296. The test-server constants
    /// hold the same numbers, so StartScreenWidth and StartScreenHeight give equal results either
    /// way.
    /// </summary>
    private const int WND_WIDTH = 1068;
    private const int WND_HEIGHT = 648;
    private const int WND_WIDTH_RETINA = WND_WIDTH * 2;
    private const int WND_HEIGHT_RETINA = WND_HEIGHT * 2;
    private const int WND_WIDTH_TEST = 1068;
    private const int WND_HEIGHT_TEST = 648;
    private const int WND_WIDTH_RETINA_TEST = WND_WIDTH_RETINA;
    private const int WND_HEIGHT_RETINA_TEST = WND_HEIGHT_RETINA;

    /// <summary>
    /// Seeded at 60 and blended every frame in Update; read through FPS.
    /// </summary>
    private static float averageFPS = 60f;
    public static float hintAppearenceDelay = 2f;
    public static bool doCutPlinths = false;
    public static bool disableLimitForWallShifts = false;

    public static float FPS
    {
        get
        {
            return averageFPS;
        }
    }

    /// <summary>
    /// Any reported dpi above 200 counts as retina; a device reporting 0 dpi is treated as
    /// non-retina.
    /// </summary>
    public static bool IsRetina
    {
        get
        {
            return Screen.dpi > 200f;
        }
    }

    /// <summary>
    /// Example: on the normal server with Screen.dpi of 220, IsRetina is true and this returns
    /// 2136.
    /// </summary>
    public static int StartScreenWidth
    {
        get
        {
            if (WWWHelper.useTestServer)
                return IsRetina ? WND_WIDTH_RETINA_TEST : WND_WIDTH_TEST;
            return IsRetina ? WND_WIDTH_RETINA : WND_WIDTH;
        }
    }

    public static int StartScreenHeight
    {
        get
        {
            if (WWWHelper.useTestServer)
                return IsRetina ? WND_HEIGHT_RETINA_TEST : WND_HEIGHT_TEST;
            return IsRetina ? WND_HEIGHT_RETINA : WND_HEIGHT;
        }
    }

    private static double lastModifiedLocal = 0d;
    /// <summary>
    /// Setting through this property also refreshes the last-saved text in URGui; Reset writes
    /// lastModifiedLocal directly and so skips that refresh.
    /// </summary>
    public static double lastModified
    {
        get
        {
            return lastModifiedLocal;
        }
        set
        {
            lastModifiedLocal = value;
            if (URGui.handler != null)
                URGui.handler.UpdateLastSavedText();
        }
    }

    public static long additionalProTime = 0L; 

    /// <summary>
    /// Starts at the desktop folder and is not touched by Reset.
    /// </summary>
    public static string lastOpenedFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
    public static bool DisableDragAndDrop = false;
    public static bool AutoAplyBuy = false;

    public static float defaultPreviewRenderSize = 300f;

    public static int currentRenderOrientationIdx = 0;

    public static string estimateURL = string.Empty;

    private const string enLocale = "en";
    /// <summary>
    /// Backing field for lang; it is empty only until a non-empty value or the first empty
    /// assignment arrives.
    /// </summary>
    private static string _lang;
    /// <summary>
    /// The getter returns "en" when WWWHelper.IsPelmerel is set or nothing has been chosen. The
    /// setter ignores null or empty input except to seed "en" when the field is still empty, so
    /// Reset's assignment of string.Empty keeps a language already chosen.
    /// </summary>
    public static string lang
    {
        get
        {
            if (WWWHelper.IsPelmerel) return enLocale;
            if (string.IsNullOrEmpty(_lang)) return enLocale;
            return _lang;
        }
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                if (string.IsNullOrEmpty(_lang))
                {
                    _lang = enLocale;
                }
                return;
            }
            _lang = value;
        }
    }

    public static Vector2 currentRenderRes = new Vector2(640, 360);

    public static bool environmentLoaded = false;

    /// <summary>
    /// Nesting counter behind Busy; each true adds one and each false removes one.
    /// </summary>
    private static int _busy = 0;
    /// <summary>
    /// Example: setting true, true, false leaves the counter at 1, so Busy and the ring stay on,
    /// while GLobalUI.enableGlobalUI follows the last value passed and becomes true. The clamp
    /// keeps an extra false from driving the counter below zero.
    /// </summary>
    public static bool Busy
    {
        get => _busy != 0;
        set
        {
            _busy = Mathf.Clamp(_busy + (value ? 1 : -1), 0, 100000);
            EnableAnimationRing = _busy > 0;
            GLobalUI.enableGlobalUI = !value;
        }
    }

    /// <summary>
    /// Clones the tooltip prefab under the prefab's own parent and activates it; the caller owns
    /// the new object and gets back its first child Text.
    /// </summary>
    public UnityEngine.UI.Text GetTooltipCopy()
    {
        GameObject go = Instantiate(tooltipPrefab, tooltipPrefab.transform.parent);
        go.SetActive(true);
        return go.GetComponentInChildren<UnityEngine.UI.Text>();
    }

    /// <summary>
    /// Reads handler without a check, so it needs Awake to have run; returns null for an empty or
    /// missing list or when no id matches.
    /// </summary>
    public static Texture2D GetCatalogTexture(string _key)
    {
        if (handler.userCatalogPreviews == null || handler.userCatalogPreviews.Count == 0)
            return null;

        for (int i = 0; i < handler.userCatalogPreviews.Count; i++)
        {
            if (_key.Equals(handler.userCatalogPreviews[i].id))
            {
                return handler.userCatalogPreviews[i].preview;
            }
        }
        return null;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Reset()
    {
        onNumTypeChange = null;
        lastModifiedLocal = 0d;
        sliceColor = new Color(0.2422f, 0.28125f, 0.3203f);
        additionalProTime = 0L;
        DisableDragAndDrop = false;
        AutoAplyBuy = false;
        defaultPreviewRenderSize = 300f;
        estimateURL = string.Empty;
        lang = string.Empty;
        currentRenderOrientationIdx = 0;
        currentRenderRes = new Vector2(640, 360);
        environmentLoaded = false;
        ApplicationInFocus = true;
        app_type = APITelromex.RootDomain;
        browserInfo = string.Empty;
        sourceString = string.Empty;
    // Resets the screenshot-button flag with the other session flags.
    OnScreenShotButton = false;
        optionsParent = null;
        EnableOculusMode = false;
        god = false;
        allowLotCreate = false;
        DisableEditWalls = false;
        DisableLoadCustomTextures = false;
        DisableBeginnerTutorial = false;
        DisableCustomizationFurniture = false;
        DisableCustomizationFloors = false;
        DisableCustomizationCeils = false;
        DisableCustomizationWalls = false;
        DisableCustomizationWinDoors = false;
        DisableEditInFlatFurniture = false;
        DisableFabricatorFilter = false;
        DisableMoveDoors = false;
        DisableSelectDoors = false;
        MasterInMasterProject = false;
        DisableTypeRoomSelector = false;
        balconWallHeight = 0f;
        optionControlSize = 26f;
        ceilThickness = 0.2f;
        cameraSpeed = 5;
        defaultWallWidth = 0.1f;
        currentProjectFolderId = 0;
        wideInterface = false;
        wideInterfaceLimit = 1280f;
        catalogWidth = 253;
        topPanelHeight = 41f;
        rightPanelWidth = 39f;
        ResolutionCaptions = null;
        PanoramaResCaptions = null;
        RenderResolution = ResolutionType.VGA;
        controlCameraCount = 0;
        roomTypes = null;
        AppId = string.Empty;

		ResetCurrentUser();
    }

    /// <summary>
    /// Replaces the user with a new UserObject rather than clearing it, so CurrentUser never needs
    /// to build one lazily right after Reset.
    /// </summary>
    private static void ResetCurrentUser()
    {
        currentUser = UserObject.CreateNew();
    }

    /// <summary>
    /// Expects an id of the form "group:objectId" with an optional third ":replaced" part; an id
    /// without a colon returns null. Example: "-root-:15" returns the first POPObject under the
    /// current flat's Root2D whose id prints as "15". For any other group, an object with a
    /// matching id is returned only if it has a mesh material config for that group or a replaced
    /// element matching group and replaced; otherwise the search moves on to later objects. Needs
    /// ProjectsManager.CurrentFlat to be set.
    /// </summary>
    public static POPObject GetPopObjectById(string surfpobjId)
    {
        POPObject[] popObjects = ProjectsManager.CurrentFlat.Root2D.GetComponentsInChildren<POPObject>();
        if (surfpobjId.Contains(":"))
        {
            var surfpobjIdParams = surfpobjId.Split(':');
            var groupPart = surfpobjIdParams[0];
            var popObjectPart = surfpobjIdParams[1];
            string replaced = string.Empty;
            if (surfpobjIdParams.Length > 2)
                replaced = surfpobjIdParams[2];

            for (int i = 0; i < popObjects.Length; i++)
            {
                if (popObjects[i].id.ToString().Equals(popObjectPart))
                {
                    if (groupPart.Equals("-root-"))
                    {
                        return popObjects[i];
                    }
                    if (CUtility.GetMeshMatConfig(popObjects[i], groupPart) != null)
                    {
                        return popObjects[i];
                    }
                    if (CUtility.HasReplacedElement(popObjects[i], groupPart, replaced))
                    {
                        return popObjects[i];
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Looks up the language by index in LanguageManager.AvailiableAppLanguages, then runs the
    /// language switch as a coroutine. Only after it completes does the callback save the choice to
    /// LocalPrefs, refresh store goods and notify the UI with the raw _lang value.
    /// </summary>
    public void ChangeLang(int _num)
    {
        lang = LanguageManager.AvailiableAppLanguages[_num];
        CommonHelper.RunCoroutine( LanguageManager.ChangeLanguage(lang), delegate() {
            LocalPrefs.SetString("language", lang);
            StoreManager.UpdateGoods();
            UIAPI.CallUI("LanguageChange", _lang);
        });
    }

    /// <summary>
    /// Spreads a metric-system change through the app in a fixed order: store it on the flat,
    /// rewrite unit endings on every NumTypeChanger under the global and shapes UI (inactive ones
    /// included), close the load and material balloons and clear the multi-selection, then
    /// broadcast UpdateNumericText to the UI roots and the flat's 2D and 3D roots, update wall
    /// sizes, and finally raise onNumTypeChange.
    /// </summary>
    public void OnNumberTypeChange(int _val)
    {
        if (ProjectsManager.CurrentFlat != null)
            ProjectsManager.CurrentFlat.MetricSystem = _val;

        // Read after the flat's MetricSystem has been assigned, and passed to each NumTypeChanger
        // below.
        string numEnding = MetricSystemManager.NumEnding;

        if (GLobalUI.handler != null)
        {
            NumTypeChanger[] sizes = GLobalUI.handler.gameObject.GetComponentsInChildren<NumTypeChanger>(true);
            for (int i = 0; i < sizes.Length; i++)
            {
                sizes[i].SetNumericText(numEnding);
            }
            NumTypeChanger[] sizes2 = ShapesUI.handler.gameObject.GetComponentsInChildren<NumTypeChanger>(true);
            for (int i = 0; i < sizes2.Length; i++)
            {
                sizes2[i].SetNumericText(numEnding);
            }
        }

        EnvLoader.CloseLoadBal();

        MultiselectManager.Selected = null;
        MaterialSetterGUI.CloseMaterialBaloon();

        // DontRequireReceiver lets the broadcast pass objects that have no UpdateNumericText
        // method without logging an error.
        GLobalUI.handler.gameObject.BroadcastMessage("UpdateNumericText", SendMessageOptions.DontRequireReceiver);
        SubstrateControl.handler.gameObject.BroadcastMessage("UpdateNumericText", SendMessageOptions.DontRequireReceiver);
        URGui.handler.gameObject.BroadcastMessage("UpdateNumericText", SendMessageOptions.DontRequireReceiver);

        if (ProjectsManager.CurrentFlat != null)
        {
            if (ProjectsManager.CurrentFlat.Root2D != null)
                ProjectsManager.CurrentFlat.Root2D.BroadcastMessage("UpdateNumericText", SendMessageOptions.DontRequireReceiver);
            if (ProjectsManager.CurrentFlat.Root3D != null)
                ProjectsManager.CurrentFlat.Root3D.BroadcastMessage("UpdateNumericText", SendMessageOptions.DontRequireReceiver);
        }

        WallSizesManager.UpdateNumericText();

        onNumTypeChange?.Invoke();
    }

    /// <summary>
    /// Subscribed in Awake; a null project is ignored, otherwise the new project's own metric
    /// system is reapplied to all numeric text.
    /// </summary>
    private void OnCurrentProjectChange(Project project)
    {
        if (project == null)
            return;

        OnNumberTypeChange(project.Flat.MetricSystem);
    }

    /// <summary>
    /// Shows the loading logo centred on rt, or on the screen when rt is null, dividing by the
    /// global UI scale to convert into the logo's coordinates. Example: position x 400, rect.x -50
    /// and width 100 give a centre x of 400 before scaling. Does nothing before Awake.
    /// </summary>
    public static void ShowAnimRing(RectTransform rt)
    {
        if (handler == null)
            return;

        if (rt != null)
        {
            handler.logoAnimator.ShowLogo(new Vector2(rt.position.x + rt.rect.x + rt.rect.width * 0.5f,
                                                        rt.position.y + rt.rect.y + rt.rect.height * 0.5f) / GLobalUI.GlobalUIScale);
        }
        else
        {
            handler.logoAnimator.ShowLogo(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) / GLobalUI.GlobalUIScale);
        }
    }

    /// <summary>
    /// The getter reports the logo animator's own state rather than the Busy counter; the setter
    /// always centres the logo on the screen.
    /// </summary>
    public static bool EnableAnimationRing
    {
        get
        {
            if (handler == null || handler.logoAnimator == null)
                return false;
            return handler.logoAnimator.isActive;
        }
        set
        {
            if (handler == null || handler.logoAnimator == null)
                return;

            if (value)
                handler.logoAnimator.ShowLogo(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) / GLobalUI.GlobalUIScale);
            else
                handler.logoAnimator.HideLogo();
        }
    }


    /// <summary>
    /// Called from LateUpdate so the helper follows the recorded mouse position after this frame's
    /// Update logic has run.
    /// </summary>
    private void UpdatePosition()
    {
        if (cursor_slider_helper != null && cursor_slider_helper.activeSelf)
        {
            cursor_slider_helper.transform.position = InputVCR.handler.mousePosition;
        }
    }

    /// <summary>
    /// Splits the props string on '_' and uses the first token that contains "maxsize". Example:
    /// "a_maxsize=120x80_b" gives (120, 80). Each axis stays 1000 when its part is missing or fails
    /// to parse, and a "maxsize" token without '=' returns (1000, 1000).
    /// </summary>
    public static Vector2 GetMaxSizeFromStringProps(string props)
    {
        Vector2 res = new Vector2(1000, 1000);

        var _p = props.Split('_');
        for (int i = 0; i < _p.Length; i++)
        {
            if (_p[i].Contains("maxsize"))
            {
                _p = _p[i].Split('=');
                if (_p.Length > 1)
                {
                    _p = _p[1].Split('x');
                    float z = 1000;
                    if (_p.Length > 0)
                    {
                        if (float.TryParse(_p[0], out z)) res.x = z;
                    }

                    if (_p.Length > 1)
                    {
                        if (float.TryParse(_p[1], out z)) res.y = z;
                    }
                }
                return res;
            }
        }

        return res;
    }

    public void OnProjectNameChange(string _name)
    {
        Debug.Log("OnProjectNameChange " + _name);

        // Runs as a coroutine on this component, so it continues only while this component stays
        // active.
        StartCoroutine(ProjectsViewer.RenameProject(ProjectsManager.CurrentProject, _name));
    }

    public static string serverUrl { get { return handler.projectActionUrl; } }

    public static string serverUserUrl { get { return handler.userActionUrl; } }

    /// <summary>
    /// s is the separator to prepend. Example: ("?", "abc") gives "?sat=abc"; a null or empty token
    /// gives an empty string, so callers can append the result unconditionally.
    /// </summary>
    public static string GetAccesTokenParametr(string s, string token, string paramName = "sat")
    {
        if (!string.IsNullOrEmpty(token))
            return string.Format("{0}{2}={1}", s, token, paramName);
        else
            return string.Empty;
    }

    /// <summary>
    /// Puts the current user id into a {{USERID}} placeholder, or appends user_id when there is
    /// none, and adds the standalone utm pair unless utm_medium is already present. Example:
    /// "page?a=1#top" with no placeholder becomes
    /// "page?a=1&amp;user_id=ID&amp;utm_medium=Standalone&amp;utm_source=(direct)#top". With a
    /// placeholder and an existing utm_medium only the replacement happens.
    /// </summary>
    public static string AddUtmMarker(string url)
    {
        string ter = "";
        if (url.Contains("{{USERID}}"))
            url = url.Replace("{{USERID}}", CurrentUser.Id);
        else
            ter = "user_id=" + CurrentUser.Id;

        if (!url.Contains("utm_medium="))
        {
            ter += (string.IsNullOrEmpty(ter)? "" : "&") + "utm_medium=Standalone&utm_source=(direct)";
        }

        if (string.IsNullOrEmpty(ter))
            return url;

        // Chooses '&' or '?' from whether the URL already has a query, and inserts before any '#'
        // so the added parameters stay in the query rather than the fragment.
        ter = (url.Contains("?") ? "&" : "?") + ter;
        int idx = url.IndexOf("#");
        if (idx < 0 )
            idx = url.Length;

        return url.Insert(idx, ter);
    }

    /// <summary>
    /// Adds sat=token before any fragment, using '&amp;' when a query exists. Example: "page#x"
    /// with token t gives "page?sat=t#x". A '#' at index 0 is treated as no fragment, and the
    /// parameter is appended at the end.
    /// </summary>
    public static string AddAccesTokenParametr(string url, string token)
    {
        if (!string.IsNullOrEmpty(token))
        {
            int idx = url.IndexOf('#');
            if (idx > 0)
            {
                return string.Format("{0}{1}{2}", url.Substring(0, idx), GetAccesTokenParametr(url.Contains("?") ? "&" : "?", token, "sat"), url.Substring(idx));
            }
            else return string.Format("{0}{1}", url, GetAccesTokenParametr(url.Contains("?") ? "&" : "?", token, "sat"));
        }
        return url;
    }

    /// <summary>
    /// Both checks compare against app_type, which Awake and Reset set from APITelromex.RootDomain.
    /// </summary>
    public static bool isPartner { get { return app_type == "partner"; } }
    public static string app_type = "";

    public static bool isUgol { get { return app_type.Equals("ugol"); } }

    public static bool UseWebAuthForm { get; set; } = true;

    public static string browserInfo = string.Empty;

    public static string sourceString = string.Empty;

    private static string appId = string.Empty;
    /// <summary>
    /// Lazily falls back to the current UTC tick count when empty; Awake assigns a fresh tick
    /// value, and Reset clears it so the next read makes a new one.
    /// </summary>
    public static string AppId
    {
        get
        {
            if (string.IsNullOrEmpty(appId))
                appId = DateTime.UtcNow.Ticks.ToString();
            return appId;
        }
        set
        {
            appId = value;
        }
    }

    /// <summary>
    /// Per-frame cache for pointOnInterface: Update clears pointChecked, so the raycast work runs
    /// at most once per frame.
    /// </summary>
    private bool pointChecked = false;
    private bool pointOnInterfaceLocal;

    public static bool OnScreenShotButton = false;

    /// <summary>
    /// Creates the flat's projectState table on first use; needs a current flat.
    /// </summary>
    public static void SetProjectStateFlag(string flag, bool val = true)
    {
        if (ProjectsManager.CurrentFlat.projectState == null)
            ProjectsManager.CurrentFlat.projectState = new Hashtable();

        CUtility.TrySetValue(ProjectsManager.CurrentFlat.projectState, flag, val);
    }

    public static GameObject optionsParent = null;

    /// <summary>
    /// Creates the shared parent only once per session; Reset drops the reference. The
    /// "OptionsParent" tag has to be defined in the project, since assigning an undefined tag makes
    /// Unity throw.
    /// </summary>
    public static void InitOptionsParent()
    {
        if (optionsParent == null)
        {
            optionsParent = new GameObject("OptionsParent");
            optionsParent.tag = "OptionsParent";
        }
    }

    public static bool EnableOculusMode = false;

    public static bool god = false;
    public static bool allowLotCreate = false;

    public static bool Surveyed { get; set; } = false;

    public static bool DisableEditWalls = false;
    public static bool DisableLoadCustomTextures = false;
    public static bool DisableBeginnerTutorial = false;

    public static bool DisableCustomizationFurniture = false;
    public static bool DisableCustomizationFloors = false;
    public static bool DisableCustomizationCeils = false;
    public static bool DisableCustomizationWalls = false;
    public static bool DisableCustomizationWinDoors = false;
    public static bool DisableEditInFlatFurniture = false;

    public static bool DisableFabricatorFilter = false;

    public static bool DisableMoveDoors = false;
    public static bool DisableSelectDoors = false;

    public static bool MasterInMasterProject = false;

    public static bool DisableTypeRoomSelector = false;

    public static float optionControlSize = 26;
    public static float ceilThickness = 0.2f;

    public static float cameraSpeed = 5;
    public static float defaultWallWidth = 0.1f;


    public static bool projectOpenedByHash = false;
    public static int currentProjectFolderId = 0;
    public static string[] userCatalogAccessKeys = null;

    public static bool wideInterface = false;
    public static float wideInterfaceLimit = 1280;
    public static float catalogWidth = 253;

    public static float topPanelHeight = 41f;
    public static float rightPanelWidth = 39f;

    /// <summary>
    /// Builds a multi-line "key: value" report of the hardware and graphics capabilities; the
    /// userAgent line comes from browserInfo.
    /// </summary>
    public static string UserSystemInfo
    {
        get
        {
            return string.Format("operatingSystem: {0}\nprocessorType: {1}\nprocessorCount: {2}\nsystemMemorySize: {3}\ngraphicsMemorySize: {4}\ngraphicsDeviceName: {5}\ngraphicsDeviceVendor: {6}\ngraphicsDeviceID: {7}\ngraphicsDeviceVendorID: {8}\ngraphicsDeviceVersion: {9}\ngraphicsShaderLevel: {10}\nsupportsShadows: {11}\nsupportsRenderTextures: {12}\nsupportsImageEffects: {13}\nsupportedRenderTargetCount: {14}\ndeviceType: {15}\nuserAgent: {16}\nmaxTextureSize: {17},\nscreenDPI: {18}",
           SystemInfo.operatingSystem, SystemInfo.processorType, SystemInfo.processorCount, SystemInfo.systemMemorySize, SystemInfo.graphicsMemorySize, SystemInfo.graphicsDeviceName, SystemInfo.graphicsDeviceVendor, SystemInfo.graphicsDeviceID, SystemInfo.graphicsDeviceVendorID, SystemInfo.graphicsDeviceVersion, SystemInfo.graphicsShaderLevel, SystemInfo.supportsShadows, SystemInfo.supportsRenderTextures, SystemInfo.supportsImageEffects, SystemInfo.supportedRenderTargetCount, SystemInfo.deviceType, browserInfo, SystemInfo.maxTextureSize, Screen.dpi);
        }
    }

    /// <summary>
    /// Takes the first two characters of the culture name, for example "ru-RU" gives "ru".
    /// </summary>
    public static string CurrentSystemLocale
    {
        get
        {
            return System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2);
        }
    }

    /// <summary>
    /// Uses the current floor's height and falls back to 2.8 when no flat or floor is open.
    /// </summary>
    public static float wallHeight
    {
        get
        {
            if (ProjectsManager.CurrentFlat != null && ProjectsManager.CurrentFlat.currentFloor != null)
                return ProjectsManager.CurrentFlat.currentFloor.Height;
            else
                return 2.8f;
        }
    }

    public static string ProjectName
    {
        get
        {
            return ProjectsManager.CurrentProject?.ProjectName;
        }
    }

    public static string ProjectId
    {
        get
        {
            return ProjectsManager.CurrentProject?.ProjectId;
        }
    }

    private static UserObject currentUser;
    
    /// <summary>
    /// Created lazily, so readers never get null even before Reset or after being assigned null.
    /// </summary>
    public static UserObject CurrentUser
    {
        get
        {
            if (currentUser == null)
            {
                currentUser = UserObject.CreateNew();
            }
            return currentUser;
        }
        set
        {
            currentUser = value;
        }
    }

    /// <summary>
    /// The format receives width as {0} and height as {1}; for example "{0}x{1}" with HD gives
    /// "1280x720". Custom and any other value fall back to 640 x 480.
    /// </summary>
    public static string GetRenderResolutionString(string format)
    {
        switch(RenderResolution)
        {
            case ResolutionType.VGA:
                return string.Format(format, 640, 480);
            case ResolutionType.HD:
                return string.Format(format, 1280, 720);
            case ResolutionType.FULLHD:
                return string.Format(format, 1920, 1080);
            case ResolutionType.UHD:
                return string.Format(format, 3840, 2160);
            case ResolutionType.UHDTV:
                return string.Format(format, 7680, 4320);
            default:
                return string.Format(format, 640, 480);
        }
    }

    /// <summary>
    /// Returns height divided by width for the current resolution: 480 / 640 = 0.75 for VGA and 720
    /// / 1280 = 0.5625 for the 16:9 sizes. Custom reads both strings from HiddenControlPanel, so
    /// 1000 high and 2000 wide give 0.5; a parse failure gives 0.75.
    /// </summary>
    public static float GetRevertRenderResolutionAtt()
    {
        switch(RenderResolution)
        {
            case ResolutionType.VGA:
                return 0.75f;
            case ResolutionType.HD:
                return 0.5625f;
            case ResolutionType.FULLHD:
                return 0.5625f;
            case ResolutionType.UHD:
                return 0.5625f;
            case ResolutionType.UHDTV:
                return 0.5625f;
            case ResolutionType.Custom:
                {
                    float h = 0f, w = 0f;
                    if (float.TryParse(HiddenControlPanel.strRenderHeight, out h) && float.TryParse(HiddenControlPanel.strRenderWidth, out w))
                        return h / w;
                    else
                        return 0.75f;
                }
            default:
                return 0.75f;
        }
    }

    public static UnityEngine.GUIContent[] ResolutionCaptions = null;
    public static List<string> PanoramaResCaptions = null;

    /// <summary>
    /// Each read creates a new Material, so callers that read it repeatedly create a new material
    /// every time.
    /// </summary>
    public static Material SolidColorMaterial
    {
        get
        {
            return new Material(Shader.Find("Custom/SolidColor"));
        }
    }

    public static Material SolidColorTransparentMaterial
    {
        get
        {
            return new Material(Shader.Find("Custom/SolidColorTransparent"));
        }
    }

    /// <summary>
    /// DontUnloadUnusedAsset keeps each new line material from being removed by
    /// Resources.UnloadUnusedAssets.
    /// </summary>
    public static Material GLLineMaterial
    {
        get
        {
            return new Material(Shader.Find("Lines/Colored Blended"))
            {
                hideFlags = HideFlags.DontUnloadUnusedAsset
            };
        }
    }

    /// <summary>
    /// Assigned first thing in Awake; many static members dereference it, so they need this
    /// component to have awoken.
    /// </summary>
    public static UGlobalParameters handler;

    public GameObject simpleLabel;
    public GameObject furnSize;
    private static int controlCameraCount = 0;

    /// <summary>
    /// Counter-based: each false adds a blocker and each true removes one without going below zero.
    /// Example: false, false, true leaves one blocker, so controlCamera still reads false.
    /// </summary>
    public static bool controlCamera
    {
        get
        {
            return controlCameraCount == 0;
        }
        set
        {
            if (!value)
                controlCameraCount++;
            else if (controlCameraCount > 0)
                controlCameraCount--;
        }
    }

    public static bool EnableDialogGUI { get; set; } = false;
    public static bool EnableSlideGUI { get; set; } = false;
    public static bool showingWallGUI = false;
    private void Awake()
    {
        handler = this;


        app_type = APITelromex.RootDomain;
        
        AppId = DateTime.UtcNow.Ticks.ToString();

        CommonHelper.RunCoroutine(NTPClient.GetDeltaTime(), null);

        balconWallHeight = eWallHeight;

        UGlobalParameters.EnableDialogGUI = true;
        UGlobalParameters.EnableSlideGUI = true;

        clientConfig = new ClientConfig();

        // Maps each plan furniture kind to a lot id string. Values may repeat, as Stair and Stair1
        // do, but keys may not, because Dictionary.Add throws on a duplicate key.
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.Bath, "1");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.Cooker, "20");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.Sink, "1908");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.WC, "6");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.None, "38");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.Colona, "44");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.Shower, "3");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.Stair, "3198");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.Bath1, "121");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.WC1, "591");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.StairU, "604");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.StairS, "585");
        visioFurnitureLots.Add(VisioPlanConfig.Furniture.TypeFurniture.Stair1, "3198");

        // Command-line switches are written to LocalPrefs or deleted from it on every launch, so
        // the stored flags always mirror the current command line before they are read back below.
        var cml = Environment.CommandLine;

        if (cml.Contains("-usetestserver"))
            LocalPrefs.SetInt("useTestServer", 1);
        else
            LocalPrefs.DeleteKey("useTestServer");

        if (cml.Contains("-usewebauthform"))
            LocalPrefs.SetInt("useWebAuthForm", 1);
        else
            LocalPrefs.DeleteKey("useWebAuthForm");

        WWWHelper.useTestServer = LocalPrefs.HasKey("useTestServer");

        // UseWebAuthForm already defaults to true, so this branch can only confirm that value,
        // never turn it off.
        if (LocalPrefs.HasKey("useWebAuthForm"))
            UseWebAuthForm = true;

        // Update checks are turned off whenever the test server is in use.
        if (WWWHelper.useTestServer)
            UpdateManager.DisableCheckUpdate = true;

        LoadManager.useLocalCache = LocalPrefs.HasKey("useLocalCache");

        if (numTypeSelector != null)
            numTypeSelector.SetActive(true);
        
        // Mipmap generation defaults to on when the key is missing; otherwise it is on only when
        // the stored int is 1.
        GraphicSetting.generateMipmaps = LocalPrefs.HasKey("unityMipmaps") ? 
                                        ( LocalPrefs.GetInt("unityMipmaps", 0) == 1 ? true : false) : 
                                        true;

        // Passes a delegate rather than the id itself, so the capture controller reads whichever
        // user is current at each call.
        CommonHelper.RunCoroutine(ScreenCaptureController.Initialize(new Func<string>(
                () => CurrentUser.Id
            )), null);

        if (this.hcp != null)
            this.hcp.InitSubscribes();

        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, false);
    }

    /// <summary>
    /// Starts the label-refresh loop, which lives as long as this component.
    /// </summary>
    private void Start()
    {
        StartCoroutine(RefreshLabelsPos());
        saveVSyncCount = QualitySettings.vSyncCount;
    }


    /// <summary>
    /// Records focus for other code to read, and runs a status check each time the window regains
    /// focus.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        ApplicationInFocus = focus;
        DevDebug.Log("OnapplicationFocus " + focus);
        if (focus)
        {
            StatusManager.CheckNow();
        }
    }

    public static bool ApplicationInFocus = true;

    /// <summary>
    /// Blends the last average with this frame's rate, so each older frame's weight halves.
    /// Example: an average of 60 and a 1/30 s frame give (60 + 30) * 0.5 = 45.
    /// </summary>
    private void Update()
    {
        pointChecked = false;
        averageFPS = (averageFPS + (1f / Time.deltaTime)) * 0.5f;
    }

    private void LateUpdate()
    {
        UpdatePosition();
    }

    /// <summary>
    /// Every 5 seconds, and only in 2D mode, asks the current floor to reposition its labels; it
    /// skips the call when no flat or floor is open.
    /// </summary>
    public IEnumerator RefreshLabelsPos()
    {
        while (true)
        {
            yield return new WaitForSeconds(5f);
            if (URGui.in2D)
            {
                if (ProjectsManager.CurrentFlat != null)
                    if (ProjectsManager.CurrentFlat.currentFloor != null)
                        ProjectsManager.CurrentFlat.currentFloor.UpdateLabelPositions();
            }
        }
    }

    /// <summary>
    /// During InputVCR playback it raycasts at the recorded mouse position, because the live
    /// pointer does not match the replayed input; a hit counts as over UI. Otherwise it asks the
    /// EventSystem about the live pointer, and a missing EventSystem gives false. The answer is
    /// cached until the next Update.
    /// </summary>
    public bool pointOnInterface
    {
        get
        {
            if (pointChecked)
                return pointOnInterfaceLocal;

            if (InputVCR.mode == InputVCRMode.Playback)
            {
                PointerEventData pointer = new PointerEventData(EventSystem.current);
                pointer.position = (Vector2)InputVCR.handler.mousePosition;

                List<RaycastResult> raycastResults = new List<RaycastResult>();
                EventSystem.current.RaycastAll(pointer, raycastResults);

                if (raycastResults.Count > 0)
                {
                    pointOnInterfaceLocal = true;
                    pointChecked = true;
                    return pointOnInterfaceLocal;
                }
            }

            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            {
                pointOnInterfaceLocal = true;
                pointChecked = true;
                return pointOnInterfaceLocal;
            }

            pointOnInterfaceLocal = false;
            pointChecked = true;
            return pointOnInterfaceLocal;
        }
    }

    /// <summary>
    /// Both accessors read handler without a check, so they need Awake to have run.
    /// </summary>
    public static Color FloorPlanColor
    {
        get
        {
            return handler.floorPlanColor;
        }
    }

    public PlanStyle planStyle = PlanStyle.Base;

    public static PlanStyle StyleOfPlan
    {
        get
        {
            return handler.planStyle;
        }
    }

    public float wallSizeVisibleLimit = 10f;

    private static Texture2D texWhite;
    private static Texture2D texWhite_100;
    /// <summary>
    /// Built once on first read and cached in a static; the later white and lightmap textures
    /// follow the same lazy pattern with their own fill colors.
    /// </summary>
    public static Texture WhiteTexture
    {
        get
        {
            if (texWhite != null)
            {
                return texWhite;
            }
            else
            {
                texWhite = new Texture2D(1, 1);
                texWhite.name = "White Texture_donotdelete";
                texWhite.SetPixel(1, 1, new Color(1f, 1f, 1f, 1f));
                texWhite.Apply();
                return texWhite;
            }
        }
    }

    public static Texture2D WhiteTexture_100
    {
        get
        {
            if (texWhite_100 != null)
            {
                return texWhite_100;
            }
            else
            {
                texWhite_100 = new Texture2D(100, 100);
                texWhite_100.name = "White Texture 100x100_donotdelete";

                for (int i = 1; i < 101; i++)
                {
                    for (int j = 1; j < 101; j++)
                    {
                        texWhite_100.SetPixel(i, j, new Color(1f, 1f, 1f, 1f));
                    }
                }
                texWhite_100.Apply();
                return texWhite_100;
            }
        }
    }

    private static Texture2D texWhiteFL;
    public static Texture WhiteTextureForLightmap
    {
        get
        {
            if (texWhiteFL != null)
            {
                return texWhiteFL;
            }
            else
            {
                texWhiteFL = new Texture2D(1, 1);
                texWhiteFL.name = "White TextureLM_donotdelete";
                texWhiteFL.SetPixel(1, 1, new Color(0.2745f, 0.2745f, 0.2745f, 1f));
                texWhiteFL.Apply();
                return texWhiteFL;
            }
        }
    }

    private static Texture2D texWhiteFLL;
    public static Texture WhiteTextureForLightmapLuminous
    {
        get
        {
            if (texWhiteFLL != null)
            {
                return texWhiteFLL;
            }
            else
            {
                texWhiteFLL = new Texture2D(1, 1);
                texWhiteFLL.name = "White TextureLM_lum_donotdelete";
                texWhiteFLL.SetPixel(1, 1, new Color(0.5f, 0.5f, 0.5f, 1f));
                texWhiteFLL.Apply();
                return texWhiteFLL;
            }
        }
    }

    /// <summary>
    /// Filled by AddRoomType; Reset sets it back to null.
    /// </summary>
    public static List<RoomTypeSettings> roomTypes;

    /// <summary>
    /// Creates the list even when the entry is rejected; an entry with a missing or negative id is
    /// skipped. The caption is either a per-language table or a plain string, and a known
    /// translation of the alias overrides it when app_type is APITelromex.RootDomain. Options are
    /// lowercased so later option checks can match lowercase text, and color defaults to white.
    /// </summary>
    public static void AddRoomType(Hashtable hRoom)
    {
        if (roomTypes == null)
            roomTypes = new List<RoomTypeSettings>();

        RoomTypeSettings r = new RoomTypeSettings();
        r.id = CUtility.TryGetInt(hRoom, "id", -1);

        if (r.id < 0)
            return;

        r.alias = CUtility.TryGetValue(hRoom, "alias", "").ToString();


        Hashtable captions = CUtility.TryGetValue(hRoom, "caption", null) as Hashtable;

        if (captions != null)
        {
            r.i18captions = captions;
        }
        else
        {
            r.caption = CUtility.TryGetString(hRoom, "caption", "");
        }

        if (!string.IsNullOrEmpty(r.alias) && LanguageManager.HasTranslate(r.alias) && app_type == APITelromex.RootDomain)
        {
            r.caption = LanguageManager.GetTranslateWord(r.alias);
        }

        r.options = CUtility.TryGetValue(hRoom, "options", "").ToString().ToLower();
        r.color = ColorHelper.RGBFromHex(CUtility.TryGetValue(hRoom, "color", "ffffff").ToString());

        roomTypes.Add(r);
    }

    /// <summary>
    /// Returns the first entry with the id, or null when none matches or the list is missing.
    /// </summary>
    public static RoomTypeSettings GetRoomTypeSettings(int id)
    {
        if (roomTypes != null)
        {
            for (int i = 0; i < roomTypes.Count; i++)
            {
                if (roomTypes[i].id == id)
                    return roomTypes[i];
            }
        }
        return null;
    }


    static RoomTypeSettings _defaultRoomType = null;
    /// <summary>
    /// Picks the first entry whose options contain "isdefault", else the first entry, and caches
    /// it. Entries added later do not change the cached choice, and Reset clears roomTypes but not
    /// this cache.
    /// </summary>
    public static RoomTypeSettings DefaultRoomType
    {
        get
        {
            if (_defaultRoomType != null)
                return _defaultRoomType;

            if (roomTypes == null || roomTypes.Count <= 0)
                return null;

            _defaultRoomType = roomTypes[0];
            for (int i = 0; i < roomTypes.Count; i++)
            {
                if (roomTypes[i].options.Contains("isdefault"))
                {
                    _defaultRoomType = roomTypes[i];
                    break;
                }
            }

            return _defaultRoomType;
        }
    }

    /// <summary>
    /// Returns 0 when no room types are loaded.
    /// </summary>
    public static int DefaultRoomTypeId
    {
        get
        {
            if (DefaultRoomType == null)
                return 0;
            else
                return DefaultRoomType.id;
        }
    }

    /// <summary>
    /// Lowercases the option to match the lowercased stored options; the match is a substring test,
    /// so "default" also matches "isdefault".
    /// </summary>
    public static bool RoomTypeHasOption(int id, string option)
    {
        if (roomTypes == null || roomTypes.Count <= 0)
            return false;

        RoomTypeSettings rts = UGlobalParameters.GetRoomTypeSettings(id);
        return (rts != null && !string.IsNullOrEmpty(rts.options) && rts.options.Contains(option.ToLower()));
    }

    /// <summary>
    /// Exact, case-sensitive alias match; returns 0 when nothing matches or no types are loaded,
    /// the same value DefaultRoomTypeId gives when empty.
    /// </summary>
    public static int RoomTypeIdByAlias(string alias)
    {
        if (roomTypes == null || roomTypes.Count <= 0)
            return 0;

        for (int i = 0; i < roomTypes.Count; i++)
        {
            if (roomTypes[i].alias.Equals(alias))
            {
                return roomTypes[i].id;
            }
        }

        return 0;
    }


    public Dictionary<VisioPlanConfig.Furniture.TypeFurniture, string> visioFurnitureLots = new Dictionary<VisioPlanConfig.Furniture.TypeFurniture, string>();

    private int saveVSyncCount = 1;
}
