/*
 * Drives the walls-plan mode for one room. ShowUI stores the room, hides its environments and
 * other UI, and subscribes to store and top-panel events. It then starts a coroutine that waits
 * for WallsPlansManager to prepare the room before building a clickable minimap of the wall parts.
 * ExitFromMode undoes those steps, restores the saved edge-detection flag and removes the same
 * handlers. Export options live in the room's option store and fall back to defaults while no room
 * is set. ExportIE captures a copy of the current camera to an image and sends it, with size,
 * orientation and camera data, through a pay-for-product request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Static members reach the scene instance through handler, which Awake assigns; the option
/// properties below read it on every access.
/// </summary>
public class WallsPlanUI : MonoBehaviour {
    public static WallsPlanUI handler;

    public GameObject uiParent;
    public GameObject mapObject;
    public RectTransform rightUIParent;
    
    /// <summary>
    /// True from ShowUI until ExitFromMode.
    /// </summary>
    public static bool isActive;

    public Toggle snaps;

    /// <summary>
    /// Reports false when the root lines object does not exist yet, and a set in that case is
    /// ignored.
    /// </summary>
    public static bool WallsPlansRootLinesObjectEnable {
        get {
            return WallsPlansManager.RootLinesObject != null && WallsPlansManager.RootLinesObject.activeSelf;
        }
        set {
            if(WallsPlansManager.RootLinesObject != null) {
                WallsPlansManager.RootLinesObject.SetActive(value);
            }
        }
    }
    /// <summary>
    /// The setter updates post-processing edge detection even with no handler, but the flag itself
    /// lives on the instance, so the getter still returns false in that case.
    /// </summary>
    public static bool WallsPlansEdgesEnable {
        get {
            return handler != null && handler.wallsPlansEdgesEnable;
        }
        set {
            PostProcessingManager.EdgeDetectEnable = value;
            if(handler != null) {
                handler.wallsPlansEdgesEnable = value;
            }
        }
    }

    public PlanSettingsGUI exportSettings;
    public Button showExportMenuButton;
    
    private bool wallsPlansEdgesEnable;

    /// <summary>
    /// The export size is kept as a string under a room option key, with "1280" when no room is
    /// set. ExportIE parses it to an int with 1000 as the fallback.
    /// </summary>
    public static string exportWidth {
        get {
            if(handler.myRoom == null) {
                return "1280";
            } else {
                return handler.myRoom.GetOption("s_ePlanWidth", "1280");
            }
        }
        set {
            if(handler.myRoom != null) {
                handler.myRoom.SetOption("s_ePlanWidth", value);
            }
        }
    }

    public static string exportHeight {
        get {
            if(handler.myRoom == null) {
                return "1280";
            } else {
                return handler.myRoom.GetOption("s_ePlanHeight", "1280");
            }
        }
        set {
            if(handler.myRoom != null) {
                handler.myRoom.SetOption("s_ePlanHeight", value);
            }
        }
    }

    /// <summary>
    /// ExportIE treats 1 as PNG and any other value as JPEG.
    /// </summary>
    public static int exportType {
        get {
            if(handler.myRoom == null) {
                return 0;
            } else {
                return handler.myRoom.GetOption("i_exportType", 0);
            }
        }
        set {
            if(handler.myRoom != null) {
                handler.myRoom.SetOption("i_exportType", value);
            }
        }
    }

    /// <summary>
    /// Besides saving the option, the setter toggles furniture visibility in the plan at once, even
    /// when no room is set.
    /// </summary>
    public static bool exportFurn {
        get {
            if(handler.myRoom == null) {
                return false;
            } else {
                return handler.myRoom.GetOption("b_exportFurn", false);
            }
        }
        set {
            if(handler.myRoom != null) {
                handler.myRoom.SetOption("b_exportFurn", value);
            }
            WallsPlansManager.OnShowFurniture(value);
        }
    }

    /// <summary>
    /// Like exportFurn, setting it also shows or hides the corner symbols at once, whether or not a
    /// room is set.
    /// </summary>
    public static bool ExportCornersSymbols {
        get {
            if(handler.myRoom == null) {
                return false;
            } else {
                return handler.myRoom.GetOption("b_exportCorners", false);
            }
        }
        set {
            if(handler.myRoom != null) {
                handler.myRoom.SetOption("b_exportCorners", value);
            }
            WallsPlansManager.OnShowAllCornersUI(value);
        }
    }

    public static bool exportWSizes {
        get {
            if(handler.myRoom == null) {
                return false;
            } else {
                return handler.myRoom.GetOption("b_exportWSizes", false);
            }
        }
        set {
            if(handler.myRoom != null) {
                handler.myRoom.SetOption("b_exportWSizes", value);
            }
        }
    }

    /// <summary>
    /// Set by ShowUI; every export option property keys off this room.
    /// </summary>
    private Room myRoom;

    public Camera mapCam;

    public UILines wallOnMapPrefab;

    /// <summary>
    /// Each minimap outline's hover checker, mapped to the scene object of its wall part. ClearMap
    /// destroys the keys and replaces the dictionary.
    /// </summary>
    private Dictionary<UILineHoverChecker, POPObject> mapButtons;

    /// <summary>
    /// Invoked with true at the end of ShowUI and with false in ExitFromMode.
    /// </summary>
    public static Action<bool> OnShowWallsPlansUI = null;

    private void Awake() {
        handler = this;
    }

    public void ShowUI(Room _r) {
        myRoom = _r;
        AnalyticsManager.CustomPage("projects/" + myRoom.myFlat.MyProject.ProjectId + "/razvertka/", $"Развертка стен для «{myRoom.myFlat.MyProject.ProjectName}» - Мои проекты (standalone)");
        uiParent.SetActive(true);
        // The environments hidden here come back through RevertActiveValueEnvironments in
        // ExitFromMode.
        CommonHelper.RunCoroutine(myRoom.myFlat.SetActiveEnvironments(false));
        UGlobalParameters.handler.hcp.HideURList();
        URGui.ShowNaviArrows(false);
        isActive = true;
        // The map depends on the prepared wall controls, so it is built only after
        // WallsPlansManager.PrepareForRoom finishes, in a later frame.
        StartCoroutine(PrepareForRoom(_r));

        snaps.SetValue(EditSettings.MoveSnaps);

        StoreManager.OnUpdateStore += OnUpdateStore;
        // The direct call sets the export button state now instead of waiting for the next store
        // update.
        OnUpdateStore();

        OnShowWallsPlansUI?.Invoke(true);
        UITMain.ActivateIsolateMode(false, false, false);
        
        // ExitFromMode removes these handlers, so ShowUI and ExitFromMode must be paired for each
        // handler to stay attached only once.
        UITTopPanel.OnCloseWallsPlansButton += ExitFromMode;
        UITTopPanel.OnShowWPExportButton += OnShowExportSetts;
    }
    
    /// <summary>
    /// Edge-detection state from before the mode, captured in PrepareForRoom and put back in
    /// ExitFromMode.
    /// </summary>
    private bool previousShowObjectEdges;
    
    IEnumerator PrepareForRoom(Room room) {
        yield return WallsPlansManager.PrepareForRoom(room);
        
        CreateMap();
        // The current value is saved before the mode's own edge setting replaces it, so exit can
        // restore it.
        previousShowObjectEdges = PostProcessingManager.EdgeDetectEnable;
        PostProcessingManager.EdgeDetectEnable = WallsPlansEdgesEnable;
    }

    public void ExitFromMode() {
        PostProcessingManager.EdgeDetectEnable = previousShowObjectEdges;
        
        isActive = false;
        HoverManager.Hovered = null;

        // Closing the export panel first makes furniture, corner symbols and the background plane
        // visible again before the mode stops.
        if(PlanSettingsGUI.Opened) {
            CloseExportSettings();
        }
        WallsPlansManager.StopMode();
        URGui.ShowNaviArrows(UserSettings.ShowNaviArrows);
        GLobalUI.handler.CheckStandalone();
        uiParent.SetActive(false);

        StoreManager.OnUpdateStore -= OnUpdateStore;

        MultiselectManager.Selected = null;
        mapCam.gameObject.SetActive(false);
        
        // ClearMap also detaches OnChangeSelection from the selection event.
        ClearMap();
        CommonHelper.RunCoroutine(myRoom.myFlat.RevertActiveValueEnvironments());
        AnalyticsManager.CustomPage($"projects/{myRoom.myFlat.MyProject.ProjectId}/", $"«{myRoom.myFlat.MyProject.ProjectName}» - Мои проекты (standalone)");
        OnShowWallsPlansUI?.Invoke(false);
        UITMain.DeactivateIsolateMode(false, false);

        UITTopPanel.OnCloseWallsPlansButton -= ExitFromMode;
        UITTopPanel.OnShowWPExportButton -= OnShowExportSetts;
    }

    /// <summary>
    /// Export is usable only while the store provides wall-plan goods. If the goods disappear while
    /// the export panel is open, the panel is closed.
    /// </summary>
    private void OnUpdateStore(Hashtable _data = null) {
        showExportMenuButton.interactable = StoreManager.wallPlanGoods != null;
        if(StoreManager.wallPlanGoods == null && PlanSettingsGUI.Opened) {
            CloseExportSettings();
        }
    }

    /// <summary>
    /// Works as a toggle: a call while the panel is open closes it.
    /// </summary>
    public void OnShowExportSetts() {
        if(PlanSettingsGUI.Opened) {
            CloseExportSettings();
            return;
        }

        AnalyticsManager.CustomPage("projects/" + UGlobalParameters.ProjectId + "/razvertka/export/", "Экспорт развертки стен для «" + UGlobalParameters.ProjectName + "» - Мои проекты (standalone)");
        WallsPlansManager.bgPlaneEnabled = false;
        exportSettings.ShowExportMenu(2);
        // The scene is switched to the saved export options so the view matches what the capture
        // will contain.
        WallsPlansManager.OnShowFurniture(exportFurn);
        WallsPlansManager.OnShowAllCornersUI(ExportCornersSymbols);
        WallsPlansManager.bgPlaneEnabled = false;        
    }

    /// <summary>
    /// Restores full visibility regardless of the export options, undoing OnShowExportSetts.
    /// </summary>
    public void CloseExportSettings() {
        WallsPlansManager.bgPlaneEnabled = true;
        exportSettings.gameObject.SetActive(false);
        WallsPlansManager.OnShowFurniture(true);
        WallsPlansManager.OnShowAllCornersUI(true);                
        WallsPlansManager.bgPlaneEnabled = true;        
    }

    public static void Export() {
        AnalyticsManager.CustomEvent("project_event", "razvertka_export", UGlobalParameters.ProjectId);
        // The coroutine runs on the instance through handler, so this static entry point needs
        // ShowUI's instance to exist.
        CommonHelper.RunCoroutine(handler.ExportIE());
    }

    IEnumerator ExportIE() {
        // Without wall-plan goods nothing is captured and no state is touched.
        if(StoreManager.wallPlanGoods == null) {
            yield break;
        }
        // Both flags are reset at the end of ExportIE, on the success path and the failure path
        // alike.
        ScreenShotManager.createPlanInProgress = true;
        GLobalUI.enableGlobalUI = false;

        StoreManager.StoreGood goods = StoreManager.wallPlanGoods;
    

        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("create plan"), 0, 2);

        // The capture uses a copy of the current camera, so components can be added to it and it
        // can be destroyed without touching the live camera.
        Camera cam = ScreenShotManager.CopyCam(CCamera.current);
        // Edge detection shows up in the export only when it is enabled for the mode. A
        // post-process layer is then added to the copy, and one frame passes before capturing.
        if(WallsPlansEdgesEnable) {
            var pplayer = cam.gameObject.AddComponent<PostProcessLayer>();
            pplayer.Init(Resources.Load<PostProcessResources>("PostProcessResources"));
            pplayer.volumeTrigger = Camera.main.transform;
            pplayer.volumeLayer = LayerMask.GetMask("Default");
            yield return null;
        }

        WallsPlansManager.cameraControlActive = false;

        // The lines stop recalculating their width from the screen during capture; the restore
        // loop at the end turns this back on.
        UI3DLines[] lines = WallsPlansManager.RootLinesObject.GetComponentsInChildren<UI3DLines>(true);
        for(int a = 0; a < lines.Length; a++) {
            lines[a].UpdateWidthByScreen = false;
        }

        yield return null;

        bool usePNG = exportType == 1;
        byte[] buffToSend = null;

        bool planCreated = true;
        // Width and height strings are parsed with 1000 as the fallback: "abc" gives 1000, "1920"
        // gives 1920. If the callback never runs, buffToSend stays null and the error path below
        // is taken.
        yield return ScreenShotManager.CreateScreenshotByParts(cam, CUtility.ToInt(exportWidth, 1000), CUtility.ToInt(exportHeight, 1000), (Texture2D _tex) => {
            buffToSend = usePNG ? _tex.EncodeToPNG() : _tex.EncodeToJPG(100);

        }, usePNG, 0);

        if(buffToSend == null) {
            UITHintManager.ShowHintFromTranslation("error export walls plan");
            planCreated = false;
        }
        // The copied camera is destroyed whether or not the capture succeeded.
        Destroy(cam.gameObject);
        yield return null;

        if(planCreated) {
            var formData = new Dictionary<string, object>();
            string rExt = usePNG ? "png" : "jpg";
            formData.Add("file_ext", rExt);
            formData.Add("file", new MultipartFormFileSection("file", buffToSend, "map." + rExt, "image/" + rExt));
            // These are parsed again from the same options, so they match the captured size.
            int w = CUtility.ToInt(exportWidth, 1000);
            int h = CUtility.ToInt(exportHeight, 1000);
            formData.Add("w", w);
            formData.Add("h", h);
            
            if(myRoom != null) {
                formData.Add("camInfo", RenderSettingsGUI.GetCurrentCamPositionCamInfo(null, myRoom));
            }

            string extData = "";
            if (myRoom != null) {
                extData += $"roomCaption={LanguageManager.GetTranslateWord(myRoom.translateKeySType)};";
            }

            // Example: 1920x1080 gives horizontal, 1080x1920 gives vertical and 1280x1280 gives
            // square.
            if (w == h) {
                extData += $"orientation=square;";
            } 
            else if (w > h) {
                extData += $"orientation=horizontal;";
            }
            else {
                extData += $"orientation=vertical;";
            }
            // Example result: "roomCaption=<caption>;orientation=horizontal;<goods
            // id>_resolution=1920x1080", which is then wrapped as the value of a "data" key in a
            // JSON string.
            extData += $"{goods.id}_resolution={w}x{h}";
            formData.Add("data", "{\"data\":\"" + extData + "\"}");

            //Тип отправляемого рендера (global - внешний, panorama - сферическая панорама)
            string renderType = "wallplan";

            ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("save plan"), 1, 2);

            // Pays for one unit of the goods and uploads the form. Success is reported only when
            // the response contains a data table with a non-empty imgUri, and then the gallery
            // opens.
            yield return WWWHelper.CheckAndPayProduct(goods.id, renderType, formData, LanguageManager.GetTranslateWord("plan cost"), string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, goods.caption), (string resp) => {
                //Проверяем полные данные ответа, если вернуло успешность запроса
                Hashtable data = (Hashtable)CUtility.TryGetValue(resp, "data", null);
                if(data != null && !string.IsNullOrEmpty((string)CUtility.TryGetValue(data, "imgUri", string.Empty))) {
                    UITHintManager.ShowHintFromTranslation("walls plan saved");
                    UIAPI.ShowGallery(UGlobalParameters.ProjectId);
                }
            }, () => {
                    UITHintManager.ShowHintFromTranslation("error export walls plan");
            });
        }

        //Возвращаем в прежнее состояние
        for(int a = 0; a < lines.Length; a++) {
            // This restore runs after the request completes, whether the plan was created or not.
            lines[a].UpdateWidthByScreen = true;
        }
        WallsPlansManager.cameraControlActive = true;
        ProgressBarManager.Hide();
        ScreenShotManager.createPlanInProgress = false;
        GLobalUI.enableGlobalUI = true;
    }
    
    /// <summary>
    /// The getter returns false while no handler exists, and a set is ignored in that case.
    /// </summary>
    public static bool mapEnabled {
        get { 
            return handler != null && handler.mapObject.activeSelf; 
        }
        set {
            if(handler != null) {
                handler.mapObject.SetActive(value);
            }
        }
    }

    
    /// <summary>
    /// With no wall controls it returns early and the map stays hidden. Otherwise the bounds cover
    /// the room instance and every wall part, so the map camera frames them all.
    /// </summary>
    void CreateMap() {
        List<WallPlanControl> walls = WallsPlansManager.WPControls;
        if(walls == null) {
            return;
        }
        
        mapEnabled =  true;
        mapCam.gameObject.SetActive(true);
        
        
        List<GameObject> objsToCheck = new List<GameObject>();
        objsToCheck.Add(myRoom.instanceGO);
        for(int a = 0; a < walls.Count; a++) {
            objsToCheck.Add(walls[a].wallPart);
        }
        Bounds b = FUtilities.GetTrullyBoundsOfGameObjects(objsToCheck);
        CenterCameraToPos(b);
    }    

    void CenterCameraToPos(Bounds b) {
        // The camera is fitted to a 230 x 230 area before the buttons are built, because their
        // outlines are projected through this camera.
        HiddenControlPanel.SetupCamToPosition(b, mapCam, 0, 0, 230, 230, false, false, 5, myRoom.myFlat.CurrentFloorTotalHeight);
        CreateWallsMapButtons();
    }

    void CreateWallsMapButtons() {
        // Subscribing happens before the wall check, so ClearMap's unsubscribe still has a
        // matching subscription when there are no walls.
        MultiselectManager.handler.SelectionChangeHappened += OnChangeSelection;
        
        if(mapButtons == null) {
            mapButtons = new Dictionary<UILineHoverChecker, POPObject>();
        }
        
        Vector2 mapSize = new  Vector2(230, 230);
        
        List<WallPlanControl> walls = WallsPlansManager.WPControls;
        if(walls == null) {
            return;
        }
        

        for(int a = 0; a < walls.Count; a++) {
            POPObject targetPop = CUtility.GetPOPObject(walls[a].wallPart);

            // Names containing "floor" or "ceil" mark horizontal parts. Their outline spans the
            // depth axis (forward); other parts span the height axis (up).
            bool isFloorOrCeil = walls[a].wallPart.name.Contains("floor") || walls[a].wallPart.name.Contains("ceil");
            bool isCeiling = walls[a].wallPart.name.Contains("ceil");

            Transform targetTransform = walls[a].wallPart.transform;
            Bounds targetBounds = FUtilities.GetTrullyBoundsOfGameObjects(walls[a].wallParts);
            Vector3 sizeWithRotate = targetTransform.rotation * targetBounds.size;

            UILines elem = Instantiate(wallOnMapPrefab.gameObject, wallOnMapPrefab.transform.parent).GetComponentInChildren<UILines>(true);
            elem.gameObject.SetActive(true);

            List<Vector2> elemPoints = new List<Vector2>();
            List<Vector3> elemScreenPoints = new List<Vector3>();

            // The four corners below are center ± right·halfX ± offset, giving the part's
            // rectangle in its own plane.
            Vector3 globalOffset = isFloorOrCeil ? targetTransform.forward * sizeWithRotate.z * 0.5f : targetTransform.up * sizeWithRotate.y * 0.5f;
            Vector3 globalPoint = mapCam.WorldToScreenPoint(targetBounds.center + targetTransform.right * sizeWithRotate.x * 0.5f + globalOffset);
            // Screen points are shifted so the map center is the origin. The next line divides
            // them by the 230 map width: screen x 345 becomes 230, then 1.0.
            globalPoint = new Vector2(globalPoint.x - mapSize.x * 0.5f, globalPoint.y - mapSize.y * 0.5f);
            elemScreenPoints.Add(globalPoint);
            elemPoints.Add(globalPoint / mapSize.x);

            globalPoint = mapCam.WorldToScreenPoint(targetBounds.center + targetTransform.right * sizeWithRotate.x * 0.5f - globalOffset);
            globalPoint = new Vector2(globalPoint.x - mapSize.x * 0.5f, globalPoint.y - mapSize.y * 0.5f);
            elemScreenPoints.Add(globalPoint);
            elemPoints.Add(globalPoint / mapSize.x);

            globalPoint = mapCam.WorldToScreenPoint(targetBounds.center  - targetTransform.right * sizeWithRotate.x * 0.5f  - globalOffset);
            globalPoint = new Vector2(globalPoint.x - mapSize.x * 0.5f, globalPoint.y - mapSize.y * 0.5f);
            elemScreenPoints.Add(globalPoint);
            elemPoints.Add(globalPoint / mapSize.x);

            globalPoint = mapCam.WorldToScreenPoint(targetBounds.center - targetTransform.right * sizeWithRotate.x * 0.5f + globalOffset);
            globalPoint = new Vector2(globalPoint.x - mapSize.x * 0.5f, globalPoint.y - mapSize.y * 0.5f);
            elemScreenPoints.Add(globalPoint);
            elemPoints.Add(globalPoint / mapSize.x);

            // The corner order is reversed when CheckDirection returns a negative value, so every
            // outline gets the same winding.
            if(CutManager.CheckDirection(elemPoints) < 0) {
                elemPoints.Reverse();
                elemScreenPoints.Reverse();
            }
            UILineHoverChecker checker = elem.gameObject.GetComponent<UILineHoverChecker>();
            if(checker != null) {
                checker.SetupPoints(elemScreenPoints);
                checker.myWPC = walls[a];

                // The highlight outline gets the same normalized points as the visible outline.
                checker.activeElement.points = elemPoints.ToArray();
                checker.activeElement.Recalc();
            }
            
            elem.points = elemPoints.ToArray();
            elem.Recalc();
            
            // Ceiling outlines are drawn but take no pointer raycasts, so they cannot be picked
            // from the map.
            elem.raycastTarget = !isCeiling;

            mapButtons.Add(checker, targetPop);
        }
    }

    /// <summary>
    /// Highlights only the outline whose wall control equals the current selection. With nothing
    /// selected, every highlight is turned off.
    /// </summary>
    private void OnChangeSelection(int _val) {
        if(mapButtons == null || mapButtons.Count == 0) {
            return;
        }

        POPObject selObject = MultiselectManager.Selected;
        foreach(var item in mapButtons.Keys) {
            if(selObject == null || item.myWPC == null) {
                item.SetActiveElement(false);
                continue;
            }
            item.SetActiveElement(selObject == item.myWPC);
        }
    }
    
    public void OnSelectFromMap(UILineHoverChecker _checker) {
        // Ignores checkers that this map did not create.
        if(mapButtons == null || !mapButtons.ContainsKey(_checker)) {
            return;
        }

        MultiselectManager.Selected = _checker.myWPC;
    }
    
    /// <summary>
    /// Removes the selection handler and every outline created by CreateWallsMapButtons. The
    /// dictionary is replaced, so the next CreateWallsMapButtons starts empty.
    /// </summary>
    void ClearMap() {
        MultiselectManager.handler.SelectionChangeHappened -= OnChangeSelection;

        if(mapButtons == null) {
            return;
        }

        foreach(var item in mapButtons.Keys) {
            Destroy(item.gameObject);
        }
        mapButtons = new Dictionary<UILineHoverChecker, POPObject>();
    }
}
