// The start scene (see Scene.cs), the plan export's objects: the plan export window's controls (PlanSettingsGUI, made closed in
// Scene.cs as GLobalUI.planSettings), its size presets, the SVG plan maker (StandClient with its ScanRoomContainer) and
// the plan's colour schemes (CustomPlanColors) and the wall elevations' mode (WallsPlanUI), as plain uGUI objects with the fields their code reads.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    /// <summary>
    /// Fills the window that GLobalUI.planSettings already holds. A root named "GLobalUI" must be
    /// in the list, or Find returns null and this throws.
    /// </summary>
    static void LoadScenePlanExport(List<GameObject> roots)
    {
        var plan = roots.Find(r => r.name == "GLobalUI").GetComponent<GLobalUI>().planSettings;
        var window = plan.gameObject;
        plan.tTransform = (RectTransform)window.transform;
        plan.canvGroup = window.AddComponent<CanvasGroup>();
        plan.windowCaption = UIObject(window, "Caption").AddComponent<TextMeshProUGUI>();
        plan.exportTypeDD = UIObject(window, "ExportType").AddComponent<TMP_Dropdown>();
        plan.exportTypeDD.onValueChanged.AddListener(plan.OnSetPlanExportType);
        plan.exportTypeDD.captionText = UIObject(plan.exportTypeDD.gameObject, "Label").AddComponent<TextMeshProUGUI>();
        plan.planRatioGroup = UIObject(window, "RatioGroup");
        plan.planRatiosDD = UIObject(plan.planRatioGroup, "Ratio").AddComponent<TMP_Dropdown>();
        plan.planRatiosDD.onValueChanged.AddListener(plan.OnChangeRatio);
        plan.albumOrientation = UIToggle(plan.planRatioGroup, "Album");
        plan.albumOrientation.onValueChanged.AddListener(plan.OnChangeOrientation);
        plan.bookOrientation = UIToggle(plan.planRatioGroup, "Book");
        plan.bookOrientation.onValueChanged.AddListener(plan.OnChangeOrientation);
        // Album and book share one group, so turning one on turns the other off. Both fire
        // OnChangeOrientation, so one switch calls it once with false and once with true.
        plan.albumOrientation.group = plan.bookOrientation.group = plan.planRatioGroup.AddComponent<ToggleGroup>();
        plan.sizeGroup = UIObject(window, "SizeGroup");
        plan.res_x = UIInput(plan.sizeGroup, "ResX");
        plan.res_x.onEndEdit.AddListener(plan.SubmitXRes);
        plan.res_y = UIInput(plan.sizeGroup, "ResY");
        plan.res_y.onEndEdit.AddListener(plan.SubmitYRes);
        plan.padding = UIInput(UIObject(plan.sizeGroup, "PaddingGroup"), "Padding");
        plan.constrain = UIToggle(plan.sizeGroup, "Constrain");
        plan.fitPlanSize = UIToggle(plan.sizeGroup, "FitPlanSize");
        plan.rescaleButton = UIButton(plan.sizeGroup, "Rescale", "Text", () => { }).GetComponent<Button>();
        plan.rotationGroup = UIObject(window, "RotationGroup");
        plan.cam_rot = UIInput(plan.rotationGroup, "Rotation");
        plan.topGroup = UIObject(window, "TopGroup");
        plan.restoreAreaParent = UIObject(window, "RestoreArea");
        UIButton(plan.restoreAreaParent, "RestoreLastParams", "Text", plan.RestoreLastParams);   // the last export's area and size
        plan.cameraGroup = UIObject(window, "CameraGroup");
        plan.togglesGroup = UIObject(window, "TogglesGroup");
        plan.previewToggle = UIToggle(plan.togglesGroup, "Preview");
        plan.enableCornersSymbols = UIToggle(plan.togglesGroup, "CornersSymbols");
        plan.enableFurn = UIToggle(plan.togglesGroup, "Furniture");
        plan.enableSanitary = UIToggle(plan.togglesGroup, "Sanitary");
        plan.enableLighting = UIToggle(plan.togglesGroup, "Lighting");
        plan.enableWallSizes = UIToggle(plan.togglesGroup, "WallSizes");
        plan.enableDimensionLines = UIToggle(plan.togglesGroup, "DimensionLines");
        plan.showWPContours = UIToggle(plan.togglesGroup, "WallsPlanContours");
        plan.showWPContours.onValueChanged.AddListener(plan.OnShowWPEdges);
        plan.simpleToggle = UIToggle(window, "SimpleToggle");
        plan.widgetToggle = UIToggle(window, "WidgetToggle");
        plan.schemesGroup = UIObject(window, "SchemesGroup");   // the rows side by side, 100 px from the left, 200 px from the top
        // The schemes get a canvas of their own. Its GraphicRaycaster is what lets the rows'
        // buttons take clicks, since each canvas needs its own raycaster.
        plan.schemesGroup.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        plan.schemesGroup.AddComponent<GraphicRaycaster>();
        plan.schemesGroup.AddComponent<HorizontalLayoutGroup>().padding = new RectOffset { left = 100, top = 200 };
        // Comes after schemesGroup exists, because the row template is made under it.
        plan.schemePrefab = Scheme(plan);
        UIButton(plan.schemesGroup, "AddScheme", "Text", plan.AddNewScheme);
        UIButton(plan.schemesGroup, "ResetSchemes", "Text", plan.ResetSets);
        plan.closeButton = UIButton(window, "CloseButton", "Text", () => plan.OnShowSimpleExport(false)).GetComponent<Button>();
        UIButton(window, "ExportButton", "Text", plan.StartExport);
        plan.planFrame = UIObject(window, "PlanFrame").AddComponent<RectFollower>();
        plan.wallsExpFrame = UIObject(window, "WallsPlanFrame").AddComponent<RectFollower>();
        // The size presets; the scene's values are not in the code: A4 and A3 at 150 dpi (1754 x 1240, 2480 x 1754) and a custom size.
        plan.planResolutions = new List<PlanSettingsGUI.planResolutionItem>
        {
            new PlanSettingsGUI.planResolutionItem { captionKey = "A4", resolution = new Vector2(1754, 1240), useResolution = true },
            new PlanSettingsGUI.planResolutionItem { captionKey = "A3", resolution = new Vector2(2480, 1754), useResolution = true },
            new PlanSettingsGUI.planResolutionItem { captionKey = "Custom", resolution = new Vector2(1000, 1000), useResolution = false },
        };

        // The SVG plan maker: StandClient's Awake sets UGlobalParameters.TypeOfRun to its type, so it keeps the scene's.
        var svg = new GameObject("StandClient");
        // Inactive before StandClient is added, so its Awake waits until src and type are set.
        svg.SetActive(false);
        var client = svg.AddComponent<StandClient>();
        client.src = svg.AddComponent<ScanRoomContainer>();
        // Copies the current TypeOfRun, so when Awake writes type back into it the value stays the
        // same.
        client.type = UGlobalParameters.TypeOfRun;
        svg.AddComponent<CustomPlanColors>().defPlanColors =   // the handler's default plan colours: the app's standard scheme
            new PlanColorSet { name = "Standard colors", id = 1, isDefault = true };
        roots.Add(svg);

        // The wall elevations' mode (closed): its panel, the map, the snaps toggle, the export button, its camera, and the
        // export window it opens in its third mode (the plan's).
        var walls = new GameObject("WallsPlanUI");
        walls.SetActive(false);
        var wallsUI = walls.AddComponent<WallsPlanUI>();
        wallsUI.uiParent = UIObject(walls, "WallsPlanPanel");
        wallsUI.uiParent.SetActive(false);
        wallsUI.rightUIParent = (RectTransform)UIObject(wallsUI.uiParent, "RightPanel").transform;
        wallsUI.mapObject = UIObject(wallsUI.uiParent, "Map");
        wallsUI.snaps = UIToggle(wallsUI.uiParent, "Snaps");
        var onMap = Template(wallsUI.mapObject, "WallOnMap");   // a wall's outline on the map (a template): its line, and the hovered one
        wallsUI.wallOnMapPrefab = onMap.AddComponent<UILines>();
        var checker = onMap.AddComponent<UILineHoverChecker>();
        checker.normalElemnt = wallsUI.wallOnMapPrefab;
        checker.activeElement = UIObject(onMap, "Active").AddComponent<UILines>();
        wallsUI.showExportMenuButton = UIButton(wallsUI.uiParent, "ExportButton", "Text", wallsUI.OnShowExportSetts).GetComponent<Button>();
        // The mode opens the same PlanSettingsGUI the plan export uses, not a second window.
        wallsUI.exportSettings = plan;
        wallsUI.mapCam = new GameObject("WallsPlanCamera").AddComponent<Camera>();
        // Passing false keeps the camera's local position and rotation as they are under its new
        // parent.
        wallsUI.mapCam.transform.SetParent(walls.transform, false);
        wallsUI.mapCam.gameObject.SetActive(false);
        roots.Add(walls);
    }

    // The room's button to the wall elevations' mode in the object settings window rooms show (PlanObjectGUI's
    // WallsPlanUIModule, made in SceneWalls.cs after the objects above), wired to the module's method as the scene wires it;
    // the mode's background plane and corner captions (templates), and the shapes editor's menu that the room's materials module asks in 3D.
    static void LoadSceneWallsPlanButton(List<GameObject> roots)
    {
        // Needs UGlobalParameters with planObjectGUI and its wallsPlanUIModule already set, so
        // this runs after SceneWalls.cs. If the root is missing, Find returns null and this
        // throws.
        var globals = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>();
        var module = globals.planObjectGUI.wallsPlanUIModule;
        UIButton(module.gameObject, "WallsPlanButton", "Text", module.OnShowWallsPlanMode);
        globals.wallsPlanBGPrefab = Template(globals.gameObject, "WallsPlanBackground");
        var corner = Template(globals.gameObject, "CornerUI");   // Resources "CornerUI" (WallsPlansManager.AddCornerUI): a corner's caption
        Serialized(corner.AddComponent<CornerUI>(), ("caption", UIObject(corner, "Caption").AddComponent<TextMeshProUGUI>()));
        // Registered under the name it is loaded by, so a load of "CornerUI" gets this template.
        Resources.Prefabs["CornerUI"] = corner;
        var shapes = roots.Find(r => r.GetComponent<ShapesUI>() != null).GetComponent<ShapesUI>();
        // ??= keeps a shapeMenu that is already set and makes one only when the field is null. A
        // root with ShapesUI must be in the list.
        shapes.shapeMenu ??= UIObject(shapes.shapesUI, "ShapeMenu").AddComponent<ShapeMenu>();
    }

    // A colour scheme's row (a template PlanSettingsGUI copies for each scheme): the scheme's toggle, its name field, the
    // room type's caption, the swatches and toggles SchemeColorController.CreateScheme sets, its colour settings, and its
    // copy and delete buttons, wired in each copy as the prefab wires them to the window's and the row's own methods.
    static GameObject Scheme(PlanSettingsGUI plan)
    {
        var row = Template(plan.schemesGroup, "Scheme");
        var scheme = row.AddComponent<SchemeColorController>();
        scheme.settingsGUI = plan;
        scheme.myToggle = UIToggle(row, "Choose");
        scheme.captionInput = UIInput(row, "Caption");
        scheme.floorTypeCaption = UIObject(row, "FloorType").AddComponent<TextMeshProUGUI>();
        Image Swatch(string name) => UIObject(row, name).AddComponent<Image>();
        scheme.wallImg = Swatch("Walls"); scheme.windowsImg = Swatch("Windows"); scheme.doorsImg = Swatch("Doors");
        scheme.floorImg = Swatch("Floor"); scheme.wcImg = Swatch("Bath"); scheme.balconyImg = Swatch("Balcony");
        scheme.furnImg = Swatch("Furniture"); scheme.sanitaryImg = Swatch("Sanitary"); scheme.floorImage = Swatch("FloorTypeColor");
        scheme.textImage = Swatch("Text"); scheme.planBGImage = Swatch("Background");
        scheme.colorSettings = UIObject(row, "ColorSettings");
        scheme.settingsCG = scheme.colorSettings.AddComponent<CanvasGroup>();
        scheme.disDoors = UIToggle(scheme.colorSettings, "DisableDoors");
        scheme.disWindows = UIToggle(scheme.colorSettings, "DisableWindows");
        scheme.disBG = UIToggle(scheme.colorSettings, "TransparentBackground");
        // The copy button has no field: each copy finds it by the name "Copy" in the listeners
        // below, so the two names must match.
        UIObject(row, "Copy").AddComponent<Button>();
        scheme.deleteButton = UIObject(row, "Delete").AddComponent<Button>();
        // its colour buttons, which CreateScheme fills (the images named *_button) and ChooseColor keys by name (a row of
        // 20 px buttons at the row's bottom); at its top the room type's colour, its caption (the room types' menu) and the
        // text colour's update. A row is 300 x 200: the first one's buttons at x 120-380, y 710, its top strip at y 850.
        ((RectTransform)row.transform).sizeDelta = new Vector2(300f, 200f);
        ((RectTransform)scheme.colorSettings.transform).anchoredPosition = new Vector2(0f, -70f);
        var names = new[] { "wall_color_button", "railing_color_button", "windows_button", "door_button", "floor_color_button", "bath_color_button",
            "balcony_color_button", "furn_color_button", "sanitary_color_button", "railing_contour_button", "lighting_color_button", "stairs_color_button", "text_button", "bg_button" };
        // 14 buttons, each 20 px wide, with centres from x -130 (wall_color_button) to 130
        // (bg_button) relative to colorSettings. They touch edge to edge over 280 of the row's 300
        // px.
        for (int i = 0; i < names.Length; i++)
            Place(UIObject(scheme.colorSettings, names[i]), -130f + 20f * i, 0f, 20f).AddComponent<Image>().gameObject.AddComponent<Button>();
        // The top strip sits at y 70: the floor type's swatch at x -130, its 100 px caption at
        // -60, and the text colour's update at 130.
        Place(scheme.floorImage.gameObject, -130f, 70f, 20f).AddComponent<Button>();
        Place(scheme.floorTypeCaption.gameObject, -60f, 70f, 100f).AddComponent<Button>();
        Place(UIObject(row, "UpdateTextColor"), 130f, 70f, 20f).AddComponent<Image>().gameObject.AddComponent<Button>();
        Place(scheme.myToggle.gameObject, 100f, 70f, 20f).AddComponent<Image>();   // the scheme's toggle beside it (the first row's at 350 850)
        scheme.roomTypesSelector = RoomTypes(plan.gameObject);
        // Wired per copy with sc taken from that copy, so each row's controls act on its own
        // controller, not on the template's.
        RowListeners(row, copy =>
        {
            var sc = copy.GetComponent<SchemeColorController>();
            sc.myToggle.onValueChanged.AddListener(sc.OnChooseScheme);
            sc.captionInput.onEndEdit.AddListener(sc.OnCaptionSubmit);
            sc.disDoors.onValueChanged.AddListener(on => sc.disableDoors = on);
            sc.disWindows.onValueChanged.AddListener(on => sc.disableWindows = on);
            sc.disBG.onValueChanged.AddListener(sc.OnBGEnable);
            copy.transform.Find("Copy").GetComponent<Button>().onClick.AddListener(() => plan.CopyScheme(sc));
            sc.deleteButton.onClick.AddListener(() => plan.DeleteScheme(sc));
            // Includes inactive images. Every Image under colorSettings needs a Button, or
            // GetComponent returns null and AddListener throws. Each iteration captures its own
            // image, so each button passes its own Image.
            foreach (var image in sc.colorSettings.GetComponentsInChildren<Image>(true))
                image.GetComponent<Button>().onClick.AddListener(() => sc.ChooseColor(image));
            sc.floorImage.GetComponent<Button>().onClick.AddListener(() => sc.OnChooseCurrentFloorColor(sc.floorImage));
            sc.floorTypeCaption.GetComponent<Button>().onClick.AddListener(() => sc.ShowFloorsTypes(sc.floorTypeCaption.rectTransform));
            copy.transform.Find("UpdateTextColor").GetComponent<Button>().onClick.AddListener(sc.OnUpdateTextColor);
        });
        return row;
    }

    static GameObject Place(GameObject go, float x, float y, float width)
    {
        var rect = (RectTransform)go.transform;
        rect.sizeDelta = new Vector2(width, 20f);
        rect.anchoredPosition = new Vector2(x, y);
        return go;
    }

    // The room types' menu a scheme's caption opens (RoomTypeSelector, closed, in a canvas over the rows): a 100 px button
    // a type in a row from where the caption is, each naming its type (SetText_GES) and choosing it (SetType).
    static RoomTypeSelector RoomTypes(GameObject window)
    {
        var canvas = UIObject(window, "RoomTypesCanvas");
        var over = canvas.AddComponent<Canvas>();
        over.renderMode = RenderMode.ScreenSpaceOverlay;
        over.sortingOrder = 1;
        canvas.AddComponent<GraphicRaycaster>();
        var menu = UIObject(canvas, "RoomTypes");
        // Closed until a caption opens it. The pivot at the left middle makes it grow rightward
        // from where it is put, and two 100 px types fill its 200 px width.
        menu.SetActive(false);
        ((RectTransform)menu.transform).pivot = new Vector2(0f, 0.5f);
        ((RectTransform)menu.transform).sizeDelta = new Vector2(200f, 20f);
        menu.AddComponent<HorizontalLayoutGroup>();
        var selector = menu.AddComponent<RoomTypeSelector>();
        selector.buttonPrefab = Template(menu, "Type");
        ((RectTransform)selector.buttonPrefab.transform).sizeDelta = new Vector2(100f, 20f);
        selector.buttonPrefab.AddComponent<Image>();
        selector.buttonPrefab.AddComponent<Button>();
        selector.buttonPrefab.AddComponent<GUIElementSetter>();
        // The label takes no raycasts, so a click on it reaches the type's Button.
        UIText(selector.buttonPrefab, "Text").GetComponent<Text>().raycastTarget = false;
        // Each copy passes itself to SetType.
        RowListeners(selector.buttonPrefab, b => b.GetComponent<Button>().onClick.AddListener(() => selector.SetType(b)));
        return selector;
    }

    static Toggle UIToggle(GameObject parent, string name) => UIObject(parent, name).AddComponent<Toggle>();
}
