/*
 * Hosts a developer control panel that is both a screen-area window and a large static toolbox:
 * handlers wired to UI controls edit the open flat (rotate, mirror, shift, relight, export), while
 * static fields hold render and widget settings that other code reads directly. Widget pages go
 * through SwitchToPage, whose coroutine switches view mode, sets currWidgetPage and stores a close
 * action that OnStopGUIWidgetPage runs later, and UpdateCameraPosition fits the camera with
 * SetupCamToPosition and CalcDH. ExportWidgetIE builds semicolon-separated render task strings,
 * lets UpdateRenderDataStringByConfigName apply the tariff's quality config, and posts them as
 * paid-product requests. Awake must run before Start and before the static helpers that read
 * handler, and a project must have been reported through InitSubscribes before OnEnable, which
 * reads options from currentFlat.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;


/// <summary>
/// One instance is expected: Awake stores it in the static handler that GetHiddenSettings,
/// UpdateShaderVersion, GetWidgetPreviews, DeleteWidget, DoWidgetActions and the BuildVR export
/// read, and Start registers it with the left screen area controller.
/// </summary>
public class HiddenControlPanel : MonoBehaviour, IScreenAreaWindow
{
    /// <summary>
    /// Widget page kinds. SwitchToPageIE stores the requested value in currWidgetPage; None means
    /// no page is open, which makes OnStopGUIWidgetPage return at once and makes SwitchToPageIE
    /// discard any leftover close action.
    /// </summary>
    public enum GUIWidgetPage
    {
        None,
        Plan,
        Top,
        View3D,
        View360,
        Walk,
        Tour,
        QR,
        WalkLite, BuildVR
    }

    /// <summary>
    /// Template button that ShowFurnList clones once per furniture of the current floor; the clones
    /// are placed under the template's parent and destroyed again by CloseFurnList.
    /// </summary>
    public Button selectFurnButton;

    public GameObject furnitureList;
    public GameObject paintsList;
    public GameObject comunicationControl;
    public ApartmentSelector apSelector;
    public CustomFavManager customFavManager;
    public CustomSetsManager customSetsManager;
    public FlatColorSetsManager flatColorsManager;
    /// <summary>
    /// Its interactable flag is switched off while a sub-list or baloon (furniture list, paints,
    /// app selector, favourites, sets, flat colours) is open and switched back on by the matching
    /// close handler.
    /// </summary>
    public CanvasGroup cg;
    /// <summary>
    /// Moved by DragThis while the panel is dragged, and used by OnEnable as the root under which
    /// template objects are searched by name.
    /// </summary>
    public RectTransform myParent;

    /// <summary>
    /// Reconfigured by ActivateImageEffects, which turns it on at intensity 0.5 with lightColor.
    /// </summary>
    public Light sun;
    public Color lightColor;

    /// <summary>
    /// Filled by TrySetupAllFurnitutre as readyCount / lots.Count, so it runs from 0 to 1 over the
    /// processed lots.
    /// </summary>
    public Slider allFurnLoadProgress;
    public Text allFurnProgressText;

    /// <summary>
    /// Receives the statistics text built by OnCalculateSelectedInfo, or "Nothing!" when no object
    /// has been clicked.
    /// </summary>
    public Text objectInfoOut;
    /// <summary>
    /// Updated once per second by FPSUpdateIE while the component is enabled.
    /// </summary>
    public Text fpsCounter;

    #region Toggles

    /// <summary>
    /// tMasterInMasterProject and tUseTestServer are synced from global state in Start and
    /// tUseOldFont in GetHiddenSettings; their change handlers below write the values back.
    /// </summary>
    public Toggle tMasterInMasterProject;
    public Toggle tUseTestServer;
    public Toggle tUseLocalCache;
    public Toggle tUseNewPLanStyle;
    public Toggle tRenderToVray3;
    public Toggle tRenderToLuxcore;
    public Toggle tUseOldFont;

    #endregion

    /// <summary>
    /// Free text that the BuildVR export puts into its additionalImportParams value when it is not
    /// empty.
    /// </summary>
    public InputField additionalImportParams;

    /// <summary>
    /// Shows the value written by OnExportLight and is parsed as the target intensity by
    /// OnImportLight.
    /// </summary>
    public InputField ifLightsResult;

    /// <summary>
    /// Comma-separated lot ids used by TrySetupAllFurnitutre; when empty, the whole furniture group
    /// of the catalog is fetched instead.
    /// </summary>
    public InputField ifTestLots;
    /// <summary>
    /// Bound to the "Fast import model" toggle that OnEnable creates.
    /// </summary>
    public static bool ImportObjectFast { get; set; } = false;
    /// <summary>
    /// Created lazily in OnEnable by cloning an existing render toggle, so it exists only after the
    /// first enable.
    /// </summary>
    private Toggle tImportObjectFast;

    /// <summary>
    /// Created the same way; its listener writes straight into SnapsManager.SnapToVisibleOnly.
    /// </summary>
    private Toggle tSnapToVisibleOnly;
    /// <summary>
    /// Cloned in OnEnable from the button named "By SELECTED wall" and rewired to the confirming
    /// MoveFloorToZero overload.
    /// </summary>
    private Button btFloorToZero;

    /// <summary>
    /// Base width from which WidthWOTabStep subtracts TabStep and a 5-unit margin: 320 − 25 − 5 =
    /// 290.
    /// </summary>
    private float width = 320;

    /// <summary>
    /// Maps each cloned list button to the furniture it selects. ShowFurnList fills it,
    /// OnSelectFurn reads it, and CloseFurnList destroys the keys and replaces the map with a new
    /// empty one.
    /// </summary>
    private Dictionary<GameObject, FurnitureControl> furnDictionary = new Dictionary<GameObject, FurnitureControl>();
    /// <summary>
    /// Process-wide render flags that other code reads directly; PrepareToLPreset and ResetConfigs
    /// overwrite several of them at once.
    /// </summary>
    public static bool useCustomResolution = false;
    public static bool animationAround = false;
    public static bool disableCeil = false;
    public static bool useLocalStoregeForLoadLots = false;
    public static bool renderToPNG = false;
    public static bool enableProAccount = false;
    public static bool useCustomPlanResolution = false;
    public static bool addLightToDarkRooms = true;
    public static bool useTestCatalog = true;
    public static bool useNewArrows = true;

    /// <summary>
    /// Mirrors the flat option useExpocorrection when the panel is enabled; OnExpoCorrection writes
    /// changes back.
    /// </summary>
    public Toggle tgUseExpocorrection;
    /// <summary>
    /// Mirrors the flat option hideCutedMeshLightWhole when the panel is enabled;
    /// OnHideCutedMeshLightWhole writes changes back.
    /// </summary>
    public Toggle tgHideCutedMeshLightWhole;
    public static bool exportFullHouse = false;

    /// <summary>
    /// Replaced by ExportToU3D on each export and handed to the upload so it can report progress.
    /// </summary>
    private ProgressBarItem pi = new ProgressBarItem();

    /// <summary>
    /// Kept as strings because they come from input fields; SetupCamToPosition and
    /// GoToStart360Position read them with float.Parse, which throws on text that is not a number.
    /// </summary>
    public static string strRenderWidth = "2000";
    public static string strRenderHeight = "2000";
    public static string strYAngleCamConstant = "45";
    public static string strXAngleCamConstant = "45";
    /// <summary>
    /// Restored to "1.4" by Reset together with cutScene and sSliceColor.
    /// </summary>
    public static string cutHeight = "1.4";
    public static string strPlanWidth = "2560";
    public static string strPlanHeight = "1920";
    /// <summary>
    /// Hex colour string; Reset restores this value together with the cut settings.
    /// </summary>
    public static string sSliceColor = "3e4852";
    /// <summary>
    /// Defaults that ResetAOSettings restores and pushes back into the two sliders.
    /// </summary>
    public static float aoRadius = 0.3f;
    public static float aoAmount = 0.4f;
    /// <summary>
    /// Overwritten by the plan export from wSettings.planPadding; int.TryParse leaves 0 when that
    /// text is not an integer.
    /// </summary>
    public static int freePixels = 50;

    /// <summary>
    /// Written into the 360 export string as the lookAt value with three decimals per component.
    /// </summary>
    public static Vector3 lookAtWidget3D360 = Vector3.zero;

    public static bool bySubstrate = false;
    public static bool useSpeshialDirtShader = false;
    public static bool isLandscape = true;

    /// <summary>
    /// Cut and visibility flags flipped by the On... toggle handlers below; PrepareToLPreset sets
    /// several of them to true and ResetConfigs sets most of them back to false.
    /// </summary>
    public static bool dontBuildEnv = false;
    public static bool cutScene = false;
    public static bool disableLights = false;
    public static bool sphereView = false;
    public static bool disableAO = false;
    public static bool useCustomAO = false;
    public static bool useCoronaRender = false;
    public static bool disableSun = false;
    /// <summary>
    /// When true, SetupCamToPosition ignores its cutScene argument, so the rotation centre stays at
    /// the bounds centre and no corner is clamped to the cut height.
    /// </summary>
    public static bool dontShiftByCutingWalls = true;


    /// <summary>
    /// 0 means no custom config, which is what useCustomConfig tests; PrepareToLPreset sets 2,
    /// ResetConfigs sets 0, and ChooseRenderConfig sets the index of the chosen config button.
    /// </summary>
    public static int selectedRenderConfigType = 0;
    /// <summary>
    /// Created on first use by EnableVPNChecker on its own new GameObject, then only enabled or
    /// disabled with the panel.
    /// </summary>
    VPNConnectionChecker vpnChecker;

    /// <summary>
    /// Dropdown that CreateRenderVray3ConfigList empties and disables unless it already holds more
    /// than one option.
    /// </summary>
    public UnityEngine.UI.Dropdown renderConfigsList;
    /// <summary>
    /// Filled by CreateMaterialVersionsList with one option per known materials version; selecting
    /// an option writes that version into the flat.
    /// </summary>
    public UnityEngine.UI.Dropdown materialVersionsList;
    /// <summary>
    /// Labels created by CreateURList: the redo entries first, then the undo entries, so list index
    /// and history position can be compared in OnSetToURState.
    /// </summary>
    List<GameObject> urObjects = new List<GameObject>();


    /// <summary>
    /// Persisted per user under "userHiddenSettings": GetHiddenSettings loads it into the static
    /// strings, and UpdateHiddenSettings saves the whole object after a change.
    /// </summary>
    private static UserHiddenSettings hSettings = new UserHiddenSettings();
    /// <summary>
    /// Browser view instance; Update destroys it when Escape is pressed.
    /// </summary>
    private static GameObject webView = null;

    /// <summary>
    /// Set by ExportToU3D while its upload runs and checked by the export and resave handlers so
    /// they do not start during that upload.
    /// </summary>
    private bool inProgress;

    /// <summary>
    /// Built by InitWidgetSettings from the profile setting "widgetLimits", or from defaults that
    /// are then stored back to the profile.
    /// </summary>
    public static WidgetSettingsLimits wSettingsLimits;

    public Toggle t_showHiddenLots;
    public Toggle t_renderToPNG;
    /// <summary>
    /// Its text is submitted as a project source by StartLoadNewProject().
    /// </summary>
    public InputField i_projectURL;
    /// <summary>
    /// CreateURList rebuilds the labels only while this object is active, so ShowURList activates
    /// it first.
    /// </summary>
    public GameObject urListObject;
    /// <summary>
    /// Template label cloned once per undo or redo entry by AddURLabel.
    /// </summary>
    public GameObject urLabel;
    /// <summary>
    /// Number of redo labels, which is also the list index of the first undo label; OnSetToURState
    /// measures clicks against it.
    /// </summary>
    private int currentUrIndex;
    /// <summary>
    /// Close action for the open widget page, run before the next page switch and by
    /// OnStopGUIWidgetPage; SwitchToPageIE drops it when no page is open.
    /// </summary>
    private static System.Action actionAfterCloseWidgetPage;
    public GameObject customResGroup;
    public Text AOamountText;
    public Text AORadiusText;
    public Slider aoAmountSlider;
    public Slider aoRadiusSlider;
    /// <summary>
    /// ChooseRenderConfig hides this button's parent to close the config chooser.
    /// </summary>
    public GameObject renderConfigButton;
    public Text configText;
    private bool canCreate;
    /// <summary>
    /// ChooseRenderConfig stores the index of the chosen object in this list as
    /// selectedRenderConfigType.
    /// </summary>
    private List<GameObject> renderConfigs = new List<GameObject>();

    /// <summary>
    /// Keys for "key=value" pairs inside render task strings, produced by GetRenderConfigPair and
    /// GetRenderOverrideConfigPair.
    /// </summary>
    public const string RCFileSufix = "rcFileSufix";
    public const string RCOverrideFileSufix = "rcOverrideFileSufix";

    /// <summary>
    /// The presence of the stored key turns the flag on; its stored value is not read.
    /// </summary>
    public static void InitParams()
    {
        // Reading only HasKey means any stored value, including 0, enables local storage for lots.
        useLocalStoregeForLoadLots = LocalPrefs.HasKey("useLocalStoregeForLoadLots");
    }

    /// <summary>
    /// Re-entry guard shared by both texture-freeing handlers: it is cleared while one purge
    /// coroutine runs and set again in that coroutine's completion callback, so a 2D and a 3D purge
    /// cannot overlap.
    /// </summary>
    private bool enableDestroyTexturesButton = true;

    /// <summary>
    /// Backing field written only through the property below, so every assignment reaches the
    /// subscribers.
    /// </summary>
    private static bool administaratorModeEnabled;
    public static event System.Action<bool> OnAdministaratorModeChange;

    /// <summary>
    /// The setter raises OnAdministaratorModeChange on each assignment, even when the value does
    /// not change; Start assigns true once.
    /// </summary>
    public static bool AdministaratorModeEnabled
    {
        get { return administaratorModeEnabled; }
        private set
        {
            administaratorModeEnabled = value;
            if (OnAdministaratorModeChange != null)
            {
                OnAdministaratorModeChange(value);
            }
        }
    }

	/// <summary>
	/// Builds the key=value pair for a config suffix, e.g. "abc" gives "rcFileSufix=abc".
	/// </summary>
	public static string GetRenderConfigPair(string sufix)
	{
		return RCFileSufix + "=" + sufix;
	}

	/// <summary>
	/// Same for the override key; the widget exports pass "max_preset", which gives
	/// "rcOverrideFileSufix=max_preset".
	/// </summary>
	public static string GetRenderOverrideConfigPair(string sufix)
	{
		return RCOverrideFileSufix + "=" + sufix;
	}

	/// <summary>
	/// True for any selectedRenderConfigType other than 0.
	/// </summary>
	public static bool useCustomConfig
    {
        get { return selectedRenderConfigType != 0; }
    }

    /// <summary>
    /// Null-propagating shortcut to the current project's flat; it is null while no project has
    /// been reported.
    /// </summary>
    Flat currentFlat
    {
        get
        {
            return currentProject?.Flat;
        }
    }
    /// <summary>
    /// Set only by OnCurrentProjectChange, so it stays null until InitSubscribes has run and a
    /// project change has arrived.
    /// </summary>
    Project currentProject;

    /// <summary>
    /// Runs before Start, so handler is already set when GetHiddenSettings uses it there; isRunning
    /// true keeps Show from re-activating a panel that is already live.
    /// </summary>
    private void Awake()
    {
        handler = this;
        Debug.Log("Device name: " + SystemInfo.deviceName);
        isRunning = true;
    }

    /// <summary>
    /// Must be called from outside; without it currentProject, and with it currentFlat, stay null.
    /// </summary>
    public void InitSubscribes()
    {
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }

    /// <summary>
    /// Stores the project and re-checks widget settings for its flat; with a null project
    /// InitWidgetSettings receives a null flat and only refreshes the limits.
    /// </summary>
    void OnCurrentProjectChange(Project project)
    {
        currentProject = project;
        InitWidgetSettings(currentFlat);
    }

    public void HideWindow()
    {
    }

    /// <summary>
    /// GetHiddenSettings runs before the toggles are synced because it also sets tUseOldFont
    /// through handler; admin mode is switched on here, which notifies subscribers.
    /// </summary>
    private void Start()
    {
        UITMain.LeftScreenAreaController.RegistryWindow(this);
        GetHiddenSettings();
        AdministaratorModeEnabled = true;
        UGlobalParameters.clientConfig.showExport = true;
        if (tMasterInMasterProject != null)
        {
            tMasterInMasterProject.isOn = UGlobalParameters.MasterInMasterProject;
        }
        if (tUseTestServer != null)
        {
            tUseTestServer.isOn = WWWHelper.useTestServer;
        }
    }

    /// <summary>
    /// Shifts the current floor horizontally so the centre of its bounds lands on the world origin
    /// in x and z. Only works in 2D. The shift is the bounds centre with y zeroed: centre (3, 1,
    /// −2) gives shift (3, 0, −2), which is subtracted from the plan objects, the pano cameras and
    /// the tour links, after which the space limiter is refreshed and the camera re-centred.
    /// </summary>
    public static void MoveFloorToZero(Floor floor)
    {
        if (URGui.in3D)
        {
            UITHintManager.ShowHint("Movement is only available in 2D.");
            return;
        }

        var floorBounds = CameraControl.GetBoundsOfCurrentFloor(true, false);
        var shift = floorBounds.center;
        // Height is left untouched so the floor keeps its level.
        shift.y = 0;

        Debug.Log("Scene bounds size " + floorBounds.size + " \nScene bounds center " + floorBounds.center);
        Debug.Log(string.Format("Shift vector: {0}", shift));


        // Only the second level under root2DObject is moved: the direct children act as containers
        // and keep their own positions.
        for (int g = 0; g < floor.root2DObject.transform.childCount; g++)
        {
            var child = floor.root2DObject.transform.GetChild(g);
            for (int i = 0; i < child.childCount; i++)
            {
                child.GetChild(i).position -= shift;
            }
        }

        // Rebuild after the plan objects have moved so the derived floor geometry follows them.
        floor.ReBuildCommonFloor(false);

        // Pano cameras and tour links are kept outside the 2D hierarchy, so they need the same
        // shift applied separately to stay aligned with the plan.
        foreach (var cam in CamerasManager.PanoCameras(floor.myFlat))
        {
            cam.position -= shift;
        }

        foreach (var link in PanoManager.GetTourLinks(floor))
        {
            link.position -= shift;
        }

        // The space limiter is refreshed after everything has moved so its limits match the new
        // position.
        SpaceLimiter.UpdateCurrent();

        CommonHelper.RunCoroutine(CameraControlFunctions.CenterCamera());
        UITHintManager.ShowHint("Floor moved to zero.");
    }

    /// <summary>
    /// Turns the main camera into the centre of a three-screen view: two copies are parented to it
    /// and turned −90° and +90° about their local Y, all three get the same vertical field of view,
    /// and every connected display is activated. Left goes to display 0, the main camera to display
    /// 1 and the right copy to display 2.
    /// </summary>
    public void ActivateThreeDisplayView()
    {
        Camera defaultView = CCamera.main;

        var leftView = ScreenShotManager.CopyCam(defaultView);
        // Parenting with zero local position keeps both side views locked to the main camera as it
        // moves.
        leftView.transform.parent = defaultView.transform;
        leftView.transform.localPosition = Vector3.zero;
        leftView.transform.localRotation = Quaternion.Euler(0, -90, 0);

        var rightView = ScreenShotManager.CopyCam(defaultView);
        rightView.transform.parent = defaultView.transform;
        rightView.transform.localPosition = Vector3.zero;
        rightView.transform.localRotation = Quaternion.Euler(0, 90, 0);

        // The side cameras are turned by exactly 90°, so this one field of view, derived from 90
        // with FOV.Hor2Vert, is what decides whether the three images meet at their edges.
        float fov = FOV.Hor2Vert(90f);
        leftView.fieldOfView = rightView.fieldOfView = defaultView.fieldOfView = fov;

        // Displays other than the primary one stay inactive until Activate is called, so a camera
        // targeting them would show nothing before this.
        for (int i = 0; i < UnityEngine.Display.displays.Length; i++)
        {
            UnityEngine.Display.displays[i].Activate();
        }

        leftView.targetDisplay = 0;
        defaultView.targetDisplay = 1;
        rightView.targetDisplay = 2;
    }

    /// <summary>
    /// Leaves a list that already holds more than one option alone; otherwise replaces the options
    /// with an empty list and disables the dropdown.
    /// </summary>
    private void CreateRenderVray3ConfigList()
    {
        if (renderConfigsList.options != null && renderConfigsList.options.Count > 1)
        {
            return;
        }
        renderConfigsList.options = new List<Dropdown.OptionData>();
        renderConfigsList.interactable = false;
    }

    /// <summary>
    /// Two paths: when the dropdown was built before (more than one option) only the selection is
    /// moved to the current version; otherwise the options are built from
    /// MaterialsVersion.MaterialsListVersions and the change listener is added. Because the
    /// listener is added only on the build path, repeated calls from UpdateShaderVersion do not
    /// stack listeners.
    /// </summary>
    private void CreateMaterialVersionsList()
    {
        int ind = 0;
        if (materialVersionsList.options != null && materialVersionsList.options.Count > 1)
        {
            // Finds the index of the current version; with versions [A, B, C] and current B the
            // selection becomes 1. If no entry matches, index 0 is selected.
            for (int i = 0; i < MaterialsVersion.MaterialsListVersions.Count; i++)
            {
	           
	            if (MaterialsVersion.CurrentVersion == MaterialsVersion.MaterialsListVersions[i])
	            {
		            ind = i;
	            }
            }

            materialVersionsList.value = ind;
            materialVersionsList.RefreshShownValue();
            return;
        }

        // With no list or a single version there is nothing to choose, so the dropdown is
        // disabled.
        if (MaterialsVersion.MaterialsListVersions == null || MaterialsVersion.MaterialsListVersions.Count <= 1)
        {
            materialVersionsList.interactable = false;
            return;
        }

        materialVersionsList.options = new List<Dropdown.OptionData>();

        ind = 0;
        for (int i = 0; i < MaterialsVersion.MaterialsListVersions.Count; i++)
        {
	        // Option texts are the version values' ToString, in list order, so option index equals
	        // list index.
	        materialVersionsList.options.Add(new Dropdown.OptionData(MaterialsVersion.MaterialsListVersions[i].ToString()));
            if (MaterialsVersion.CurrentVersion == MaterialsVersion.MaterialsListVersions[i])
            {
	            ind = i;
            }
        }

        materialVersionsList.value = ind;
        materialVersionsList.RefreshShownValue();

        materialVersionsList.onValueChanged.AddListener(delegate (int i) {
                // The index is bounds-checked against the live list before the version is written
                // as the flat option "materialsVersion".
                if (MaterialsVersion.MaterialsListVersions != null && i < MaterialsVersion.MaterialsListVersions.Count)
                {
                    currentFlat.SetOption("materialsVersion", MaterialsVersion.MaterialsListVersions[i]);
                }
        });
    }

    /// <summary>
    /// Each enable starts the VPN checker and the FPS coroutine, copies flat options into the
    /// toggles, creates the extra toggles once, clones the rotate-plan and helper buttons from
    /// named templates, refreshes the two dropdowns and clones the reset-to-zero button once. It
    /// reads currentFlat options directly, so a project must already be set.
    /// </summary>
    private void OnEnable()
    {
        EnableVPNChecker(true);
        StartCoroutine(FPSUpdateIE());

        // The render toggle kept for that engine is made non-interactive; its handler
        // OnRenderToVRay3 does nothing either way.
        tRenderToVray3.interactable = false;
        tRenderToLuxcore.SetValue(currentFlat.GetOption("renderToLuxcore", false));

        tgUseExpocorrection.SetValue(currentFlat.GetOption("useExpocorrection", false));
        tgHideCutedMeshLightWhole.SetValue(currentFlat.GetOption("hideCutedMeshLightWhole", false));

        // Created only on the first enable; later enables just sync the state from
        // ImportObjectFast.
        if (tImportObjectFast == null)
        {
            tImportObjectFast = AddNewToggle(tRenderToLuxcore.gameObject, "Fast import model");
            tImportObjectFast.onValueChanged.RemoveAllListeners();
            tImportObjectFast.onValueChanged.AddListener((bool val) =>
            {
                ImportObjectFast = val;
            });
        }
        tImportObjectFast.SetValue(ImportObjectFast);

        // Same lazy pattern; its listener writes straight into SnapsManager.SnapToVisibleOnly.
        if (tSnapToVisibleOnly == null)
        {
            tSnapToVisibleOnly = AddNewToggle(tRenderToLuxcore.gameObject, "Snap to visible only");
            tSnapToVisibleOnly.onValueChanged.RemoveAllListeners();
            tSnapToVisibleOnly.onValueChanged.AddListener((bool val) =>
            {
                SnapsManager.SnapToVisibleOnly = val;
            });
        }
        tSnapToVisibleOnly.SetValue(SnapsManager.SnapToVisibleOnly);

        // The group's input text is converted with CUtility.ToFloat at click time and the whole
        // flat is rotated by that many degrees around the current floor's bounds centre.
        AddNewInputButtonGroup(myParent.gameObject, "Rotate plan", "", "Rotate", (string str) =>
        {
            RotatePlan(currentFlat, CUtility.ToFloat(str));
        });

        // Copies the lower floor's substrate settings onto the current floor's substrate; all
        // preconditions are checked inside CopySubstrateFromDownFloor.
        AddNewButtonGroup(myParent.gameObject,"Copy substrate from down floor", () =>
        {
            CopySubstrateFromDownFloor();
            UITHintManager.ShowHint("Copy substrate from down floor click!");
        });

        // Moves furniture to the floor matching its height; the preconditions are checked inside
        // PlaceFurnituresByFloors.
        AddNewButtonGroup(myParent.gameObject, "Replace furnitures by floors", () =>
        {
            PlaceFurnituresByFloors();
            UITHintManager.ShowHint("Place furnitures by floors by abcolute hieght on floor.");
        });

        CreateRenderVray3ConfigList();
        CreateMaterialVersionsList();

        // Built once: the template is found by name under the panel object held by
        // UGlobalParameters and cloned next to the original.
        if (btFloorToZero == null)
        {
            var resetBtn = CUtility.GetObjectByName(UGlobalParameters.handler.hcp.gameObject, "By SELECTED wall");
            if (resetBtn != null)
            {
                btFloorToZero = Instantiate(resetBtn, resetBtn.transform.parent).GetComponent<Button>();
                if (btFloorToZero != null)
                {
                    btFloorToZero.name = "Reset floor to zero";
                    var txt = btFloorToZero.GetComponentInChildren<Text>();
                    if (txt != null)
                    {
                        txt.text = "Resetting the layout to zero";
                    }

                    // Replacing onClick with a new ButtonClickedEvent also drops the persistent
                    // listeners copied from the template, which RemoveAllListeners alone would
                    // keep.
                    btFloorToZero.onClick.RemoveAllListeners();
                    btFloorToZero.onClick = new Button.ButtonClickedEvent();
                    // The parameterless method group resolves to the instance overload of
                    // MoveFloorToZero, which asks for confirmation before moving the floor.
                    btFloorToZero.onClick.AddListener(MoveFloorToZero);
                }
            }
        }
    }

    /// <summary>
    /// Requires an open flat in 2D, a lower floor with a substrate and a substrate on the current
    /// floor. The lower substrate is serialised, its url swapped for the current one, and the
    /// result applied to the current substrate, so the current floor keeps its own image source but
    /// takes every other serialised setting from the lower floor.
    /// </summary>
    private void CopySubstrateFromDownFloor()
    {
        var flat = ProjectsManager.CurrentFlat;

        if (flat == null || URGui.in3D || flat.DownFloor == null)
        {
            UITHintManager.ShowHint("Open project and go to second floor in 2D");
            return;
        }

        if (flat.DownFloor.substrate == null)
        {
            UITHintManager.ShowHint("Down floor don't have substrate");
            return;
        }

        if (flat.currentFloor.substrate == null)
        {
            UITHintManager.ShowHint("Load substrate to current");
            return;
        }

        var ss = flat.DownFloor.substrate.SerializeToFS();
        // Keeping the current url is what stops the copy from replacing the image itself.
        ss.url = flat.currentFloor.substrate.Url;

        flat.currentFloor.substrate.UpdateFromFS(ss);
    }

    /// <summary>
    /// Moves each piece of furniture whose world height belongs to another floor into that floor.
    /// It runs only in 3D, with at least two floors, while the last floor is current; any other
    /// state just shows a hint.
    /// </summary>
    private void PlaceFurnituresByFloors()
    {
        var flat = ProjectsManager.CurrentFlat;

        if (flat == null || flat.floors == null || URGui.in2D || flat.floors.Count < 2 || flat.currentFloor != flat.floors[flat.floors.Count - 1])
        {
            UITHintManager.ShowHint("Open a project with two or more floors and switch to last floor in3D");
            return;
        }

        foreach (var floor in flat.floors)
        {
            if (floor.furnitures == null || floor.furnitures.Count <= 0)
                continue;

            // Iterates backwards because items are removed from floor.furnitures while looping.
            for (var i = floor.furnitures.Count - 1; i >= 0; i--)
            {
                var furniture = floor.furnitures[i];
                var furnitureHeight = furniture.instanceGO.transform.position.y;

                // The furniture's world y picks the floor whose height range contains it.
                var floorByFurnitureHeight = flat.GetFloorByHeight(furnitureHeight);

                // Furniture already on the floor its height points to stays where it is.
                if (floorByFurnitureHeight == floor) continue;

                // A group cannot span floors, so the group is cleared and removed from its floor
                // before its member is moved.
                if (furniture.inGroup)
                {
                    GroupControl gc = furniture.myGroup;
                    gc.ClearFurnitures();
                    gc.myFloor.RemoveGroup(gc);
                }

                // Adds (source TotalYPosition − target TotalYPosition) to y before reparenting
                // under the target floor; from a floor at 0 to one at 3 the object moves by −3.
                furniture.transform.position += (floor.TotalYPosition - floorByFurnitureHeight.TotalYPosition) * Vector3.up;
                floor.furnitures.Remove(furniture);
                // The list move, the 2D and 3D reparenting and the myFloor update must all happen
                // together to keep the floor lists and the hierarchy consistent.
                floorByFurnitureHeight.furnitures.Add(furniture);
                floorByFurnitureHeight.PlaceUnder2DFurnitureRoot(furniture.gameObject);
                floorByFurnitureHeight.Place3DObjectUnderThis(furniture.instanceGO);
                furniture.myFloor = floorByFurnitureHeight;
            }

            // Raised for each floor that has furniture, whether or not anything moved.
            floor.CallOnFloorChange();
        }
    }

    /// <summary>
    /// Lazily creates the checker on its own new root GameObject the first time, then only toggles
    /// its enabled flag.
    /// </summary>
    private void EnableVPNChecker(bool en)
    {
        if (vpnChecker == null)
        {
            vpnChecker = new GameObject("VPN checker").AddComponent<VPNConnectionChecker>();
        }

        if (vpnChecker != null)
        {
            vpnChecker.enabled = en;
        }
    }

    /// <summary>
    /// Clones source next to itself (same parent), names the clone and sets the first child Text to
    /// goName; returns the clone's Toggle, or null when the source has none.
    /// </summary>
    public static Toggle AddNewToggle(GameObject source, string goName)
    {
        GameObject toggleGO = Instantiate(source, source.transform.parent);
        toggleGO.name = goName;
        Text txt = toggleGO.GetComponentInChildren<Text>();
        if (txt != null)
        {
            txt.text = goName;
        }
        return toggleGO.GetComponent<Toggle>();
    }

    /// <summary>
    /// Clones the group named "Rotate selected group" under root and wires its button to pass the
    /// input's current text to buttonOnClick; does nothing when that template is missing. capGroup
    /// becomes the clone's name and capButton its button caption.
    /// </summary>
    void AddNewInputButtonGroup(GameObject root, string capGroup, string capInput, string capButton, System.Action<string> buttonOnClick)
    {
        GameObject sampleGO = CUtility.GetObjectByName(root, "Rotate selected group");

        if (sampleGO == null)
        {
            return;
        }

        GameObject groupGO = Instantiate(sampleGO, sampleGO.transform.parent);
        groupGO.name = capGroup;
        InputField inpt = groupGO.GetComponentInChildren<InputField>();
        Button btt = groupGO.GetComponentInChildren<Button>();
        Text txt = btt.GetComponentInChildren<Text>();
        if (txt != null)
        {
            txt.text = capButton;
        }
        btt.onClick.RemoveAllListeners();
        btt.onClick.AddListener(() =>
        {
            // The text is read at click time, not when the group is built.
            buttonOnClick(inpt.text);
        });
    }

    /// <summary>
    /// Clones the object named "TESTBUTTON" under root, captions it and wires buttonOnClick; does
    /// nothing when that template is missing.
    /// </summary>
    void AddNewButtonGroup(GameObject root, string capButton, UnityEngine.Events.UnityAction buttonOnClick)
    {
        var sampleGo = CUtility.GetObjectByName(root, "TESTBUTTON");

        if (sampleGo == null)
            return;

        var buttonGO = Instantiate(sampleGo, sampleGo.transform.parent);
        buttonGO.name = capButton;
        var btt = buttonGO.GetComponentInChildren<Button>();
        var txt = btt.GetComponentInChildren<Text>();

        if (txt != null)
        {
            txt.text = capButton;
        }

        // Only persistent listener 0 copied from the template is switched off, so the clone does
        // not also run the template's own click action; any further persistent listeners remain
        // active.
        btt.onClick.SetPersistentListenerState(0, UnityEventCallState.Off);
        btt.onClick.AddListener(buttonOnClick);
    }

    /// <summary>
    /// Refreshes the FPS text once per second; the enabled check ends the loop when only the
    /// component is disabled, since disabling the component alone does not stop its coroutines.
    /// </summary>
    IEnumerator FPSUpdateIE()
    {
        while (enabled)
        {
            yield return new WaitForSeconds(1);
            fpsCounter.text = string.Format("FPS: {0}", UGlobalParameters.FPS.ToString("f0"));
        }
    }

    private bool dragging = false;
    /// <summary>
    /// Starts a drag only if none is running, so repeated calls cannot stack drag coroutines.
    /// </summary>
    public void BeginDrag()
    {
        if (!dragging)
        {
            StartCoroutine(DragThis());
        }
    }

    /// <summary>
    /// Each frame moves myParent by the mouse movement since the previous frame, until the left
    /// button is released.
    /// </summary>
    IEnumerator DragThis()
    {
        dragging = true;
        Vector3 bPos = InputVCR.handler.mousePosition;
        while (true)
        {
            if (InputVCR.handler.GetMouseButtonUp(0))
            {
                break;
            }

            // Adding the frame delta instead of setting an absolute position keeps the grab offset
            // between pointer and panel.
            myParent.position += InputVCR.handler.mousePosition - bPos;
            bPos = InputVCR.handler.mousePosition;
            yield return null;
        }

        dragging = false;
    }

    /// <summary>
    /// isRunning false lets Show activate the panel again; the render clip frame is hidden with the
    /// panel.
    /// </summary>
    private void OnDisable()
    {
        EnableVPNChecker(false);
        isRunning = false;
        RenderClipFrameDrawer.Enable(false);
    }

    /// <summary>
    /// Clears the limits and restores only the cut settings and slice colour; all other static
    /// render settings keep their values.
    /// </summary>
    public static void Reset()
    {
        wSettingsLimits = null;
        cutScene = false;
        cutHeight = "1.4";
        sSliceColor = "3e4852";
    }

    /// <summary>
    /// Refreshes the widget limits and clears each render-quality alias of the flat that the
    /// current tariff does not offer for widgets. With reset true the cut settings are restored
    /// first. A null flat skips the alias checks, but StrokeManagher.Init still receives it.
    /// </summary>
    public static void InitWidgetSettings(Flat flat, bool reset = false)
    {
        if (reset)
        {
            Reset();
        }
        // On first use the default limits are written to the profile, so later calls read the
        // stored version.
        if (ProfileManager.HasSettings("widgetLimits"))
        {
            wSettingsLimits = new WidgetSettingsLimits(JSON.JsonDecodeH(ProfileManager.GetSetting("widgetLimits", "")));
        }
        else
        {
            wSettingsLimits = new WidgetSettingsLimits();
            ProfileManager.SetSetting("widgetLimits", JSON.JsonEncodeH(wSettingsLimits.GetHWidgetLimits()));
        }

        if (flat != null)
        {
            // The flat gets fresh settings if none exist yet, so the alias checks below never see
            // a null settings object.
            if (flat.wSettings == null)
            {
                flat.wSettings = new FSWidgetSettings();
            }
            
            // If the tariff provides no list, IsAvailableFor returns false and every alias is
            // cleared.
            var quals = StoreManager.Tariff.RenderQualities;
            if (!IsAvailableFor(flat.wSettings.topRCAlias, quals))
            {
                flat.wSettings.topRCAlias = string.Empty;
            }
            if (!IsAvailableFor(flat.wSettings.s360RCAlias, quals))
            {
                flat.wSettings.s360RCAlias = string.Empty;
            }
            if (!IsAvailableFor(flat.wSettings.s3DRCAlias, quals))
            {
                flat.wSettings.s3DRCAlias = string.Empty;
            }
            if (!IsAvailableFor(flat.wSettings.tourRCAlias, quals))
            {
                flat.wSettings.tourRCAlias = string.Empty;
            }
        }
        
        StrokeManagher.Init(flat);
    }

    /// <summary>
    /// Refreshes the material version dropdown only when a panel instance exists and is enabled.
    /// </summary>
    public static void UpdateShaderVersion()
    {
        if (handler != null && handler.enabled)
        {
            handler.CreateMaterialVersionsList();
        }
    }

    /// <summary>
    /// Finds the first quality whose alias equals the given one and returns whether that quality is
    /// offered for widgets; an empty alias, a null list or no match returns false.
    /// </summary>
    private static bool IsAvailableFor(string alias, StoreManager.RenderQuality[] quals)
    {
        if (string.IsNullOrEmpty(alias) || quals == null)
        {
            return false;
        }

        for (var j = 0; j < quals.Length; j++)
        {
            if (quals[j].alias.Equals(alias))
            {
                return quals[j].IsAvailableFor(StoreManager.RenderQuality.AvailableType.Widget);
            }
        }

        return false;
    }
    
    public static void UpdateWidgetSettings()
    {
    }

    /// <summary>
    /// Loads the stored hidden settings, falling back to a fresh object when none are stored or the
    /// stored value is not a UserHiddenSettings, then copies them into the static strings. It uses
    /// handler to sync the old-font toggle, so Awake must have run.
    /// </summary>
    private static void GetHiddenSettings()
    {
        if (hSettings == null)
        {
            hSettings = new UserHiddenSettings();
        };

        if (ProfileManager.HasSettings("userHiddenSettings"))
        {
            hSettings = ProfileManager.GetSettingByName("userHiddenSettings", typeof(UserHiddenSettings)) as UserHiddenSettings;
            if (hSettings == null)
            {
                hSettings = new UserHiddenSettings();
            }
        }
        strYAngleCamConstant = hSettings.strYAngleCamConstant;
        strXAngleCamConstant = hSettings.strXAngleCamConstant;
        strRenderWidth = hSettings.renderWidth;
        strRenderHeight = hSettings.renderHeight;
        renderToPNG = hSettings.renderToPNG;
        handler.tUseOldFont.SetValue(UGlobalParameters.useOldFont);
        strPlanWidth = hSettings.planWidth;
        strPlanHeight = hSettings.planHeight;
    }
    /// <summary>
    /// Pushes the static PNG flag into its toggle.
    /// </summary>
    void SetStartData()
    {
        t_renderToPNG.isOn = renderToPNG;
    }
    
    /// <summary>
    /// Saves the whole hSettings object, so every field changed since loading is written at once.
    /// </summary>
    private static void UpdateHiddenSettings()
    {
        ProfileManager.SetSettingByName("userHiddenSettings", hSettings);
    }

    /// <summary>
    /// Fixed indent of 25 used with width.
    /// </summary>
    float TabStep
    {
        get { return 25; }
    }
    float WidthWOTabStep
    {
        get { return width - TabStep - 5; }
    }

    /// <summary>
    /// Raises the field's onSubmit event with its current text, so whatever listeners are attached
    /// run as if the user had submitted the field.
    /// </summary>
    public void StartLoadNewProject()
    {
        i_projectURL.onSubmit?.Invoke(i_projectURL.text);
    }

    /// <summary>
    /// Three paths: text starting with "{" is treated as recognition data and turned into a project
    /// on the current floor; text containing "planrecognition.json" is treated as a task url;
    /// anything else is treated as a lot url and the user chooses between adding and replacing.
    /// </summary>
    public void StartLoadNewProject(string _url)
    {
        if (_url.StartsWith("{"))
        {
            CommonHelper.RunCoroutine(PlanRecognitionWatcher.CreateProjectFromSubstrate(ProjectsManager.CurrentFlat.currentFloor, _url));
            return;
        }
        else if (_url.Contains("planrecognition.json"))
        {
            CommonHelper.RunCoroutine(PlanRecognitionWatcher.CreateProjectFromSubstrateTaskUrl(ProjectsManager.CurrentFlat, _url));
            return;
        }

        // Turns JSON-escaped slashes back into plain ones, e.g. "a\/b" becomes "a/b".
        _url = _url.Replace(@"\/", @"/");
        EndDragLotFunctions edlf = EndDragLotFunctions.handler;
        // Without an EndDragLotFunctions handler the url is ignored.
        if (edlf != null)
        {
            // The two callbacks differ only in the bool passed to CreateTypalRoomFromLot: false
            // for one choice, true for the other.
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "Add or Replace", "Add", "Replace",
            () =>
            {
                StartCoroutine(edlf.CreateTypalRoomFromLot(_url, false, null));
            }
            ,
            () =>
            {
                StartCoroutine(edlf.CreateTypalRoomFromLot(_url, true, null));
            }, false
            );
        }
    }

    /// <summary>
    /// Exports the current floor's 3D hierarchy to an OBJ file chosen by the user. It works only in
    /// 3D, returns quietly when the dialog is cancelled, and keeps Busy set until the export
    /// coroutine reports completion.
    /// </summary>
    public void OnSaveIANUSObj()
    {
        if (!URGui.in3D)
        {
            UITHintManager.ShowHint("Available only in 3D");
            return;
        }
        string path = PopFileBrowser.SaveFilePanel("Save scene to OBJ", Application.persistentDataPath, UGlobalParameters.ProjectName, new ExtFilter("3D model", "obj"));
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        // Includes inactive children, so hidden objects are exported as well.
        Transform[] ts = currentFlat.currentFloor.root3DObject.GetComponentsInChildren<Transform>(true);
        List<Transform> _ts = new List<Transform>();
        for (int i = 0; i < ts.Length; i++)
        {
            // Skips transforms whose name contains "UWP" and direct children of objects whose name
            // contains "Out Walls".
            if (!ts[i].name.Contains("UWP") && !ts[i].parent.name.Contains("Out Walls"))
            {
                _ts.Add(ts[i]);
            }
        }
        UGlobalParameters.Busy = true;

        // The chosen path is split into folder and base name because the exporter takes them
        // separately.
        CommonHelper.RunCoroutine(ObjExporter.ExportSceneToObjIXVOVO(_ts.ToArray(), Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path)), () =>
        {
            UGlobalParameters.Busy = false;
        });
    }

    /// <summary>
    /// When on, sets additionalProTime to the current integer timestamp plus a fixed offset; when
    /// off, sets it to 0.
    /// </summary>
    public void OnChangePRO(bool _val)
    {
        if (_val)
        {
            UGlobalParameters.additionalProTime = PostUtility.TimeStampInteger + 10000000;
        }
        else
        {
            UGlobalParameters.additionalProTime = 0;
        }
    }
    public void OnChangeMasterState(bool val)
    {
        UGlobalParameters.MasterInMasterProject = val;
    }
    /// <summary>
    /// Creates the material list baloon only when the lister is not already shown, so repeated
    /// clicks do not open a second one.
    /// </summary>
    public void ShowMatList()
    {
        if (!UGlobalParameters.handler.hiddenMatLister.gameObject.activeSelf)
        {
            UGlobalParameters.handler.hiddenMatLister.CreateMatsBaloon();
        }
    }
    /// <summary>
    /// Destroys furniture on the current floor whose local position lies more than 10 units outside
    /// the floor bounds on any axis. The bounds are computed with the current view's layer mask
    /// minus four helper layers, so those helper objects do not widen them.
    /// </summary>
    public void DropBrokenFurniture()
    {
        int mask = FUtilities.RemoveLayersFromMask(URGui.in3D ? URGui.mask3D : URGui.mask2D, LayerMask.NameToLayer("TempSSPlane"), LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("ContourElements"), LayerMask.NameToLayer("WallSizes"));
        Bounds sceneBounds = CameraControl.GetBoundsOfFloor(currentFlat.currentFloor, mask, true, true);

        if (currentFlat.currentFloor.furnitures == null)
        {
            return;
        }
        // The index advances only for null or kept entries; after DestroyThisMan the same index is
        // read again, so the loop ends only if the destroyed entry leaves the list.
        for (int i = 0; i < currentFlat.currentFloor.furnitures.Count;)
        {
            var furniture = currentFlat.currentFloor.furnitures[i];
            if (furniture == null)
            {
                i++;
                continue;
            }
            // Per axis the allowed range is centre ± half size ± 10; for centre 0 and size 20 on
            // x, positions from −20 to 20 are kept.
            if (
                furniture.transform.localPosition.x > sceneBounds.center.x + sceneBounds.size.x * 0.5f + 10 ||
                furniture.transform.localPosition.y > sceneBounds.center.y + sceneBounds.size.y * 0.5f + 10 ||
                furniture.transform.localPosition.z > sceneBounds.center.z + sceneBounds.size.z * 0.5f + 10 ||
                furniture.transform.localPosition.x < sceneBounds.center.x - sceneBounds.size.x * 0.5f - 10 ||
                furniture.transform.localPosition.y < sceneBounds.center.y - sceneBounds.size.y * 0.5f - 10 ||
                furniture.transform.localPosition.z < sceneBounds.center.z - sceneBounds.size.z * 0.5f - 10
                )
            {
                furniture.DestroyThisMan();
            }
            else
            {
                i++;
            }
        }
    }
    /// <summary>
    /// Reports statistics for the clicked object's hierarchy. Volume is taken from the axis-aligned
    /// bounding box, not from the mesh, so for bounds 2×1×0.5 (1 m³) and 1000 triangles the
    /// tris/volume value is 1000.
    /// </summary>
    public void OnCalculateSelectedInfo()
    {
        GameObject clickedGO = MaterialGUI.clickedGO;
        if (clickedGO == null)
        {
            objectInfoOut.text = "Nothing!";
            return;
        }
        float trisSize = FUtilities.GetTrisCountOfHierarchy(clickedGO);
        Bounds objBounds = FUtilities.GetBoundsOfHierarchy(clickedGO); ;
        float volume = objBounds.size.x * objBounds.size.y * objBounds.size.z;

        float area = FUtilities.GetMeshAreaOfHierarchy(clickedGO);
        objectInfoOut.text = string.Format(
            "tris count {0}\nvolume {1} m³\narea {2} m²\ntris/volume {3}\ntris/area {4}", trisSize, volume, area, trisSize / volume, trisSize / area);


    }
    /// <summary>
    /// Swaps the panel for the communication editor; nothing happens when that control is not
    /// assigned.
    /// </summary>
    public void OnEnableComunicationEditMode()
    {
        if (comunicationControl != null)
        {
            comunicationControl.SetActive(true);
            this.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Computes the floor's average light per area, then copies it to the clipboard, logs it and
    /// puts it in the field OnImportLight parses.
    /// </summary>
    public void OnExportLight()
    {
        string res = GetCurrentFloorDistributedLight(currentFlat).ToString();
        GUIUtility.systemCopyBuffer = res;
        UITHintManager.ShowHintFromTranslation("copied to clipboard");
        Debug.Log(res);
        ifLightsResult.text = res;
    }

    /// <summary>
    /// Averages GetLightIntencityForRoom over rooms of at least 1.5 area that contain any
    /// furniture; two qualifying rooms with 100 and 200 give 150. The room checks here match those
    /// inside GetLightIntencityForRoom, so each counted room contributes its actual value.
    /// </summary>
    private static float GetCurrentFloorDistributedLight(Flat flat)
    {
        float lightVal = 0;
        int rooms = 0;
        for (int i = 0; i < flat.currentFloor.rooms.Count; i++)
        {
            Room curRoom = flat.currentFloor.rooms[i];
            if (curRoom == null || curRoom.realArea < 1.5f)
            {
                continue;
            }
            List<FurnitureControl> fcLights = curRoom.GetFurnitures();
            if (fcLights == null || fcLights.Count <= 0)
            {
                continue;
            }

            lightVal += GetLightIntencityForRoom(curRoom);
            rooms++;
        }
        lightVal /= rooms;

        return lightVal;
    }

    /// <summary>
    /// Sums the intensities of the room's light-type furniture and divides by the room area; two
    /// lamps of 300 each in a room of area 20 give 30. Rooms under 1.5 area or without furniture
    /// return 0.
    /// </summary>
    private static float GetLightIntencityForRoom(Room curRoom)
    {
        if (curRoom == null || curRoom.realArea < 1.5f)
        {
            return 0;
        }
        List<FurnitureControl> fcLights = curRoom.GetFurnitures();
        if (fcLights == null || fcLights.Count <= 0)
        {
            return 0;
        }

        float lightVal = 0;
        for (int i = 0; i < fcLights.Count; i++)
        {
            if (fcLights[i].lot != null && fcLights[i].lot.type == CatalogType.Light)
            {
                lightVal += GetLightIntencity(fcLights[i]);
            }
        }

        // Dividing by area turns the total into light per unit of floor area, which is the
        // quantity ApplyDistributedLight compares with its target.
        lightVal /= curRoom.realArea;

        return lightVal;
    }

    /// <summary>
    /// Sums the intensities of all rectangle and sphere light components under the instance, scaled
    /// by the furniture's light coefficient; k 1.5 with a 100 rectangle and a 50 sphere gives 225.
    /// </summary>
    private static float GetLightIntencity(FurnitureControl fc)
    {
        float k = fc.GetOptionLightCoef();
        float lightVal = 0.0f;

        // GetComponentsInChildren without an argument skips inactive children, so disabled light
        // parts are not counted.
        var lightRectangles = fc.instanceGO.GetComponentsInChildren<VRLightRectangle>();
        for (int j = 0; j < lightRectangles.Length; j++)
        {
            lightVal += k * lightRectangles[j].intensity;
        }

        var lightSpheres = fc.instanceGO.GetComponentsInChildren<VRLightSphere>();
        for (int j = 0; j < lightSpheres.Length; j++)
        {
            lightVal += k * lightSpheres[j].intensity;
        }

        return lightVal;
    }

    /// <summary>
    /// Parses the field as a light factor and applies it to the real-time lights of the current
    /// floor after switching on the render look. Works only in 3D and rejects empty or non-numeric
    /// text with a hint.
    /// </summary>
    public void OnImportLight()
    {
        if (URGui.in2D)
        {
            UITHintManager.ShowHint("In 3D only!");
            return;
        }

        if (string.IsNullOrEmpty(ifLightsResult.text))
        {
            UITHintManager.ShowHint("Wrong value!");
            return;
        }

        float appliedLight = 150f;
        // TryParse overwrites the 150 default, so that value is never used as the factor.
        if (!float.TryParse(ifLightsResult.text, out appliedLight))
        {
            UITHintManager.ShowHint("Wrong value!");
            return;
        }

        EnableRenderMode(true);
        ApplyRealtimeLightKoef(currentFlat, appliedLight);
    }

    /// <summary>
    /// Sets the ambient sky colour to one of two fixed hex colours depending on en; the heavier
    /// lighting changes in EnableOldQ run only inside the editor.
    /// </summary>
    private void EnableRenderMode(bool en)
    {
        if (!en)
        {
            RenderSettings.ambientSkyColor = ColorHelper.RGBFromHex("b9b9b9");
        }
        else
        {
            RenderSettings.ambientSkyColor = ColorHelper.RGBFromHex("4a4a4a");
        }

        if (Application.isEditor)
        {
            EnableOldQ(en);
        }
    }

    /// <summary>
    /// Switches the scene between its editor render look and its normal look: sun light and soft
    /// shadows, deferred rendering, light-furniture lights, ambient occlusion, a post-effect
    /// antialiasing component and HDR all follow en.
    /// </summary>
    private void EnableOldQ(bool en)
    {
        // The sun is touched only when SunPositionManager is not drawing its own sun.
        if (!SunPositionManager.DrawSun && SunPositionManager.handler != null && SunPositionManager.handler.sunLight != null)
        {
            SunPositionManager.handler.sunLight.enabled = en;
            SunPositionManager.handler.sunLight.shadows = en ? LightShadows.Soft : LightShadows.None;
        }
        CCamera.main.renderingPath = en ? RenderingPath.DeferredLighting : RenderingPath.UsePlayerSettings;
        if (currentFlat.floors != null)
        {
            for (int i = 0; i < currentFlat.floors.Count; i++)
            {
                var floor = currentFlat.floors[i];
                if (floor.furnitures != null)
                {
                    // Shadows are given only to lights on the current floor, so other floors stay
                    // unshadowed.
                    bool isCurrentF = currentFlat.CurrentFloorID == currentFlat.floors[i].id;
                    for (int j = 0; j < floor.furnitures.Count; j++)
                    {
                        if (floor.furnitures[j] == null || floor.furnitures[j].instanceGO == null)
                        {
                            continue;
                        }
                        if (floor.furnitures[j].lot.groupType == CatalogType.Light)
                        {
                            // Only lights whose furniture has its light option enabled are
                            // switched; the argument passed is the default when the option is
                            // unset.
                            if (floor.furnitures[j].GetOptionEnableLight(true)) // iterate lights
                            {
                                Light[] childLights = floor.furnitures[j].instanceGO.GetComponentsInChildren<Light>();
                                for (int k = 0; k < childLights.Length; k++)
                                {
                                    childLights[k].enabled = en;
                                    // Soft shadows only when this is the current floor and en is
                                    // true; in every other case shadows are off.
                                    childLights[k].shadows = isCurrentF ? en ? LightShadows.Soft : LightShadows.None : LightShadows.None;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Ambient occlusion stays on when the user's graphics setting enables it, even after the
        // render look is switched off.
        PostProcessingManager.AOEnable = en || GraphicSetting.SSAOEffect;
        // Looked up by component type name; when no such component exists, this step is skipped.
        var aa = CCamera.main.GetComponent("AntialiasingAsPostEffect") as MonoBehaviour;
        if (aa != null)
        {
            // Enabled only when the camera is in deferred rendering, which is the case exactly
            // when en is true.
            aa.enabled = (CCamera.main.renderingPath == RenderingPath.DeferredLighting);
        }

        CCamera.main.allowHDR = en;
    }

    /// <summary>
    /// For each light-type furniture with an instance on the current floor, sets every child Light
    /// to coefficient × CoutSumLight × k, enables it and turns on soft shadows; coefficient 1.2,
    /// sum 2 and k 150 give intensity 360.
    /// </summary>
    private static void ApplyRealtimeLightKoef(Flat flat, float k)
    {
        if (flat == null || flat.currentFloor == null)
        {
            return;
        }
        var fcLights = flat.currentFloor.furnitures;
        if (fcLights == null || fcLights.Count <= 0)
        {
            return;
        }

        for (int i = 0; i < fcLights.Count; i++)
        {
            if (fcLights[i].lot == null || fcLights[i].lot.type != CatalogType.Light
                || fcLights[i].instanceGO == null)
            {
                continue;
            }

            float amplify = fcLights[i].GetOptionLightCoef() * fcLights[i].CoutSumLight() * k;
            Light[] childLights = fcLights[i].instanceGO.GetComponentsInChildren<Light>();
            if (childLights != null && childLights.Length > 0)
            {
                for (int j = 0; j < childLights.Length; j++)
                {
                    childLights[j].intensity = amplify;
                    childLights[j].enabled = true;
                    childLights[j].shadows = LightShadows.Soft;
                }
            }
        }
    }

    /// <summary>
    /// Adjusts light coefficients room by room until the floor's average light per area is within 1
    /// of valueInt, switching to 3D first. It makes up to 100 passes and yields a frame in each, so
    /// the change is spread across frames.
    /// </summary>
    public static IEnumerator ApplyDistributedLight(Flat flat, float valueInt)
    {
        if (URGui.in2D)
        {
            yield return URGui.handler.GoTo3D();
        }

        int improveCount = 0;

        float flooDLightInt = GetCurrentFloorDistributedLight(flat);
        Debug.LogFormat("Current distributed light value = {0}", flooDLightInt);

        while (improveCount < 100)
        {
            yield return null;
            improveCount++;
            // Checked after the first yield, so a floor that is already on target costs one frame.
            if (Mathf.Abs(flooDLightInt - valueInt) < 1f)
            {
                break;
            }
            for (int i = 0; i < flat.currentFloor.rooms.Count; i++)
            {
                Room curRoom = flat.currentFloor.rooms[i];
                if (curRoom == null || curRoom.realArea < 1.5f)
                {
                    continue;
                }

                float curIntensity = GetLightIntencityForRoom(curRoom);
                // Ratio of the room's current value to the target; the inner loop stops once it
                // lies within 1% of the target.
                float valMultipler = curIntensity / valueInt;

                // Each step adds or subtracts 0.01 to every light coefficient in the room, toward
                // the target; target 100 with a room at 80 gives +0.01 per step.
                float incrementer = Mathf.Sign(valueInt - curIntensity) * 0.01f;

                // Guards against rooms that cannot reach the target: the inner loop stops after
                // 101 steps.
                int safetyCounter = 100;
                int counter = 0;
                while (valMultipler < 0.99f || valMultipler > 1.01f)
                {
                    ApplyLightKoefToRoom(incrementer, curRoom);
                    curIntensity = GetLightIntencityForRoom(curRoom);
                    valMultipler = curIntensity / valueInt;
                    incrementer = Mathf.Sign(valueInt - curIntensity) * 0.01f;
                    counter++;
                    if (counter > safetyCounter)
                    {
                        break;
                    }
                }
            }
            yield return null;
            flooDLightInt = GetCurrentFloorDistributedLight(flat);
        }
        Debug.LogFormat("New distributed light value = {0}", flooDLightInt);
    }    

    /// <summary>
    /// Adds k to the light coefficient of each light-type furniture in the room; nothing clamps the
    /// result, so it can fall below zero.
    /// </summary>
    private static void ApplyLightKoefToRoom(float k, Room curRoom)
    {
        List<FurnitureControl> fcLights = curRoom.GetFurnitures();
        if (fcLights == null || fcLights.Count <= 0)
        {
            return;
        }
        for (int i = 0; i < fcLights.Count; i++)
        {
            if (fcLights[i].lot == null || fcLights[i].lot.type != CatalogType.Light)
            {
                continue;
            }
            fcLights[i].SetOptionLightCoef(fcLights[i].GetOptionLightCoef() + k);
        }
    }

    /// <summary>
    /// Picks light settings for one light from a list of room entries using the room area. Once an
    /// entry with a larger realArea than the room is found, the search starts at that entry or the
    /// one before it and calls ApplyLight forward until one entry holds settings for the light's
    /// lot; if that never succeeds, every entry is tried from the start.
    /// </summary>
    void AppliLightSettingsFromJSON(Room room, FurnitureControl fcLight, List<Hashtable> rooms)
    {
        bool setAlready = false;
        for (int i = 0; i < rooms.Count; i++)
        {
            Hashtable hCurr = rooms[i];
            if (hCurr == null)
            {
                continue;
            }
            int TypeId = CUtility.TryGetInt(hCurr, "typeId");
            float realArea = CUtility.TryGetFloat(hCurr, "realArea", 0f);
            // The outer loop does not stop after a match, so later larger entries can apply again
            // and overwrite the coefficient.
            if (realArea > room.realArea)
            {
                if (i == 0)
                {
                    // The ApplyLight calls for the first entry here and for the last entry below
                    // do not set setAlready, so the fallback scan still runs after them.
                    ApplyLight(hCurr, fcLight);
                }
                else
                {
                    int curID = i - 1;
                    // Chooses i or i−1 as the start index by comparing area distances from the
                    // room's area.
                    if (Mathf.Abs(room.realArea - realArea) < Mathf.Abs(room.realArea - CUtility.TryGetFloat(rooms[i - 1], "", 0f)))
                    {
                        curID = i;
                    }
                    for (int j = curID; j < rooms.Count; j++)
                    {
                        if (ApplyLight(rooms[j], fcLight))
                        {
                            setAlready = true;
                            break;
                        }
                    }
                }
            }
            else if (i == rooms.Count - 1)
            {
                ApplyLight(hCurr, fcLight);
            }
        }

        if (!setAlready)
        {

            for (int j = 0; j < rooms.Count; j++)
            {
                if (ApplyLight(rooms[j], fcLight))
                {
                    setAlready = true;
                    break;
                }
            }
        }

        if (!setAlready)
        {
            Debug.LogFormat("Settings for {0} not found", fcLight.name);
        }
    }
    /// <summary>
    /// Looks in the entry's "lights" array for the first item whose lotId equals the light's lot id
    /// and applies its f_LightCoef; returns false when the array is missing, empty or has no
    /// matching item.
    /// </summary>
    bool ApplyLight(Hashtable hCurr, FurnitureControl fcLight)
    {
        ArrayList lights = CUtility.TryGetArray(hCurr, "lights");
        if (lights == null || lights.Count <= 0)
        {
            return false;
        }
        for (int k = 0; k < lights.Count; k++)
        {
            Hashtable hLight = lights[k] as Hashtable;
            if (hLight == null)
            {
                continue;
            }
            string lotID = CUtility.TryGetString(hLight, "lotId");
            if (fcLight.lot.id != lotID)
            {
                continue;
            }
            fcLight.SetOptionLightCoef(CUtility.TryGetFloat(hLight, "f_LightCoef"));
            return true;
        }
        return false;
    }

    public void OnShowLogFolder()
    {
        try
        {
            Application.OpenURL("file://" + Path.GetDirectoryName(ErrorManager.LogPath));
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Escape closes the browser view; after Destroy the reference compares equal to null, so
    /// repeated presses do nothing.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (webView != null)
            {
                Destroy(webView);
            }
        }
    }

    /// <summary>
    /// Loads the browser prefab from Resources and places it under the "Content" object of
    /// "BrowserCanvas". With anchors stretched to the parent, the size delta leaves it 40 narrower
    /// and 70 shorter, and it is centred.
    /// </summary>
    private void InstantiateNewWebView()
    {
        webView = Instantiate(Resources.Load("CanvasWebViewPrefab") as GameObject);
        GameObject go = CUtility.GetObjectByName(GameObject.Find("BrowserCanvas"), "Content");
        webView.transform.SetParent(go.transform);
        (webView.transform as RectTransform).sizeDelta = new Vector2(-40, -70);
        (webView.transform as RectTransform).anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Asks for confirmation, showing the current bounds centre, before moving the current floor to
    /// zero; only the second callback performs the move and the first does nothing.
    /// </summary>
    public void MoveFloorToZero()
    {
        var floorBounds = CameraControl.GetBoundsOfCurrentFloor(true, false);
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("Resetting the layout to zero", string.Format("The layout is located in position: {0}. Attention! Reset may not affect some objects such as size, shape, callout, line, etc.!! Reset to zero?", floorBounds.center), "yes", "218_no",
            () =>
            {
            },
            () =>
            {
                MoveFloorToZero(currentFlat.currentFloor);
            }
        );
    }

    /// <summary>
    /// Same confirmation pattern; only the second callback starts the free-space check.
    /// </summary>
    public void OnTestPress()
    {
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("TEST button press", "Currently assigned to get free disk space, execute?", "yes", "218_no",
            () =>
            {
            },
            () =>
            {
                StartCoroutine(TestActionIE());
            }
        );
    }

    /// <summary>
    /// Logs the free space of the drive holding the application; bytes are divided by 1024 twice
    /// with integer division, so 5368709120 bytes shows as 5120 MB.
    /// </summary>
    IEnumerator TestActionIE()
    {
        long freeSpace = 0;
        yield return UpdateManager.GetFreeSpaceCoroutine(Path.GetPathRoot(ApplicationPaths.AppPath), (fs) =>
        {
            freeSpace = fs / 1024 / 1024;
        });
        
        Debug.Log(string.Format("Available free Space: {0} MB", freeSpace));
        yield return null;
    }

    /// <summary>
    /// Logs a link string built from the project id and a freshly fetched seamless authentication
    /// token.
    /// </summary>
    private void TestAction()
    {
        var stress = new ProjectStressTest(currentProject, UGlobalParameters.CurrentUser.CatalogObject);
        CommonHelper.RunCoroutine(URGui.GetSeamlessAuthenticationToken((string tk) =>
        {
            Debug.Log("telromex:open?project_id=" + UGlobalParameters.ProjectId + "&token=" + tk);
        }));
    }

    public void OnAutodesignerPress()
    {
        AutodesignManager.Show();
    }

    /// <summary>
    /// Expects "start-end-step" as three integers, e.g. "100-200-10" checks ids 100 to 199 in
    /// batches of 10; int.Parse throws on any other format before the coroutine starts.
    /// </summary>
    public void OnTestLoadBandleSubmit(string text)
    {
        var parts = text.Split('-');
        StartCoroutine(TryFindBrockenWebglFilesLots(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2])));
    }

    /// <summary>
    /// Downloads an asset bundle, logs its name, and instantiates every asset it contains; on a
    /// download error it only logs.
    /// </summary>
    private IEnumerator TestLoadBandle(string url)
    {
        var www = WWWHelper.GetWWW(url);
        while (!www.isDone)
            yield return null;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("load error: " + www.error);
            yield break;
        }

        Debug.Log("loaded " + www.assetBundle.name);

        foreach (var name in www.assetBundle.GetAllAssetNames())
        {
            Debug.Log(name);
            Instantiate(www.assetBundle.LoadAsset(name));
        }
    }

    public void RenderCurrentViewTest()
    {
    }

    /// <summary>
    /// Available only in 3D; the rest of the panel stays non-interactive until ClosePaintsList.
    /// </summary>
    public void ShowPaintsList()
    {
        if (!URGui.in3D)
        {
            UITHintManager.ShowHint("GOTO 3D before!");
            return;
        }
        paintsList.SetActive(true);
        cg.interactable = false;
    }

    /// <summary>
    /// Shows the list and adds one cloned button per furniture of the current floor, captioned with
    /// the lot caption; each button is mapped to its furniture for OnSelectFurn.
    /// </summary>
    public void ShowFurnList()
    {
        furnitureList.SetActive(true);
        cg.interactable = false;

        foreach (var f in currentFlat.currentFloor.furnitures)
        {
            GameObject furnButtonGO = Instantiate(selectFurnButton.gameObject);
            furnButtonGO.SetActive(true);
            furnButtonGO.transform.SetParent(selectFurnButton.transform.parent, false);

            // SendMessage with DontRequireReceiver does not fail when the clone has no SetText_GES
            // handler; the button then keeps its template text.
            furnButtonGO.SendMessage("SetText_GES", f.lot.caption, SendMessageOptions.DontRequireReceiver);
            furnDictionary.Add(furnButtonGO, f);
        }
    }

    /// <summary>
    /// Selects the furniture mapped to the clicked button; clicks on objects not created by
    /// ShowFurnList are ignored.
    /// </summary>
    public void OnSelectFurn(GameObject g)
    {
        if (furnDictionary.ContainsKey(g))
        {
            MultiselectManager.Selected = furnDictionary[g];
        }
    }

    /// <summary>
    /// Destroys the cloned buttons and replaces the map, so the next ShowFurnList starts empty.
    /// </summary>
    public void CloseFurnList()
    {
        cg.interactable = true;
        foreach (GameObject k in furnDictionary.Keys)
        {
            Destroy(k);
        }
        furnDictionary = new Dictionary<GameObject, FurnitureControl>();
        furnitureList.SetActive(false);
    }

    public void ClosePaintsList()
    {
        cg.interactable = true;
        // Closing itself is left to the list's "Close" message handler; this method does not
        // deactivate the object.
        paintsList.SendMessage("Close", SendMessageOptions.DontRequireReceiver);
    }

    public void ShowAppSelector()
    {
        apSelector.Run();
        cg.interactable = false;
    }

    public void CloseAppSelector()
    {
        apSelector.Close();
        cg.interactable = true;
    }

    /// <summary>
    /// Sets the font of every active Text found in the scene; FindObjectsOfType does not return
    /// Text on inactive objects.
    /// </summary>
    public void ReplaceFonts(Font _f)
    {
        Text[] allText = FindObjectsOfType(typeof(Text)) as Text[];
        foreach (Text t in allText)
        {
            t.font = _f;
        }
    }


    public void OnUseOldFont(bool _val)
    {
        UGlobalParameters.useOldFont = _val;
    }

    public void CheckAwayObjects()
    {
        FUtilities.CheckFarawayObjects();
    }

    public void ShowCustomFavs()
    {
        cg.interactable = false;
        customFavManager.CreateBaloon();
    }

    public void CloseCustomFavs()
    {
        cg.interactable = true;
        customFavManager.CloseThis();
    }

    public void ShowCustomSets()
    {
        customSetsManager.CreateBaloon();
        cg.interactable = false;
    }

    public void CloseCustomSets()
    {
        customSetsManager.Close();
        cg.interactable = true;
    }

    public void OnDisableLoadFurniture(bool _val)
    {
    }

    public void OnShowWEGUI()
    {
        UITHintManager.ShowHint("Alow from other place");
    }

    /// <summary>
    /// The choice is persisted as the presence of "useTestServer": on stores 1, off deletes the
    /// key.
    /// </summary>
    public void OnUseTestServer(bool val)
    {
        WWWHelper.useTestServer = val;
        if (val)
        {
            LocalPrefs.SetInt("useTestServer", 1);
        }
        else
        {
            LocalPrefs.DeleteKey("useTestServer");
        }
    }
    
    public void OnUseNewPlanStyle(bool val)
    {
    }

    public void OnUseLocalCache(bool val)
    {
    }
    
    /// <summary>
    /// Applies the default plan colour set held by CustomPlanColors to the current flat.
    /// </summary>
    public void ApplyUgolColorSet()
    {
        CustomPlanColors.ApplyPlanColorSet(currentFlat, CustomPlanColors.handler.defPlanColors);
    }

    public void OnFlatToCenter()
    {
        StartCoroutine(FlatToCenter());
    }

    /// <summary>
    /// Cuts the scene at half the floor height above the floor's 3D root and logs the time taken;
    /// 1.234 s is shown as "00:00:01.23", since the last field is hundredths.
    /// </summary>
    public void OnCutSceneNow()
    {
        float height = currentFlat.currentFloor.Height * 0.5f;
        if (currentFlat.currentFloor.root3DObject != null)
        {
            height += currentFlat.currentFloor.root3DObject.transform.position.y;
        }
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();
        CutManager.CutScene(height, currentFlat);
        stopwatch.Stop();
        System.TimeSpan ts = stopwatch.Elapsed;
        string elapsedTime = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
        Debug.Log("RunTime " + elapsedTime);
    }

    public void OnShowDevTools()
    {
        BrowserAPI.ShowDevTools();
    }

    /// <summary>
    /// byOne false lays all loaded pieces out in a grid instead of replacing one with the next.
    /// </summary>
    public void OnTryLoadAllFurnByOne()
    {
        StartCoroutine(TrySetupAllFurnitutre(false));
    }

    /// <summary>
    /// Ignored while a texture purge is still running; the flag is restored in the coroutine's
    /// completion callback.
    /// </summary>
    public void OnDEstroyAll3dTextures()
    {
        if (enableDestroyTexturesButton)
        {
            enableDestroyTexturesButton = false;
            CommonHelper.RunCoroutine(ResourceCollector.TryFreeAll3DTextures(), () =>
            {
                enableDestroyTexturesButton = true;
            });
        }
    }

    public void OnDestroyAll2DTextures()
    {
        if (enableDestroyTexturesButton)
        {
            enableDestroyTexturesButton = false;
            CommonHelper.RunCoroutine(ResourceCollector.TryFreeAll2DTextures(), () =>
            {
                enableDestroyTexturesButton = true;
            });
        }
    }

    /// <summary>
    /// Rotates the selection around its centre; text that does not parse as a float is ignored.
    /// </summary>
    public void OnRotateSelectedObjects(InputField _i)
    {
        float ang = 0;
        if (float.TryParse(_i.text, out ang))
        {
            MultiselectManager.RotateAroundCenter(ang);
        }
    }

    /// <summary>
    /// Activates the list before building it, because CreateURList builds nothing while the list is
    /// inactive.
    /// </summary>
    public void ShowURList()
    {
        urListObject.SetActive(true);
        CreateURList();
    }

    /// <summary>
    /// Destroys the labels and replaces the list so stale references are not reused.
    /// </summary>
    public void HideURList()
    {
        for (int i = 0; i < urObjects.Count; i++)
        {
            Destroy(urObjects[i]);
        }
        urObjects = new List<GameObject>();
        urListObject.SetActive(false);
    }

    /// <summary>
    /// Set in Awake and again in CreateURList; static helpers use it to reach the panel instance.
    /// </summary>
    public static HiddenControlPanel handler;

    /// <summary>
    /// Rebuilds the history labels: redo entries first, shown in grey, then undo entries, the first
    /// of which is marked active. currentUrIndex stores the redo count; with 2 redo and 3 undo
    /// entries the labels are indices 0–4, currentUrIndex is 2, and label 2 is active.
    /// </summary>
    public void CreateURList()
    {
        handler = this;
        if (!urListObject.activeSelf)
        {
            return;
        }

        for (int i = 0; i < urObjects.Count; i++)
        {
            Destroy(urObjects[i]);
        }
        urObjects = new List<GameObject>();
        var redoCommands = UndoRedo.GetRedoList();
        foreach (var redos in redoCommands)
        {
            AddURLabel(redos.Message, redos.TimeString, false, true);
        }

        // Recorded before the undo labels are added, so it points at the first undo label.
        currentUrIndex = urObjects.Count;

        redoCommands.Clear();
        redoCommands.AddRange(UndoRedo.GetUndoList());

        for (int i = 0; i < redoCommands.Count; i++)
        {
            AddURLabel(redoCommands[i].Message, redoCommands[i].TimeString, i == 0);
        }
    }

    /// <summary>
    /// Clones the template label, sets its caption and time through GUIElementSetter, optionally
    /// activates its "active" child and greys its caption, then records it in urObjects.
    /// </summary>
    void AddURLabel(string text, string time, bool _active = false, bool _setGreyText = false)
    {
        GameObject go = Instantiate(urLabel, urLabel.transform.parent);
        go.SetActive(true);
        GUIElementSetter ges = go.GetComponentInChildren<GUIElementSetter>(true);
        if (ges != null)
        {
            ges.SetTextWithName(new KeyValuePair<string, string>("Caption", text));
            ges.SetTextWithName(new KeyValuePair<string, string>("Time", time));
            if (_active)
            {
                ges.ActivateObjectWithName(new KeyValuePair<string, bool>("active", true));
            }
            if (_setGreyText)
            {
                ges.SetTextColorWithName(new KeyValuePair<string, Color>("Caption", ColorHelper.RGBFromHex("9e9e9e")));
            }
        }
        urObjects.Add(go);
    }

    /// <summary>
    /// Moves the history to the clicked label. dif = currentUrIndex − label index: with
    /// currentUrIndex 2, label 0 gives 2 (Redo 2 steps), label 4 gives −2 (Undo 2 steps), and label
    /// 2 gives 0 (nothing).
    /// </summary>
    public void OnSetToURState(GameObject _g)
    {
        if (_g == null || urObjects == null || !urObjects.Contains(_g))
        {
            return;
        }
        int dif = currentUrIndex - urObjects.IndexOf(_g);

        if (dif > 0)
        {
            CommonHelper.RunCoroutine(UndoRedo.Redo(Mathf.Abs(dif)));
        }
        else if (dif < 0)
        {
            CommonHelper.RunCoroutine(UndoRedo.Undo(Mathf.Abs(dif)));
        }
    }

#region flats color sets manager

    /// <summary>
    /// The object is activated before Show is called on it.
    /// </summary>
    public void ShowFlatColorSets()
    {
        cg.interactable = false;
        flatColorsManager.gameObject.SetActive(true);

        flatColorsManager.Show();
    }

    public void CloseFlatColorManager()
    {
        cg.interactable = true;
        flatColorsManager.gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches to a preset look: the sun at 0.5 with lightColor, ambient intensity 0.2, and every
    /// point or spot light under the flat's 3D root (inactive ones included) turned into a downward
    /// 150° spot with lightColor and soft shadows.
    /// </summary>
    public void ActivateImageEffects()
    {
        sun.enabled = true;
        sun.intensity = 0.5f;
        sun.color = lightColor;
        RenderSettings.ambientIntensity = .2f;
        foreach (Light lightSource in currentFlat.Root3D.GetComponentsInChildren<Light>(true))
        {
            if ((lightSource.type != LightType.Directional) && (lightSource.type != LightType.Area))
            {
                lightSource.type = LightType.Spot;
                lightSource.spotAngle = 150;
                // Halves the intensity and clamps it to 0.01–0.35: 0.4 becomes 0.2, 2 becomes
                // 0.35.
                lightSource.intensity = Mathf.Clamp(lightSource.intensity * 0.5f, 0.01f, 0.35f);
                lightSource.color = lightColor;
                lightSource.enabled = true;
                lightSource.shadows = LightShadows.Soft;
                // Euler (90, 0, 0) points the spot straight down.
                lightSource.transform.eulerAngles = new Vector3(90, 0, 0);
            }
        }
    }

    public void ExportToOBJ()
    {
        if (!URGui.in3D || inProgress)
        {
            UITHintManager.ShowHint("Export can be only in 3D");
            return;
        }

    }

    /// <summary>
    /// Serialises the flat to XML bytes and sends them to the user's drive as
    /// "project_&lt;id&gt;.xml". Works only in 3D and blocks a second call until the upload
    /// callback clears inProgress.
    /// </summary>
    public void ExportToU3D()
    {
        if (!URGui.in3D || inProgress)
        {
            UITHintManager.ShowHint("Export can be only in 3D");
            return;
        }

        MainScene.CommonFlatConf pFlat = currentFlat.SerializeToFS(false).GetPFlat();

        pi = new ProgressBarItem();
        inProgress = true;

        StartCoroutine(ProjectSaverStatic.SendFileToUserDrive(
            string.Format("project_{0}.xml", UGlobalParameters.ProjectId),
            "Save project",
            XmlParser.SerializeObjectToBytes(pFlat),
            pi,
            () =>
            {
                inProgress = false;
            })
        );
    }
    /// <summary>
    /// Writes the serialised flat to tempProj.xml inside Application.dataPath, unless an export is
    /// running.
    /// </summary>
    public void ResaveProjecttoXML()
    {
        if (inProgress)
        {
            return;
        }
        XmlParser.SerializeObjectToFile(Application.dataPath + "/tempProj.xml", currentFlat.SerializeToFS(false).GetPFlat());
    }

    public void ExportLights()
    {
        if (CApplication.IsWebPlayer)
        {
            UITHintManager.ShowHint("This can be done only in Unity Editor");
            return;
        }
    }

    public void ExportObjects()
    {
        if (CApplication.IsWebPlayer)
        {
            UITHintManager.ShowHint("This can be done only in Unity Editor");
            return;
        }
    }

#endregion


    /// <summary>
    /// Overload chain: this one parses the static render width and height strings; the next ones
    /// default checkAround to false, pad to 0 and cutHeight to 1000, and finally take the bounds of
    /// the current floor.
    /// </summary>
    public static void SetupCamToPosition(Camera cam, float anY, float anX, bool cutScene)
    {
        float w = float.Parse(strRenderWidth);
        float h = float.Parse(strRenderHeight);
        SetupCamToPosition(cam, anY, anX, w, h, cutScene);
    }

    public static void SetupCamToPosition(Camera cam, float anY, float anX, float width, float height, bool cutScene)
    {
        SetupCamToPosition(cam, anY, anX, width, height, cutScene, false);
    }

    public static void SetupCamToPosition(Camera cam, float anY, float anX, float width, float height, bool cutScene, float pad)
    {
        SetupCamToPosition(cam, anY, anX, width, height, cutScene, false, pad);
    }
    public static void SetupCamToPosition(Camera cam, float anY, float anX, float width, float height, bool cutScene, bool checkAround)
    {
        SetupCamToPosition(cam, anY, anX, width, height, cutScene, checkAround, 0);
    }
    public static void SetupCamToPosition(Camera cam, float anY, float anX, float width, float height, bool cutScene, bool checkAround, float pad)
    {
        SetupCamToPosition(cam, anY, anX, width, height, cutScene, checkAround, pad, 1000);
    }

    /// <summary>
    /// Orbit target remembered by OnStartGUIWidgetPage or SaveCameraTargetPosition and restored by
    /// OnStopGUIWidgetPage.
    /// </summary>
    private static Vector3 saveCameraTargetPosition = Vector3.zero;
    /// <summary>
    /// Pivot of the last camera fit, shared between SetupCamToPosition and CalculateCamPosition,
    /// which each overwrite it.
    /// </summary>
    private static Vector3 camRotateCenter = Vector3.zero;

    public static void SetupCamToPosition(Camera cam, float anY, float anX, float width, float height, bool cutScene, bool checkAround, float pad, float cutHeight)
    {
        SetupCamToPosition(CameraControl.GetBoundsOfCurrentFloor(false, true), cam, anY, anX, width, height, cutScene, checkAround, pad, cutHeight, true);
    }

    /// <summary>
    /// Fits cam to bb: starts above the bounds centre looking down, tilts by anY around the pivot,
    /// turns by anX about world up, then moves back along its view just far enough for all eight
    /// bounds corners to fit a width × height frame. With disableCamControl, orbit control is
    /// switched off first and controlCamera set at the end.
    /// </summary>
    public static void SetupCamToPosition(
        Bounds bb,
        Camera cam,
        float anY, float anX,
        float width, float height,
        bool cutScene,
        bool checkAround, float pad, float cutHeight,
        bool disableCamControl = true)
    {
        if (disableCamControl)
        {
            MouseOrbit.handler.enabled = false;
        }

        // This flag overrides the caller: with it set, no cut is applied, whatever cutScene was
        // passed.
        if (dontShiftByCutingWalls)
        {
            cutScene = false;
        }

        // Horizontal diagonal of the bounds; for 6 × 8 it is 10.
        float mag = Mathf.Sqrt(bb.size.x * bb.size.x + bb.size.z * bb.size.z);
        // Start height is 4 plus sin(anY) times the diagonal: with anY 30 and diagonal 10 the
        // camera starts 9 above the centre.
        cam.transform.position = bb.center + Vector3.up * (4 + Mathf.Sin(anY * Mathf.Deg2Rad) * mag);
        cam.transform.LookAt(bb.center);

        camRotateCenter = bb.center;
        if (cutScene)
        {
            // A cut lowers the pivot by a quarter of the bounds height, e.g. 0.75 for a height of
            // 3.
            camRotateCenter = bb.center - Vector3.up * bb.size.y * 0.25f;
        }

        // Side effect: ScreenShotManager uses this aspect for its later captures.
        ScreenShotManager.texCoef = width / height;

        // Tilting about the camera's own right axis; anY 0 keeps the straight-down view that the
        // Top page uses.
        cam.transform.RotateAround(camRotateCenter, cam.transform.right, -anY);
        
        cam.transform.RotateAround(camRotateCenter, Vector3.up, anX);

        Debug.Log(string.Format("Setup camera to view ceil: anX {0}, anY {1}, around {2}, pad {3}, size({4}x{5})", anX, anY, checkAround, pad, width, height));
        // The eight corners of bb: b1–b4 on the top face, b5–b8 on the bottom face.
        var b1 = bb.center + Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        var b2 = bb.center + Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        var b3 = bb.center - Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        var b4 = bb.center - Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        var b5 = bb.center + Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;
        var b6 = bb.center + Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;
        var b7 = bb.center - Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;
        var b8 = bb.center - Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;

        // Clamps the corners to ±cutHeight in world y, not relative to the bounds; the default
        // 1000 leaves normal scenes unchanged.
        if (cutScene)
        {
            b1.y = Mathf.Clamp(b1.y, -cutHeight, cutHeight);
            b2.y = Mathf.Clamp(b2.y, -cutHeight, cutHeight);
            b3.y = Mathf.Clamp(b3.y, -cutHeight, cutHeight);
            b4.y = Mathf.Clamp(b4.y, -cutHeight, cutHeight);

            b5.y = Mathf.Clamp(b5.y, -cutHeight, cutHeight);
            b6.y = Mathf.Clamp(b6.y, -cutHeight, cutHeight);
            b7.y = Mathf.Clamp(b7.y, -cutHeight, cutHeight);
            b8.y = Mathf.Clamp(b8.y, -cutHeight, cutHeight);
        }

        Vector3[] vs = new Vector3[] { b1, b2, b3, b4, b5, b6, b7, b8 };

       
        float DH = 0;
        // Without checkAround, each corner is tested twice, as is and pushed outward from the
        // pivot by a margin proportional to pad.
        if (!checkAround)
        {
            for (int i = 0; i < vs.Length; i++)
            {
                var pp = (vs[i] - camRotateCenter).magnitude;
                // Outward push = distance from the pivot × pad × 2 / height; a corner 5 away with
                // pad 50 and height 1000 is pushed 0.5 further out.
                float offsetByPad = pp * pad * 2 / height;

                var ppV = (vs[i] - camRotateCenter).normalized * offsetByPad;
                DH = Mathf.Max(DH, CalcDH(cam, vs[i] + ppV, width, height));
                DH = Mathf.Max(DH, CalcDH(cam, vs[i], width, height));
            }
        }
        else
        {
            // With checkAround, the camera is sampled at 36 yaw steps of 10° (a full 360°, ending
            // at the start yaw), so the distance fits every direction of a turntable view.
            for (int j = 0; j < 36; j++)
            {
                for (int i = 0; i < vs.Length; i++)
                {
                    DH = Mathf.Max(DH, CalcDH(cam, vs[i], width, height));
                }
                cam.transform.RotateAround(camRotateCenter, Vector3.up, 10f);
            }
        }

        float padv = 0;

        // Moves backward along the view direction in world space by the largest distance any
        // corner needed.
        cam.transform.Translate(-cam.transform.forward * (DH + padv), Space.World);

        if (disableCamControl)
        {
            UGlobalParameters.controlCamera = true;
        }
    }

    /// <summary>
    /// Same fit as SetupCamToPosition, but on a temporary transform with an explicit field of view,
    /// so no camera moves; returns its position, rotation and pivot. It does not consult
    /// dontShiftByCutingWalls, and it still disables orbit control.
    /// </summary>
    public static void CalculateCamPosition(
        float anY, float anX,
        float width, float height,
        bool cutScene,
        bool checkAround, float pad, float cutHeight,
        float fieldOfView,
        out Vector3 position, out Vector3 eulerAngles,
        out Vector3 targetPosition)
    {
        MouseOrbit.handler.enabled = false;

        Transform cam = new GameObject("Temp_camtransform").transform;
        var bb = CameraControl.GetBoundsOfCurrentFloor(false, true);

        float mag = Mathf.Sqrt(bb.size.x * bb.size.x + bb.size.z * bb.size.z);
        cam.position = bb.center + Vector3.up * (4 + Mathf.Sin(anY * Mathf.Deg2Rad) * mag);
        cam.LookAt(bb.center);

        camRotateCenter = bb.center;
        if (cutScene)
        {
            camRotateCenter = bb.center - Vector3.up * bb.size.y * 0.25f;
        }

        ScreenShotManager.texCoef = width / height;

        cam.RotateAround(camRotateCenter, cam.right, -anY);

        cam.RotateAround(camRotateCenter, Vector3.up, anX);

        Debug.Log(string.Format("Setup camera to view ceil: anX {0}, anY {1}, around {2}, pad {3}, size({4}x{5})", anX, anY, checkAround, pad, width, height));
        var b1 = bb.center + Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        var b2 = bb.center + Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        var b3 = bb.center - Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        var b4 = bb.center - Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        var b5 = bb.center + Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;
        var b6 = bb.center + Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;
        var b7 = bb.center - Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;
        var b8 = bb.center - Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;

        if (cutScene)
        {
            b1.y = Mathf.Clamp(b1.y, -cutHeight, cutHeight);
            b2.y = Mathf.Clamp(b2.y, -cutHeight, cutHeight);
            b3.y = Mathf.Clamp(b3.y, -cutHeight, cutHeight);
            b4.y = Mathf.Clamp(b4.y, -cutHeight, cutHeight);

            b5.y = Mathf.Clamp(b5.y, -cutHeight, cutHeight);
            b6.y = Mathf.Clamp(b6.y, -cutHeight, cutHeight);
            b7.y = Mathf.Clamp(b7.y, -cutHeight, cutHeight);
            b8.y = Mathf.Clamp(b8.y, -cutHeight, cutHeight);
        }

        Vector3[] vs = new Vector3[] { b1, b2, b3, b4, b5, b6, b7, b8 };

        float DH = 0;
        if (!checkAround)
        {
            for (int i = 0; i < vs.Length; i++)
            {
                var pp = (vs[i] - camRotateCenter).magnitude;
                float offsetByPad = pp * pad * 2 / height;

                var ppV = (vs[i] - camRotateCenter).normalized * offsetByPad;
                DH = Mathf.Max(DH, CalcDH(cam, vs[i] + ppV, width, height, fieldOfView));
                DH = Mathf.Max(DH, CalcDH(cam, vs[i], width, height, fieldOfView));
            }
        }
        else
        {
            for (int j = 0; j < 36; j++)
            {
                for (int i = 0; i < vs.Length; i++)
                {
                    DH = Mathf.Max(DH, CalcDH(cam, vs[i], width, height, fieldOfView));
                }
                cam.RotateAround(camRotateCenter, Vector3.up, 10f);
            }
        }

        cam.Translate(-cam.transform.forward * DH, Space.World);

        position = cam.transform.position;
        eulerAngles = cam.transform.eulerAngles;
        targetPosition = camRotateCenter;

        // The temporary object is destroyed only after the out values have been copied.
        Destroy(cam.gameObject);
    }

    /// <summary>
    /// Uses the camera's own field of view.
    /// </summary>
    public static float CalcDH(Camera cam, Vector3 p, float width, float height)
    {
        return CalcDH(cam.transform, p, width, height, cam.fieldOfView);
    }

    /// <summary>
    /// Returns how far the camera must move back along its view for p to fall inside the frame. For
    /// each frame axis: visible half-extent at p's depth = tan(half angle) × depth; the excess
    /// beyond it, clamped to 0–1000, divided by tan(half angle) is the distance needed. Example:
    /// fov 30, depth 10, p 4 above the axis → visible 2.68, excess 1.32, move ≈ 4.93, after which
    /// depth 14.93 shows exactly 4.
    /// </summary>
    private static float CalcDH(Transform cam, Vector3 p, float width, float height, float fieldOfView)
    {
        float aspectratio = width / height;
        Vector3 camPos = cam.position;
        // Depth is p's offset projected on the forward axis; the remainder is its lateral offset
        // from the view axis.
        Vector3 projectionPoint = Vector3.Project(p - camPos, cam.forward);

        Vector3 projectPosition = camPos + projectionPoint;
        Vector3 dist = p - projectPosition;

        float returnDist = 0;

        float offset = 0f;

        float angle = fieldOfView * 0.5f;
        float radius = 0;
        float mag = 0;
        float h = 0;
        Vector3 proj = Vector3.Project(dist, cam.up);

        h = Mathf.Abs(Mathf.Tan(angle * Mathf.Deg2Rad) * projectionPoint.magnitude);
        mag = Mathf.Clamp(proj.magnitude + offset - h, 0, 1000);

        radius = mag / Mathf.Abs(Mathf.Tan(angle * Mathf.Deg2Rad));

        proj = Vector3.Project(dist, cam.right);
        // Horizontal half angle comes from the vertical field of view and the width/height aspect,
        // so wide frames need less backing off sideways.
        angle = FOV.Vert2Hor(fieldOfView, aspectratio) * 0.5f;

        h = Mathf.Abs(Mathf.Tan(angle * Mathf.Deg2Rad) * projectionPoint.magnitude);
        mag = Mathf.Clamp(proj.magnitude + offset - h, 0, 1000);
        // The larger of the vertical and horizontal needs wins, so the point fits on both axes.
        radius = Mathf.Max(radius, mag / Mathf.Abs(Mathf.Tan(angle * Mathf.Deg2Rad)));

        return radius;
    }

    /// <summary>
    /// Remembers the orbit target so OnStopGUIWidgetPage can return the camera there.
    /// </summary>
    public static void SaveCameraTargetPosition()
    {
        saveCameraTargetPosition = MouseOrbit.TargetCamPosition;
    }

    private static GUIWidgetPage currWidgetPage = GUIWidgetPage.None;
    /// <summary>
    /// Refreshes widget settings and remembers the current floor's bounds centre as the orbit
    /// target to restore when the page closes.
    /// </summary>
    public static void OnStartGUIWidgetPage(Flat flat)
    {
        InitWidgetSettings(flat);
        saveCameraTargetPosition = CameraControl.GetBoundsOfCurrentFloor(true, true).center;
    }

    /// <summary>
    /// True from Awake until OnDisable or OnDestroy; Show acts only when it is false.
    /// </summary>
    private static bool isRunning;
    /// <summary>
    /// Leaves the widget page: runs the stored close action, resets the page state, re-enables
    /// mouse, multiselect, drag and drop and holes, shows the catalog and arrows, and turns isolate
    /// mode off. In 3D orbit mode the orbit target returns to the saved position; in 2D the camera
    /// yaw goes back to 0 and camera control is re-enabled.
    /// </summary>
    public static void OnStopGUIWidgetPage()
    {
        if (currWidgetPage == GUIWidgetPage.None)
        {
            return;
        }

        if (actionAfterCloseWidgetPage != null)
        {
            actionAfterCloseWidgetPage();
        }

        currWidgetPage = GUIWidgetPage.None;
        RenderClipFrameDrawer.Enable(false);
        if (MouseControl.handler != null)
        {
            MouseControl.handler.enabled = true;
        }
        if (MultiselectManager.handler != null)
        {
            MultiselectManager.handler.enabled = true;
        }
        UGlobalParameters.DisableDragAndDrop = false;
        HoleManager.isActive = true;
        UITMain.ShowCatalog();
        URGui.ShowNaviArrows(UserSettings.ShowNaviArrows);
        GLobalUI.IsolateModeOn = false;

        if (URGui.in3D)
        {
            if (!URGui.walking && MouseOrbit.handler != null)
            {
                MouseOrbit.handler.ResetTargetToPosition(saveCameraTargetPosition);
                MouseOrbit.handler.enabled = true;
            }
        }
        else
        {
            if (Camera.main != null)
            {
                // Only the yaw is reset, keeping the x and z angles of the camera.
                Camera.main.transform.eulerAngles = new Vector3(CCamera.main.transform.eulerAngles.x, 0, CCamera.main.transform.eulerAngles.z);
            }
            CameraControl.Enable = true;
        }
    }

    /// <summary>
    /// Runs the page switch as a coroutine and calls callback when it ends; the other overload
    /// passes false for the old pano tour icons flag.
    /// </summary>
    public static void SwitchToPage(Flat flat, GUIWidgetPage _type, System.Action callback, bool showOldPanoTourIcons)
    {
        CommonHelper.RunCoroutine(SwitchToPageIE(flat, _type, showOldPanoTourIcons), () =>
        {
            if (callback != null)
            {
                callback();
            }
        });
    }

    public static void SwitchToPage(Flat flat, GUIWidgetPage _type, System.Action callback)
    {
        CommonHelper.RunCoroutine(SwitchToPageIE(flat, _type, false), () =>
        {
            callback?.Invoke();
        });
    }

    /// <summary>
    /// Switches the view to what the page needs and places the camera. Each branch sets end when
    /// its possibly asynchronous view change is done; the loop at the bottom waits for it and then
    /// clears Busy. View-change undo records use 0 with GoTo2D, 1 with GoTo3D or ReturnFromWalk,
    /// and 2 when leaving walk mode.
    /// </summary>
    static IEnumerator SwitchToPageIE(Flat flat, GUIWidgetPage _type, bool showOldPanoTourIcons)
    {
        Debug.Log("SwitchToPageIE " + _type.ToString());
        
        if (currWidgetPage == GUIWidgetPage.None)
        {
            actionAfterCloseWidgetPage = null;
        }

        // The previous page's close action runs before the new page is set up.
        if (actionAfterCloseWidgetPage != null)
        {
            actionAfterCloseWidgetPage();
        }

        // Catalog, navigation arrows and regular UI are hidden for every page and restored by
        // OnStopGUIWidgetPage.
        UITMain.HideCatalog();
        URGui.ShowNaviArrows(false);
        GLobalUI.IsolateModeOn = true;

        // Busy stays set until end becomes true at the bottom of the coroutine.
        UGlobalParameters.Busy = true;

        currWidgetPage = _type;
        bool end = false;

        if (_type == GUIWidgetPage.Plan)
        {
            MouseOrbit.handler.enabled = false;

            // The plan page needs 2D: the view change is recorded for undo, then the coroutine
            // waits for GoTo2D.
            if (URGui.in3D)
            {
                UndoRedo.InsertIntoUndoRedo(new URChangeView((URGui.walking) ? 2 : 1, 0));
                yield return URGui.handler.GoTo2D();
            }

            // Export type 1 centres the 2D camera on the plan; the loop waits until the centring
            // coroutine started in UpdateCameraPosition clears PlanCentering.
            if (PlanSettingsGUI.currentExportType == 1)
            {
                UpdateCameraPosition(flat, _type);

                while (PlanCentering)
                {
                    yield return null;
                }
            }

            MouseOrbit.handler.enabled = false;
            CameraControl.Enable = false;

            end = true;

            // Stored for the next switch or OnStopGUIWidgetPage; it drops the plan preparation and
            // marks the page closed.
            actionAfterCloseWidgetPage = () =>
            {
                PlanPreparer.Drop();
                currWidgetPage = GUIWidgetPage.None;
            };
            RenderClipFrameDrawer.Enable(false);
        }
        else if (_type == GUIWidgetPage.Top)
        {
            // Top view uses a 30° field of view and shows the clip frame at the configured top
            // image size.
            CCamera.main.fieldOfView = 30;
            RenderClipFrameDrawer.Enable(true, flat.wSettings.topWidth, flat.wSettings.topHeight);
            // From 2D: record the change for undo, reset the saved camera, and place the camera
            // only once GoTo3D has finished, in its callback.
            if (!URGui.in3D)
            {
                UndoRedo.InsertIntoUndoRedo(new URChangeView(0, 1));
                URGui.handler.ResetSavedCameraPosition();
                CommonHelper.RunCoroutine(URGui.handler.GoTo3D(), () =>
                {
                    UpdateCameraPosition(flat, _type);
                    MouseOrbit.handler.enabled = false;

                    end = true;
                });
            }
            else
            {
                // Already in orbit view: the camera can be placed immediately.
                if (!URGui.walking)
                {
                    UpdateCameraPosition(flat, _type);
                    MouseOrbit.handler.enabled = false;
                    end = true;
                }
                else
                {
                    // From walking: return to orbit view first, then place the camera in the
                    // callback.
                    UndoRedo.InsertIntoUndoRedo(new URChangeView(2, 1));
                    CommonHelper.RunCoroutine(URGui.handler.ReturnFromWalk(true), () =>
                    {
                        UpdateCameraPosition(flat, _type);
                        MouseOrbit.handler.enabled = false;

                        end = true;
                    });
                }
            }
        }

        else if (_type == GUIWidgetPage.View3D)
        {
            MouseOrbit.handler.enabled = false;
            RenderClipFrameDrawer.Enable(true, flat.wSettings.s3DWidth, flat.wSettings.s3DHeight);
            if (!URGui.in3D)
            {
                UndoRedo.InsertIntoUndoRedo(new URChangeView(0, 1));
                URGui.handler.ResetSavedCameraPosition();
                CommonHelper.RunCoroutine(URGui.handler.GoTo3D(), () =>
                {
                    UpdateCameraPosition(flat, _type);

                    MouseOrbit.handler.enabled = false;

                    end = true;
                });
            }
            else
            {
                if (!URGui.walking)
                {
                    // The orbit camera is centred on the flat's 3D bounds before the fit so the
                    // pivot is the flat, not the last orbit target.
                    var view3DBoundsOfCurrentFlat = CameraControl.GetFlat3DBoundsOfCurrentFlat();
                    MouseOrbit.handler.CenterCameraToPos(view3DBoundsOfCurrentFlat);
                    UpdateCameraPosition(flat, _type);

                    MouseOrbit.handler.enabled = false;
                    end = true;
                }
                else
                {
                    UndoRedo.InsertIntoUndoRedo(new URChangeView(2, 1));
                    CommonHelper.RunCoroutine(URGui.handler.ReturnFromWalk(true), () =>
                    {
                        var view3DBoundsOfCurrentFlat = CameraControl.GetFlat3DBoundsOfCurrentFlat();
                        MouseOrbit.handler.CenterCameraToPos(view3DBoundsOfCurrentFlat);
                        UpdateCameraPosition(flat, _type);

                        MouseOrbit.handler.enabled = false;

                        end = true;
                    });
                }
            }

            // Set after the branch has started; in the branches that finish through a callback the
            // fit runs later and therefore uses 30.
            CCamera.main.fieldOfView = 30;
        }
        else if (_type == GUIWidgetPage.View360)
        {
            MouseOrbit.handler.enabled = false;
            // The 360 page uses its own clip-frame size; otherwise it follows the View3D flow.
            RenderClipFrameDrawer.Enable(true, flat.wSettings.s360Width, flat.wSettings.s360Height);
            if (!URGui.in3D)
            {
                UndoRedo.InsertIntoUndoRedo(new URChangeView(0, 1));
                URGui.handler.ResetSavedCameraPosition();
                CommonHelper.RunCoroutine(URGui.handler.GoTo3D(), () =>
                {
                    var view3DBoundsOfCurrentFlat = CameraControl.GetFlat3DBoundsOfCurrentFlat();
                    MouseOrbit.handler.CenterCameraToPos(view3DBoundsOfCurrentFlat);
                    UpdateCameraPosition(flat, _type);

                    MouseOrbit.handler.enabled = false;
                    end = true;
                });
            }
            else
            {
                if (!URGui.walking)
                {
                    var view3DBoundsOfCurrentFlat = CameraControl.GetFlat3DBoundsOfCurrentFlat();
                    MouseOrbit.handler.CenterCameraToPos(view3DBoundsOfCurrentFlat);
                    UpdateCameraPosition(flat, _type);

                    MouseOrbit.handler.enabled = false;
                    end = true;
                }
                else
                {
                    UndoRedo.InsertIntoUndoRedo(new URChangeView(2, 1));
                    CommonHelper.RunCoroutine(URGui.handler.ReturnFromWalk(true), () =>
                    {
                        var view3DBoundsOfCurrentFlat = CameraControl.GetFlat3DBoundsOfCurrentFlat();
                        MouseOrbit.handler.CenterCameraToPos(view3DBoundsOfCurrentFlat);
                        UpdateCameraPosition(flat, _type);

                        MouseOrbit.handler.enabled = false;

                        end = true;
                    });
                }
            }

            CCamera.main.fieldOfView = 30;
        }
        else if (_type == GUIWidgetPage.Walk)
        {
            // Walk pages hide the clip frame and start at the floor's stored walk position and
            // rotation with a 45° field of view.
            RenderClipFrameDrawer.Enable(false);

            CommonHelper.RunCoroutine(URGui.handler.GoToWalk(flat.currentFloor.startWalkPosition, flat.currentFloor.startWalkRotation), () =>
            {
                end = true;
            });

            CCamera.main.fieldOfView = 45;
        }
        else if (_type == GUIWidgetPage.WalkLite)
        {
            // The light walk page only makes sure the view is 3D orbit, from 2D or from walking;
            // the camera is not repositioned.
            RenderClipFrameDrawer.Enable(false);
            if (!URGui.in3D)
            {
                UndoRedo.InsertIntoUndoRedo(new URChangeView(0, 1));
                URGui.handler.ResetSavedCameraPosition();
                yield return URGui.handler.GoTo3D();
            }
            else
            {
                if (URGui.walking)
                {
                    UndoRedo.InsertIntoUndoRedo(new URChangeView(2, 1));

                    yield return URGui.handler.ReturnFromWalk(true);
                }
            }

            end = true;
        }
        else if (_type == GUIWidgetPage.Tour)
        {
            // The tour page works in 2D with camera control on and no clip frame.
            MouseOrbit.handler.enabled = false;
            CameraControl.Enable = true;
            RenderClipFrameDrawer.Enable(false);
            if (URGui.in3D)
            {
                UndoRedo.InsertIntoUndoRedo(new URChangeView((URGui.walking) ? 2 : 1, 0));
                CommonHelper.RunCoroutine(URGui.handler.GoTo2D(), () =>
                {
                    end = true;
                });

                // Waits here for GoTo2D so that UpdateCameraPosition below rotates the 2D camera.
                while (!end)
                {
                    yield return null;
                }
            }
            else
            {
                if (!URGui.walking)
                {
                    CommonHelper.RunCoroutine(CameraControlFunctions.CenterCamera(), () =>
                    {
                        MouseOrbit.handler.enabled = false;
                        end = true;
                    });
                }
                else
                {
                    CommonHelper.RunCoroutine(URGui.handler.ReturnFromWalk(true), () =>
                    {
                        MouseOrbit.handler.enabled = false;
                        end = true;
                    });
                }
            }
            // Applies planRotation as camera yaw for the tour view.
            UpdateCameraPosition(flat, _type);
        }

        while (!end)
        {
            yield return null;
        }

        UGlobalParameters.Busy = false;
    }

    /// <summary>
    /// True while the plan-centring coroutine started by UpdateCameraPosition runs; SwitchToPageIE
    /// polls it.
    /// </summary>
    public static bool PlanCentering { get; private set; }

    /// <summary>
    /// Only Top, View3D and View360 need flat 3D bounds; for other pages a default Bounds is passed
    /// and not used by their branches.
    /// </summary>
    public static void UpdateCameraPosition(Flat flat, GUIWidgetPage _type)
    {
        var view3DBoundsOfCurrentFlat = new Bounds();
        if (_type == GUIWidgetPage.Top || _type == GUIWidgetPage.View3D || _type == GUIWidgetPage.View360)
        {
            view3DBoundsOfCurrentFlat = CameraControl.GetFlat3DBoundsOfCurrentFlat();
        }

        UpdateCameraPosition(flat, _type, CCamera.main, view3DBoundsOfCurrentFlat);
    }

    /// <summary>
    /// Per-page camera placement. Plan and Tour only apply planRotation as yaw (Plan also centres
    /// when export type is 1); Top looks straight down at the raised bounds; View3D and View360 use
    /// the stored elevation and yaw angles with a full-turn fit; WalkLite in 3D fits against the
    /// current floor.
    /// </summary>
    public static void UpdateCameraPosition(Flat flat, GUIWidgetPage _type, Camera cam, Bounds currScene3DBounds)
    {
        if (_type == GUIWidgetPage.Plan)
        {
            float ang = CUtility.ToFloat(flat.wSettings.planRotation);
            cam.transform.eulerAngles = new Vector3(cam.transform.eulerAngles.x, ang,
                cam.transform.eulerAngles.z);

            if (PlanSettingsGUI.currentExportType == 1)
            {
                // Plan aspect from the widget plan size with 320 and 240 as fallbacks, e.g. 1.333
                // when both are unset.
                var aspect = CUtility.ToFloat(flat.wSettings.planWidth, 320) / CUtility.ToFloat(flat.wSettings.planHeight, 240);
                PlanCentering = true;
                CommonHelper.RunCoroutine(CameraControlFunctions.CenterCamera(CameraControl.GetMaxFloor2DBoundsOfCurrentFlat(), false, aspect), () =>
                {
                    PlanCentering = false;
                });
            }
        }
        else if (_type == GUIWidgetPage.Top)
        {
            // Raises the bounds to the current floor's level before fitting the top view.
            currScene3DBounds.center += Vector3.up * flat.CurrentFloorTotalHeight;
            float p = 0;
            float w = CUtility.ToFloat(flat.wSettings.topWidth, 320);
            float h = CUtility.ToFloat(flat.wSettings.topHeight, 240);
            float angle = CUtility.ToFloat(flat.wSettings.planRotation);
            // planPadding that does not parse leaves p at 0, meaning no extra margin.
            float.TryParse(flat.wSettings.planPadding, out p);

            // Cut height is the floor's total height plus cutTopHeight (100 when unset): total 3
            // and "1.2" give 4.2.
            float ch = flat.CurrentFloorTotalHeight + CUtility.ToFloat(flat.wSettings.cutTopHeight, 100);

            // Tilt 0 gives a straight-down view; planRotation is used as the yaw.
            SetupCamToPosition(currScene3DBounds, cam,
                0, angle, w, h, flat.wSettings.cutTop, false, p, ch);
        }
        else if (_type == GUIWidgetPage.View3D)
        {
            float am = 45;
            float ap = 45;

            // Falls back to 45 for either angle when its text does not parse.
            if (!float.TryParse(flat.wSettings.camAnY, out am)) am = 45;
            if (!float.TryParse(flat.wSettings.camAnX, out ap)) ap = 45;

            float w = CUtility.ToFloat(flat.wSettings.s3DWidth, 320);
            float h = CUtility.ToFloat(flat.wSettings.s3DHeight, 240);
            // camAnY is converted to a tilt from vertical: 30 gives 60, and 90 gives the
            // straight-down start.
            SetupCamToPosition(currScene3DBounds, cam, 90 - am, ap, w, h,
                flat.wSettings.cut3D, true, 0, 1000);
        }
        else if (_type == GUIWidgetPage.View360)
        {
            float am = 45;
            float ap = 45;

            if (!float.TryParse(flat.wSettings.camAnY, out am)) am = 45;
            if (!float.TryParse(flat.wSettings.camAnX, out ap)) ap = 45;

            float w = CUtility.ToFloat(flat.wSettings.s360Width, 320);
            float h = CUtility.ToFloat(flat.wSettings.s360Height, 240);
            Debug.Log(string.Format("Setup cam anX {0}, anY {1}", ap, am));
            SetupCamToPosition(currScene3DBounds, cam, 90 - am, ap, w, h,
                flat.wSettings.cut360, true, 0, 1000);
        }
        else if (_type == GUIWidgetPage.Tour)
        {
            float ang = CUtility.ToFloat(flat.wSettings.planRotation);
            cam.transform.eulerAngles = new Vector3(cam.transform.eulerAngles.x, ang,
                cam.transform.eulerAngles.z);
        }
        else if (_type == GUIWidgetPage.WalkLite && URGui.in3D)
        {
            float am = 45;
            float ap = 45;

            if (!float.TryParse(flat.wSettings.camAnY, out am)) am = 45;
            if (!float.TryParse(flat.wSettings.camAnX, out ap)) ap = 45;

            float w = CUtility.ToFloat(flat.wSettings.s3DWidth, 320);
            float h = CUtility.ToFloat(flat.wSettings.s3DHeight, 240);
            // Uses the overload that fits against the current floor's bounds, not the bounds
            // passed in.
            SetupCamToPosition(cam, 90f - am, ap, w, h,
                flat.wSettings.cut3D, true);
        }
    }

    /// <summary>
    /// Stores the plan size strings globally, parses size and padding with the fallbacks 320, 240
    /// and 50, and requests the plan image with final = !preview. The callback ignores the response
    /// and passes the plan texture held by POPGui.handler.
    /// </summary>
    public static void PlanCalculate(Floor floor, bool preview, System.Action<Texture> callbackPreview, string pW, string pH, string padding, string an, bool showFurn, bool showWallSizes, bool showEngineering, bool showLight, bool usePNG, bool useSVG)
    {
        strPlanHeight = pH;
        strPlanWidth = pW;
        float p = CUtility.ToFloat(padding, 50);
        float w = CUtility.ToFloat(strPlanWidth, 320);
        float h = CUtility.ToFloat(strPlanHeight, 240);
        WidgetExportPanel.GetPreviewPlan(
                floor,
                (_s) =>
                {
                    if (callbackPreview != null)
                    {
                        callbackPreview(POPGui.handler.exp_pla);
                    }
                },
                !preview,
                w,
                h,
                p, usePNG, useSVG);
    }

    /// <summary>
    /// Clamps a numeric string to [min, max] and returns it reformatted; "1500" with max 1000 gives
    /// "1000", while text that is not a number is returned unchanged.
    /// </summary>
    public static string LimitFloatString(string str, float min, float max)
    {
        float fVal = 0;
        if (float.TryParse(str, out fVal))
        {
            fVal = Mathf.Clamp(fVal, min, max);
            return fVal.ToString();
        }
        return str;
    }

    /// <summary>
    /// Stores the camera position as the floor's walk start; the rotation comes from the camera's
    /// grandparent when that exists, otherwise from the camera itself.
    /// </summary>
    public static void SetupStartWalkPosition(Flat flat)
    {
        flat.currentFloor.startWalkPosition = CCamera.main.transform.position;
        if (CCamera.main.transform.parent != null && CCamera.main.transform.parent.parent != null)
            flat.currentFloor.startWalkRotation = CCamera.main.transform.parent.parent.eulerAngles;
        else
        {
            flat.currentFloor.startWalkRotation = CCamera.main.transform.eulerAngles;
        }

        UITHintManager.ShowHint("Start walk position setuped to " + flat.currentFloor.startWalkPosition.ToString());
    }

    /// <summary>
    /// The plan preview is exported directly; other previews first ask the server whether one may
    /// be rendered and then either export or report that a preview is already rendering. callback
    /// runs on both outcomes.
    /// </summary>
    public static void ExportWidgetPreview(Flat flat, GUIWidgetPage _type, System.Action callback)
    {
        if (_type == GUIWidgetPage.Plan) // no needed check for preview
        {
            CommonHelper.RunCoroutine(ExportWidgetIE(flat, _type, true), () =>
            {
                if (callback != null)
                {
                    callback();
                }
            });
        }
        else
        {
            CommonHelper.RunCoroutine(
                CheckPreview(
                    flat.CurrentFloorID,
                    _type,
                    () =>
                    {
                        CommonHelper.RunCoroutine(ExportWidgetIE(flat, _type, true), () =>
                        {
                            if (callback != null)
                            {
                                callback();
                            }
                            UITHintManager.ShowHintFromTranslation("Success to send render preview");
                        });
                    },
                    () =>
                    {
                        if (callback != null)
                        {
                            callback();
                        }
                        UITHintManager.ShowHintFromTranslation("preview.already.rendering");
                    }
                )
            );
            return;
        }
    }

    /// <summary>
    /// Asks the server whether a preview task may be created for the floor and page, then calls
    /// callback on a success response or cancleCallback on any error, empty response, failed
    /// analysis or unsuccessful answer.
    /// </summary>
    private static IEnumerator CheckPreview(int floorId, GUIWidgetPage _type, System.Action callback, System.Action cancleCallback)
    {
        // Maps the page to an upload mode; pages without a branch (such as Plan) keep
        // "uploadTopview".
        string subMode = "uploadTopview";
        if (_type == GUIWidgetPage.View3D)
        {
            subMode = "upload3dview";
        }
        else if (_type == GUIWidgetPage.View360)
        {
            subMode = "uploadWidget";
        }
        else if (_type == GUIWidgetPage.Tour)
        {
            subMode = "uploadTour";
        }
        else if (_type == GUIWidgetPage.Top)
        {
            subMode = "uploadTopview";
        }


        WWWForm form = new WWWForm();
        form.AddField("id", UGlobalParameters.ProjectId);

        WWWHelper.AddCommonPartToRequest(form);

        form.AddField("mode", subMode);
        form.AddField("floorId", floorId);

		WWW www;

		// The standalone client posts the raw form body with special headers to the full API url;
		// other builds post to a relative path.
		if (UGlobalParameters.TypeOfRun == TypeWork.StandaloneClient)
		{
			var postHeader = WWWHelper.GetStandaloneReuesrtHeaders(form.headers);
			byte[] rawData = form.data;
			www = WWWHelper.GetWWW(WWWHelper.ServerApi + "/projects/checkPreview", rawData, postHeader);
			Debug.Log("Try preview task to: " + www.url);
			yield return www;
		}
		else
		{
			www = WWWHelper.GetWWW("/projects/checkPreview", form);
			yield return www;
		}

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Check preview error: " + www.error);
            if (cancleCallback != null)
            {
                cancleCallback();
            }
            yield break;
        }

        if (string.IsNullOrEmpty(www.text))
        {
            Debug.LogError("Check preview responce is empty!");
            if (cancleCallback != null)
            {
                cancleCallback();
            }
            yield break;
        }

        Debug.Log("Check preview res: " + www.text);

        Hashtable ht = JSON.JsonDecodeH(www.text);
        if (!ServerErrorAnalizer.AnalizeResponse(ht))
        {
            Debug.LogWarning("Check task responce is NULL! Res: " + www.text);
            if (cancleCallback != null)
            {
                cancleCallback();
            }            
            yield break;
        }
        if ((bool)ht["success"])
        {
            if (callback != null)
            {
                callback();
            }
        }
        else if (cancleCallback != null)
        {
            cancleCallback();
        }
    }

    /// <summary>
    /// Fetches stored preview urls for the requested modes and passes them in the order top, ddd,
    /// video, tour. Missing ids, no current floor, an unsuccessful answer, missing data or a
    /// network error all produce four empty strings.
    /// </summary>
    public static void GetWidgetPreviews(List<string> ids, System.Action<string, string, string, string> callback)
    {
        if (ids == null || ids.Count <= 0 || handler.currentFlat == null || handler.currentFlat.currentFloor == null)
        {
            if (callback != null)
            {
                callback(string.Empty, string.Empty, string.Empty, string.Empty);
            }
            return;
        }
        Dictionary<string, object> form = new Dictionary<string, object>();
        form.Add("id", UGlobalParameters.ProjectId);
        form.Add("floorIndex", handler.currentFlat.CurrentFloorID);
        form.Add("floorId", handler.currentFlat.currentFloor.id);
        for (int i = 0; i < ids.Count; i++)
        {
            // Each mode is sent as an indexed field, e.g. "mode[0]", "mode[1]".
            form.Add(string.Format("mode[{0}]", i), ids[i]);
        }
        
        CommonHelper.RunCoroutine(WWWHelper.WWWPop("/projects/getPreviews", form, (sResp) =>
        {
            Hashtable hResp = JSON.JsonDecodeH(sResp);
            if ((bool)CUtility.TryGetValue(hResp, "success", false))
            {
                var hAdd = (Hashtable)CUtility.TryGetValue(hResp, "data", null);
                if (hAdd != null)
                {
                    if (callback != null)
                    {
                        callback((string)CUtility.TryGetValue(hAdd, "top", string.Empty),
                            (string)CUtility.TryGetValue(hAdd, "ddd", string.Empty),
                            (string)CUtility.TryGetValue(hAdd, "video", string.Empty),
                            (string)CUtility.TryGetValue(hAdd, "tour", string.Empty));
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        callback(string.Empty, string.Empty, string.Empty, string.Empty);
                    }
                }
               
            }
            else
            {
                if (callback != null)
                {
                    callback(string.Empty, string.Empty, string.Empty, string.Empty);
                }
            }
        },
        (error) =>
        {
            if (callback != null)
            {
                callback(string.Empty, string.Empty, string.Empty, string.Empty);
            }
        }));
    }

    /// <summary>
    /// Passes the response's "data" table to callback, or null on an unsuccessful answer, missing
    /// data or a network error.
    /// </summary>
    public static void GetResults(Flat flat, System.Action<Hashtable> callback)
    {
        Dictionary<string, object> form = new Dictionary<string, object>();
        form.Add("id", UGlobalParameters.ProjectId);
        form.Add("floorIndex", flat.CurrentFloorID);
        form.Add("floorId", flat.CurrentFloorID);
        CommonHelper.RunCoroutine(WWWHelper.WWWPop("/projects/getResults", form, (sResp) =>
        {
            Hashtable hResp = JSON.JsonDecodeH(sResp);
            if ((bool)CUtility.TryGetValue(hResp, "success", false))
            {
                var hAdd = (Hashtable)CUtility.TryGetValue(hResp, "data", null);
                if (hAdd != null)
                {
                    if (callback != null)
                    {
                        callback(hAdd);
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        callback(null);
                    }
                }
            }
            else
            {
                if (callback != null)
                {
                    callback(null);
                }
            }
        },
        (error) =>
        {
            if (callback != null)
            {
                callback(null);
            }
        }));
    }

    /// <summary>
    /// Opens the widget url of the current project; with no project the url passed is null.
    /// </summary>
    public static void PreviewWidget()
    {
        var t = ProjectsManager.CurrentProject?.WidgetURL;
        URGui.OpenURLStatic(t, true);
    }

    /// <summary>
    /// Opens the export action for the given modes through DoWidgetActions with a translated
    /// caption.
    /// </summary>
    public static void DownloadWidget(bool a, params string[] types)
    {
        DoWidgetActions("export", types, LanguageManager.GetTranslateWord("goto.export"));
    }

    /// <summary>
    /// Asks the server to delete the results of the given modes on the current floor; with no types
    /// neither callback is called.
    /// </summary>
    public static void DeleteWidget(System.Action<Hashtable> callback, System.Action errorCallback, params string[] types)
    {
        if (types == null || types.Length == 0)
        {
            return;
        }
        Dictionary<string, object> form = new Dictionary<string, object>();
        form.Add("id", UGlobalParameters.ProjectId);
        form.Add("floorIndex", handler.currentFlat.CurrentFloorID);
        form.Add("floorId", handler.currentFlat.currentFloor.id);
        for (int i = 0; i < types.Length; i++)
        {
            form.Add(string.Format("mode[{0}]", i), types[i]);
        }
        CommonHelper.RunCoroutine(WWWHelper.WWWPop("/projects/deleteResults/", form, (resp) =>
        {
            if (callback != null)
            {
                callback(JSON.JsonDecodeH(resp));
            }
        },
        (error) =>
        {
            if (errorCallback != null)
            {
                errorCallback();
            }
        }));
    }

    /// <summary>
    /// Sends a cancel request for the given render task; camera ids go as indexed "cam_id[i]"
    /// fields, and the decoded response or an error reaches the matching callback.
    /// </summary>
    public static void CancelRenderTask(System.Action<Hashtable> callback, System.Action errorCallback, string action, string projectId, int floorId, params string[] cam_ids)
    {
        Dictionary<string, object> form = new Dictionary<string, object>();
        form.Add("id", projectId);
        form.Add("floor", floorId); 
        form.Add("action", action);
        if (cam_ids != null)
        {
            for (int i = 0; i < cam_ids.Length; i++)
            {
                form.Add(string.Format("cam_id[{0}]", i), cam_ids[i]);
            }
        }
        CommonHelper.RunCoroutine(WWWHelper.WWWPop("/projects/widgetCancelTask/", form, (resp) =>
        {
            if (callback != null)
            {
                callback(JSON.JsonDecodeH(resp));
            }
        },
        (error) =>
        {
            if (errorCallback != null)
            {
                errorCallback();
            }
        }));
    }

    /// <summary>
    /// Same request shape as CancelRenderTask, sent to the restart endpoint.
    /// </summary>
    public static void RestartRenderTask(System.Action<Hashtable> callback, System.Action errorCallback, string action, string projectId, int floorId, params string[] cam_ids)
    {
        Dictionary<string, object> form = new Dictionary<string, object>();
        form.Add("id", projectId);
        form.Add("floor", floorId);
        form.Add("action", action);

        if (cam_ids != null)
        {
            for (int i = 0; i < cam_ids.Length; i++)
            {
                form.Add(string.Format("cam_id[{0}]", i), cam_ids[i]);
            }
        }
        CommonHelper.RunCoroutine(WWWHelper.WWWPop("/projects/widgetRestartTask/", form,
        (resp) =>
        {
            if (callback != null)
            {
                callback(JSON.JsonDecodeH(resp));
            }
        },
        (error) =>
        {
            if (errorCallback != null)
            {
                errorCallback();
            }
        }));
    }

    /// <summary>
    /// Builds a GET url with one "mode[]=" parameter per type and opens it; types {"top", "tour"}
    /// give "mode[]=top&amp;mode[]=tour". In the web player the url stays relative and is handed to
    /// the page's goToWebsite function before leaving full screen; elsewhere the API host is
    /// prefixed and the url opened in a browser.
    /// </summary>
    public static void DoWidgetActions(string action, string[] types, string caption)
    {
        if (types == null || types.Length == 0)
        {
            return;
        }

        string paramType = string.Empty;
        for (int i = 0; i < types.Length; i++)
        {
            paramType += string.Format("mode[]={0}{1}", types[i], (i < (types.Length - 1)) ? "&" : string.Empty);
        }

        // Placeholders: 0 host prefix, 1 project id, 2 modes, 3 action, 4 floor index, 5 floor id.
        string url = string.Format("{0}/projects/{3}/?id={1}&{2}&floorIndex={4}&floorId={5}", CApplication.IsWebPlayer ? string.Empty : WWWHelper.ServerApi, UGlobalParameters.ProjectId, paramType, action, handler.currentFlat.CurrentFloorID, handler.currentFlat.currentFloor.id);
        Debug.Log("Try download widget by: " + url);

        if (CApplication.IsWebPlayer)
        {
            Application.ExternalCall("goToWebsite", url, caption);
            URGui.handler.CloseFullScreen();
        }
        else
        {
            Application.OpenURL(url);
        }
    }

    public static void ExportWidget(Flat flat, GUIWidgetPage _type, System.Action callback)
    {
        CommonHelper.RunCoroutine(ExportWidgetIE(flat, _type, false), callback);
    }

    /// <summary>
    /// Creates the render or export task for a widget page: disables the global UI, places the
    /// camera, and builds and posts the task for the page type, then waits for end before
    /// re-enabling the UI. Each paid page first checks that the tariff offers its product.
    /// </summary>
    static IEnumerator ExportWidgetIE(Flat flat, GUIWidgetPage _type, bool preview)
    {
        GLobalUI.enableGlobalUI = false;

        // The camera pose is set before the task strings are built, so they describe the fitted
        // view.
        UpdateCameraPosition(flat, _type);

        bool end = false;

        if (_type == GUIWidgetPage.Plan)
        {
            if (StoreManager.widgetPlan == null)
            {
                UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
                end = true;
                yield break;
            }

            // freePixels receives the plan padding, or 0 when it is not an integer.
            int.TryParse(flat.wSettings.planPadding, out freePixels);
            float w = CUtility.ToFloat(flat.wSettings.planWidth, 320);
            float h = CUtility.ToFloat(flat.wSettings.planHeight, 240);
            float p = CUtility.ToFloat(flat.wSettings.planPadding, 50);

            // For previews, the longer side is fitted to defaultPreviewRenderSize (S) keeping the
            // aspect, and the padding is scaled by S / original width: 2000 × 1000 becomes S × S/2
            // with padding 50·S/2000.
            if (preview)
            {
                p = p * UGlobalParameters.defaultPreviewRenderSize / w;
                var aspect = w / h;
                if (aspect > 1)
                {
                    h = UGlobalParameters.defaultPreviewRenderSize / aspect;
                    w = UGlobalParameters.defaultPreviewRenderSize;
                }
                else
                {
                    w = UGlobalParameters.defaultPreviewRenderSize * aspect;
                    h = UGlobalParameters.defaultPreviewRenderSize;
                }
            }

            WidgetExportPanel.GetPreviewPlan(
                flat.currentFloor,
                (_resp) =>
                {
                    end = true;
                    // Export type 0 opens the gallery on the returned image; type 1 asks the
                    // status manager to check tasks.
                    if (PlanSettingsGUI.currentExportType == 0)
                    {
                        Hashtable hAdd = (Hashtable)CUtility.TryGetValue(_resp, "data", null);
                        if (hAdd != null)
                        {
                            string imgURI = (string)CUtility.TryGetValue(hAdd, "imgUri", string.Empty);
                            if (!string.IsNullOrEmpty(imgURI))
                            {
                                UIAPI.ShowGallery(UGlobalParameters.ProjectId, null, imgURI);
                            }
                        }
                    }
                    else if (PlanSettingsGUI.currentExportType == 1)
                    {
                        StatusManager.CheckNow();
                    }
                },
                !preview,
                w,
                h,
                p, flat.wSettings.usePNGPlan, flat.wSettings.useSVGPlan);
        }
        else if (_type == GUIWidgetPage.Top)
        {
            if (StoreManager.widgetTop == null)
            {
                UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
                end = true;
                yield break;
            }

            // Outside 3D the top view task is not created and the coroutine just ends.
            if (URGui.in3D)
            {
                float w = CUtility.ToFloat(flat.wSettings.topWidth, 320);
                float h = CUtility.ToFloat(flat.wSettings.topHeight, 240);

                Debug.Log("w " + w + " h " + h);

                // Sets the capture aspect to match the requested top image size.
                ScreenShotManager.texCoef = (w) / (h);

                var strW = flat.wSettings.topWidth;
                var strH = flat.wSettings.topHeight;

                // Preview sizes follow the same longer-side-to-S rule as the plan preview; strW
                // and strH end up as the fitted values.
                if (preview)
                {
                    strW = UGlobalParameters.defaultPreviewRenderSize.ToString();

                    float _w = UGlobalParameters.defaultPreviewRenderSize;
                    float _h = UGlobalParameters.defaultPreviewRenderSize;
                    var aspect = w / h;
                    if (aspect > 1)
                    {
                        _h = UGlobalParameters.defaultPreviewRenderSize / aspect;
                        _w = UGlobalParameters.defaultPreviewRenderSize;
                    }
                    else
                    {
                        _w = UGlobalParameters.defaultPreviewRenderSize * aspect;
                        _h = UGlobalParameters.defaultPreviewRenderSize;
                    }
                    strW = _w.ToString();
                    strH = _h.ToString();
                }

                // Task string: camera description, then action, resolution, the override preset
                // pair and fixed scene flags, then optional flags for lights, PNG output, cut
                // height and preview, all joined with semicolons.
                string data =
                    Photograph.CreateRenderTaskCamString(CCamera.main) +
                        $";action=uploadTopview;res={strW}x{strH};{GetRenderOverrideConfigPair("max_preset")};disableCeil;dontBuildEnv;disableSun" +
                        (flat.wSettings.disableLightTop ? ";disableLights" : string.Empty) +
                        (flat.wSettings.usePNGTop ? ";ext_png" : string.Empty) +
                        (flat.wSettings.cutTop ? $";cutScene;cutHeight={flat.wSettings.cutTopHeight}" : string.Empty) +
                        (preview? ";preview=1" : string.Empty)
                        ;

			    // The tariff quality chosen for the top view can add its config and options and
			    // removes the disableSun and disableLights flags.
			    data = UpdateRenderDataStringByConfigName(data, flat.wSettings.topRCAlias);
			    
                Dictionary<string, object> _data = new Dictionary<string, object>();
                _data.Add("data", "{\"data\":\"" + data + "\"}");
                // The preview screenshot is 640 wide with the height keeping the target aspect:
                // 1920 × 1080 gives 360.
                int th = (int)((640f * h) / w);
                byte[] prev = ScreenShotManager.CreateScreenShot(CCamera.current, 640, th).EncodeToJPG();
                _data.Add("render_preview_image", new UnityEngine.Networking.MultipartFormFileSection("render_preview_image", prev, "preview.jpg", "image/jpeg"));

                // Payment check and upload; end is set in both the success and error callbacks, so
                // the wait below finishes either way.
                CommonHelper.RunCoroutine(WWWHelper.CheckSavePayProduct(StoreManager.widgetTop.id, "uploadTopView", "0", _data, LanguageManager.GetTranslateWord("top view cost"), string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, StoreManager.widgetTop.caption),
                    (resp) =>
                    {
                        end = true;
                        UITHintManager.ShowHintFromTranslation("Task sent to render");
                    },
                    (err) =>
                    {
                        end = true;
                    }));
            }
            else
            {
                end = true;
            }
        }
        else if (_type == GUIWidgetPage.View3D)
        {
            if (StoreManager.widget3D == null)
            {
                UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
                end = true;
                yield break;
            }

            if (URGui.in3D)
            {
                float w = CUtility.ToFloat(flat.wSettings.s3DWidth, 320);
                float h = CUtility.ToFloat(flat.wSettings.s3DHeight, 240);
                float a = 45;
                float b = 45;
                if (!float.TryParse(flat.wSettings.camAnY, out a)) a = 45;
                if (!float.TryParse(flat.wSettings.camAnX, out b)) b = 45;
                ScreenShotManager.texCoef = (w) / (h);

                var strW = flat.wSettings.s3DWidth;
                var strH = flat.wSettings.s3DHeight;

                if (preview)
                {
                    strW = UGlobalParameters.defaultPreviewRenderSize.ToString();

                    float _w = UGlobalParameters.defaultPreviewRenderSize;
                    float _h = UGlobalParameters.defaultPreviewRenderSize;
                    var aspect = w / h;
                    if (aspect > 1)
                    {
                        _h = UGlobalParameters.defaultPreviewRenderSize / aspect;
                        _w = UGlobalParameters.defaultPreviewRenderSize;
                    }
                    else
                    {
                        _w = UGlobalParameters.defaultPreviewRenderSize * aspect;
                        _h = UGlobalParameters.defaultPreviewRenderSize;
                    }
                    strW = _w.ToString();
                    strH = _h.ToString();
                }

                // Same layout as the top view string with the 3D action and the 3D cut and light
                // settings.
                string data =
                    Photograph.CreateRenderTaskCamString(CCamera.main) +
                    $";action=upload3dview" +
                    $";res={strW}x{strH}" +
                    $";{GetRenderOverrideConfigPair("max_preset")}" +
                    $";disableCeil;dontBuildEnv;disableSun" +
                    (flat.wSettings.disableLight3D ? ";disableLights" : string.Empty) +
                    (flat.wSettings.usePNG3D ? ";ext_png" : string.Empty) +
                    (flat.wSettings.cut3D ? $";cutScene;cutHeight={flat.wSettings.cut3DHeight}" : string.Empty) +
                    (preview ? ";preview=1" : string.Empty)
                    ;

                data = UpdateRenderDataStringByConfigName(data, flat.wSettings.s3DRCAlias);
                
                Dictionary<string, object> _data = new Dictionary<string, object>();
                _data.Add("data", "{\"data\":\"" + data + "\"}");
                int th = (int)((640f * h) / w);
                byte[] prev = ScreenShotManager.CreateScreenShot(CCamera.current, 640, th).EncodeToJPG();
                _data.Add("render_preview_image", new UnityEngine.Networking.MultipartFormFileSection("render_preview_image", prev, "preview.jpg", "image/jpeg"));

                CommonHelper.RunCoroutine(WWWHelper.CheckSavePayProduct(StoreManager.widget3D.id, "upload3DView", "0", _data, LanguageManager.GetTranslateWord("3d view cost"), string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, StoreManager.widget3D.caption),
                    (resp) =>
                    {
                        end = true;
                        UITHintManager.ShowHintFromTranslation("Task sent to render");
                    },
                    (err) =>
                    {
                        end = true;
                    }));
            }
            else
            {
                end = true;
            }
        }
        else if (_type == GUIWidgetPage.View360)
        {
            if (StoreManager.widget360 == null)
            {
                UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
                end = true;
                yield break;
            }

            if (URGui.in3D)
            {
                float w = CUtility.ToFloat(flat.wSettings.s360Width, 320);
                float h = CUtility.ToFloat(flat.wSettings.s360Height, 240);
                float a = 45;
                float b = 45;

                if (!float.TryParse(flat.wSettings.camAnY, out a)) a = 45;
                if (!float.TryParse(flat.wSettings.camAnX, out b)) b = 45;
                ScreenShotManager.texCoef = (w) / (h);

                var strW = flat.wSettings.s360Width;
                var strH = flat.wSettings.s360Height;

                if (preview)
                {
                    strW = UGlobalParameters.defaultPreviewRenderSize.ToString();

                    float _w = UGlobalParameters.defaultPreviewRenderSize;
                    float _h = UGlobalParameters.defaultPreviewRenderSize;
                    var aspect = w / h;
                    if (aspect > 1)
                    {
                        _h = UGlobalParameters.defaultPreviewRenderSize / aspect;
                        _w = UGlobalParameters.defaultPreviewRenderSize;
                    }
                    else
                    {
                        _w = UGlobalParameters.defaultPreviewRenderSize * aspect;
                        _h = UGlobalParameters.defaultPreviewRenderSize;
                    }
                    strW = _w.ToString();
                    strH = _h.ToString();
                }

                // The 360 task also carries the frame count, the camera-around animation flag and
                // the lookAt point; no preview screenshot is attached.
                string data =
                    Photograph.CreateRenderTaskCamString(CCamera.main) +
                    $";action=uploadWidget" +
                    $";res={strW}x{strH}" +
                    $";{GetRenderOverrideConfigPair("max_preset")}" +
                    $";disableCeil;dontBuildEnv;disableSun" +
                    (flat.wSettings.disableLight360 ? ";disableLights" : string.Empty) +
                    (flat.wSettings.usePNG360 ? ";ext_png" : string.Empty) +
                    (flat.wSettings.cut360 ? $";cutScene;cutHeight={flat.wSettings.cut360Height}" : string.Empty) +
                    $";framesCount={flat.wSettings.framesCount}" +
                    ";animCameraAround" +
                    (preview ? ";preview=1" : string.Empty) +
                    $";lookAt={lookAtWidget3D360:f3}" 
                    ;

				data = UpdateRenderDataStringByConfigName(data, flat.wSettings.s360RCAlias);

                Dictionary<string, object> _data = new Dictionary<string, object>();
                _data.Add("data", "{\"data\":\"" + data + "\"}");
				
                CommonHelper.RunCoroutine(WWWHelper.CheckSavePayProduct(StoreManager.widget360.id, "uploadWidget", "1", _data, LanguageManager.GetTranslateWord("3d 360 cost"), string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, StoreManager.widget360.caption),
                    (resp) =>
                    {
                        end = true;
                        UITHintManager.ShowHintFromTranslation("Task sent to render");
                    },
                    (err) =>
                    {
                        end = true;
                    }));
            }
            else
            {
                end = true;
            }
        }
        else if (_type == GUIWidgetPage.Walk)
        {
            // Walk and QR exports only show a hint and end.
            UITHintManager.ShowHintFromTranslation("deprecated");
            end = true;
        }
        else if (_type == GUIWidgetPage.QR)
        {
            UITHintManager.ShowHintFromTranslation("deprecated");
            end = true;
        }
        else if (_type == GUIWidgetPage.Tour)
        {
            if (StoreManager.widgetTour == null)
            {
                UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
                end = true;
                yield break;
            }

            // Tour export runs only in 2D and only when the flat has pano cameras.
            if (!URGui.in3D)
            {
                // disableCeil and the plan size are changed for the tour and put back in the
                // success callback; cutScene is left at false.
                bool saveShowCeil = disableCeil;

                List<FSCamera> fSCameras = CamerasManager.PanoCameras(flat);
                if (fSCameras != null && fSCameras.Count > 0)
                {
                    cutScene = false;
                    disableCeil = false;

                    string sw = strPlanWidth;
                    string sh = strPlanHeight;

                    strPlanWidth = "640";
                    strPlanHeight = "480";
                    string panoFrameSize = (preview) ? "300" : (flat.wSettings.tourFrameSize);
                    // Square frame size: "2048" gives ";res=2048x2048", and a preview uses 300.
                    string _data = string.Format(
                        ";res={0}x{0}{1}",
                        panoFrameSize,
                        (preview) ? ";preview=1" : string.Empty
                        );

					_data = UpdateRenderDataStringByConfigName(_data, flat.wSettings.tourRCAlias);

                    // The flat option adds a flag that selects the older pano render path.
                    bool useOldPanoRenderPip = flat.GetOption("useOldPanoRenderPip", false);
                    if (useOldPanoRenderPip)
                    {
                        _data += ";useOldPanoRenderPip";
                    }

                    CommonHelper.RunCoroutine(PanoManager.handler.SaveTour(flat.currentFloor, _data,
                        () =>
                        {
                            disableCeil = saveShowCeil;

                            strPlanWidth = sw;
                            strPlanHeight = sh;

                            end = true;
                            UITHintManager.ShowHintFromTranslation("Task sent to render");
                        },
                        () =>
                        {
                            end = true;
                        }));
                }
                else
                {
                    UITHintManager.ShowHintFromTranslation("nothing to export");
                    end = true;
                }
            }
            else
            {
                end = true;
            }
        }
        else if (_type == GUIWidgetPage.BuildVR)
        {
            Dictionary<string, object> _data = null; ;
            string additionalProjData = "";

            if (StoreManager.widgetBuildVR == null)
            {
                UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
                end = true;
                yield break;
            }

            // Import parameters typed into the panel are included only when a panel instance
            // exists and its field is not empty.
            if (handler != null && handler.additionalImportParams != null && !string.IsNullOrEmpty(handler.additionalImportParams.text))
            {
                additionalProjData = handler.additionalImportParams.text;
            }
            // Bake quality defaults to "medium" and is replaced by the config name of the tariff
            // quality chosen in the widget settings when it has one.
            string bakeQuality = "medium";
            if (flat.wSettings != null && !string.IsNullOrEmpty(flat.wSettings.bakeVRBQAlias))
            {
                var qual = StoreManager.Tariff.GetBakeQuality(flat.wSettings.bakeVRBQAlias);
                if (qual != null && !string.IsNullOrEmpty(qual.configName))
                {
                    bakeQuality = qual.configName;
                }
            }
            _data = new Dictionary<string, object>();
            // With no extra parameters and default quality this gives ";additionalImportParams=
            // -bakeQuality medium ".
            string data = string.Format(
                    ";additionalImportParams={0} -bakeQuality {1} {2}",
                    additionalProjData,
                     bakeQuality,
                     (WalkLiteSettings.disableRealMirrors) ? "-disableRealMirror " : ""
                );
            _data.Add("data", "{\"data\":\"" + data + "\"}");
            CommonHelper.RunCoroutine(
                WWWHelper.CheckSavePayProduct(
                    StoreManager.widgetBuildVR.id,
                    "exportvrbuild",
                    "1",
                    _data,
                    LanguageManager.GetTranslateWord("vr build cost"),
                    string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, StoreManager.widgetBuildVR.caption),
                    (resp) =>
                    {
                        end = true;
                        UITHintManager.ShowHintFromTranslation("Task sent to render");
                    },
                    (err) =>
                    {
                        end = true;
                    }
                )
            );
            // end is set right after the request starts, so this export does not wait for the
            // payment dialog before re-enabling the UI.
            end = true;
        }
        while (!end)
        {
            yield return null;
        }
        GLobalUI.enableGlobalUI = true;
    }

	/// <summary>
	/// Applies a tariff render quality to a task string. A quality with a config name gets its
	/// suffix through SetVray3Suffix and has the ";disableSun" and ";disableLights" tokens removed;
	/// a quality with options has them appended after a semicolon. An unknown alias leaves the
	/// string as it is.
	/// </summary>
	public static string UpdateRenderDataStringByConfigName(string dataStr, string confAlias, bool addHideCutedFurnitureWhole = true)
	{
		var rQual = StoreManager.Tariff.GetRenderQuality(confAlias);
		if (rQual != null)
		{
			if (!string.IsNullOrEmpty(rQual.configName))
			{
				dataStr = RenderSettingsGUI.SetVray3Suffix(dataStr, rQual.configName, true, addHideCutedFurnitureWhole);
				dataStr = dataStr.Replace(";disableSun", "");
				dataStr = dataStr.Replace(";disableLights", "");
			}
	
			if (!string.IsNullOrEmpty(rQual.options))
			{
				dataStr += ";" + rQual.options;
			}
		}
		
		return dataStr;
	}

    /// <summary>
    /// Static entry that skips the authentication check done by ExportEstimate.
    /// </summary>
    public static void ExportEstimateStatic()
    {
        CommonHelper.RunCoroutine(ExportEstimateIE(ProjectsManager.CurrentFlat));
    }

    /// <summary>
    /// Stops when the authentication form is shown instead.
    /// </summary>
    public void ExportEstimate()
    {
        if (ProjectSaverStatic.ShowAuthForm())
        {
            return;
        }
        CommonHelper.RunCoroutine(ExportEstimateIE(currentFlat));
    }

    /// <summary>
    /// Confirms with the user, saves the project, exports the estimate, and after success stores
    /// the estimate hash, saves again and offers to open the estimate page. The confirmation is
    /// awaited with WaitWhile; only the second callback starts the export.
    /// </summary>
    static IEnumerator ExportEstimateIE(Flat flat)
    {
        bool waitAnswer = true;
        bool doEstimate = false;
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("estimate.export"),
            LanguageManager.GetTranslateWord("estimate.export.body"), LanguageManager.GetTranslateWord("217_yes"), LanguageManager.GetTranslateWord("218_no"),
        () =>
        {
            waitAnswer = false;
        },
        () =>
        {
            waitAnswer = false;
            doEstimate = true;
        });

        yield return new WaitWhile(() => waitAnswer);

        if (!doEstimate)
        {
            yield break;
        }

        GLobalUI.enableGlobalUI = false;

        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("save project"), 0, 3);

        yield return flat.MyProject.SaveNow();
        string url = !string.IsNullOrEmpty(UGlobalParameters.estimateURL) ? 
            UGlobalParameters.estimateURL : 
            WWWHelper.CheckURL(string.Format("//{1}/ru/projects/estimate/?id={0}", UGlobalParameters.ProjectId, WWWHelper.HostUrl));

        // Comparing with the last exported hash means prints are recalculated only when the
        // estimate changed since the last export.
        string currHash = flat.CurrentEstimateHash;

        Debug.LogFormat("curr: {0}, last: {1}", currHash, flat.lastEstimateHash);

        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("export estimate"), 1, 3);

        bool exported = false;

        yield return ExportEstimateIE(flat, !currHash.Equals(flat.lastEstimateHash), () =>
        {
            exported = true;
        }, null);

        if (exported)
        {
            ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("save project"), 2, 3);
            flat.lastEstimateHash = currHash;
            yield return flat.MyProject.SaveNow();

            ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("estimate exported"),
                LanguageManager.GetTranslateWord("goto.estimate") + "?", LanguageManager.GetTranslateWord("217_yes"),
                LanguageManager.GetTranslateWord("218_no"), null, () =>
            {
                if (CApplication.IsWebPlayer)
                {
                    Application.ExternalCall("goToWebsite", url,
                        LanguageManager.GetTranslateWord("goto.estimate"));
                }
                else
                {
                    URGui.OpenURLStatic(url, true);
                }
            });
        }
        else
        {
            UITHintManager.ShowHintFromTranslation("error export estimate");
        }

        GLobalUI.enableGlobalUI = true;
        ProgressBarManager.Hide();
    }

    /// <summary>
    /// Sends the estimate text through the check-then-save request and waits until the success or
    /// cancel callback sets end. noTask is "0" when prints must be recalculated and "1" otherwise.
    /// </summary>
    public static IEnumerator ExportEstimateIE(Flat flat, bool recalcPrints, System.Action callback, System.Action cancelCallback)
    {
        bool end = false;
        string _data = SpecificationManager.ExportEstimate(flat);

        Dictionary<string, object> form = new Dictionary<string, object>();
        form.Add("id", UGlobalParameters.ProjectId);
        form.Add("estimate", _data);
        form.Add("noTask", recalcPrints ? "0" : "1");
        end = false;
        CommonHelper.RunCoroutine(WWWHelper.CheckSaveAddRequest("/projects/checkEstimate",
                      "/projects/saveEstimate",
                      form,
                      LanguageManager.GetTranslateWord("confirm payment"), LanguageManager.GetTranslateWord("estimate cost"),
                      string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, LanguageManager.GetTranslateWord("estimate")),
                      (resp) =>
                      {
                          end = true;
                          UITHintManager.ShowHintFromTranslation("estimate exported");
                          if (callback != null)
                          {
                              callback();
                          }
                      },
                      () =>
                      {
                          end = true;
                          if (cancelCallback != null)
                          {
                              cancelCallback();
                          }
                      },
                      "pay", "pay count"),
                      () =>
                      {
                      });

        while (!end)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Parses the text as a vector and moves the plan by it.
    /// </summary>
    public void MovePlan(string shift)
    {
        MovePlan(Extensions.ParseVector(shift));
    }

    /// <summary>
    /// Translates the current floor's points, furniture, advanced contours, roofs and size drawers
    /// by shift in world space, then rebuilds the floor. Furniture also refreshes its angles and 3D
    /// instance so it follows the move.
    /// </summary>
    public void MovePlan(Vector3 shift)
    {
        Floor currFloor = currentFlat.currentFloor;
        if (currFloor.points != null)
        {
            foreach (SimplePoint z in currFloor.points)
            {
                z.thisTransform.Translate(shift, Space.World);
            }
        }
        if (currFloor.furnitures != null)
        {
            foreach (FurnitureControl z in currFloor.furnitures)
            {
                z.transform.Translate(shift, Space.World);
                z.UpdateEulers();
                z.Update3D(Vector3.zero);
            }
        }
        if (currFloor.advcontours != null)
        {
            foreach (AdvContour z in currFloor.advcontours)
            {
                z.transform.Translate(shift, Space.World);
            }
        }
        if (currFloor.roofs != null)
        {
            foreach (RoofObject z in currFloor.roofs)
            {
                z.transform.Translate(shift, Space.World);
            }
        }
        if (currFloor.sSizes != null)
        {
            foreach (SimpleSizeDrawer z in currFloor.sSizes)
            {
                z.transform.Translate(shift, Space.World);
            }
        }

        currentFlat.currentFloor.ReBuildCommonFloor(false);
    }

    /// <summary>
    /// Rotates every floor of the flat by an degrees about world up around the current floor's
    /// bounds centre, shifted per floor, then rotates the flat's cameras and the tour links. Each
    /// non-current floor adds one Floor.GlobalShift to the pivot and the current floor resets it,
    /// so with floors [A, current, B, C] and centre c the pivots are c+s, c, c+s, c+2s.
    /// </summary>
    public static void RotatePlan(Flat flat, float an)
    {
        Bounds currScene2DBounds = CameraControl.GetBoundsOfCurrentFloor(false, true);
        Vector3 planCenter = currScene2DBounds.center;

        Vector3 currentFloorCenter = planCenter;

        for (int i = 0; i < flat.floors.Count; i++)
        {
            var floor = flat.floors[i];
            if (floor != flat.currentFloor)
            {
                planCenter += Floor.GlobalShift;
            }
            else
            {
                planCenter = currentFloorCenter;
            }
            if (floor.points != null)
            {
                foreach (SimplePoint z in floor.points)
                {
                    z.thisTransform.RotateAround(planCenter, Vector3.up, an);
                }
            }

            if (floor.walls != null)
            {
                for (int j = 0; j < floor.walls.Count; j++)
                {
                    UFWallsPlan wall = floor.walls[j];
                    // Wall end offsets are direction vectors, so they are rotated in place rather
                    // than around the pivot.
                    wall.startShift = Quaternion.AngleAxis(an, Vector3.up) * wall.startShift;
                    wall.endShift = Quaternion.AngleAxis(an, Vector3.up) * wall.endShift;
                }
            }
            if (floor.furnitures != null)
            {
                foreach (FurnitureControl z in floor.furnitures)
                {
                    // Grouped furniture is skipped here because its group rotates it below, which
                    // would otherwise turn it twice.
                    if (!z.inGroup)
                    {
                        Vector3 euler;
                        Vector3 pos;
                        RotateEulersAround(z.eulerOf3DObject, z.LocalPosition, planCenter, Vector3.up, an, out euler, out pos);

                        z.eulerOf3DObject = euler;
                        z.Update2DFrom3D(pos, euler);
                        z.Update3D();
                    }
                }
            }

            // This overload takes an angle, so it rotates the drawings rather than mirroring them.
            FlipAllDrawingsOnFloor(floor, planCenter, an);

            if (floor.lightSources != null)
            {
                foreach (LightSourceControl z in floor.lightSources)
                {
                    Vector3 euler;
                    Vector3 pos;
                    RotateEulersAround(z.eulerOf3DObject, z.LocalPosition, planCenter, Vector3.up, an, out euler, out pos);

                    z.eulerOf3DObject = euler;
                    z.Update2DFrom3D(pos, euler);
                    z.Update3D();
                }
            }
            if (floor.groups != null)
            {
                foreach (GroupControl z in floor.groups)
                {
                    z.RatateOnAngle(planCenter, Vector3.up, an);
                }
            }
            if (floor.sSizes != null)
            {
                foreach (SimpleSizeDrawer z in floor.sSizes)
                {
                    // Size drawers are turned through their parent so the whole drawing rotates.
                    z.transform.parent.RotateAround(planCenter, Vector3.up, an);
                }
            }
            if (floor.advcontours != null)
            {
                foreach (AdvContour z in floor.advcontours)
                {
                    if (!z.inGroup)
                    {
                        z.transform.RotateAround(planCenter, Vector3.up, an);
                    }
                }
            }
            if (floor.roofs != null)
            {
                foreach (RoofObject z in floor.roofs)
                {
                    z.transform.RotateAround(planCenter, Vector3.up, an);
                }
            }

            UndoRedoHelper.RecalculateAllWalls(floor);
            // Rooms are rotated and flagged for a 3D rebuild in the rebuild callback, after the
            // walls have been recalculated.
            floor.ReBuildCommonFloor(() => 
            {
                foreach (Room room in floor.rooms)
                {
                    room.RotateObject(an);
                    room.needRebuild3D = true;
                }
            });
        }

        // Cameras and tour links are rotated around planCenter as left by the last floor in the
        // loop.
        var cams = flat.cameras;
        if (cams != null)
        {
            // A hidden temporary transform performs the rotation of each position and angle pair.
            var tt = new GameObject().transform;
            tt.hideFlags = HideFlags.HideAndDontSave;
            for (int i = 0; i < cams.Count; i++)
            {
                tt.position = cams[i].position;
                tt.eulerAngles = cams[i].euler;
                tt.RotateAround(planCenter, Vector3.up, an);
                cams[i].position = tt.position;
                cams[i].euler = tt.eulerAngles;

                tt.position = cams[i].targetPosition;
                tt.RotateAround(planCenter, Vector3.up, an);
                cams[i].targetPosition = tt.position;
            }
            Destroy(tt.gameObject);
        }

        var panoLinks = PanoManager.GetTourLinksAll(ProjectsManager.CurrentFlat);
        if (panoLinks != null)
        {
            var tTrs = new GameObject().transform;
            tTrs.hideFlags = HideFlags.HideAndDontSave;
            for (int i = 0; i < panoLinks.Count; i++)
            {
                tTrs.position = panoLinks[i].position;
                tTrs.RotateAround(planCenter, Vector3.up, an);
                panoLinks[i].position = tTrs.position;
            }
            Destroy(tTrs.gameObject);
        }
        DownFloorSnapPointsManager.UpdateSnapPointsForCurrentFlat();
    }
    /// <summary>
    /// Rotates a pose around center using a hidden temporary object. Example: position (2, 0, 0)
    /// around the origin by 90° about up gives (0, 0, −2) with the yaw increased by 90.
    /// </summary>
    private static void RotateEulersAround(Vector3 eul, Vector3 pos, Vector3 center, Vector3 axis, float an, out Vector3 newEul, out Vector3 newPos)
    {
        GameObject tTrs = new GameObject();
        tTrs.hideFlags = HideFlags.HideAndDontSave;

        tTrs.transform.eulerAngles = eul;
        tTrs.transform.position = pos;
        tTrs.transform.RotateAround(center, axis, an);
        newEul = tTrs.transform.eulerAngles;
        newPos = tTrs.transform.position;
        Destroy(tTrs);
    }

    /// <summary>
    /// Rotates the flat 45° in 2D; view-only projects are refused.
    /// </summary>
    public void RotatePlanCV()
    {
        if (currentProject == null || currentProject.ViewOnly)
        {
            UITHintManager.ShowHintFromTranslation("not allowed in view mode");
            return;
        }
        if (URGui.in3D)
        {
            UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            return;
        }

        RotatePlan(currentFlat, 45f);
    }

    /// <summary>
    /// Rotates the flat −45° in 2D; view-only flats are refused.
    /// </summary>
    public void RotatePlanCCV()
    {
        if (currentFlat == null || currentFlat.ViewOnly)
        {
            UITHintManager.ShowHintFromTranslation("not allowed in view mode");
            return;
        }
        if (URGui.in3D)
        {
            UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            return;
        }

        RotatePlan(currentFlat, -45f);
    }

    /// <summary>
    /// Mirrors along x, i.e. across the plane through the scene centre with normal Vector3.right.
    /// </summary>
    public void FlipPlanByX()
    {
        if (currentFlat == null || currentFlat.ViewOnly)
        {
            UITHintManager.ShowHintFromTranslation("not allowed in view mode");
            return;
        }

        FlipSceneByX(currentFlat);
    }

    /// <summary>
    /// Mirrors along z, i.e. across the plane with normal Vector3.forward.
    /// </summary>
    public void FlipPlanByY()
    {
        if (currentFlat == null || currentFlat.ViewOnly)
        {
            UITHintManager.ShowHintFromTranslation("not allowed in view mode");
            return;
        }

        FlipSceneByZ(currentFlat);
    }

	/// <summary>
	/// Mirrors the flat across a plane parallel to the selected wall. The normal is the wall
	/// direction crossed with up: a wall along x gives (0, 0, 1), the same as FlipPlanByY. The
	/// plane passes through the scene bounds centre, not through the wall itself.
	/// </summary>
	public void FlipPlanBySelectedWall()
	{
		if (MultiselectManager.Selected != null)
		{
			if (MultiselectManager.Selected.tag != "UFWall")
			{
				UITHintManager.ShowHint("Select the wall that will be the axis of reflection.");
				return;
			}

			UFWallsPlan ufWallsPlan = MultiselectManager.Selected as UFWallsPlan;
			if (ufWallsPlan != null)
			{
			    Vector3 normalFLipOnY = Vector3.Cross((ufWallsPlan.EndPointWithShift - ufWallsPlan.StartPointWithShift).normalized, Vector3.up);
				FlipSceneBy(currentFlat, normalFLipOnY);
			}
		}
        else
        {
            UITHintManager.ShowHint("Select the wall that will be the axis of reflection.");
        }
    }

    public void AddAutoTopviewTask()
    {
        UITHintManager.ShowHintFromTranslation("deprecated");
    }

    public void AddAuto3DviewTask()
    {
        UITHintManager.ShowHintFromTranslation("deprecated");
    }

    public void StartRender()
    {
        UITHintManager.ShowHintFromTranslation("deprecated");
    }

    public void RENDER_ON_LOCAL()
    {
        UITHintManager.ShowHintFromTranslation("deprecated");
    }

    /// <summary>
    /// The returned coroutine is not started here.
    /// </summary>
    public void RenderPano()
    {
        RenderPano(currentFlat, null, null, null);
    }

    /// <summary>
    /// Sends a spherical panorama render task for the current camera position, in 3D only and only
    /// with a product to pay for. The task string can gain an extra tag from a flat option and a
    /// quality config from the flat's panoQuality option; a 640 × 320 screenshot is attached.
    /// </summary>
    public static IEnumerator RenderPano(Flat flat, StoreManager.StoreGood goods, System.Action callback, System.Action<string> errorCallback)
    {
        if (!URGui.in3D)
        {
            UITHintManager.ShowHint("This is available only in 3D");
            yield break;
        }

        if (goods == null)
        {
            Debug.Log("Pano goods is null!");
            yield break;
        }

        Camera copyCam = ScreenShotManager.CopyCam(CCamera.current);
        // Identity rotation so the task describes a level camera facing world forward.
        copyCam.transform.rotation = Quaternion.identity;
        flat.GetFloorByHeight(CCamera.current.transform.position.y);

        string data = Photograph.CreateRenderTaskCamString(copyCam) + ";action=uploadPanorama;sphereView;addLightToDarkRooms";
        if (flat.GetOption("renderToLuxcore", false))
        {
            data += ";#LUXCORE";
        }
        string panoQuality = flat.GetOption("panoQuality", "");
        if (!string.IsNullOrEmpty(panoQuality))
        {
            // Passes false so the quality config does not add the hide-cut-furniture option for
            // panoramas.
            data = UpdateRenderDataStringByConfigName(data, panoQuality, false);
        }
        Destroy(copyCam);

        Dictionary<string, object> _data = new Dictionary<string, object>();
        _data.Add("task", "{\"data\":\"" + data + "\"}");
        _data.Add("camInfo", RenderSettingsGUI.GetCurrentCamPositionCamInfo());
        byte[] prev = ScreenShotManager.CreateScreenShot(CCamera.current, 640, 320).EncodeToJPG();
        _data.Add("render_preview_image", new UnityEngine.Networking.MultipartFormFileSection("render_preview_image", prev, "preview.jpg", "image/jpeg"));

        yield return
            WWWHelper.CheckSavePayProduct(
                goods.id,
                "uploadPanorama",
                "0",
                _data,
                LanguageManager.GetTranslateWord("panorama view cost"),
                string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, goods.caption),
                (resp) =>
                {
                    if ((bool)CUtility.TryGetValue(resp, "success", false))
                    {
                        AnalyticsManager.CustomEvent("project_event", "create_panorama", UGlobalParameters.ProjectId);
                    }
                    UITHintManager.ShowHintFromTranslation("Task sent to render");

                    if (callback != null)
                    {
                        callback();
                    }
                },
                (err) =>
                {
                    if (errorCallback != null)
                    {
                        errorCallback(err);
                    }
                },
                0,
                2,
                (StoreManager.PreviewPanoGoods != null && StoreManager.PreviewPanoGoods.id == goods.id)
            );
    }

    /// <summary>
    /// Applies the preset render flags and a constant 45° camera angle and stores the angle in
    /// hSettings without saving it.
    /// </summary>
    public void LenchegPreset()
    {
        if (!URGui.in3D)
        {
            UITHintManager.ShowHint("This is available only in 3D");
            return;
        }
        PrepareToLPreset();
        SetupConstantAngle(45);
        hSettings.strYAngleCamConstant = strYAngleCamConstant;
    }

    /// <summary>
    /// Recomputes the camera for the open widget page so the new cut behaviour shows at once.
    /// </summary>
    public void OnChangeDontShiftByCutWalls(bool _val)
    {
        dontShiftByCutingWalls = _val;
        UpdateCameraPosition(currentFlat, currWidgetPage);
    }

    /// <summary>
    /// Shows the custom resolution inputs and the clip frame in 3D; when switching on, the stored
    /// width and height are pushed into the inputs by message.
    /// </summary>
    public void OnUseCustomRes(bool _val)
    {
        if (!URGui.in3D)
        {
            UITHintManager.ShowHint("This is available only in 3D");
            return;
        }
        customResGroup.SetActive(_val);
        useCustomResolution = _val;
        RenderClipFrameDrawer.Enable(_val, strRenderWidth, strRenderHeight);

        if (_val)
        {
            customResGroup.SendMessage("SetInputTextWithName", new KeyValuePair<string, string>("x_input", strRenderWidth), SendMessageOptions.DontRequireReceiver);
            customResGroup.SendMessage("SetInputTextWithName", new KeyValuePair<string, string>("y_input", strRenderHeight), SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnExpoCorrection(bool _val)
    {
        if (currentFlat == null)
        {
            return;
        }
        currentFlat.SetOption("useExpocorrection", _val);
    }

    public void OnHideCutedMeshLightWhole(bool _val)
    {
        if (currentFlat == null)
        {
            return;
        }
        currentFlat.SetOption("hideCutedMeshLightWhole", _val);
    }

    /// <summary>
    /// Stores, persists and redraws the frame with the new width; the value is not validated here.
    /// </summary>
    public void OnCustomResX(string _val)
    {
        strRenderWidth = _val;
        hSettings.renderWidth = strRenderWidth;
        UpdateHiddenSettings();
        RenderClipFrameDrawer.Enable(true, strRenderWidth, strRenderHeight);
    }

    public void OnCustomResY(string _val)
    {
        strRenderHeight = _val;
        hSettings.renderHeight = strRenderHeight;
        UpdateHiddenSettings();
        RenderClipFrameDrawer.Enable(true, strRenderWidth, strRenderHeight);
    }

    /// <summary>
    /// Stores and persists the PNG output choice.
    /// </summary>
    public void OnRenderToPNGChange(bool _val)
    {
        renderToPNG = _val;
        hSettings.renderToPNG = renderToPNG;
        UpdateHiddenSettings();
    }
    public void OnRenderToVRay3(bool _val)
    {
    }
    public void OnRenderToLuxcore(bool _val)
    {
        currentFlat.SetOption("renderToLuxcore", _val);
    }
    public void OnAddLightsToDark(bool _val)
    {
        addLightToDarkRooms = _val;
    }

    public void OnSphericalCam(bool _val)
    {
        sphereView = _val;
    }

    public void OnDisableLight(bool _val)
    {
        disableLights = _val;
    }

    public void OnDisableSun(bool _val)
    {
        disableSun = _val;
    }

    public void OnDisableCeils(bool _val)
    {
        disableCeil = _val;
    }

    public void OnDisableAO(bool _val)
    {
        disableAO = _val;
    }

    /// <summary>
    /// Shows the value with two decimals and stores it for later renders.
    /// </summary>
    public void UpdateAOAmountSlider(float _val)
    {
        AOamountText.text = _val.ToString("f2");
        aoAmount = _val;
    }

    public void UpdateAORadiusSlider(float _val)
    {
        AORadiusText.text = _val.ToString("f2");
        aoRadius = _val;
    }

    /// <summary>
    /// Restores the default AO values and moves the sliders to match.
    /// </summary>
    public void ResetAOSettings()
    {
        aoAmount = 0.4f;
        aoRadius = 0.3f;
        aoAmountSlider.value = aoAmount;
        aoRadiusSlider.value = aoRadius;
    }

    public void OnUseCoronaRender(bool _val)
    {
        useCoronaRender = _val;
    }

    public void PrepareToPanaram()
    {
        if (!URGui.in3D)
        {
            UITHintManager.ShowHint("This is available only in 3D");
            return;
        }
        if (canCreate)
        {
            UITHintManager.ShowHint("Panorama already prepared");
            return;
        }
    }
    public void CreatePanaram()
    {
        if (!URGui.in3D)
        {
            UITHintManager.ShowHint("This is available only in 3D");
            return;
        }
        if (!canCreate)
        {
            UITHintManager.ShowHint("Panorama has to be prepared");
            return;
        }
    }

    /// <summary>
    /// Stores the text; it is applied by SetupYAngle.
    /// </summary>
    public void SetYAngle(string _val)
    {
        strYAngleCamConstant = _val;
    }

    /// <summary>
    /// Applies and persists the angle only when the text parses as a float.
    /// </summary>
    public void SetupYAngle()
    {
        float angle = 0;
        if (float.TryParse(strYAngleCamConstant, out angle))
        {
            SetupConstantAngle(angle);
            hSettings.strYAngleCamConstant = strYAngleCamConstant;
            UpdateHiddenSettings();
        }
    }

    /// <summary>
    /// Resets the orbit to angle 0 without persisting it.
    /// </summary>
    public void ResetYAngle()
    {
        SetupConstantAngle(0);
    }

    public void ShowRenderConfigs()
    {
	    UITHintManager.ShowHintFromTranslation("Unsupported");
    }

    /// <summary>
    /// Selects the config by its position in renderConfigs, shows its name, re-enables the panel
    /// and closes the chooser; an unknown object leaves the selection unchanged.
    /// </summary>
    public void ChooseRenderConfig(GameObject _g)
    {
        if (_g != null && renderConfigs.Contains(_g))
        {
            selectedRenderConfigType = renderConfigs.IndexOf(_g);
            configText.text = _g.name;
        }
        cg.interactable = true;
        renderConfigButton.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Preset flags plus the camera-around animation.
    /// </summary>
    public static void PrepareToWidgetExport()
    {
        PrepareToLPreset();
        animationAround = true;
    }

    /// <summary>
    /// Clears the preset flags, custom resolution, config choice and animation, and hides the clip
    /// frame; disableSun is not reset here.
    /// </summary>
    public static void ResetConfigs()
    {
        bool _b = false;

        disableLights = _b;
        dontBuildEnv = _b;
        cutScene = _b;
        disableCeil = _b;

        useCustomResolution = false;
        selectedRenderConfigType = 0;

        animationAround = false;
        RenderClipFrameDrawer.Enable(false);
    }

    /// <summary>
    /// Sets sun, lights, environment, cut and ceiling flags to true, turns on custom resolution
    /// with config type 2, and shows the clip frame at the static render size.
    /// </summary>
    public static void PrepareToLPreset()
    {
        bool _b = true;
        disableSun = _b;
        disableLights = _b;
        dontBuildEnv = _b;
        cutScene = _b;
        disableCeil = _b;

        useCustomResolution = true;
        selectedRenderConfigType = 2;
        RenderClipFrameDrawer.Enable(true, strRenderWidth, strRenderHeight);
    }

    /// <summary>
    /// Sets the main camera orbit to target height 0 with a fixed vertical angle; nothing happens
    /// without a MouseOrbit.
    /// </summary>
    private static void SetupConstantAngle(float an)
    {
        MouseOrbit ms = CCamera.main.GetComponent<MouseOrbit>();
        if (ms != null)
        {
            ms.SetTargetHeight(0);
            ms.ConstantYAngle = an;
        }
    }
    /// <summary>
    /// Moves the grandchildren of the current floor's 2D root by minus the bounds centre (y
    /// zeroed), waits a frame, then rebuilds the floor; the same shift as MoveFloorToZero, without
    /// its hint and camera steps.
    /// </summary>
    IEnumerator FlatToCenter()
    {
        var floorBounds = CameraControl.GetBoundsOfCurrentFloor(false, true);
        Vector3 shift = -floorBounds.center;
        shift.y = 0;
        foreach (Transform t in currentFlat.currentFloor.root2DObject.transform)
        {
            if (t.parent == currentFlat.currentFloor.root2DObject.transform)
            {
                foreach (Transform k in t)
                {
                    if (k.parent == t)
                    {
                        k.Translate(shift, Space.World);
                    }
                }
            }
        }
        yield return null;
        yield return StartCoroutine(currentFlat.currentFloor.ReBuildCommonFloorIE(null, false));
    }

    private bool playingHiddenAnimation;

    /// <summary>
    /// Plays the hidden camera animation on the camera's parent with mouse look and walking
    /// disabled on the grandparent, until playingHiddenAnimation is cleared, then restores both and
    /// the camera's angles. The camera must have a parent and a grandparent.
    /// </summary>
    IEnumerator PlayHiddenAnimation()
    {
        playingHiddenAnimation = true;
        MouseLook ml = CCamera.current.transform.parent.parent.GetComponent<MouseLook>();
        if (ml != null)
        {
            ml.enabled = false;
        }
        CWalker cw = CCamera.current.transform.parent.parent.GetComponent<CWalker>();
        // Points the camera straight down relative to its parent while the clip plays.
        CCamera.current.transform.localEulerAngles = new Vector3(90, 0, 0);
        if (cw != null)
        {
            cw.enabled = false;
        }
        Animation anim = CCamera.current.transform.parent.gameObject.AddComponent<Animation>();
        anim.AddClip(UGlobalParameters.handler.hiddanCamAnimation, "look");
        anim.Play("look");
        while (playingHiddenAnimation)
        {
            yield return null;
        }
        Destroy(anim);
        if (ml != null)
        {
            ml.enabled = true;
        }
        if (cw != null)
        {
            cw.enabled = true;
        }
        CCamera.current.transform.localEulerAngles = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Logs before and after Unity releases assets that nothing references.
    /// </summary>
    IEnumerator UnloadUnusedAssets()
    {
        Debug.Log("Start unload..");
        yield return Resources.UnloadUnusedAssets();
        Debug.Log("unload end.");
    }

    #region Flip floor

    /// <summary>
    /// Mirrors along x in 2D only.
    /// </summary>
    public static void FlipSceneByX(Flat flat)
	{
		if(URGui.in3D)
		{
			UITHintManager.ShowHintFromTranslation("action_only_for_2d");
			return;
		}
		FlipSceneBy(flat, Vector3.right);
	}

	/// <summary>
	/// Mirrors along z in 2D only.
	/// </summary>
	public static void FlipSceneByZ(Flat flat)
	{
		if (URGui.in3D)
		{
			UITHintManager.ShowHintFromTranslation("action_only_for_2d");
			return;
		}
		FlipSceneBy(flat, Vector3.forward);
    }

	/// <summary>
	/// Uses the current floor's bounds centre as the point on the mirror plane.
	/// </summary>
	private static void FlipSceneBy(Flat flat, Vector3 normal)
	{
		Bounds currScene2DBounds = CameraControl.GetBoundsOfCurrentFloor(false, true);
		Vector3 pointCenter = currScene2DBounds.center;
		FlipSceneBy(flat, normal, pointCenter);
	}

	/// <param name="cPoint"> Point xOz on floor </param>
	private static void FlipSceneBy(Flat flat, Vector3 normal, Vector3 cPoint)
	{
		if (URGui.in3D)
		{
			UITHintManager.ShowHintFromTranslation("action_only_for_2d");
			return;
		}

        if (flat == null || flat.floors == null || flat.currentFloor == null)
        {
            return;
        }
		// The plane point is put at height 0; the per-floor pivot then follows the same
		// GlobalShift rule as RotatePlan.
		cPoint.y = 0;
		Vector3 currentFloorCenter = cPoint;
		DevDebug.Log(string.Format("Flip scene by center: {0}, axis: {1}", cPoint, normal));

        for (int i = 0; i < flat.floors.Count; i++)
        {
            var floor = flat.floors[i];
            if (floor != flat.currentFloor)
            {
                cPoint += Floor.GlobalShift;
            }
            else
            {
                cPoint = currentFloorCenter;
            }
            if (floor.walls != null)
            {
                foreach (UFWallsPlan wall in floor.walls)
                {
                    if (wall == null)
                    {
                        continue;
                    }
                    // Reflects the curve's spline point along the wall direction about the wall
                    // midpoint, matching the endpoint swap below.
                    if (wall.curve)
                    {
                        var midle = (wall.pointStart.thisTransform.localPosition + wall.pointEnd.thisTransform.localPosition) * 0.5f;
                        wall.splinePoint += 2.0f * Vector3.Project(midle - wall.splinePoint, Vector3.Normalize(wall.pointEnd.thisTransform.localPosition - wall.pointStart.thisTransform.localPosition));
                    }

                    // Mirrors the offset vectors: the component along the normal changes sign.
                    wall.startShift += 2.0f * Vector3.Project(-wall.startShift, normal);
                    wall.endShift += 2.0f * Vector3.Project(-wall.endShift, normal);

                    
                    // Mirroring reverses orientation, so start and end are swapped to keep the
                    // wall's sides where they were.
                    SimplePoint temp = wall.pointEnd;
                    wall.pointEnd = wall.pointStart;
                    wall.pointStart = temp;
                    List<UFHole> uFHoles = wall.Holes;

                    if (uFHoles != null)
                    {
                        for (int t = 0; t < uFHoles.Count; t++)
                        {
                            // Hole positions are measured from the other end after the swap: 0.25
                            // becomes 0.75.
                            uFHoles[t].startPointDist = 1f - uFHoles[t].startPointDist;
                            if (uFHoles[t] is UFDoor)
                            {
                                UFDoor ufd = uFHoles[t] as UFDoor;

                                // Door open types are swapped in pairs, 0 with 2 and 1 with 3.
                                if (ufd.openType == 0)
                                {
                                    ufd.openType = 2;
                                }
                                else if (ufd.openType == 2)
                                {
                                    ufd.openType = 0;
                                }
                                else if (ufd.openType == 3)
                                {
                                    ufd.openType = 1;
                                }
                                else if (ufd.openType == 1)
                                {
                                    ufd.openType = 3;
                                }
                            }
                        }
                    }

                    var colors = wall.GetColors();
                    var colorsContainersChang = new List<string>();
                    var colorLots = new List<Lot>();
                    if (colors != null)
                    {
                        for (int j = 0; j < colors.Count; j++)
                        {
                            // Colour containers swap their "_ps" and "_pe" markers to follow the
                            // swapped endpoints; each colour's lot is looked up again in the
                            // catalog before the colours are applied.
                            if (colors[j].containerId.Contains("_ps"))
                            {
                                colors[j].containerId = colors[j].containerId.Replace("_ps", "_pe");
                            }
                            else if (colors[j].containerId.Contains("_pe"))
                            {
                                colors[j].containerId = colors[j].containerId.Replace("_pe", "_ps");
                            }
                            if (colors[j].lot != null)
                            {
                                colorLots.Add(CatalogObjectStatic.FindLotById(colors[j].lot.id));
                            }
                        }

                        wall.SetupColors(colors, true, string.Empty, colorLots);
                    }

                    // Option names are swapped the same way, in both directions for each pair.
                    wall.ReplaceInOptionNames(new List<KeyValuePair<string, string>>
                    {
                    new KeyValuePair<string, string>("Parts", "Parte"),
                    new KeyValuePair<string, string>("Parte", "Parts") ,
                    new KeyValuePair<string, string>("_ps", "_pe"),
                    new KeyValuePair<string, string>("_pe", "_ps")
                    });

                    wall.FlipObjectBy(normal, cPoint);
                }

                // Points are mirrored after all walls of the floor have been processed, then every
                // wall attached to them is recalculated.
                foreach (SimplePoint z in floor.points)
                {
                    z.thisTransform.position += 2.0f * Vector3.Project(cPoint - z.thisTransform.position, normal);
                }

                foreach (SimplePoint z in floor.points)
                {
                    z.RecalculateAllWalls();
                }
            }

            if (floor.rooms != null)
            {
                foreach (Room ro in floor.rooms) {
                    // Point order reverses under mirroring, so each room's point mask is reversed.
                    ro.roomPointsMask = Room.ReversePointsMask(ro.roomPointsMask);
                }
            }

            if (floor.furnitures != null)
            {
                // Grouped furniture is skipped here and handled through its group below.
                FlipFurnitures(floor.furnitures, cPoint, normal);
            }

            FlipAllDrawingsOnFloor(floor, cPoint, normal);

            if (floor.lightSources != null)
            {
                foreach (LightSourceControl z in floor.lightSources)
                {
                    FlipPOPObject(z, cPoint, normal);
                }
            }
            if (floor.groups != null)
            {
                foreach (GroupControl z in floor.groups)
                {
                    z.FlipGroup(cPoint, normal);
                }
            }
            if (floor.sSizes != null)
            {
                foreach (SimpleSizeDrawer z in floor.sSizes)
                {
                    z.myPos += 2.0f * Vector3.Project(cPoint - z.myPos, normal);

                    // Turns the size drawer by 2·(90° − angle to the normal), signed by the cross
                    // product: a drawer normal parallel to the plane gets 0°, one along the
                    // plane's normal gets 180°, since Mathf.Sign(0) is 1.
                    float angToY = Vector3.Angle(z.myNormal, normal);
                    angToY = 2.0f * (90.0f - angToY) * Mathf.Sign(Vector3.Cross(normal, z.myNormal).y);
                    z.transform.parent.RotateAround(z.myPos, Vector3.up, angToY);
                }
            }
            if (floor.roofs != null)
            {
                foreach (RoofObject z in floor.roofs)
                {
                    z.transform.position += 2.0f * Vector3.Project(cPoint - z.transform.position, normal);
                }
            }
            if (floor.advcontours != null)
            {
                foreach (AdvContour z in floor.advcontours)
                {
                    z.transform.position += 2.0f * Vector3.Project(cPoint - z.transform.position, normal);
                }
            }
            if (floor.contours != null)
            {
                foreach (ContourControl z in floor.contours)
                {
                    z.transform.position += 2.0f * Vector3.Project(cPoint - z.transform.position, normal);
                }
            }
            // Rooms are mirrored after the floor rebuild.
            floor.ReBuildCommonFloor(true);
            foreach (Room ro in floor.rooms)
            {
                ro.FlipObjectBy(normal, cPoint);
            }
        }

        // Custom and pano cameras are handled together; with no custom list only the pano cameras
        // are used.
        var cams = CamerasManager.CustomCameras(flat);
        if (cams == null)
        {
            cams = CamerasManager.PanoCameras(flat);
        }
        else
        {
            cams.AddRange(CamerasManager.PanoCameras(flat));
        }

        if (cams != null)
        {
            GameObject camHelper = new GameObject("temp");
            for (int i = 0; i < cams.Count; i++)
            {
                camHelper.transform.position = cams[i].position;
                camHelper.transform.eulerAngles = cams[i].euler;

                cams[i].position += 2.0f * Vector3.Project(cPoint - cams[i].position, normal);
                cams[i].targetPosition += 2.0f * Vector3.Project(cPoint - cams[i].targetPosition, normal);
                // Yaw mirror: a camera facing (0.707, 0, 0.707) with normal x gets −90°, ending at
                // (−0.707, 0, 0.707), its mirror image.
                float angToY = Vector3.Angle(camHelper.transform.forward, normal);
                angToY = 2.0f * (90.0f - angToY) * Mathf.Sign(Vector3.Cross(normal, camHelper.transform.forward).y);
                camHelper.transform.Rotate(Vector3.up, angToY);
                cams[i].euler = camHelper.transform.eulerAngles;
            }
            Destroy(camHelper);
        }

        // Tour links of the current floor are mirrored around cPoint as left by the last floor in
        // the loop.
        var panoLinks = PanoManager.GetTourLinks(flat.currentFloor);
        if (panoLinks != null)
        {
            for (int i = 0; i < panoLinks.Count; i++)
            {
                panoLinks[i].position += 2.0f * Vector3.Project(cPoint - panoLinks[i].position, normal);
            }
        }
    }

    /// <summary>
    /// Rotates every drawing object on the floor by an around center.
    /// </summary>
    public static void FlipAllDrawingsOnFloor(Floor floor, Vector3 center, float an)
    {
        var allObjects = GetAllObjectsFromFloor(floor);
        RotateDrawings(allObjects, center, an);
    }

    /// <summary>
    /// Polygonal chains rotate around their Center, other drawings around their LocalPosition; each
    /// object then applies the new pose itself.
    /// </summary>
    public static void RotateDrawings(List<SurfacedObject> allObjects, Vector3 center, float an)
    {
        foreach (SurfacedObject so in allObjects)
        {
            Vector3 euler;
            Vector3 pos;
            if (so is PolygonalChain)
            {
                RotateEulersAround(so.eulerOf3DObject, so.Center, center, Vector3.up, an, out euler, out pos);
            }
            else
            {
                RotateEulersAround(so.eulerOf3DObject, so.LocalPosition, center, Vector3.up, an, out euler, out pos);
            }
            so.eulerOf3DObject = euler;
            so.RotateByPlan(pos, euler, Vector3.up, an);
        }
    }

    /// <summary>
    /// Mirrors every drawing object on the floor; grouped ones are skipped unless skipInGroup is
    /// false.
    /// </summary>
    public static void FlipAllDrawingsOnFloor(Floor floor, Vector3 pointCenter, Vector3 normal, bool skipInGroup = true)
    {
        var allObjects = GetAllObjectsFromFloor(floor);
        FlipDrawings(allObjects, pointCenter, normal, skipInGroup);
    }

    public static void FlipDrawings(List<SurfacedObject> allObjects, Vector3 pointCenter, Vector3 normal, bool skipInGroup = true)
    {
        foreach (SurfacedObject so in allObjects)
        {
            so.FlipByPlan(pointCenter, normal, skipInGroup);
        }
    }

    /// <summary>
    /// Collects labels, dimension lines, notes, figures, polygonal chains and tables in that order,
    /// skipping null lists.
    /// </summary>
    public static List<SurfacedObject> GetAllObjectsFromFloor(Floor floor)
    {
        var allObjects = new List<SurfacedObject>();
        if (floor.labels != null)
        {
            allObjects.AddRange(floor.labels);
        }
        if (floor.dimensionLines != null)
        {
            allObjects.AddRange(floor.dimensionLines);
        }
        if (floor.noteObjects != null)
        {
            allObjects.AddRange(floor.noteObjects);
        }
        if (floor.figures != null)
        {
            allObjects.AddRange(floor.figures);
        }
        if (floor.polygonalChains != null)
        {
            allObjects.AddRange(floor.polygonalChains);
        }
        if (floor.tables != null)
        {
            allObjects.AddRange(floor.tables);
        }
        return allObjects;
    }

    public static void FlipFurnitures(List<FurnitureControl> furnitures, Vector3 pointCenter, Vector3 normal, bool skipInGroup = true)
    {
        if (furnitures == null)
        {
            return;
        }
        for (int i = 0; i < furnitures.Count; i++)
        {
            FlipPOPObject(furnitures[i], pointCenter, normal, skipInGroup);
        }
    }

    /// <summary>
    /// Items that cannot be flipped inside a group are mirrored in place with MirrorObject, without
    /// being moved or turned.
    /// </summary>
    public static void FlipFurnitures(List<POPObject> pobjs, Vector3 pointCenter, Vector3 normal, bool skipInGroup = true)
    {
        if (pobjs == null)
        {
            return;
        }
        for (int i = 0; i < pobjs.Count; i++)
        {
            if (pobjs[i].FlipableInGroup)
            {
                FlipPOPObject(pobjs[i], pointCenter, normal, skipInGroup);
            }
            else
            {
                pobjs[i].MirrorObject();
            }
        }
    }

    /// <summary>
    /// Mirrors one object: turns it by 2·(90° − angle between its forward and the normal), mirrors
    /// its geometry (a group mirrors its members), reflects its position, and refreshes furniture
    /// angles and 3D. Grouped objects are skipped when skipInGroup is true.
    /// </summary>
    private static void FlipPOPObject(POPObject pobj, Vector3 pointCenter, Vector3 normal, bool skipInGroup = true)
    {
        // The non-short-circuit & on two bools gives the same result as &&.
        if (pobj.inGroup & skipInGroup)
        {
            return;
        }
        float angToY = Vector3.Angle(pobj.transform.forward, normal);
        angToY = 2.0f * (90.0f - angToY) * Mathf.Sign(Vector3.Cross(normal, pobj.transform.forward).y);
        pobj.transform.Rotate(Vector3.up, angToY);
        if (pobj.instanceGO != null)
        {
            // The 3D instance turns around its own up axis so it matches the turned 2D object.
            pobj.instanceGO.transform.Rotate(pobj.instanceGO.transform.up, angToY);
        }

        if (pobj is GroupControl)
        {
            (pobj as GroupControl).MirrorFurns(pointCenter, normal);
        }
        else
        {
            pobj.MirrorObject();
        }

        pobj.transform.position += 2.0f * Vector3.Project(pointCenter - pobj.transform.position, normal);
        if (pobj is FurnitureControl)
        {
            (pobj as FurnitureControl).UpdateEulers();
            (pobj as FurnitureControl).Update3D(Vector3.zero);
        }
    }

    #endregion

    /// <summary>
    /// Places the main camera for a 360 start: looks down from the origin at cube bounds sized by
    /// the largest scene side, backs off until visible at the render aspect, then tilts around the
    /// scene centre by the Y angle constant about world right. Orbit control is off during the
    /// move.
    /// </summary>
    private static void GoToStart360Position()
    {
        Bounds sceneBounds = CameraControl.GetBoundsOfCurrentFloor(false, true);
        float m = Mathf.Max(sceneBounds.size.x, Mathf.Max(sceneBounds.size.y, sceneBounds.size.z));
        Bounds sceneBoundsSquared = new Bounds(sceneBounds.center, new Vector3(m, m, m));
        MouseOrbit mouseOrbit = CCamera.main.GetComponent<MouseOrbit>() as MouseOrbit;
        mouseOrbit.enabled = false;
        CCamera.main.transform.position = Vector3.zero;
        CCamera.main.transform.rotation = Quaternion.LookRotation(-Vector3.up, -Vector3.forward);

        CameraControl.MoveTillVisible(CCamera.main, sceneBoundsSquared, float.Parse(strRenderWidth) / float.Parse(strRenderHeight), true);

        CCamera.main.transform.RotateAround(sceneBounds.center, Vector3.right, float.Parse(strYAngleCamConstant));
        mouseOrbit.enabled = true;
    }

    /// <summary>
    /// Hides the renderer of the first room in the list; nothing here compares room sizes.
    /// </summary>
    void HideLargestRoom()
    {
        if (currentFlat.currentFloor.rooms == null)
        {
            return;
        }
        if (currentFlat.currentFloor.rooms.Count < 1)
        {
            return;
        }
        currentFlat.currentFloor.rooms[0].GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// Stops PlayHiddenAnimation's loop and marks the panel as not running.
    /// </summary>
    void OnDestroy()
    {
        playingHiddenAnimation = false;
        isRunning = false;
    }

    /// <summary>
    /// True when a panel instance exists and its GameObject is active.
    /// </summary>
    public static bool IsOpen
    {
        get
        {
            if (handler == null)
            {
                return false;
            }
            return handler.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Shows the panel held by UGlobalParameters after hiding the other left-area windows; does
    /// nothing while isRunning is true.
    /// </summary>
    public static void Show()
    {
        if (UGlobalParameters.handler == null || UGlobalParameters.handler.hcp == null)
        {
            return;
        }
        if (!isRunning)
        {
			UITMain.LeftScreenAreaController.HideAllEcept(UGlobalParameters.handler.hcp);
            UGlobalParameters.handler.hcp.gameObject.SetActive(true);
        }
	}

    /// <summary>
    /// Checks catalog lots with ids from s upward in batches of step and logs ids of 3D objects
    /// whose load error mentions a failed decompression. The last batch may pass e: 100-205-10 ends
    /// with ids 200–209. step must be positive, otherwise t never advances.
    /// </summary>
    IEnumerator TryFindBrockenWebglFilesLots(int s, int e, int step)
    {
        StringBuilder sbc = new StringBuilder();
        for (int t = s; t < e;)
        {
            StringBuilder sb = new StringBuilder();
            var ids = new List<string>();
            for (int p = t; p < t + step; p++)
            {
                ids.Add(p.ToString());
            }

            List<Lot> lots = null;
            yield return StartCoroutine(CatalogObjectStatic.GetLotsByIds(ids, (sres) =>
            {
                lots = sres.lots;
            }));

            if (lots != null && lots.Count > 0)
            {

                int skipped = 0;
                for (int i = 0; i < lots.Count; i++)
                {
                    var curr = lots[i];

                    // Only plain 3D object lots are loaded; others count as skipped.
                    if (curr.rootType != CatalogType.Object3D || curr.isComposite)
                    {
                        skipped++;
                        continue;
                    }
                    string error = "";
                    yield return StartCoroutine(LoadManager.LoadObject(curr.unity3dURL, curr.unity3dURLmd5, null, null, (err) =>
                    {
                        error = err;
                    }));

                    // Each object is instantiated and, a frame later, destroyed again, so only one
                    // test object stays in the scene at a time.
                    LoadManager.InstantiateGameObject(curr.unity3dURL, curr.unity3dURLmd5);

                    if (error.Contains("Failed to decompress"))
                    {
                        sb.AppendFormat("{0},", curr.id);
                    }

                    yield return null;

                    LoadManager.DestroyObject(curr.unity3dURL, curr.unity3dURLmd5);
                }
                Debug.LogFormat("{1}-{2} skip {3}>>>>>>>>>{0}", sb.ToString(), t, t + step - 1, skipped);
                sbc.Append(sb.ToString());
            }

            t += step;
        }

        Debug.LogFormat("{1}-{2} >>>>>>>>>{0}", sbc.ToString(), s, e);
    }

    /// <summary>
    /// Clears the project, switches to 3D, and places each non-composite lot from the test ids (or
    /// the whole furniture group) in the scene, waiting up to 20 s for each load. Lots whose
    /// instance never appears are listed at the end.
    /// </summary>
    IEnumerator TrySetupAllFurnitutre(bool byOne)
    {
        UGlobalParameters.Busy = true;
        currentProject.Clear();
        yield return new WaitForSeconds(1);
        if (URGui.in2D)
        {
            yield return URGui.handler.GoTo3D();
        }

        List<Lot> lots = new List<Lot>();
        if (string.IsNullOrEmpty(ifTestLots.text))
        {
            yield return UGlobalParameters.CurrentUser.CatalogObject.FindLotsByGroup(CatalogType.Furniture.ToString(), (sres) =>
            {
                if (sres.lots != null)
                {
                    lots.AddRange(sres.lots);
                }
            });
        }
        else
        {
            List<string> ids = new List<string>();
            ids.AddRange(ifTestLots.text.Split(','));
            Debug.LogFormat("Try setap {0} lots", ids.Count);
            yield return StartCoroutine(CatalogObjectStatic.GetLotsByIds(ids, (sres) =>
            {
                if (sres.lots != null)
                {
                    lots.AddRange(sres.lots);
                }
            }));
        }

        if (lots.Count <= 0)
        {
            Debug.Log("Can't get furniture");
            UGlobalParameters.Busy = false;
            yield break;
        }

        float maxX = 30;
        // Layout starts 15 to the left of the space limiter centre in rows 30 wide.
        Vector3 pos = SpaceLimiter.Center - Vector3.right * maxX * 0.5f;
        float maxZ = 0;
        FurnitureControl lastFC = null;

        int readyCount = 0;
        string errLots = string.Empty;
        allFurnLoadProgress.value = 0;
        allFurnProgressText.text = string.Format("{0}/{1}", readyCount, lots.Count);

        foreach (var lot in lots)
        {
            if (lot.isComposite)
            {
                continue;
            }
            Debug.Log("Start load " + lot.id);

            if (byOne)
            {
                if (lastFC != null)
                {
                    lastFC.gameObject.SendMessage("DestroyThisMan");
                }
                yield return null;
            }

            yield return null;

            lastFC = EndDragLotFunctions.AddLotToScene(currentFlat.currentFloor, lot, null, null, false) as FurnitureControl;
            if (lastFC != null)
            {
                lastFC.transform.localPosition = pos;
                // Items flagged to shift down are lifted by their own height so they stand on the
                // floor.
                if (lastFC.DummyShiftToDown)
                {
                    lastFC.transform.localPosition += Vector3.up * lastFC.lot.size.y;
                }
                yield return null;

                yield return null;

                yield return null;

                float time = 0;
                // Waits while loading, for at most 20 seconds per lot.
                while (lastFC.Loading)
                {
                    yield return null;
                    time += Time.deltaTime;
                    if (time > 20f)
                    {
                        break;
                    }
                }
                if (lastFC.instanceGO != null)
                {
                    if (!byOne)
                    {
                        maxZ = Mathf.Max(maxZ, lastFC.lot.size.z);
                        // Advances x by width + 1: sizes 2 and 3 from −15 give −12 and then −8;
                        // passing the right edge starts a new row further in z by the deepest item
                        // + 1.
                        pos.x += lastFC.lot.size.x + 1;
                        if (pos.x > SpaceLimiter.Center.x + maxX * 0.5f)
                        {
                            pos.x = (SpaceLimiter.Center - Vector3.right * maxX * 0.5f).x;
                            pos.z += maxZ + 1;
                            maxZ = 0;
                        }
                    }
                    yield return null;
                }
                else
                {
                    // A missing instance after waiting marks the lot as failed.
                    errLots += lot.id + ",";
                }
            }

            ++readyCount;
            allFurnLoadProgress.value = (float)readyCount / lots.Count;
            allFurnProgressText.text = string.Format("{0}/{1}", readyCount, lots.Count);
        }

        UGlobalParameters.Busy = false;
        Debug.Log("All furnitures is setuped! errors:\n" + errLots);
    }

    /// <summary>
    /// Credentials typed into the panel and passed to the catalog API authentication call.
    /// </summary>
    public InputField ifClientKey;
    public InputField ifSecretKey;

    /// <summary>
    /// Requires both fields and shows a hint for success or failure of the authentication
    /// coroutine.
    /// </summary>
    public void OnAPICatalogAuth()
    {
        if (string.IsNullOrEmpty(ifClientKey.text) || string.IsNullOrEmpty(ifSecretKey.text))
        {
            UITHintManager.ShowHint("Error input!");
            return;
        }

        StartCoroutine(APITelromexCatalog.Auth(
            ifClientKey.text,
            ifSecretKey.text,
            () =>
            {
                UITHintManager.ShowHint("Auth success!");
            },
            (err)=> 
            {
                UITHintManager.ShowHint("Error auth!");
            }
        ));
    }

    /// <summary>
    /// Requests the lot form for the "object" type.
    /// </summary>
    public void OnAPICatalogGetLotForm()
    {
        StartCoroutine(APITelromexCatalog.GetLotFormByType(
            "object",
            (resp) => 
            {
            },
            (err) => 
            {
            }
        ));
    }
}
