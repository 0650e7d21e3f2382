// The start scene (see Scene.cs), what only the renders read: URGui's render window (RenderSettingsGUI, the one the
// cameras' scene made for CamerasManager), filled with the controls its paths read: the render and panorama mode
// toggles, the resolutions' and panorama resolutions' templates (a good each), the quality toggles and drop-downs, the
// create button wired to CreateRender, the quick preview buttons, the balance button, the parents the sun's and the
// environments' lists move into, and the walker; the 3D view's toggles.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    static void LoadSceneRenders(List<GameObject> roots)
    {
        var urGui = roots.Find(r => r.name == "URGui").GetComponent<URGui>();
        var gui = urGui.renderSettingsGUI = roots.Find(r => r.name == nameof(CamerasManager)).GetComponent<CamerasManager>().renderSettingsGUI;
        var go = gui.gameObject;
        var view = gui.renderViewControl.gameObject;   // the render's frame: the 3D view rendered at the good's ratio, shown by the display
        var viewCamera = UIObject(view, "RenderCamera").AddComponent<Camera>();
        viewCamera.enabled = false;
        var uiCamera = UIObject(view, "UICamera").AddComponent<Camera>();
        uiCamera.enabled = false;
        Serialized(gui.renderViewControl, ("display", UIObject(view, "Display").AddComponent<RawImage>()), ("cam", viewCamera), ("uiCamera", uiCamera));
        gui.panoUI = roots.Find(r => r.name == "MaterialSetterGUI").GetComponent<MaterialSetterGUI>().panoramaUI;
        gui.top = (RectTransform)UIObject(go, "Top").transform;
        gui.left = (RectTransform)UIObject(go, "Left").transform;
        gui.right = (RectTransform)UIObject(go, "Right").transform;
        gui.sunParent = (RectTransform)UIObject(gui.left.gameObject, "Sun").transform;
        gui.panoParent = (RectTransform)UIObject(gui.left.gameObject, "Environments").transform;
        gui.walker = (RectTransform)UIObject(gui.top.gameObject, "Walker").transform;
        gui.walkerToggle = UIObject(gui.top.gameObject, "WalkerToggle").AddComponent<Toggle>();
        gui.t_3d = UIObject(gui.top.gameObject, "3DToggle").AddComponent<Toggle>();
        gui.renderTogle = UIObject(gui.top.gameObject, "RenderModeToggle").AddComponent<Toggle>();
        gui.renderTogle.isOn = true;
        gui.renderTogle.onValueChanged.AddListener(on => { if (on) gui.OnChangeRenderMode(true); });
        gui.panoToggle = UIObject(gui.top.gameObject, "PanoModeToggle").AddComponent<Toggle>();
        gui.panoToggle.onValueChanged.AddListener(on => { if (on) gui.OnChangeRenderMode(false); });
        UIButton(gui.top.gameObject, "CloseRender", "Text", gui.CloseWithUR);
        urGui.rightPanel = UIObject(gui.right.gameObject, "RightPanel");   // the window's right panel, put back when it closes
        var modes = gui.top.gameObject.AddComponent<ToggleGroup>();   // render or panorama
        gui.renderTogle.group = gui.panoToggle.group = modes;

        var right = gui.right.gameObject;
        gui.resolutionsBlock = UIObject(right, "Resolutions");
        gui.resolutionButtonPrefab = Resolution(gui.resolutionsBlock, "Resolution");
        gui.panoResPrefab = Resolution(gui.resolutionsBlock, "PanoResolution");
        gui.qualityParent = UIObject(right, "Quality");
        gui.qualityTG_object = UIObject(gui.qualityParent, "QualityToggles");
        gui.speed_quality_toggle = UIObject(gui.qualityTG_object, "Speed").AddComponent<Toggle>();
        gui.hd_quality_toggle = UIObject(gui.qualityTG_object, "HD").AddComponent<Toggle>();
        gui.quality = UIObject(gui.qualityParent, "QualityList").AddComponent<Dropdown>();
        gui.quality.onValueChanged.AddListener(gui.OnChangeRenderQuality);
        gui.enableAutoLight = UIObject(right, "AutoLight").AddComponent<Toggle>();
        gui.btnCreateRender = UIObject(right, "CreateRenderBlok");
        var create = UIObject(gui.btnCreateRender, "CreateRender");
        gui.buttonRender = create.AddComponent<PopButton>();
        gui.buttonRender.onClick.AddListener(gui.CreateRender);
        gui.createRenderText = UIObject(create, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        gui.quickPreviewButton = UIButton(right, "QuickPreview", "Text", gui.CreateQuckPreview).AddComponent<GUIElementSetter>();
        gui.createPreviewText = UIObject(gui.quickPreviewButton.gameObject, "Caption").AddComponent<TMPro.TextMeshProUGUI>();
        gui.quickPanoPreviewButton = UIButton(right, "QuickPanoPreview", "Text", gui.CreateQuckPanoPreview).AddComponent<GUIElementSetter>();
        gui.btnRenderLocal = UIButton(right, "RenderLocal", "Text", gui.CreateRenderLocal);
        gui.btnRenderLocal.AddComponent<GUIElementSetter>();
        gui.btnHelpRenderLocal = UIObject(right, "RenderLocalHelp");
        gui.balanceButton = UIButton(right, "Balance", "Text", gui.OnBalanceButtonClick).GetComponent<Button>();
        gui.balanceButton.gameObject.AddComponent<GUIElementSetter>();
        Widgets(roots);
    }

    // The widgets' window (closed; WidgetGUICOntroller finds it): the top view's toggle (Shift+5 turns it on, which opens
    // the window and the top view's panel), the status colours, the panels of the other widgets, and the top view's panel
    // (TopViewSettings) with its fields, the sun's place and the export button wired to StartExport.
    static void Widgets(List<GameObject> roots)
    {
        var canvas = roots.Find(r => r.name == "LightsCanvas");
        var go = UIObject(canvas, "WidgetWindow");
        go.SetActive(false);
        var widgets = go.AddComponent<WidgetGUICOntroller>();
        widgets.widgetCG = go.AddComponent<CanvasGroup>();
        widgets.floorsCG = UIObject(go, "Floors").AddComponent<CanvasGroup>();
        widgets.statusColors = new List<Color> { Color.grey, Color.yellow, Color.green, Color.red, Color.black, Color.magenta };
        var toggles = UIObject(canvas, "WidgetToggles");
        widgets.tGroup = toggles.AddComponent<ToggleGroup>();
        var top = UIObject(toggles, "top").AddComponent<Toggle>();
        top.group = widgets.tGroup;
        widgets.toggles = new List<Toggle> { top };
        T Panel<T>(string name) where T : Component
        {
            var panel = UIObject(go, name);
            panel.SetActive(false);
            return panel.AddComponent<T>();
        }
        widgets.planMenu = Panel<WidgetCommonElement>("PlanWidget");
        widgets.top3dMenu = Panel<WidgetCommonElement>("View3DWidget");
        widgets.top360Menu = Panel<WidgetCommonElement>("View360Widget");
        widgets.buildVRMenu = Panel<WidgetCommonElement>("BuildVRWidget");
        widgets.tourMenu = Panel<TourSettings>("TourWidget");
        widgets.webgl = Panel<ExportWebGLSettings>("WebGLWidget");
        var view = Panel<TopViewSettings>("TopViewWidget");
        widgets.topMenu = view;
        top.onValueChanged.AddListener(on =>
        {
            if (on) go.SetActive(true);
            view.gameObject.SetActive(on);
        });
        var panel = view.gameObject;
        view.canvGroup = panel.AddComponent<CanvasGroup>();
        view.res_x = UIInput(panel, "Width"); view.res_y = UIInput(panel, "Height"); view.padding = UIInput(panel, "Padding");
        view.cam_rot = UIInput(panel, "Rotation"); view.sectionHeight = UIInput(panel, "SectionHeight");
        view.sectionColor = UIObject(panel, "SectionColor").AddComponent<Image>();
        view.sectionTexture = UIObject(panel, "SectionTexture").AddComponent<Image>();
        view.enableWallCut = UIObject(panel, "WallCut").AddComponent<Toggle>();
        view.enableBG = UIObject(panel, "Background").AddComponent<Toggle>();
        view.enableLight = UIObject(panel, "Light").AddComponent<Toggle>();
        view.previewToggle = UIObject(panel, "Preview").AddComponent<Toggle>();
        view.previewToggle.onValueChanged.AddListener(view.OnPreviewChange);
        view.sunRect = (RectTransform)UIObject(panel, "Sun").transform;
        view.publishPrice = UIObject(panel, "PublishPrice").AddComponent<TMPro.TextMeshProUGUI>();
        view.quality = UIObject(UIObject(panel, "Quality"), "List").AddComponent<TMPro.TMP_Dropdown>();
        view.quality.onValueChanged.AddListener(view.OnChangeRenderQuality);
        view.previewImage = UIObject(panel, "Result").AddComponent<Image>();
        view.status = UIObject(panel, "Status").AddComponent<TMPro.TextMeshProUGUI>();
        UIButton(panel, "ExportTopView", "Text", view.StartExport);
    }

    // A resolution of a good: its toggle, and the texts CreateResolutionsByGoods sets (caption, resolution, price)
    static GameObject Resolution(GameObject parent, string name)
    {
        var item = Template(parent, name);
        item.AddComponent<Toggle>();
        item.AddComponent<GUIElementSetter>();
        foreach (var text in new[] { "caption", "Resolution", "count" })
            UIText(item, text);
        return item;
    }
}
