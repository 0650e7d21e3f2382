/*
 * Acts as the scene-wide entry point for the UI Toolkit interface. Awake stores the instance in
 * the static handler, and most static accessors and commands read through it, returning null or
 * doing nothing while it is missing. Start builds the in-game panel, the object importer and a
 * project subscriber that tracks the current floor, while a coroutine waits for the profile and
 * the user catalog before it creates and shows the catalog. Init must be called separately to
 * build the top and right panels and wire their events to URGui, GLobalUI and SunControlGUI.
 * Isolate mode swaps the undo/redo stack, hides or restores panels and the catalog, and records
 * the active IIsolateMode.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections;
using System;
using Newtonsoft.Json;
using Unity.VectorGraphics;

public class UITMain : MonoBehaviour
{
    /// <summary>
    /// Holds the instance that last ran Awake; static members dereference it, so null means the UI
    /// has not started yet.
    /// </summary>
    public static UITMain handler;
    public UIDocument mainDocument;
    public UIDocument actWindows;
    private UITTopPanel topPanel;
    private UITRightPanel rightPanel;
    private UITInGamePanel inGamePanel;
    private UITCatalogController uiTCatalogController;

    /// <summary>
    /// These two screen-area controllers are created lazily by their static properties and do not
    /// depend on handler, so they can exist before Awake runs.
    /// </summary>
    private static UITScreenAreaController leftScreenAreaController;
    private static UITScreenAreaController rightScreenAreaController;
    private UITObjImporter uITObjImporter;
    private UITObjectSettings uITObjectSettings;
    /// <summary>
    /// Written by the project subscriber callbacks set up in Start.
    /// </summary>
    private static Floor currentFloor;
    private ProjectEventsSubscriber projectEventsSubscriber;


    /// <summary>
    /// Stays null until the InitCatalog coroutine has finished building the controller.
    /// </summary>
    public static UITCatalogController CatalogController => handler?.uiTCatalogController;

    public static UITScreenAreaController LeftScreenAreaController
    {
        get
        {
            if (leftScreenAreaController == null)
            {
                leftScreenAreaController = new UITScreenAreaController();
            }
            return leftScreenAreaController;
        }
    }

    public static UITScreenAreaController RightScreenAreaController
    {
        get
        {
            if (rightScreenAreaController == null)
            {
                rightScreenAreaController = new UITScreenAreaController();
            }
            return rightScreenAreaController;
        }
    }

    public static UITObjImporter UITObjImporter => handler?.uITObjImporter;

    /// <summary>
    /// Returns null without a handler; otherwise the settings window is created on first access and
    /// attached to the "RightWindowsParent" element, and later calls reuse it.
    /// </summary>
    public static UITObjectSettings UITObjectSettings
    {
        get
        {
            if (handler == null)
            {
                return null;
            }
            if (handler.uITObjectSettings == null)
            {
                handler.uITObjectSettings = new UITObjectSettings();
                handler.uITObjectSettings.Init(handler.mainDocument.rootVisualElement.Q<VisualElement>("RightWindowsParent"));
            }
            return handler.uITObjectSettings;
        }
    }

    public static VisualElement ActionWindowsRootVisualElement => handler?.actWindows?.rootVisualElement;
    public static VisualElement MainDocumentRootVisualElement => handler?.mainDocument?.rootVisualElement;

    public static IIsolateMode CurrentIsolateMode { get; private set; }

    public static bool InIsolateMode => CurrentIsolateMode != null;

    public static bool DisableDeselect
    {
        get
        {
            if (CurrentIsolateMode == null)
            {
                return false;
            }
            return CurrentIsolateMode.DisbleDeselect;
        }
    }

    /// <summary>
    /// Falls back to 1 when there is no document, so callers can scale values without a null check;
    /// otherwise a panel scale of 1.5, for example, is returned unchanged.
    /// </summary>
    public static float uiScale
    {
        get
        {
            if (handler == null || handler.mainDocument == null)
            {
                return 1;
            }
            return handler.mainDocument.panelSettings.scale;
        }
    }

    private void Awake()
    {
        handler = this;
        // Uses a UIDocument on the same GameObject when none was assigned.
        if (mainDocument == null)
            mainDocument = GetComponent<UIDocument>();
    }

    void Start()
    {
        // In a render-only run all panel setup is skipped, so the in-game panel, the importer and
        // the catalog controller stay null.
        if (UGlobalParameters.TypeOfRun == TypeWork.BuildForRender)
        {
            return;
        }
        inGamePanel = new UITInGamePanel();
        inGamePanel.Init(mainDocument.rootVisualElement);
        // The catalog is built asynchronously, so CatalogController is null until the coroutine
        // completes.
        CommonHelper.RunCoroutine(InitCatalog(), null);
        uITObjImporter = new UITObjImporter();
        uITObjImporter.Init(mainDocument.rootVisualElement.Q<VisualElement>("RightWindowsParent"));

        // The subscriber is created only once; the first callback takes the floor from the
        // project's flat and ignores a null project, the second receives the floor directly.
        if (projectEventsSubscriber == null)
        {
            projectEventsSubscriber = new ProjectEventsSubscriber(_pr =>
            {
                if (_pr != null)
                {
                    currentFloor = _pr.Flat.currentFloor;
                }
            }, _fl =>
            {
                Debug.Log("ProjectEventsSubscriber " + _fl);
                currentFloor = _fl;
            });
        }

        projectEventsSubscriber.Subscribe(true);
    }

    /// <summary>
    /// Polls once per frame until the profile manager and then the current user's catalog report
    /// ready, builds the controller with the shared left screen area, and shows it.
    /// </summary>
    private IEnumerator InitCatalog()
    {
        while (!ProfileManager.IsInited)
        {
            yield return null;
        }
        while (!UGlobalParameters.CurrentUser.CatalogInitialized)
        {
            yield return null;
        }
        
        uiTCatalogController = new UITCatalogController();
        uiTCatalogController.Init(UGlobalParameters.CurrentUser, LeftScreenAreaController);
        ShowCatalog();
    }

    /// <summary>
    /// The catalog is shown when no flat is loaded or the flat is editable, and kept hidden for
    /// view-only flats.
    /// </summary>
    public static void ShowCatalog()
    {
        if (handler == null)
        {
            return;
        }
        if (ProjectsManager.CurrentFlat == null || !ProjectsManager.CurrentFlat.ViewOnly)
        {
            handler.uiTCatalogController.Show();
        }
    }

    public static void HideCatalog()
    {
        if (handler == null)
        {
            return;
        }
        handler.uiTCatalogController.Hide();
    }

    public void EnableTopPanel(bool _enable)
    {
        topPanel?.Show(_enable);
    }

    public void EnableRightPanel(bool _enable)
    {
        rightPanel?.Show(_enable);
    }

    /// <summary>
    /// The top panel is built only once, but InitRightPanel creates a new right panel on every
    /// call; only the top panel is explicitly enabled here.
    /// </summary>
    public void Init()
    {
        InitTopPanel();
        InitRightPanel();
        EnableTopPanel(true);
    }

    public void InitTopPanel()
    {
        if (topPanel == null)
        {
            topPanel = new UITTopPanel();
            topPanel.Init(mainDocument.rootVisualElement.Q<VisualElement>("TopRoot"), LeftScreenAreaController);
            topPanel.onUndo += URGui.handler.TryUndo;
            topPanel.onRedo += URGui.handler.TryRedo;
            topPanel.onRulerToggle += URGui.handler.OnRulerEnable;

            // The sun toggle is wired only when a SunControlGUI exists, inactive ones included;
            // the forward binding copies ShowSetingsInScene into SunModeActivated.
            SunControlGUI _sunControl = FindAnyObjectByType<SunControlGUI>(FindObjectsInactive.Include);
            if (_sunControl != null)
            {
                topPanel.onSunToggle += _val => _sunControl.ShowSetingsInScene = _val;
                new BindingData<bool, bool>(_sunControl, nameof(_sunControl.ShowSetingsInScene), topPanel, nameof(topPanel.SunModeActivated), BindingData<bool, bool>.Direction.Forward);
            }

            topPanel.onPanoToggle += _val => URGui.handler.StartEnvLoader();
            // The binding objects are created in the Forward direction and are not stored in any
            // field.
            new BindingData<bool, bool>(URGui.handler, nameof(URGui.handler.EnvLoaderActive), topPanel, nameof(topPanel.ShowPanoWindow), BindingData<bool, bool>.Direction.Forward);

            new BindingData<bool, bool>(GLobalUI.handler.planSettings, nameof(GLobalUI.handler.planSettings.Opened_local), topPanel, nameof(topPanel.ShowPlanExport), BindingData<bool, bool>.Direction.Forward);
            topPanel.onPlanToggle += GLobalUI.handler.planSettings.OnShowSimpleExport;
            // Turning the render toggle on starts a screenshot with argument 0; turning it off
            // closes the render settings.
            topPanel.onRenderToggle += _val =>
            {
                if (_val)
                {
                    URGui.handler.StartCreateScreenShotNew(0);
                }
                else
                {
                    URGui.handler.renderSettingsGUI.CloseWithUR();
                }
            };

            topPanel.onShowStore += () =>
            {
                URGui.handler.OpenStore("/store/");
            };

            topPanel.onOpenProjects += URGui.handler.ShowProjectsList;
            topPanel.onOpenGallery += () =>
            {
                URGui.handler.ShowGallery();
            };
            topPanel.onOpenDesignProject += () =>
            {
                URGui.handler.ShowDesignProject();
            };
        }
    }

    public void InitRightPanel()
    {
        rightPanel = new UITRightPanel();
        rightPanel.Init(mainDocument.rootVisualElement.Q<VisualElement>("RightRoot"));
        rightPanel.on2DClick += URGui.handler.OnPlanToggleClick;
        rightPanel.on3DClick += URGui.handler.On3DToggleClick;
        rightPanel.onCenterClick += () => CommonHelper.RunCoroutine(CameraControlFunctions.CenterCamera(), null);
    }

    /// <summary>
    /// Read from the laid-out "LeftRoot" element, so the value depends on the current layout.
    /// </summary>
    public float LeftPanelWidth => mainDocument.rootVisualElement.Q<VisualElement>("LeftRoot").worldBound.width;

    void IsolateMode(bool enable) => IsolateMode(enable, false, false, false);

    /// <summary>
    /// The top panel options are exclusive: a full hide wins over applyToTopPanel, and with neither
    /// flag only the action panel is hidden; the right panel, the catalog and the widget right
    /// panel are hidden on entry and shown on exit.
    /// </summary>
    void IsolateMode(bool enable, bool hideTopPanelFull, bool applyToTopPanel, bool disableUserBlok)
    {
        GLobalUI.IsolateModeOn = enable;
        rightPanel.Show(!enable);
        if (!enable)
        {
            uiTCatalogController.Show();
        }
        else
        {
            uiTCatalogController.Hide();
        }

        if (hideTopPanelFull)
        {
            topPanel.Show(!enable);
        }
        else if (applyToTopPanel)
        {
            topPanel.OnIsolateMode(enable, disableUserBlok);
        }
        else
        {
            topPanel.HideActionPanel();
        }
       
        URGui.EnableWidgetRightPanel(!enable);
    }

    public static void ActivateIsolateMode(bool hideTopPanelFull = false, bool applyToTopPanel = false, bool disableUserBlok = false, IIsolateMode isolateMode = null)
    {
        // The undo/redo stack is swapped before the handler check, so isolated edits go to a new
        // separate stack even when no UI exists.
        UndoRedo.SetCurrentUndoRedoStack(new UndoRedoStack(false));
        if (handler == null)
        {
            return;
        }
        // InIsolateMode depends only on this value, so it reports false when isolate mode is
        // entered without passing an IIsolateMode.
        CurrentIsolateMode = isolateMode;
        handler.IsolateMode(true, hideTopPanelFull, applyToTopPanel, disableUserBlok);
    }

    public static void DeactivateIsolateMode(bool hideTopPanelFull = false, bool applyToTopPanel = false)
    {
        // Restores the current project's stack, or null when no project is open.
        UndoRedo.SetCurrentUndoRedoStack(ProjectsManager.CurrentProject?.UndoRedoStack);
        if (handler == null)
        {
            return;
        }
        CurrentIsolateMode = null;
        handler.IsolateMode(false, hideTopPanelFull, applyToTopPanel, false);
    }

    public static void ShowImportModelUI(Lot lot)
    {
        if (handler == null)
        {
            return;
        }
        // Imports go into the current user's current e-library.
        handler.uITObjImporter.Show(lot, UGlobalParameters.CurrentUser.CurrentElibrary);
    }

    public static void HideImportModelUI()
    {
        if (handler == null)
        {
            return;
        }
        handler.uITObjImporter.Hide(true);
    }
}
