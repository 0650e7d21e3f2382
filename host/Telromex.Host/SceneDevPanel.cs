// The start scene (see Scene.cs), the hidden developer panel's controls (UGlobalParameters.hcp, made closed in
// SceneManagers.cs): the toggles, fields and texts that its OnEnable, Show and buttons read, as a plain uGUI panel, and
// its buttons wired to the panel's own methods as the scene wires them (press NAME clicks them); the tools its buttons
// open (the autodesigner, the apartment selector, the communications' edit mode, the colour schemes, the materials', custom
// favourites' and custom sets' lists) as plain windows (the materials' list and the custom sets' with their controls placed); its render switches, sliders and fields, its scene tools, its
// furniture and history lists (an item's button hands the item to the panel); the scene's paint sets as its paint list;
// VR: URGui's VR button (locked unless the tariff has editor.VR), VRManager and its rig (a plain object with a camera:
// the headset is a device, not rebuilt).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    static void LoadSceneDevPanel(List<GameObject> roots)
    {
        var hcp = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>().hcp;
        var go = hcp.gameObject;
        hcp.myParent = (RectTransform)go.transform;
        hcp.cg = go.AddComponent<CanvasGroup>();
        hcp.fpsCounter = UIText(go, "FPS").GetComponent<Text>();
        hcp.tRenderToVray3 = DevToggle(go, "Render to VRay 3");
        hcp.tRenderToLuxcore = DevToggle(go, "Render to LuxCore");
        hcp.tgUseExpocorrection = DevToggle(go, "Use expocorrection");
        hcp.tgHideCutedMeshLightWhole = DevToggle(go, "Hide cut mesh light whole");
        hcp.renderConfigsList = UIObject(go, "RenderConfigs").AddComponent<Dropdown>();
        hcp.materialVersionsList = UIObject(go, "MaterialVersions").AddComponent<Dropdown>();
        hcp.ifLightsResult = UIInput(go, "LightsResult");
        hcp.i_projectURL = UIInput(go, "ProjectURL");
        UIButton(go, "SaveSceneObj", "Text", hcp.OnSaveIANUSObj);
        UIButton(go, "ExportToOBJ", "Text", hcp.ExportToOBJ);
        UIButton(go, "ExportToU3D", "Text", hcp.ExportToU3D);
        UIButton(go, "ResaveProjectXML", "Text", hcp.ResaveProjecttoXML);
        UIButton(go, "ExportLights", "Text", hcp.ExportLights);
        UIButton(go, "ExportObjects", "Text", hcp.ExportObjects);
        UIButton(go, "ExportLight", "Text", hcp.OnExportLight);
        UIButton(go, "ImportLight", "Text", hcp.OnImportLight);
        hcp.i_projectURL.onSubmit.AddListener(hcp.StartLoadNewProject);
        UIInput(go, "MovePlan").onSubmit.AddListener(hcp.MovePlan);   // "x,y,z"
        UIButton(go, "RotatePlanCV", "Text", hcp.RotatePlanCV);
        UIButton(go, "RotatePlanCCV", "Text", hcp.RotatePlanCCV);
        UIButton(go, "FlipPlanByX", "Text", hcp.FlipPlanByX);
        UIButton(go, "FlipPlanByY", "Text", hcp.FlipPlanByY);
        UIButton(go, "FlipPlanBySelectedWall", "Text", hcp.FlipPlanBySelectedWall);
        UIButton(go, "DropBrokenFurniture", "Text", hcp.DropBrokenFurniture);
        hcp.objectInfoOut = UIText(go, "ObjectInfo").GetComponent<Text>();
        UIButton(go, "CalculateSelectedInfo", "Text", hcp.OnCalculateSelectedInfo);
        UIButton(go, "Test", "Text", hcp.OnTestPress);
        UIButton(go, "Autodesigner", "Text", hcp.OnAutodesignerPress);
        UIButton(go, "AppSelector", "Text", hcp.ShowAppSelector);
        UIButton(go, "ComunicationEditMode", "Text", hcp.OnEnableComunicationEditMode);
        UIButton(go, "FlatColorSets", "Text", hcp.ShowFlatColorSets);
        hcp.furnitureList = UIObject(go, "FurnitureList");
        hcp.furnitureList.SetActive(false);
        hcp.furnitureList.AddComponent<CanvasGroup>().ignoreParentGroups = true;   // its own group: the panel's is off while the list is open
        hcp.selectFurnButton = DevListItem(hcp.furnitureList, "SelectFurn", nameof(HiddenControlPanel.OnSelectFurn)).GetComponent<Button>();
        hcp.selectFurnButton.gameObject.AddComponent<GUIElementSetter>();
        UIText(hcp.selectFurnButton.gameObject, "Text");
        UIButton(go, "ShowFurnList", "Text", hcp.ShowFurnList);
        UIButton(hcp.furnitureList, "CloseFurnList", "Text", hcp.CloseFurnList);

        // the render switches, as the render tasks send them (Photograph.CreateRenderTaskCamString), the ambient occlusion,
        // the custom resolution (its fields shown while it is on), the render configs, the panorama and the camera's angle
        hcp.tRenderToLuxcore.onValueChanged.AddListener(hcp.OnRenderToLuxcore);
        hcp.tgUseExpocorrection.onValueChanged.AddListener(hcp.OnExpoCorrection);
        hcp.tgHideCutedMeshLightWhole.onValueChanged.AddListener(hcp.OnHideCutedMeshLightWhole);
        hcp.t_renderToPNG = DevToggle(go, "RenderToPNG", hcp.OnRenderToPNGChange);
        DevToggle(go, "CoronaRender", hcp.OnUseCoronaRender);
        DevToggle(go, "SphericalCam", hcp.OnSphericalCam);
        DevToggle(go, "AddLightsToDark", hcp.OnAddLightsToDark, HiddenControlPanel.addLightToDarkRooms);
        DevToggle(go, "DisableLights", hcp.OnDisableLight);
        DevToggle(go, "DisableSun", hcp.OnDisableSun);
        DevToggle(go, "DisableCeils", hcp.OnDisableCeils);
        DevToggle(go, "DisableAO", hcp.OnDisableAO);
        hcp.aoAmountSlider = DevSlider(go, "AOAmount", HiddenControlPanel.aoAmount, hcp.UpdateAOAmountSlider, out hcp.AOamountText);
        hcp.aoRadiusSlider = DevSlider(go, "AORadius", HiddenControlPanel.aoRadius, hcp.UpdateAORadiusSlider, out hcp.AORadiusText);
        UIButton(go, "ResetAO", "Text", hcp.ResetAOSettings);
        DevToggle(go, "UseCustomRes", hcp.OnUseCustomRes);
        hcp.customResGroup = UIObject(go, "CustomRes");
        hcp.customResGroup.SetActive(false);
        hcp.customResGroup.AddComponent<GUIElementSetter>();
        UIInput(hcp.customResGroup, "x_input").onEndEdit.AddListener(hcp.OnCustomResX);
        UIInput(hcp.customResGroup, "y_input").onEndEdit.AddListener(hcp.OnCustomResY);
        UIButton(go, "RenderConfigs", "Text", hcp.ShowRenderConfigs);
        UIButton(go, "PrepareToPanaram", "Text", hcp.PrepareToPanaram);
        UIButton(go, "CreatePanaram", "Text", hcp.CreatePanaram);
        UIInput(go, "YAngle").onEndEdit.AddListener(hcp.SetYAngle);
        UIButton(go, "SetupYAngle", "Text", hcp.SetupYAngle);
        UIButton(go, "ResetYAngle", "Text", hcp.ResetYAngle);
        UIButton(go, "LenchegPreset", "Text", hcp.LenchegPreset);
        DevToggle(go, "DontShiftByCutWalls", hcp.OnChangeDontShiftByCutWalls, HiddenControlPanel.dontShiftByCutingWalls);

        // the scene's tools
        UIButton(go, "FlatToCenter", "Text", hcp.OnFlatToCenter);
        UIButton(go, "CutSceneNow", "Text", hcp.OnCutSceneNow);
        UIButton(go, "CheckAwayObjects", "Text", hcp.CheckAwayObjects);
        var rotate = UIObject(go, "Rotate selected group");   // the group OnEnable copies for "Rotate plan": its field and button
        var angle = UIInput(rotate, "Angle");
        UIButton(rotate, "Rotate", "Text", () => hcp.OnRotateSelectedObjects(angle));
        hcp.ifTestLots = UIInput(go, "TestLots");
        UIButton(go, "LoadAllFurnByOne", "Text", hcp.OnTryLoadAllFurnByOne);
        hcp.allFurnLoadProgress = UIObject(go, "AllFurnProgress").AddComponent<Slider>();
        hcp.allFurnProgressText = UIText(go, "AllFurnProgressText").GetComponent<Text>();
        UIButton(go, "DestroyAll3DTextures", "Text", hcp.OnDEstroyAll3dTextures);
        UIButton(go, "DestroyAll2DTextures", "Text", hcp.OnDestroyAll2DTextures);
        UIButton(go, "ApplyUgolColorSet", "Text", hcp.ApplyUgolColorSet);   // the default plan colours (CustomPlanColors, ScenePlanExport.cs)
        hcp.sun = roots.Find(r => r.name == "Sun").GetComponentInChildren<Light>(true);   // the scene's sun (SceneLights.cs)
        hcp.lightColor = Color.white;
        UIButton(go, "ImageEffects", "Text", hcp.ActivateImageEffects);
        UIButton(go, "ThreeDisplayView", "Text", hcp.ActivateThreeDisplayView);
        UIButton(go, "BrowserDevTools", "Text", hcp.OnShowDevTools);

        // the switches: PRO time, master in master project, the test server, the old font
        DevToggle(go, "PRO", hcp.OnChangePRO);
        hcp.tMasterInMasterProject = DevToggle(go, "MasterInMasterProject", hcp.OnChangeMasterState);
        hcp.tUseTestServer = DevToggle(go, "UseTestServer", hcp.OnUseTestServer);
        hcp.tUseOldFont = DevToggle(go, "UseOldFont", hcp.OnUseOldFont);

        // the catalogue API's sign-in and lot form, the test of the catalogue's web bundles ("from-to-step")
        hcp.ifClientKey = UIInput(go, "ClientKey");
        hcp.ifSecretKey = UIInput(go, "SecretKey");
        UIButton(go, "APICatalogAuth", "Text", hcp.OnAPICatalogAuth);
        UIButton(go, "APICatalogGetLotForm", "Text", hcp.OnAPICatalogGetLotForm);
        UIInput(go, "TestLoadBandle").onEndEdit.AddListener(hcp.OnTestLoadBandleSubmit);

        // the history list (URList, under the panel: SceneManagers.cs): an entry a step, its click goes back or forth to it
        hcp.urListObject.SetActive(false);
        hcp.urLabel = DevListItem(hcp.urListObject, "URLabel", nameof(HiddenControlPanel.OnSetToURState));
        hcp.urLabel.AddComponent<GUIElementSetter>().shouldCollectElements = true;
        UIText(hcp.urLabel, "Caption");
        UIText(hcp.urLabel, "Time");
        UIObject(hcp.urLabel, "active").SetActive(false);
        UIButton(hcp.urListObject, "HideURList", "Text", hcp.HideURList);
        UIButton(go, "ShowURList", "Text", hcp.ShowURList);

        var tools = new GameObject("DevTools", typeof(RectTransform));   // the windows the panel's tools open, closed
        roots.Add(tools);
        var selector = UIObject(tools, "ApartmentSelector");
        selector.SetActive(false);
        hcp.apSelector = selector.AddComponent<ApartmentSelector>();
        hcp.apSelector.colImage = UIObject(selector, "Color").AddComponent<Image>();
        hcp.apSelector.selectButton = UIButton(selector, "StartSelect", "Text", hcp.apSelector.StartSelect);
        hcp.apSelector.endText = UIText(selector, "EndText");
        hcp.apSelector.roomName = UIText(selector, "RoomName");
        hcp.apSelector.roomName.AddComponent<GUIElementSetter>();
        hcp.apSelector.roomName.SetActive(false);
        UIButton(selector, "ApplyColorToRooms", "Text", hcp.apSelector.ApplyColorToRooms);
        UIButton(selector, "CloseAppSelector", "Text", hcp.CloseAppSelector);

        hcp.comunicationControl = UIObject(tools, "CommunicationControl");
        hcp.comunicationControl.SetActive(false);
        var communications = hcp.comunicationControl.AddComponent<CommunicationEditManager>();
        communications.btnAddLine = UIButton(hcp.comunicationControl, "AddLine", "Text", communications.StartAddLine).GetComponent<Button>();
        communications.lineUISource = UIText(hcp.comunicationControl, "Line");
        communications.lineUISource.SetActive(false);
        communications.mtGofra = new Material(Shader.Find("Standard"));

        hcp.flatColorsManager = UIObject(tools, "FlatColorSets").AddComponent<FlatColorSetsManager>();
        hcp.flatColorsManager.gameObject.SetActive(false);
        UIButton(hcp.flatColorsManager.gameObject, "CloseFlatColorManager", "Text", hcp.CloseFlatColorManager);

        // the lists the panel opens: the scene's colourable materials (a row each, the materials' row template), the custom
        // favourites and sets, the scene's paint sets (the web walk's list, SceneRenders.cs: it closes the panel's way too)
        var globals = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>();
        var lister = DevWindow(tools, "HiddenMatLister");
        globals.hiddenMatLister = lister.AddComponent<HiddenMatLister>();
        globals.hiddenMatLister.cg = lister.AddComponent<CanvasGroup>();
        var matLister = globals.hiddenMatLister;   // its rows in a column at the upper right (x 1310-1810 from y 940 down, 40 px each)
        var row = Object.Instantiate(globals.planObjectGUI.materialsUIModule.matContGUIPrefab, DevColumn(lister, "Rows", 500f, 40f, 1560f, 740f).transform);
        row.name = "MatCont";
        matLister.matContGUI = row.GetComponent<MatContGUI>();
        Object.DestroyImmediate(matLister.matContGUI.lightSourceUIModule.gameObject);   // a row of the scene's materials,
        matLister.matContGUI.lightSourceUIModule = null;   // not of an object's: no light module (it reads the object's)
        // a row takes clicks on its colour (x 1345-1375) and its clear button (x 1720-1800), handed to the list's own methods
        foreach (var graphic in row.GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
        var rowColor = matLister.matContGUI.colorImage;
        Object.DestroyImmediate(rowColor.GetComponent<SceneCall>());
        DevPlaced(rowColor.gameObject, 30f, 30f, -200f, 0f).raycastTarget = true;
        DevPlaced(UIButton(row, "ClearMat", "Text", () => { }), 80f, 30f, 200f, 0f);
        RowListeners(row, copy =>
        {
            var cont = copy.GetComponent<MatContGUI>();
            cont.colorImage.gameObject.AddComponent<Button>().onClick.AddListener(() => matLister.OnChooseColor(cont));
            copy.transform.Find("ClearMat").GetComponent<Button>().onClick.AddListener(() => matLister.ClearMat(cont));
        });
        DevPlaced(UIButton(lister, "ClearAllMats", "Text", matLister.OnCearAll), 120f, 30f, 600f, -140f);   // x 1500-1620, y 385-415
        DevPlaced(UIButton(lister, "CloseMatList", "Text", () => lister.SetActive(false)), 120f, 30f, 750f, -140f);
        UIButton(go, "ShowMatList", "Text", hcp.ShowMatList);
        var favs = UIObject(tools, "CustomFavs");
        favs.SetActive(false);
        hcp.customFavManager = favs.AddComponent<CustomFavManager>();
        hcp.customFavManager.element = Template(favs, "CustomFav");
        hcp.customFavManager.element.AddComponent<GUIElementSetter>().shouldCollectElements = true;
        UIText(hcp.customFavManager.element, "Caption");
        UIObject(hcp.customFavManager.element, "Preview").AddComponent<Image>();
        UIInput(hcp.customFavManager.element, "InputField");
        var favManager = hcp.customFavManager;   // a favourite's name typed renames it; the save button keeps the sets
        RowListeners(favManager.element, row =>
        {
            var field = row.transform.Find("InputField").GetComponent<InputField>();
            field.onEndEdit.AddListener(_ => favManager.RenameCustomFav(field));
        });
        UIButton(favs, "SaveFavs", "Text", favManager.SaveFavs);
        UIButton(favs, "CloseCustomFavs", "Text", hcp.CloseCustomFavs);
        UIButton(go, "ShowCustomFavs", "Text", hcp.ShowCustomFavs);
        var sets = DevWindow(tools, "CustomSets");
        var setsManager = hcp.customSetsManager = sets.AddComponent<CustomSetsManager>();
        setsManager.setPrefab = Template(DevColumn(sets, "Sets", 400f, 40f, 1560f, 740f), "CustomSet");   // a row a set (x 1360-1760 from
        var setCaption = UIText(setsManager.setPrefab, "Caption");   // y 940 down): its caption (its set's name), its button
        setCaption.GetComponent<Text>().raycastTarget = false;   // that places it (x 1580-1660) and its remove button (x 1670-1750)
        setCaption.AddComponent<GUIElementSetter>();
        DevPlaced(UIButton(setsManager.setPrefab, "CreateSet", "Text", () => { }), 80f, 30f, 60f, 0f);
        DevPlaced(UIButton(setsManager.setPrefab, "RemoveSet", "Text", () => { }), 80f, 30f, 150f, 0f);
        RowListeners(setsManager.setPrefab, copy =>
        {
            copy.transform.Find("CreateSet").GetComponent<Button>().onClick.AddListener(() => setsManager.CreateCustomSet(copy));
            copy.transform.Find("RemoveSet").GetComponent<Button>().onClick.AddListener(() => setsManager.RemoveCustomSet(copy));
        });
        DevPlaced(UIButton(sets, "AddSetButton", "Text", setsManager.TryAddSet), 120f, 30f, 500f, -140f);   // x 1400-1520, y 385-415
        DevPlaced(UIButton(sets, "CloseCustomSets", "Text", hcp.CloseCustomSets), 120f, 30f, 650f, -140f);   // x 1550-1670
        setsManager.adder = Template(sets, "AddSet");   // the new set's name (x 1400-1600, y 315-345; Return adds it) and cancel
        var setName = UIInput(setsManager.adder, "SetName");   // (x 1610-1690)
        DevPlaced(setName.gameObject, 200f, 30f, 540f, -210f);
        setName.onSubmit.AddListener(_ => setsManager.StartAdding(setName));
        DevPlaced(UIButton(setsManager.adder, "CancelSet", "Text", setsManager.StopAddingSet), 80f, 30f, 690f, -210f);
        UIButton(go, "ShowCustomSets", "Text", hcp.ShowCustomSets);
        hcp.paintsList = roots.Find(r => r.name == "LightsCanvas").transform.Find("PaintsList").gameObject;
        UIButton(hcp.paintsList, "ClosePaintsList", "Text", hcp.ClosePaintsList);
        UIButton(go, "ShowPaintsList", "Text", hcp.ShowPaintsList);

        var autodesign = UIObject(tools, "AutodesignManager").AddComponent<AutodesignManager>();
        autodesign.goUI = UIObject(autodesign.gameObject, "AutodesignWindow");
        autodesign.goUI.SetActive(false);
        autodesign.goProject = DevCard(autodesign.goUI, "ProjectCard");
        autodesign.goFlatInfo = UIObject(autodesign.goUI, "FlatInfo");
        autodesign.goFlatInfo.SetActive(false);
        autodesign.goRoom = DevCard(autodesign.goFlatInfo, "RoomCard");
        autodesign.goFlatSep = DevCard(autodesign.goFlatInfo, "FloorCaption");
        autodesign.ifDesignProjectUrl = UIInput(autodesign.goUI, "DesignProjectUrl");
        UIButton(autodesign.goUI, "ApplyDesignFromUrl", "Text", autodesign.ApplyDesignFromUrl);

        var vr = UIObject(tools, "VRManager").AddComponent<VRManager>();
        vr.vrRigid = new GameObject("VRRig");
        vr.vrRigid.transform.SetParent(tools.transform, false);
        vr.vrRigid.SetActive(false);
        var rig = vr.vrRigid.AddComponent<VRRigController>();
        rig.goCamera = new GameObject("VRCamera");
        rig.goCamera.transform.SetParent(vr.vrRigid.transform, false);
        rig.goCamera.transform.localPosition = new Vector3(0.2f, 1.6f, 0.1f);
        rig.goCamera.AddComponent<Camera>();
        var urGui = roots.Find(r => r.name == "URGui").GetComponent<URGui>();
        var vrButton = UIButton(urGui.gameObject, "VRButton", "Text", urGui.OnVRClick);
        var vrLock = vrButton.AddComponent<LockedElementController>();   // the tariff's option locks it, as the scene's locked buttons
        vrLock.alias = "editor.VR";
        vrLock.graphicToLock = vrButton.GetComponent<Button>();
        vrLock.myGraphic = UIObject(vrButton, "Locked");
    }

    // a tool's window (closed) whose controls take clicks at their places: its own canvas over the screen (a control's
    // position counts from the screen's centre), over the editor's interface as the panel's windows are
    static GameObject DevWindow(GameObject parent, string name)
    {
        var window = UIObject(parent, name);
        window.SetActive(false);
        window.AddComponent<Canvas>().sortingOrder = 10;
        window.AddComponent<GraphicRaycaster>();
        return window;
    }

    // a column of rows (w × h each, the first at the top) whose centre is at (x, y) on the screen, 400 px high
    static GameObject DevColumn(GameObject window, string name, float w, float h, float x, float y)
    {
        var column = UIObject(window, name);
        Place(column, Half, Half, new Vector2(w, 400f), new Vector2(x - 960f, y - 540f));
        var grid = column.AddComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(w, h);
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = 1;
        return column;
    }

    // a control's place (w × h at (x, y) from its parent's centre) and the image that takes its clicks (its texts don't)
    static Image DevPlaced(GameObject control, float w, float h, float x, float y)
    {
        Place(control, Half, Half, new Vector2(w, h), new Vector2(x, y));
        foreach (var text in control.GetComponentsInChildren<Text>(true)) text.raycastTarget = false;
        var image = control.GetComponent<Image>();
        return image != null ? image : control.AddComponent<Image>();
    }

    // a card template (closed) with its button and the "Name" text its GUIElementSetter fills
    static GameObject DevCard(GameObject parent, string name)
    {
        var card = UIObject(parent, name);
        card.SetActive(false);
        card.AddComponent<GUIElementSetter>().shouldCollectElements = true;
        UIButton(card, "Button", "Name", () => { });
        return card;
    }

    static Toggle DevToggle(GameObject parent, string name, UnityEngine.Events.UnityAction<bool> onChange = null, bool on = false)
    {
        var toggle = UIObject(parent, name).AddComponent<Toggle>();
        UIText(toggle.gameObject, "Label").GetComponent<Text>().text = name;
        toggle.isOn = on;
        if (onChange != null) toggle.onValueChanged.AddListener(onChange);
        return toggle;
    }

    // a slider from 0 to 1 at its value, with the text its handler writes the value into
    static Slider DevSlider(GameObject parent, string name, float value, UnityEngine.Events.UnityAction<float> onChange, out Text text)
    {
        var slider = UIObject(parent, name).AddComponent<Slider>();
        slider.value = value;
        slider.onValueChanged.AddListener(onChange);
        text = UIText(slider.gameObject, "Value").GetComponent<Text>();
        text.text = value.ToString("f2");
        return slider;
    }

    // a list item's template (closed) whose button hands the item to the panel's method
    static GameObject DevListItem(GameObject parent, string name, string method)
    {
        var item = Template(parent, name);
        item.AddComponent<Button>();
        item.AddComponent<DevPanelItem>().method = method;
        return item;
    }
}

// A list item of the developer panel: a click hands the item to the panel's method of that name (OnSelectFurn,
// OnSetToURState), as the list template's listener does in each copy (the stand-in's Instantiate copies no listeners, so
// each copy wires its own when it wakes).
sealed class DevPanelItem : MonoBehaviour
{
    public string method;

    void Awake() => GetComponent<Button>().onClick.AddListener(() => UGlobalParameters.handler.hcp.SendMessage(method, gameObject));
}
