// The start scene (see Scene.cs), what only the renders read: URGui's render window (RenderSettingsGUI, the one the
// cameras' scene made for CamerasManager), filled with the controls its paths read: the render and panorama mode
// toggles, the resolutions' and panorama resolutions' templates (a good each), the quality toggles and drop-downs, the
// create button wired to CreateRender, the quick preview buttons, the balance button, the parents the sun's and the
// environments' lists move into, and the walker; the 3D view's toggles; the widgets' window with its panels.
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
        RowListeners(gui.resolutionButtonPrefab, row => row.GetComponent<Toggle>().onValueChanged.AddListener(_ => gui.OnResolutionChange(row.GetComponent<Toggle>())));
        gui.panoResPrefab = Resolution(gui.resolutionsBlock, "PanoResolution");
        RowListeners(gui.panoResPrefab, row => row.GetComponent<Toggle>().onValueChanged.AddListener(_ => gui.OnPanoResChange(row.GetComponent<Toggle>())));
        gui.qualityParent = UIObject(right, "Quality");
        gui.qualityTG_object = UIObject(gui.qualityParent, "QualityToggles");
        gui.speed_quality_toggle = UIObject(gui.qualityTG_object, "Speed").AddComponent<Toggle>();
        gui.speed_quality_toggle.onValueChanged.AddListener(_ => gui.OnChangeQuality(gui.speed_quality_toggle));
        gui.hd_quality_toggle = UIObject(gui.qualityTG_object, "HD").AddComponent<Toggle>();
        gui.hd_quality_toggle.onValueChanged.AddListener(_ => gui.OnChangeQuality(gui.hd_quality_toggle));
        gui.quality = UIObject(gui.qualityParent, "QualityList").AddComponent<Dropdown>();
        gui.quality.onValueChanged.AddListener(gui.OnChangeRenderQuality);
        gui.panoQality = UIObject(gui.qualityParent, "PanoQualityList").AddComponent<Dropdown>();
        gui.panoQality.onValueChanged.AddListener(gui.OnChangePanoQuality);
        gui.enableAutoLight = UIObject(right, "AutoLight").AddComponent<Toggle>();
        gui.enableAutoLight.onValueChanged.AddListener(gui.OnEnableAutoLight);
        UIToggle(right, "DisableBackground").onValueChanged.AddListener(gui.OnDisableBG);
        var views = right.AddComponent<ToggleGroup>();   // the view the render takes: from the top, the three-quarter 3D, or the user's own
        foreach (var (name, show) in new (string, UnityEngine.Events.UnityAction<bool>)[] { ("TopView", gui.OnShowTop), ("ThreeDView", gui.OnShowThreeD), ("FreeView", gui.OnShowFreeView) })
        {
            var toggle = UIToggle(right, name);
            toggle.group = views;
            toggle.onValueChanged.AddListener(show);
        }
        var mouse = UIToggle(right, "MouseControl");   // the mouse turns the view (on) or is held
        mouse.isOn = true;
        mouse.onValueChanged.AddListener(gui.EnableMouseControl);
        UIButton(right, "PanoDemo", "Text", gui.StartPanoDemo);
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

    // The widgets' window (URGui's widget panel, WidgetGUICOntroller): a toggle a widget (Shift+4..0 turn them on by name through
    // OpenWidgetByAlias; UpdateToggles locks them by the store's goods and tariff), each opening the window and its panel;
    // the status colours, the close button; the panels: the plan (the plan export window, PlanSettingsGUI, in its widget mode), the top view
    // (TopViewSettings), the 3D and 360 views (RoundView), the tour (TourSettings), the web walk (ExportWebGLSettings, for
    // the "walk" and "webgl" toggles) with its paint sets' list (PaintsListUI), and the VR build (BuildVRView), with the
    // fields their code reads and their buttons wired to the methods their code has.
    static void Widgets(List<GameObject> roots)
    {
        var canvas = roots.Find(r => r.name == "LightsCanvas");
        var go = UIObject(canvas, "WidgetWindow");   // URGui's widget panel: its Start opens it, so UpdateToggles follows the store
        go.SetActive(false);
        var rect = (RectTransform)go.transform;   // the screen's right-hand column: the 3D view's centre stays free for the mouse
        rect.anchorMin = new Vector2(1f, 0f); rect.anchorMax = Vector2.one; rect.pivot = new Vector2(1f, 0.5f); rect.sizeDelta = new Vector2(400f, 0f);
        roots.Find(r => r.name == "URGui").GetComponent<URGui>().widgetPanel = go;
        var widgets = go.AddComponent<WidgetGUICOntroller>();
        widgets.widgetCG = go.AddComponent<CanvasGroup>();
        widgets.floorsCG = UIObject(go, "Floors").AddComponent<CanvasGroup>();
        widgets.statusColors = new List<Color> { Color.grey, Color.yellow, Color.green, Color.red, Color.black, Color.magenta };
        UIButton(go, "CloseWidget", "Text", WidgetGUICOntroller.Close);
        UIButton(go, "WidgetPreview", "Text", widgets.ShowWidgetPreview);   // the project's widget page
        var toggles = UIObject(canvas, "WidgetToggles");
        roots.Find(r => r.name == "GLobalUI").GetComponent<GLobalUI>().rightCG = toggles.AddComponent<CanvasGroup>();   // the right-hand column, made interactable when the window closes
        widgets.tGroup = toggles.AddComponent<ToggleGroup>();
        widgets.toggles = new List<Toggle>();
        Toggle Widget(string alias, UnityEngine.Events.UnityAction<bool> show)
        {
            var toggle = UIObject(toggles, alias).AddComponent<Toggle>();
            toggle.group = widgets.tGroup;
            toggle.onValueChanged.AddListener(on =>
            {
                if (on) go.SetActive(true);
                show(on);
            });
            widgets.toggles.Add(toggle);
            return toggle;
        }
        T Panel<T>(string name) where T : Component
        {
            var panel = UIObject(go, name);
            panel.SetActive(false);
            return panel.AddComponent<T>();
        }

        var plan = roots.Find(r => r.name == "GLobalUI").GetComponent<GLobalUI>().planSettings;
        widgets.planMenu = plan;
        plan.widgetToggle = Widget("plan", plan.OnShowWidgetExport);
        var view = Panel<TopViewSettings>("TopViewWidget");
        widgets.topMenu = view;
        Widget("top", view.gameObject.SetActive);
        widgets.top3dMenu = RoundView(Panel<RoundView>("View3DWidget"), "3D");
        Widget("3d", widgets.top3dMenu.gameObject.SetActive);
        widgets.top360Menu = RoundView(Panel<RoundView>("View360Widget"), "360");
        Widget("360", widgets.top360Menu.gameObject.SetActive);
        widgets.tourMenu = Panel<TourSettings>("TourWidget");
        Widget("tour", widgets.tourMenu.gameObject.SetActive);
        widgets.webgl = Panel<ExportWebGLSettings>("WebGLWidget");
        Widget("walk", widgets.webgl.gameObject.SetActive);
        Widget("webgl", widgets.webgl.gameObject.SetActive);
        var vr = Panel<BuildVRView>("BuildVRWidget");
        widgets.buildVRMenu = vr;
        Widget("buildvr", vr.gameObject.SetActive);

        var panel = view.gameObject;
        view.canvGroup = panel.AddComponent<CanvasGroup>();
        view.res_x = UIInput(panel, "Width");
        view.res_x.onEndEdit.AddListener(_ => view.SubmitXRes());
        view.res_y = UIInput(panel, "Height");
        view.res_y.onEndEdit.AddListener(_ => view.SubmitYRes());
        UIButton(panel, "SwapResolution", "Text", view.SubmitSwapResolution);
        view.padding = UIInput(panel, "Padding");
        view.padding.onEndEdit.AddListener(_ => view.SubmitPadding());
        view.cam_rot = UIInput(panel, "Rotation");
        view.cam_rot.onEndEdit.AddListener(_ => view.SubmitCamRot());
        view.sectionHeight = UIInput(panel, "SectionHeight");
        view.sectionHeight.onEndEdit.AddListener(_ => view.SubmitSectionHeight());
        view.sectionColor = UIObject(panel, "SectionColor").AddComponent<Image>();
        view.sectionColor.gameObject.AddComponent<Button>().onClick.AddListener(() => view.ChooseSectionColor(view.sectionColor));
        view.sectionTexture = UIObject(panel, "SectionTexture").AddComponent<Image>();
        view.enableWallCut = UIToggle(panel, "WallCut");
        view.enableWallCut.onValueChanged.AddListener(on => view.onWallCutEnable = on);
        view.enableBG = UIToggle(panel, "Background");
        view.enableBG.onValueChanged.AddListener(on => view.onEnableBG = on);
        var bgColor = UIObject(panel, "BackgroundColor");
        var bgImage = bgColor.AddComponent<Image>();
        view.chooseBGColor = bgColor.AddComponent<Button>();
        view.chooseBGColor.onClick.AddListener(() => view.ChooseBGColor(bgImage));
        view.enableLight = UIToggle(panel, "Light");
        view.enableLight.onValueChanged.AddListener(on => view.onEnableLight = on);
        UIButton(panel, "SunSettings", "Text", view.OnShowSunSettings);
        view.previewToggle = UIObject(panel, "Preview").AddComponent<Toggle>();
        view.previewToggle.onValueChanged.AddListener(view.OnPreviewChange);
        view.sunRect = (RectTransform)UIObject(panel, "Sun").transform;
        view.publishPrice = UIObject(panel, "PublishPrice").AddComponent<TMPro.TextMeshProUGUI>();
        view.quality = UIObject(UIObject(panel, "Quality"), "List").AddComponent<TMPro.TMP_Dropdown>();
        view.quality.onValueChanged.AddListener(view.OnChangeRenderQuality);
        view.previewImage = UIObject(panel, "Result").AddComponent<Image>();
        view.status = UIObject(panel, "Status").AddComponent<TMPro.TextMeshProUGUI>();
        UIButton(panel, "ExportTopView", "Text", view.StartExport);

        // the tour: its pano cameras placed in the rooms (PanoManager, its list then made again), their list (a template a pano
        // camera: its toggle opens its settings, its handle turns it), the camera's settings (closed: type, name, height,
        // sent or not), which cameras are sent, and the export (the Tour page of ExportWidget)
        panel = widgets.tourMenu.gameObject;
        var pano = new GameObject("PanoManager").AddComponent<PanoManager>();
        roots.Add(pano.gameObject);
        UIButton(panel, "BuildTour", "Text", () =>
        {
            pano.TryBuildTourAutomaticly();
            widgets.tourMenu.SendMessage("CreateCamsGuis");
        });
        var cam = Template(panel, "TourCamera").AddComponent<FSCameraGUI>();
        cam.camToggle = UIObject(cam.gameObject, "Toggle").AddComponent<Toggle>();
        cam.changedIcon = UIObject(cam.gameObject, "Changed").AddComponent<Image>();
        cam.toggleObj = UIObject(cam.gameObject, "Rotate").transform;
        cam.toggleObj.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        RowListeners(cam.gameObject, row =>
        {
            var item = row.GetComponent<FSCameraGUI>();
            item.camToggle.onValueChanged.AddListener(item.OnSelect);
            Trigger(item.toggleObj.GetComponent<UnityEngine.EventSystems.EventTrigger>(), UnityEngine.EventSystems.EventTriggerType.PointerDown, item.OnStartRotation);
        });
        widgets.tourMenu.camGUIPrefab = cam;
        var settings = widgets.tourMenu.tourCamGUI = Template(panel, "TourCamSettings").AddComponent<TourCamGUI>();
        settings.camTypesList = UIObject(settings.gameObject, "CamType").AddComponent<TMPro.TMP_Dropdown>();
        settings.camTypesList.captionText = UIObject(settings.camTypesList.gameObject, "Label").AddComponent<TMPro.TextMeshProUGUI>();
        settings.camTypesList.onValueChanged.AddListener(settings.OnCamTypeChange);
        settings.nameInput = UIInput(settings.gameObject, "Name");
        settings.nameInput.onEndEdit.AddListener(settings.OnRenameSubmit);
        settings.heightInput = UIInput(settings.gameObject, "CamHeight");
        settings.heightInput.onEndEdit.AddListener(settings.OnChangeHeightSubmit);
        settings.exportThis = UIToggle(settings.gameObject, "ExportThis");
        settings.exportThis.onValueChanged.AddListener(settings.OnExportToggle);
        settings.showOnPlanToggle = UIToggle(settings.gameObject, "ShowOnPlan");
        settings.preview = UIObject(settings.gameObject, "Preview").AddComponent<Image>();
        widgets.tourMenu.dontSendCamsToggle = UIToggle(panel, "DontSendCams");
        widgets.tourMenu.sendAllCamsToggle = UIToggle(panel, "SendAllCams");
        widgets.tourMenu.sendAllCamsToggle.onValueChanged.AddListener(widgets.tourMenu.OnEnableExportOnAllCameras);
        UIButton(panel, "ExportTour", "Text", widgets.tourMenu.StartExport);

        // the web walk: its options, preview, export (with the baked light) and its paint sets' list
        var web = widgets.webgl;
        panel = web.gameObject;
        web.normalizeIndoorLight = UIToggle(panel, "NormalizeIndoorLight");
        web.disableLodsForExport = UIToggle(panel, "DisableLods");
        UIButton(panel, "PreviewWebGL", "Text", web.StartPreview);
        UIButton(panel, "ExportWebGL", "Text", web.StartExport);
        UIButton(panel, "ExportWebGLBakery", "Text", web.StartExportBakery);
        UIButton(panel, "PaintSets", "Text", web.ShowPaintsList);
        PaintsList(canvas);

        // the VR build: the bake quality, the mirrors, the distributed light, the export
        panel = vr.gameObject;
        vr.quality = UIObject(panel, "BakeQuality").AddComponent<TMPro.TMP_Dropdown>();
        vr.quality.onValueChanged.AddListener(vr.OnChangeBakeQuality);
        vr.live_mirrors = UIToggle(panel, "LiveMirrors");
        vr.live_mirrors.onValueChanged.AddListener(vr.OnDisableMirrors);
        vr.ifDistributedLightIntesity = UIInput(panel, "LightIntensity");
        UIButton(panel, "ApplyLight", "Text", vr.ApplyLight);
        UIButton(panel, "ExportBuildVR", "Text", vr.ExportBuildVR);
    }

    // The 3D or 360 view's panel (RoundView): size, section (its colour opens the colour chooser), camera angles, frames,
    // light and background toggles, the background's colour, the sun's settings and place, quality, price, and its preview and export buttons (Preview3D, Export3D; Preview360, Export360).
    static RoundView RoundView(RoundView view, string name)
    {
        var panel = view.gameObject;
        view.canvGroup = panel.AddComponent<CanvasGroup>();
        view.res_x = UIInput(panel, "Width");
        view.res_x.onEndEdit.AddListener(_ => view.SubmitXRes());
        view.res_y = UIInput(panel, "Height");
        view.res_y.onEndEdit.AddListener(_ => view.SubmitYRes());
        view.sectionHeight = UIInput(panel, "SectionHeight");
        view.sectionHeight.onEndEdit.AddListener(_ => view.SubmitSectionHeight());
        view.camRotation = UIInput(panel, "Rotation");
        view.camRotation.onEndEdit.AddListener(_ => view.SubmitCamRot());
        view.camAltitude = UIInput(panel, "Altitude");
        view.camAltitude.onEndEdit.AddListener(_ => view.SubmitCamAltitude());
        view.framesCount = UIInput(panel, "Frames");
        view.framesCount.onEndEdit.AddListener(_ => view.SubmitFramesCount());
        view.sectionColor = UIObject(panel, "SectionColor").AddComponent<Image>();
        view.sectionColor.gameObject.AddComponent<Button>().onClick.AddListener(() => view.ChooseSectionColor(view.sectionColor));
        view.sectionTexture = UIObject(panel, "SectionTexture").AddComponent<Image>();
        view.enableWallCut = UIToggle(panel, "WallCut");
        view.enableWallCut.onValueChanged.AddListener(on => view.onWallCutEnable = on);
        view.enableBG = UIToggle(panel, "Background");
        view.enableBG.onValueChanged.AddListener(on => view.onEnableBG = on);
        var bgColor = UIObject(panel, "BackgroundColor");
        var bgImage = bgColor.AddComponent<Image>();
        view.chooseBGColor = bgColor.AddComponent<Button>();
        view.chooseBGColor.onClick.AddListener(() => view.ChooseBGColor(bgImage));
        view.enableLight = UIToggle(panel, "Light");
        view.enableLight.onValueChanged.AddListener(on => view.onEnableLight = on);
        UIButton(panel, "SunSettings", "Text", view.OnShowSunSettings);
        view.previewToggle = UIToggle(panel, "Preview");
        view.previewToggle.onValueChanged.AddListener(view.OnPreviewChange);
        view.sunRect = (RectTransform)UIObject(panel, "Sun").transform;
        view.publishPrice = UIObject(panel, "PublishPrice").AddComponent<TMPro.TextMeshProUGUI>();
        view.quality = UIObject(UIObject(panel, "Quality"), "List").AddComponent<TMPro.TMP_Dropdown>();
        view.quality.onValueChanged.AddListener(view.OnChangeRenderQuality);
        view.previewImage = UIObject(panel, "Result").AddComponent<Image>();
        view.status = UIObject(panel, "Status").AddComponent<TMPro.TextMeshProUGUI>();
        view.previewButton = UIButton(panel, "Preview" + name, "Text", view.StartExportPreview).GetComponent<Button>();
        UIButton(panel, "Export" + name, "Text", view.StartExport);
        return view;
    }

    // The web walk's paint sets (closed; ExportWebGLSettings.ShowPaintsList opens it): the paints' and groups' templates (a
    // paint's buttons), the selected surfaces' list beside it (closed) with its row template, and the buttons PaintsListUI's code has.
    static void PaintsList(GameObject canvas)
    {
        var go = UIObject(canvas, "PaintsList");
        go.SetActive(false);
        var list = go.AddComponent<PaintsListUI>();
        list.cg = go.AddComponent<CanvasGroup>();
        var paint = Template(go, "Paint").AddComponent<PaintItem>();
        paint.paintList = list;
        paint.cg = paint.gameObject.AddComponent<CanvasGroup>();
        paint.caption = UIText(paint.gameObject, "Caption").GetComponent<Text>();
        var selectGroup = UIObject(paint.gameObject, "SelectGroup");   // the paint's group: a line a group (and the reset), closed
        selectGroup.AddComponent<Button>();
        paint.captionSelectGroupButton = UIText(selectGroup, "Text").GetComponent<Text>();
        paint.selectGroupRoot = UIObject(paint.gameObject, "Groups");   // over the paint, which is not interactable while it is open
        paint.selectGroupRoot.SetActive(false);
        paint.selectGroupRoot.AddComponent<CanvasGroup>().ignoreParentGroups = true;
        paint.groupLine = Template(paint.selectGroupRoot, "GroupLine");
        paint.groupLine.AddComponent<Button>();
        paint.groupLine.AddComponent<GUIElementSetter>().shouldCollectElements = true;
        UIText(paint.groupLine, "Caption");
        foreach (var name in new[] { "EditPaint", "ShowObjects", "UpdateObjects", "Delete" })
            UIObject(paint.gameObject, name).AddComponent<Button>();
        paint.setsUI = PaintSets(canvas);
        RowListeners(paint.gameObject, row =>   // its group chosen, its sets edited, its objects selected, its surfaces taken again from the selection, deleted
        {
            var item = row.GetComponent<PaintItem>();
            Button Find(string name) => row.transform.Find(name).GetComponent<Button>();
            Find("SelectGroup").onClick.AddListener(item.OnSelectGroup);
            Find("EditPaint").onClick.AddListener(item.OnEditPaint);
            Find("ShowObjects").onClick.AddListener(item.OnShowObjects);
            Find("UpdateObjects").onClick.AddListener(item.OnUpdateObjects);
            Find("Delete").onClick.AddListener(item.OnDelete);
        });
        list.paintItemGo = paint.gameObject;
        var group = Template(go, "PaintGroup").AddComponent<PaintGroup>();
        group.paintList = list;
        group.cg = group.gameObject.AddComponent<CanvasGroup>();
        group.caption = UIText(group.gameObject, "Caption").GetComponent<Text>();
        list.paintGroupGo = group.gameObject;
        list.surfacesList = UIObject(canvas, "Surfaces");   // beside the list, which is not interactable while it is open
        list.surfacesList.SetActive(false);
        Place(list.surfacesList, Half, Half, new Vector2(400f, 1000f), Vector2.zero);   // 100 high each from y 1040 down: its buttons, then a row a surface (the first at 960 790)
        var rows = list.surfacesList.AddComponent<GridLayoutGroup>();
        rows.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        rows.constraintCount = 1;
        rows.cellSize = new Vector2(400f, 100f);
        list.goSurfaceItem = Template(list.surfacesList, "Surface");
        list.goSurfaceItem.AddComponent<Toggle>();
        UIText(list.goSurfaceItem, "Caption").AddComponent<GUIElementSetter>();
        UIButton(list.surfacesList, "ApplySurfaces", "Text", list.OnAplySelectedSurfaces);
        UIButton(list.surfacesList, "CloseSurfaces", "Text", list.OnSurfacesListClose);
        UIButton(go, "AddPaint", "Text", list.AddSelectedToPaint);
        UIButton(go, "AddPaintGroup", "Text", list.AddNewGroup);
        UIButton(go, "SelectAll", "Text", list.OnClickSelectAll);
        UIButton(go, "ClosePaints", "Text", PaintsListUI.CloseStatic);
    }

    // A paint's sets editor (closed; PaintItem.OnEditPaint opens it): a line a surface of the paint (a template: its caption,
    // its lot fields with their previews, eyedroppers and apply-to-all and apply-to-its-room buttons, one a set, from a template,
    // its toggles, and its delete and select buttons), the templates of a set's delete, apply and caption
    // buttons (PaintSetsUI adds their listeners), and its add-set and close buttons.
    static PaintSetsUI PaintSets(GameObject canvas)
    {
        var go = UIObject(canvas, "PaintSetsEditor");
        go.SetActive(false);
        var sets = go.AddComponent<PaintSetsUI>();
        sets.cgThis = go.AddComponent<CanvasGroup>();
        var lines = UIObject(go, "Lines");   // a line a surface, 100 high, from y 940 down over x 360-1560
        Place(lines, Half, Half, new Vector2(1200f, 800f), Vector2.zero);
        var grid = lines.AddComponent<GridLayoutGroup>();
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = 1;
        grid.cellSize = new Vector2(1200f, 100f);
        var surface = Template(lines, "SurfaceLine").AddComponent<SurfacePaintItem>();
        surface.gameObject.AddComponent<HorizontalLayoutGroup>();   // left to right: caption, toggles, delete and select (40 each), its lots (100 each)
        surface.cgParent = sets.cgThis;
        surface.caption = UIText(surface.gameObject, "Caption").GetComponent<Text>();
        surface.goLotItem = Template(surface.gameObject, "Lot");   // a set's lot: its id and its preview
        Serialized(surface.goLotItem.AddComponent<InputField>(), ("m_TextComponent", UIText(surface.goLotItem, "Text").GetComponent<Text>()));
        surface.goLotItem.AddComponent<RawImage>();
        UIObject(surface.goLotItem, "Picker").AddComponent<Button>();
        foreach (var (name, y) in new[] { ("ApplyToAll", 30f), ("ApplyToAllInRoom", -30f) })   // 30x30 at the lot's right, above and below its middle
        {
            var apply = UIObject(surface.goLotItem, name);
            Place(apply, Half, Half, new Vector2(30f, 30f), new Vector2(30f, y));
            apply.AddComponent<Image>();
            apply.AddComponent<Button>();
        }
        RowListeners(surface.goLotItem, lot =>   // a lot typed (its id), or taken by the eyedropper from a surface clicked in 3D; put on the paint's other surfaces, or those of its room
        {
            var field = lot.GetComponent<InputField>();
            var item = lot.GetComponentInParent<SurfacePaintItem>();
            field.onEndEdit.AddListener(_ => item.OnEndLotChange(field));
            lot.transform.Find("Picker").GetComponent<Button>().onClick.AddListener(() => item.OnSelectFromPicker(field));
            lot.transform.Find("ApplyToAll").GetComponent<Button>().onClick.AddListener(() => item.OnApplyToAll(field));
            lot.transform.Find("ApplyToAllInRoom").GetComponent<Button>().onClick.AddListener(() => item.OnApplyToAllInRoom(field));
        });
        surface.tgFixMapping = UIToggle(surface.gameObject, "FixMapping");
        surface.tgToEstimate = UIToggle(surface.gameObject, "ToEstimate");
        surface.tgToShowList = UIToggle(surface.gameObject, "ToShowList");
        foreach (var name in new[] { "DeleteThis", "SelectItem" })   // the surface taken out of the paint; its material shown
        {
            var button = UIObject(surface.gameObject, name);
            ((RectTransform)button.transform).sizeDelta = new Vector2(40f, 40f);
            button.AddComponent<Image>();
            button.AddComponent<Button>();
        }
        RowListeners(surface.gameObject, line =>
        {
            var item = line.GetComponent<SurfacePaintItem>();
            line.transform.Find("DeleteThis").GetComponent<Button>().onClick.AddListener(item.OnDeleteThis);
            line.transform.Find("SelectItem").GetComponent<Button>().onClick.AddListener(item.OnSelectItem);
        });
        sets.goSurfaceLine = surface.gameObject;
        var buttons = UIObject(go, "SetButtons");
        foreach (var name in new[] { "DeleteSet", "ApplySet", "SetCaption" })
            Template(buttons, name).AddComponent<Button>();
        sets.goDeleteSetButton = buttons.transform.Find("DeleteSet").gameObject;
        sets.goApplySetButton = buttons.transform.Find("ApplySet").gameObject;
        sets.goCaptionSetButton = buttons.transform.Find("SetCaption").gameObject;
        UIButton(go, "AddSet", "Text", sets.OnAddSet);
        UIButton(go, "CloseEditPaint", "Text", sets.OnClose);
        return sets;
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
