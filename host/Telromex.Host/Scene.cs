// The start scene (see Program.cs): the scene's root objects and the plain scene objects the code uses but does not create.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

static partial class Program
{
    // The roots of the app's start scene: the MonoBehaviours whose static handler the start path reads before anything
    // creates them. UGlobalParameters, ProjectsViewer (Awake reads the arguments, Start signs in and opens the HTML
    // interface), URGui and UITMain (the editor's uGUI and UI Toolkit interface), UIAPI and BrowserAPI (ProjectsViewer.Start
    // waits for UIAPI.Inited; the interface shows in BrowserAPI's browser), GLobalUI, ConfirmBaloonGUI and AnalitycsSender
    // (the close flow that GLobalUI puts on Application.wantsToQuit). Not here: CommonHelper (CommonHelper.CheckHandler
    // creates it) and LocalUserAuth (a development scene's login: it replaces UGlobalParameters.CurrentUser with its
    // serialized user, which this scene does not have).
    static readonly string[] SceneRoots =
    {
        "UGlobalParameters", "ProjectsViewer", "GLobalUI", "ConfirmBaloonGUI", "AnalitycsSender", "BrowserAPI", "UIAPI", "URGui", "UITMain",
        "ProjectInicializator",   // UserObject.InitData runs its InitParamsIE after sign-in (settings, StoreManager, goods) only when it is there
        "ProfileManager",         // sends the changed profile settings to the server every 20 s (OnEnable)
        "MaterialSetterGUI",      // the top panel's binding reads its panorama window (URGui.EnvLoaderActive) every frame
    };

    // Loads the start scene as the player does: every object first, then Awake/OnEnable as they become active.
    static void LoadStartScene(Assembly app)
    {
        // Every root collects here and is switched on only in the last loop, so no Awake or
        // OnEnable runs while a later loader is still filling another root's fields.
        var roots = new List<GameObject>();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };   // CCamera.main → Camera.main: the first camera tagged MainCamera
        // The camera is switched off before its Camera is added, so it is enabled in the same last
        // loop as the other roots, not ahead of them.
        camera.SetActive(false);
        camera.AddComponent<Camera>();
        roots.Add(camera);
        // This object is created active, so the event system and its input module wake now; the
        // last loop's SetActive(true) leaves them as they are.
        roots.Add(new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.StandaloneInputModule)));   // the UI's input
        foreach (var name in SceneRoots)
        {
            // A bare name finds only a type outside any namespace; for any other name this gives
            // null.
            var type = app.GetType(name);
            // AddComponent takes only a Component type, so a missing type, or one that is not a
            // MonoBehaviour, is skipped with a warning instead of throwing.
            if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
            {
                Debug.LogWarning($"Start scene: {name} is not in the build, its root is not created.");
                continue;
            }
            var go = new GameObject(name);
            // An inactive object runs no Awake for a component added to it, so each root stays
            // asleep until SceneObjects and the loaders below have set its fields.
            go.SetActive(false);
            SceneObjects(go.AddComponent(type));
            roots.Add(go);
        }
        LoadSceneManagers(roots, camera);
        LoadSceneNotifications(roots);
        LoadScenePages(roots);
        LoadSceneAccount(roots);
        LoadSceneCameras(roots);
        LoadScenePlanExport(roots);
        LoadSceneWalls(roots);
        LoadSceneDrawings(roots);
        LoadSceneFurniture(roots);
        LoadSceneMaterials(roots);
        LoadSceneSpecification(roots);
        LoadSceneWallsPlanButton(roots);
        LoadSceneDoorsWindows(roots);
        LoadSceneLights(roots);
        LoadSceneRenders(roots);
        LoadSceneContours(roots);
        LoadSceneSubstrate(roots);
        LoadSceneSelection(roots);
        LoadSceneDevPanel(roots);   // last: its lists are the scene's (the paint sets, the sun)
        // Roots wake in list order: the camera, the event system, SceneRoots in order, then what
        // the loaders added. An Awake that reads another root's static handler finds it only if
        // that root came earlier. Every Start runs later, after all of them have woken.
        foreach (var go in roots) go.SetActive(true);
    }

    // The scene objects a root uses that the code does not create itself (the root is not awake yet).
    static void SceneObjects(Component root)
    {
        // Only the first matching case runs, and a root with no case here gets no scene objects.
        switch (root)
        {
            case UITMain uitMain:   // UITMain takes the UIDocument beside it, and the action windows' document; their views ship in Assets/Resources
                // Resources.Load gives null when the asset is not under a Resources folder, and
                // the document is then left without a tree.
                root.gameObject.AddComponent<UIDocument>().visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/MainDocument");
                root.gameObject.AddComponent<GlobalUIScaleWatcher>();   // the settings' interface size scales the document's panel
                // ActionWindows is a scene root of its own. It is active from here on and is not
                // in roots, so the last loop does not touch it.
                uitMain.actWindows = new GameObject("ActionWindows").AddComponent<UIDocument>();
                uitMain.actWindows.visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/ActionWindows");
                break;
            case MaterialSetterGUI materials:   // the environments' window, closed
                var panorama = UIObject(root.gameObject, "PanoramaWindow");
                // The window is closed before PanoramaUI is added, so PanoramaUI's Awake waits
                // until the window is opened, not just until the root wakes.
                panorama.SetActive(false);
                materials.panoramaUI = panorama.AddComponent<PanoramaUI>();
                break;
            case ConfirmBaloonGUI confirm:
                Balloon(confirm);
                break;
            case URGui urGui:   // the uGUI controls URGui.Start sets up
                urGui.tutorialButton = UIButton(root.gameObject, "TutorialButton", "Text", urGui.OpenTutorial);
                urGui.navigationArrows = NavigationArrows(urGui);
                urGui.infoIcon = UIObject(UIObject(root.gameObject, "InfoButton"), "InfoIcon");
                urGui.downFloorAlphaSlider = UIObject(root.gameObject, "DownFloorAlphaSlider").AddComponent<UnityEngine.UI.Slider>();
                urGui.downFloorAlphaInput = UIInput(root.gameObject, "DownFloorAlphaInput");   // with its text child
                // These are fresh events, so a listener added later never meets null.
                urGui.onGoToWalk = new UnityEngine.Events.UnityEvent();   // the scene's (empty) events, which the right panel listens to
                urGui.onGoTo3dFromWalk = new UnityEngine.Events.UnityEvent();
                break;
            case GLobalUI globalUI:   // the plan export window that UITMain.InitTopPanel binds the top panel's PlanToggle to (closed)
                var planSettings = UIObject(root.gameObject, "PlanSettings");
                planSettings.SetActive(false);
                globalUI.planSettings = planSettings.AddComponent<PlanSettingsGUI>();
                break;
            case UGlobalParameters globals:   // ProfileManager sends the user's changed settings (favourites, recent lots) only when the scene names this
                globals.userActionUrl = "/users/settings";
                break;
            case ProjectsViewer viewer:   // the preloader Start hides once the HTML interface is inited
                viewer.preloaderControl = UIObject(root.gameObject, "Preloader");
                break;
            case BrowserAPI browserApi:   // the embedded browser that shows the HTML interface (its stand-in draws nothing)
                var browser = UIObject(root.gameObject, "Browser");
                browser.AddComponent<UnityEngine.UI.RawImage>();
                browserApi.browser = browser.AddComponent<ZenFulcrum.EmbeddedBrowser.Browser>();
                break;
        }
    }

    // ConfirmBaloonGUI's balloon: a window with the caption, the description and the buttons its methods name.
    static void Balloon(ConfirmBaloonGUI confirm)
    {
        var baloon = UIObject(confirm.gameObject, "ConfirmBaloon");
        baloon.SetActive(false);
        baloon.AddComponent<GUIElementSetter>().shouldCollectElements = true;
        var window = UIObject(baloon, "Window");
        ((RectTransform)window.transform).sizeDelta = new Vector2(300, 150);
        UIText(window, "Caption");
        UIText(window, "Description");
        UIButton(window, "Confirm", "_confirmText", confirm.ConfirmAction);
        UIButton(window, "No", "_noText", confirm.NoOrCancel);
        UIButton(window, "Cancel", "_cancelText", confirm.CancelAction);
        confirm.baloon = baloon;
        confirm.baloonObject = (RectTransform)window.transform;
    }

    // URGui's navigation arrows (shown with the setting showNaviArrows), in a screen canvas of their own: a 120 px square
    // whose left edge URGui.ArrowsLeftPosition puts beside the catalogue's left column, at mid-height. Each arrow (40 px)
    // sets its flag of URGui while the mouse is held on it (the prefab's trigger: press true, release false), and
    // URGui.AddShifts moves the plan (in 3D the orbit or the walk) each frame the flag is on.
    static GameObject NavigationArrows(URGui urGui)
    {
        var canvas = UIObject(urGui.gameObject, "NavigationCanvas");
        canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        var arrows = UIObject(canvas, "NavigationArrows");
        ((RectTransform)arrows.transform).pivot = new Vector2(0f, 0.5f);
        ((RectTransform)arrows.transform).sizeDelta = new Vector2(120f, 120f);
        // With the default centre anchors, each position counts from the square's centre. Left
        // spans x -60 to -20, flush with the square's left edge at -60; Top spans y 20 to 60,
        // flush with its top.
        foreach (var (name, x, y, set) in new (string, float, float, System.Action<bool>)[] {
            ("Left", -40f, 0f, on => urGui.aLeft = on), ("Right", 40f, 0f, on => urGui.aRight = on),
            ("Top", 0f, 40f, on => urGui.aTop = on), ("Bottom", 0f, -40f, on => urGui.aBottom = on) })
        {
            var arrow = UIObject(arrows, name);
            ((RectTransform)arrow.transform).sizeDelta = new Vector2(40f, 40f);
            ((RectTransform)arrow.transform).anchoredPosition = new Vector2(x, y);
            // The Image is the graphic the raycaster hits; without it the EventTrigger gets no
            // pointer events.
            arrow.AddComponent<UnityEngine.UI.Image>();
            var trigger = arrow.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.PointerDown, () => set(true));
            Trigger(trigger, UnityEngine.EventSystems.EventTriggerType.PointerUp, () => set(false));
        }
        return arrows;
    }

    static GameObject UIObject(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // Passing false keeps the new object's local position, rotation and scale as set, rather
        // than recomputing them to hold a world position.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject UIText(GameObject parent, string name)
    {
        var go = UIObject(parent, name);
        go.AddComponent<UnityEngine.UI.Text>();
        return go;
    }

    static GameObject UIButton(GameObject parent, string name, string textName, UnityEngine.Events.UnityAction onClick)
    {
        var go = UIObject(parent, name);
        go.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(onClick);
        UIText(go, textName);
        return go;
    }
}
