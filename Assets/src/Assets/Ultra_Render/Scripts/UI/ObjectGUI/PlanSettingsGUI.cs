/*
 * Drives a settings panel for exporting a floor plan in three modes, chosen by the static
 * currentExportType: 0 is a simple export, 1 is a widget export run through HiddenControlPanel,
 * and 2 is a walls-plan export whose values live in WallsPlanUI statics. PlanWidth, PlanHeight and
 * the Enable* properties send each read and write to the store for the current mode, so one set of
 * fields serves all three modes. OnEnable ends in SetStartData, which builds tariff-limited
 * presets, fills the dropdowns and toggles, and loads colour schemes. OnDisable saves the settings
 * and schemes and undoes the view changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlanSettingsGUI : WidgetCommonElement
{
    #region Inspector fields
    public InputField res_x;
    public InputField res_y;
    public InputField padding;
    public InputField cam_rot;
    /// <summary>
    /// Shared by every instance and by the static OnApplyScheme. It is loaded from the profile
    /// setting "customColorSchemes" and written back to that same key by UpdateColorSets.
    /// </summary>
    public static PlanColorSets sets = null;
    public CanvasGroup canvGroup;
    public Button rescaleButton;
    public Button previewButton;
    public Button closeButton;
    public TMP_Dropdown exportTypeDD;
    public TMP_Dropdown planRatiosDD;
    public GameObject schemePrefab;
    public GameObject sizeGroup;
    public GameObject cameraGroup;
    public GameObject togglesGroup;
    public GameObject schemesGroup;
    public GameObject topGroup;
    public GameObject planRatioGroup;
    public GameObject restoreAreaParent;
    public GameObject rotationGroup;
    /// <summary>
    /// One controller per scheme, kept in the same order as sets.sets. CreateColorSets appends in
    /// list order and AddNewScheme inserts at index 0 in both lists, so SaveColorSets can rebuild
    /// sets.sets from this list.
    /// </summary>
    private List<SchemeColorController> schemes = null;

    public SimpleExportGUI simpleExportGUI;
    public Toggle enableCornersSymbols, enableFurn, enableSanitary, enableLighting, enableWallSizes, enableDimensionLines;
    public Toggle fitPlanSize;
    public Toggle previewToggle;
    public Toggle albumOrientation;
    public Toggle bookOrientation;
    public Toggle constrain;
    public Toggle simpleToggle;
    public Toggle widgetToggle;
    public Toggle showWPContours;
    /// <summary>
    /// Not assigned in the inspector. SetStartData creates it once, next to showWPContours, the
    /// first time that method runs.
    /// </summary>
    private Toggle showEdges;
    /// <summary>
    /// Tariff-clamped copies of planResolutions, rebuilt by ApplyLimits. The indices of
    /// planRatiosDD refer to this list, not to planResolutions.
    /// </summary>
    private List<planResolutionItem> limitedPlanResolutions = new List<planResolutionItem>();
    public TextMeshProUGUI windowCaption;
    
    /// <summary>
    /// Inspector presets. This class only reads them; ApplyLimits copies each entry before clamping
    /// it.
    /// </summary>
    public List<planResolutionItem> planResolutions;
    [Serializable]
    public class planResolutionItem
    {
        public string captionKey;
        public Vector2 resolution;
        public bool useResolution;
        
        [HideInInspector]
        public float ratio
        {
            get
            {
                // Width over height, for example 1414/1000 ≈ 1.414. A y of zero gives infinity or
                // NaN rather than an exception, because this is float division.
                return resolution.x / resolution.y;
            }
        }

        public void SetResolution(string x, string y)
        {
            float xFloat, yFloat;
            // If either string fails to parse, the stored resolution stays as it was.
            if (float.TryParse(x, out xFloat) && float.TryParse(y, out yFloat))
            {
                // The larger value is always stored as x, so "800","1200" becomes (1200, 800).
                // Orientation is not kept here; the album/book toggles hold it.
                resolution = new Vector2(Mathf.Max(xFloat, yFloat), Mathf.Min(xFloat, yFloat));
            }
        }
    }
    /// <summary>
    /// Reference to plane
    /// </summary>
    public RectFollower planFrame, wallsExpFrame;
    #endregion
    public RectTransform tTransform;

    /// <summary>
    /// The preset the panel is using, taken from limitedPlanResolutions. For "Custom",
    /// SetResolution writes typed values straight into that list entry.
    /// </summary>
    private planResolutionItem currentPlanResolution = null;
    /// <summary>
    /// 0 is simple export, 1 is widget export and 2 is walls-plan export. ShowExportMenu sets it
    /// before the panel is enabled, and almost every method branches on it.
    /// </summary>
    public static int currentExportType = 0;

    /// <summary>
    /// Its values line up with the exportTypeDD indices (JPG, PNG, SVG), because the dropdown index
    /// is cast straight to this enum and back.
    /// </summary>
    public static PlanExportType planExportType = PlanExportType.JPG;

    /// <summary>
    /// Kept as a string. Mode 1 uses the flat's widget settings, mode 2 uses
    /// WallsPlanUI.exportHeight, and mode 0 uses the per-floor option "planExportHeight" with
    /// "1000" as the default.
    /// </summary>
    private string PlanHeight{
        get{
            if (currentExportType == 1)
                return currentFlat.wSettings.planHeight;
            if (currentExportType == 2)
                return WallsPlanUI.exportHeight;
            return currentFlat.currentFloor.GetOption("planExportHeight", "1000");
        }
        set{
            if (currentExportType == 1)
                currentFlat.wSettings.planHeight = value;
            else if (currentExportType == 2)
                WallsPlanUI.exportHeight = value;
            else
                currentFlat.currentFloor.SetOption("planExportHeight", value);
        }
    }
    /// <summary>
    /// Same routing as PlanHeight: widget settings in mode 1, WallsPlanUI in mode 2, and the
    /// per-floor option "planExportWidth" (default "1000") in mode 0.
    /// </summary>
    private string PlanWidth{
        get{
            if (currentExportType == 1)
                return currentFlat.wSettings.planWidth;
            if (currentExportType == 2)
                return WallsPlanUI.exportWidth;
            return currentFlat.currentFloor.GetOption("planExportWidth", "1000");
        }
        set{
            if (currentExportType == 1)
                currentFlat.wSettings.planWidth = value;
            else if (currentExportType == 2)
                WallsPlanUI.exportWidth = value;
            else
                currentFlat.currentFloor.SetOption("planExportWidth", value);
        }
    }
    private string PlanRotation{
        get { return currentFlat.wSettings.planRotation; }
    }

    /// <summary>
    /// In modes 0 and 1 the setter changes a global flag on URGui.handler and then calls
    /// PlanPreparer.Prepare so the preview picks it up. Mode 2 only sets the WallsPlanUI static.
    /// </summary>
    public bool EnableWSizes{
        get{
            if (currentExportType == 2)
                return WallsPlanUI.exportWSizes;
            return URGui.handler.plan_with_wall_sizes;
        }
        set{
            if (currentExportType == 2)
                WallsPlanUI.exportWSizes = value;
            else{
                URGui.handler.plan_with_wall_sizes = value;
                PlanPreparer.Prepare();
            }
        }
    }
    public bool EnableFurn{
        get{
            if (currentExportType == 2)
                return WallsPlanUI.exportFurn;
            return URGui.handler.plan_with_furniture;
        }
        set{
            if (currentExportType == 2)
                WallsPlanUI.exportFurn = value;
            else{
                URGui.handler.plan_with_furniture = value;
                PlanPreparer.Prepare();
            }
        }
    }
    /// <summary>
    /// Unlike the wall-size and furniture setters, this setter does not call PlanPreparer.Prepare.
    /// </summary>
    public bool EnableCornersSymbols
    {
        get
        {
            if (currentExportType == 2)
                return WallsPlanUI.ExportCornersSymbols;
            return URGui.handler.plan_with_cornersSymbols;
        }
        set
        {
            if (currentExportType == 2)
                WallsPlanUI.ExportCornersSymbols = value;
            else{
                URGui.handler.plan_with_cornersSymbols = value;
            }
        }
    }

    /// <summary>
    /// The overlay that shows the export frame: wallsExpFrame in mode 2 and planFrame otherwise.
    /// </summary>
    private RectFollower frame{
        get
        {
            if (currentExportType == 2)
                return wallsExpFrame;
            return planFrame;
        }
    }

    private static PlanColorSet lastScheme_local = null;
    static PlanColorSet defScheme = null;
    /// <summary>
    /// If a scheme was stored, the getter returns it. Only when none was stored does it fall back
    /// to a default with a transparent background, created once and kept in defScheme.
    /// </summary>
    public static PlanColorSet lastAppliedScheme{
        get{
            if (lastScheme_local != null)
            {
                if (sets != null && sets.sets.Contains(lastScheme_local))
                    return lastScheme_local;
            }

            if (defScheme == null){
                defScheme = new PlanColorSet(true);
                defScheme.isDefault = true;
                defScheme.transpBG = true;
                defScheme.name = "Standard colors";
            }

            if (lastScheme_local == null)
                lastScheme_local = defScheme;

            return lastScheme_local;
        }
        set{
            lastScheme_local = value;
        }
    }
    /// <summary>
    /// Instance access to the static Opened flag. SetStartData sets that flag at its end and
    /// OnDisable clears it.
    /// </summary>
    public bool Opened_local{
        get{return Opened;}
    }
    public static bool Opened
    {
        get; private set;
    }
    #region Logic
    /// <summary>
    /// Switches to the Plan page again for the new floor's flat. The callback makes the panel
    /// interactive again and, in mode 0, turns the camera control back on.
    /// </summary>
    protected override void OnSwitchFloor(Floor floor)
    {
        HiddenControlPanel.SwitchToPage(floor.myFlat,
            HiddenControlPanel.GUIWidgetPage.Plan, () =>
            {
                canvGroup.interactable = true;
                if (currentExportType == 0)
                    CameraControl.Enable = true;
            });
    }

    private void CloseThis()
    {
        // Goes through the close button so that every listener on it runs, including
        // CloseByButton, which OnEnable adds in mode 2.
        closeButton.onClick.Invoke();
    }
    public void ShowExportMenu(int _type)
    {
        currentExportType = _type;
        // If the panel is already open, it is turned off and turned back on one frame later.
        // OnDisable and OnEnable then run in full and rebuild the panel for the new mode.
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            CommonHelper.WaitForFrame(()=>gameObject.SetActive(true));
        }
        else
            gameObject.SetActive(true);
    }

    #region global actions
    /// <summary>
    /// Toggle handler for simple export. Turning it on opens mode 0 and clears widgetToggle so that
    /// only one export toggle is on.
    /// </summary>
    public void OnShowSimpleExport(bool _show)
    {
        if (_show)
        {
            if (URGui.in3D)
                MaterialSetterGUI.handler.clickedGO = null;
            ShowExportMenu(0);
            widgetToggle.SetValue(false);
        }
        else
            gameObject.SetActive(false);
    }

    /// <summary>
    /// Toggle handler for widget export. It clears the multi-selection, opens mode 1 and switches
    /// simpleToggle off.
    /// </summary>
    public void OnShowWidgetExport(bool _val)
    {
        if (_val)
        {
            MultiselectManager.UnselectAll();
            ShowExportMenu(1);
            simpleToggle.SetValue(false);
        }
        else
            gameObject.SetActive(false);
    }
    #endregion

    public override void UpdateControlButtonsStatus()
    {
        // No restart or stop action applies here. Download depends only on whether `original`
        // holds a value, and the delete button is always hidden.
        if (restartButton != null)
            restartButton.interactable = false;
        if (stopButton != null)
            stopButton.interactable = false;
        if (downloadButton != null)
            downloadButton.interactable = !string.IsNullOrEmpty(original);
        if (deleteButton != null){
            deleteButton.gameObject.SetActive(false);
            deleteButton.interactable = !string.IsNullOrEmpty(original);
        }
    }

    public override void UpdateTextStatus()
    {
        // The status is READY when `original` is set and NotGenerated otherwise.
        taskStatus = (string.IsNullOrEmpty(original) ? RenderTaskStatus.NotGenerated : RenderTaskStatus.READY);
        base.UpdateTextStatus();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        URGui.HideDownFloorDraw();
        // Mode 2 stays in the walls-plan view: it hooks the close button, turns off the walls-plan
        // map and fills the panel at once. The other modes switch pages asynchronously, as set out
        // below.
        if (currentExportType == 2){
            closeButton.onClick.AddListener(CloseByButton);
            WallsPlanUI.mapEnabled = false;
            SetStartData();
        }
        else{
            AnalyticsManager.CustomPage("projects/" + UGlobalParameters.ProjectId + "/2d-plan/",
                "Экспорт плана для «" + UGlobalParameters.ProjectName + "» - Мои проекты (standalone)");
            UITMain.HideCatalog();
            // The global UI stays disabled until the page switch finishes. SetStartData runs only
            // in the callback, once the Plan page is ready.
            GLobalUI.enableGlobalUI = false;
            HiddenControlPanel.SwitchToPage(currentFlat, HiddenControlPanel.GUIWidgetPage.Plan, () =>
            {
                if (currentExportType == 0){
                    CameraControl.Enable = true;
                    GLobalUI.IsolateModeOn = false;
                }
                GLobalUI.enableGlobalUI = true;
                SetStartData();
            });
        }
        
    }

    protected override void OnProjectViewModeChange(ProjectViewMode mode)
    {
        base.OnProjectViewModeChange(mode);
        // Leaving for the 3D start view closes the panel through its close button.
        if (mode == ProjectViewMode.InStartTo3D)
            CloseThis();
    }

    private void CloseByButton(){
        WallsPlanUI.handler.CloseExportSettings();
    }
    private void SetStartData()
    {
        // ApplyLimits has to run first, because the preset dropdown below is filled from
        // limitedPlanResolutions.
        ApplyLimits();
        windowCaption.text = currentExportType == 2 ? LanguageManager.GetTranslateWord("export walls plan") : LanguageManager.GetTranslateWord("2d plan settings");
        planRatioGroup.SetActive(currentExportType == 0 || currentExportType == 2);
        restoreAreaParent.SetActive(currentExportType == 0);
        previewToggle.gameObject.SetActive(currentExportType == 1);
        topGroup.SetActive(currentExportType == 1);
        padding.transform.parent.gameObject.SetActive(currentExportType == 1);
        constrain.gameObject.SetActive(currentExportType == 0);
        //включится вместе с preview
        fitPlanSize.gameObject.SetActive(currentExportType == 1);
        rescaleButton.gameObject.SetActive(currentExportType == 1);
        rotationGroup.SetActive(currentExportType != 2);
        
        if (currentExportType == 0 || currentExportType == 2)
        {
            // The preset key is stored per floor, with "A4" as the default. An orientation option
            // of "1" means album (landscape), anything else means book.
            string resKey = currentFlat.currentFloor.GetOption("planExportRatioPreset", "A4");
            if (currentFlat.currentFloor.GetOption("planExportOrientation", "0").Equals("1"))
                albumOrientation.SetValue(true);
            else
                bookOrientation.SetValue(true);
            // The index stays -1 when the stored key is not in the limited list, for example "A3"
            // outside mode 2, because ApplyLimits leaves it out. In that case
            // currentPlanResolution keeps its earlier value.
            int currentPlanResIndex = -1;
            planRatiosDD.ClearOptions();
            List<TMP_Dropdown.OptionData> localizedOptions = new List<TMP_Dropdown.OptionData>();
            for (int i = 0; i < limitedPlanResolutions.Count; i++)
            {
                localizedOptions.Add(new TMP_Dropdown.OptionData(LanguageManager.GetTranslateWord(limitedPlanResolutions[i].captionKey)));
                if (limitedPlanResolutions[i].captionKey.Equals(resKey))
                    currentPlanResIndex = i;
            }

            planRatiosDD.AddOptions(localizedOptions);
            planRatiosDD.SetValue(currentPlanResIndex);
            if (currentPlanResIndex != -1)
            {
                bool hasRestored = false;
                // Only mode 0 reaches this restore. When it returns true, the preset and values
                // are applied later, in the callback that runs after the camera move.
                if(currentExportType != 2)
                    hasRestored = RestoreLasExportedParams();
                
                if (!hasRestored)
                {
                    currentPlanResolution = limitedPlanResolutions[currentPlanResIndex];
                    // "Custom" reuses the stored width and height, "A4" recomputes them from the
                    // preset, and any other preset leaves the fields as they are.
                    if (currentPlanResolution.captionKey.Equals("Custom"))
                        currentPlanResolution.SetResolution(PlanWidth, PlanHeight);
                    else if (currentPlanResolution.captionKey.Equals("A4"))
                        UpdateResolutions();
                }
            }
            frame.SetFrameResolution(currentPlanResolution, albumOrientation.isOn);
        }

        // In mode 2 the panel is anchored to the top-right corner with a fixed height of 400. In
        // the other modes it stretches vertically from a bottom-right anchor, 65 units short of
        // the full height.
        if (currentExportType == 2){
            tTransform.anchorMin = Vector2.one;
            tTransform.anchoredPosition = new Vector3(-4,-54,0);
            tTransform.sizeDelta = new Vector2(310, 400);
        }
        else{
            tTransform.anchoredPosition = new Vector3(-54, -54, 0);
            tTransform.anchorMin = new Vector2(1, 0);
            tTransform.sizeDelta = new Vector2(310, -65);
        }
        MultiselectManager.UnselectAll();
        // The format list is rebuilt on each opening. SVG is offered only outside mode 2.
        exportTypeDD.options = new List<TMP_Dropdown.OptionData>();
        exportTypeDD.options.Add(new TMP_Dropdown.OptionData("JPG"));
        exportTypeDD.options.Add(new TMP_Dropdown.OptionData("PNG"));
        
        if (currentExportType != 2)
            exportTypeDD.options.Add(new TMP_Dropdown.OptionData("SVG"));
        exportTypeDD.RefreshShownValue();
        
        enableWallSizes.SetValue(EnableWSizes);
        enableWallSizes.gameObject.SetActive(currentExportType != 2);
        
        enableDimensionLines.gameObject.SetActive(currentExportType != 2);
        enableDimensionLines.SetValue( URGui.handler.plan_with_dimension_lines);
                
        showWPContours.gameObject.SetActive(currentExportType == 2);
        showWPContours.isOn = WallsPlanUI.WallsPlansRootLinesObjectEnable;
        
        // The edges toggle is created only on the first call. Replacing onValueChanged drops any
        // listeners the new toggle came with, so only OnShowEdges reacts to it.
        if (showEdges == null)
        {
            showEdges = HiddenControlPanel.AddNewToggle(showWPContours.gameObject, "Show edges");
            showEdges.onValueChanged = new Toggle.ToggleEvent();
            showEdges.onValueChanged.AddListener(OnShowEdges);
            TextTranslationSetter setter = showEdges.gameObject.GetComponentInChildren<TextTranslationSetter>();
            if (setter != null)
                setter.SetTranslation("show object edges");

            ToggleHelper helper = showEdges.gameObject.GetComponentInChildren<ToggleHelper>();
            if (helper != null)
                helper.Awake();
        }
        showEdges.gameObject.SetActive(currentExportType == 2);
        showEdges.isOn = WallsPlanUI.WallsPlansEdgesEnable;
        
        enableFurn.SetValue(EnableFurn);
        
        enableCornersSymbols.gameObject.SetActive(currentExportType == 2);
        enableCornersSymbols.SetValue(EnableCornersSymbols);
        
        // Subscribed here and unsubscribed in OnDisable, so each opening adds exactly one handler.
        // The direct call sets schemesGroup visibility before GetSettings checks it.
        StoreManager.OnUpdateStore += OnUpdateStore;
        OnUpdateStore();
        
        if (currentExportType != 2)
        {
            // Modes 0 and 1 take the export format from WallsPlanUI.exportType, so the format is
            // shared between the modes.
            planExportType = (PlanExportType)WallsPlanUI.exportType;
            previewToggle.SetValue(showPreview);
            OnPreviewChange(showPreview);
        }
        GetSettings();
        Opened = true;
    }

    private void OnUpdateStore(Hashtable data = null)
    {
        // Colour schemes are shown only when the tariff allows plan colours and the mode is not 2.
        // The limits are then recomputed for the current tariff.
        schemesGroup.SetActive(StoreManager.Tariff.AllowPlanColors && currentExportType != 2);
        ApplyLimits();
    }
    private void ApplyLimits()
    {
        // Clears and refills the list in place, creating it only if it is null.
        if (limitedPlanResolutions == null)
            limitedPlanResolutions = new List<planResolutionItem>();
        else
            limitedPlanResolutions.Clear();
           
        for (int i = 0; i < planResolutions.Count; i++)
        {
            // "A3" is offered only in mode 2. Every other preset is copied so the inspector values
            // stay untouched.
            if (currentExportType == 2 || planResolutions[i].captionKey != "A3")
            {
                planResolutionItem resolutionItem = new planResolutionItem(){
                    captionKey = planResolutions[i].captionKey,
                    resolution = new Vector2(planResolutions[i].resolution.x, planResolutions[i].resolution.y),
                    useResolution = planResolutions[i].useResolution
                };

                // Only the larger side is clamped, to between 500 and the tariff limit, and the
                // other side is recomputed from the ratio. For example, 3508×2480 with an x limit
                // of 2000 gives 2000×1414. Square presets take the else branch, and a smaller side
                // may stay below 500, so 600×300 remains 600×300.
                float ratio = resolutionItem.resolution.x / resolutionItem.resolution.y;
                if (resolutionItem.resolution.x > resolutionItem.resolution.y)
                {
                    resolutionItem.resolution.x = Mathf.Clamp(resolutionItem.resolution.x, 500, StoreManager.Tariff.PlanExportLimit.x);
                    resolutionItem.resolution.y = resolutionItem.resolution.x / ratio;
                }
                else
                {
                    resolutionItem.resolution.y = Mathf.Clamp(resolutionItem.resolution.y, 500, StoreManager.Tariff.PlanExportLimit.y);
                    resolutionItem.resolution.x = resolutionItem.resolution.y * ratio;
                }

                limitedPlanResolutions.Add(resolutionItem);
            }
        }
    }

    public static void OnApplyScheme(PlanColorSet _set)
    {
        // Loads the sets lazily, because this static method may run before the panel has opened.
        // It records the index of the applied scheme only when the scheme is in the list.
        if (sets == null)
            sets = ProfileManager.GetSettingByNameXML("customColorSchemes", typeof(PlanColorSets)) as PlanColorSets;
        if (sets == null || _set == null)
            return;

        if (sets.sets.Contains(_set))
            sets.lastApplied = sets.sets.IndexOf(_set);
    }

    #region Update

    public override void OnDisable()
    {
        // The order is: push the widget settings, destroy the scheme views, unsubscribe, save the
        // schemes, drop the preview and hide both frames. Mode 2 then restores the walls-plan view
        // state; the other modes stop the widget page.
        base.OnDisable();
        Debug.Log("================== On Disable");
        UpdateSettings();
        CloseWindow();
        StoreManager.OnUpdateStore -= OnUpdateStore;
        UpdateColorSets();
        PlanPreparer.Drop();
        frame.gameObject.SetActiveIfNot(false);
        wallsExpFrame.gameObject.SetActiveIfNot(false);
        if(currentExportType != 2)
            UITMain.ShowCatalog();

        URGui.ResetDownFloorDraw();
        Opened = false;
        if (currentExportType == 2)
        {
            closeButton.onClick.RemoveListener(CloseByButton);
            WallsPlansManager.OnShowFurniture(true);
            WallsPlanUI.mapEnabled = true;
            WallsPlansManager.bgPlaneEnabled = true;
        }
        else
            HiddenControlPanel.OnStopGUIWidgetPage();
    }
    void UpdateSettings()
    {
        HiddenControlPanel.UpdateWidgetSettings();
    }

    void UpdateColorSets()
    {
        ProfileManager.SetSettingByNameXML("customColorSchemes", sets);
    }

    public void SaveColorSets()
    {
        // Rebuilds the data list from the controllers in display order, so sets.sets matches what
        // the panel shows before it is saved.
        sets.sets = new List<PlanColorSet>();
        for (int i = 0; i < schemes.Count; i++)
            sets.sets.Add(schemes[i].mySet);

        UpdateColorSets();
    }


    void GetColorSets()
    {
        // An empty or missing setting is replaced by a single default scheme with id 1.
        sets = ProfileManager.GetSettingByNameXML("customColorSchemes", typeof(PlanColorSets)) as PlanColorSets;
        if (sets == null || sets.sets == null || sets.sets.Count == 0){
            sets = new PlanColorSets();
            PlanColorSet defScheme = new PlanColorSet(true);
            defScheme.isDefault = true;
            defScheme.name = "Standard colors";
            defScheme.id = 1;
            defScheme.transpBG = true;
            sets.sets.Insert(0, defScheme);
        }
        else
        {
            // Only the leading entries with id 0 get their index as id, and the loop stops at the
            // first nonzero id. For example, ids [0,0,5] become [0,1,5].
            for (int s = 0; s < sets.sets.Count; s++)
            {
                if (sets.sets[s].id != 0) break;
                sets.sets[s].id = s;
            }
        }

        // Makes sure the default from CustomPlanColors is in the list, adding it at the front if
        // no entry has its id. Every entry with that id then takes its current name, and the
        // result is saved.
        if (!HasColorSet(CustomPlanColors.handler.defPlanColors.id))
            sets.sets.Insert(0, CustomPlanColors.handler.defPlanColors);
        
        for (int i = 0; i < sets.sets.Count; i++)
        {
            if (sets.sets[i].id == CustomPlanColors.handler.defPlanColors.id)
                sets.sets[i].name = CustomPlanColors.handler.defPlanColors.name;
        }
            
        UpdateColorSets();
    }

    public void ResetSets()
    {
        // Saves an empty set collection. Scheme views that already exist are left alone.
        sets = new PlanColorSets();
        UpdateColorSets();
    }

    /// <summary>
    /// Switch to showing Preview toggle
    /// </summary>
    /// <param name="_val">If <c>true</c> [_val].</param>
    public void OnPreviewChange(bool _val)
    {
        // showPreview also carries over to the next opening, because SetStartData applies it
        // again.
        showPreview = _val;
        if (_val)
            PlanPreparer.Prepare();
        else
            PlanPreparer.Drop();
    }
    /// <summary>
    /// Invokation of set click
    /// </summary>
    void SwitchPreview()
    {
        if (previewToggle != null)
            previewToggle.isOn = !previewToggle.isOn;
    }

    void GetSettings()
    {
        // Prepares the widget settings for the current flat before the fields are read back from
        // them.
        HiddenControlPanel.InitWidgetSettings(currentFlat, false);

        // Scheme views are built only when OnUpdateStore has made the group visible.
        if (schemesGroup.activeSelf)
            CreateColorSets();
        UpdateStrings();

        if (previewButton != null)
            previewButton.gameObject.SetActive(StoreManager.widgetPlan != null && StoreManager.widgetPlan.Price > 0);
    }

    void UpdateStrings()
    {
        // Copies the stored values for the current mode into the input fields.
        res_x.SetText(PlanWidth);
        res_y.SetText(PlanHeight);
        padding.SetText(currentFlat.wSettings.planPadding);
        cam_rot.SetText(PlanRotation);

        // In mode 1, the auto-scale setting is applied again, and when it is on this can overwrite
        // width and height with the fitted size.
        if (currentExportType == 1)
        {
            fitPlanSize.SetValue(UGlobalParameters.clientConfig.autoScalePlanSize);
            OnFITChange(UGlobalParameters.clientConfig.autoScalePlanSize);
        }
        exportTypeDD.SetValue((int)planExportType);
        exportTypeDD.RefreshShownValue();
    }
    void CreateColorSets()
    {
        // Starts a new controller list before loading, so it is never filled twice. The prefab
        // acts as a template, and each clone is placed under the prefab's parent.
        schemes = new List<SchemeColorController>();
        GetColorSets();
        for (int i = 0; i < sets.sets.Count; i++)
        {
            GameObject inst = Instantiate(schemePrefab, schemePrefab.transform.parent);
            inst.SetActive(true);
            SchemeColorController controller = inst.GetComponent<SchemeColorController>();
            // A clone without a SchemeColorController stays in the panel but is not added to
            // schemes.
            if (controller != null){
                sets.sets[i].CreateColors();
                controller.CreateScheme(sets.sets[i]);
                schemes.Add(controller);
            }
        }
    }
    #endregion
    public void OnSetPlanExportType(int _type)
    {
        // The dropdown index becomes the enum value. Mode 2 stores the raw index in WallsPlanUI;
        // the other modes keep only a PNG flag, and Export sets the SVG choice for mode 1.
        planExportType = (PlanExportType) _type;
        if (currentExportType == 2)
            WallsPlanUI.exportType = _type;
        else
            currentFlat.wSettings.usePNGPlan = planExportType == PlanExportType.PNG;
    }

    private bool ShowColorSVGFurnutrMesage
    {
        get{
            bool showMes = false;
            // True only for SVG output, when the global furniture colour is not white and some
            // furniture shown on the plan has no SVG view option. The loop stops at the first such
            // item.
            if (planExportType == PlanExportType.SVG){
                if (!UGlobalParameters.handler.furnitureColor.EqualsAp(Color.white) && currentFlat.currentFloor.furnitures != null ){
                    for (int j = 0; j < currentFlat.currentFloor.furnitures.Count; j++){
                        bool changeInView = false;
                        string color; float strength;
                        if (currentFlat.currentFloor.furnitures[j].ShowingOnPlan && 
                            !ViewManager.GetSVGViewOption(currentFlat.currentFloor.furnitures[j], out color, ref changeInView, out strength)){
                            showMes = true;
                            break;
                        }
                    }
                }
            }
            return showMes;
        }
    }
    
    public void StartExport(){
        // When the warning applies, one of the confirmation callbacks does nothing and the other
        // runs Export.
        if (ShowColorSVGFurnutrMesage)
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys(
                "warning", 
                "some furniture stay white", 
                "217_yes", "218_no", () => { }, Export, true);
        else
            Export();
    }
    void Export()
    {
        // Auto-scale is turned off for the export and restored in the completion callback through
        // saveAutoScalePlanSize. UpdateResolutions rewrites width and height from the preset and
        // orientation first; for example, a Custom 1200×800 with book orientation exports as
        // 800×1200.
        if (currentExportType == 0){
            saveAutoScalePlanSize = UGlobalParameters.clientConfig.autoScalePlanSize;
            UGlobalParameters.clientConfig.autoScalePlanSize = false;
            UpdateResolutions();
            // 320 and 240 are the fallback values for when the stored text does not parse.
            float x = CUtility.ToFloat(PlanWidth, 320f);
            float y = CUtility.ToFloat(PlanHeight, 240f);
            SimpleExportGUI.CreatePlanP(currentFlat.currentFloor, x, y, 0, currentFlat.wSettings.usePNGPlan,
                planExportType == PlanExportType.SVG,
                () =>{
                    UGlobalParameters.clientConfig.autoScalePlanSize = saveAutoScalePlanSize;
                    
                    });
            // Saves the camera and size settings for the floor so RestoreLasExportedParams can
            // apply them on the next opening.
            SaveCurrentExportOptions();
        }
        else if (currentExportType == 2)
        {
            WallsPlanUI.Export();
        }
        else{
            currentFlat.wSettings.useSVGPlan = planExportType == PlanExportType.SVG;
            // The panel stays locked until the widget export reports that it is finished.
            canvGroup.interactable = false;
            HiddenControlPanel.ExportWidget(currentFlat, HiddenControlPanel.GUIWidgetPage.Plan,
                () => {
                    canvGroup.interactable = true;
                }
                );
        }
        if (currentExportType != 2)
            AnalyticsManager.CustomEvent("project_event", "plan_export", UGlobalParameters.ProjectId);
    }

    public void AddNewScheme()
    {
        AddNewScheme(new PlanColorSet(true));
    }
    
    public void AddNewScheme(PlanColorSet def)
    {
        // The new scheme goes first in both sets.sets and schemes, and SetAsFirstSibling places
        // its view on top, which keeps the display order matching SaveColorSets.
        sets.sets.Insert(0, def);
        GameObject inst = Instantiate(schemePrefab, schemePrefab.transform.parent);
        inst.SetActive(true);
        inst.transform.SetAsFirstSibling();
        SchemeColorController controller = inst.GetComponent<SchemeColorController>();

        if (controller != null){
            controller.CreateScheme(def);
            schemes.Insert(0, controller);
        }
    }

    public void CopyScheme(SchemeColorController sc)
    {
        if (sc == null)
            return;

        // Copied through the copy constructor, marked as not default, and given a " copy" suffix
        // before it is added at the front.
        PlanColorSet cpy = new PlanColorSet( sc.mySet);
        cpy.isDefault = false;
        cpy.name += " copy";
        AddNewScheme(cpy);
    }

    public void DeleteScheme(SchemeColorController sc)
    {
        if (sc == null)
            return;

        // Nothing changes until the user confirms. The confirm callback then removes the
        // controller and its set, destroys the view and saves.
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("warning"),
            LanguageManager.GetTranslateWord("delete color scheme"), LanguageManager.GetTranslateWord("217_yes"),
            LanguageManager.GetTranslateWord("218_no"), null, delegate
            {
                schemes.Remove(sc);
                sets.sets.Remove(sc.mySet);
                Destroy(sc.gameObject);
                UpdateColorSets();
            }, true);
    }

    public void CloseWindow()
    {
        if(schemes != null)
            for(int i=0; i < schemes.Count; i++)
                Destroy(schemes[i].gameObject);

        // Left as an empty list rather than null, so later Add and Insert calls still work.
        schemes = new List<SchemeColorController>();
    }

    bool HasColorSet(int _id)
    {
        if (sets == null || sets.sets == null)
            return false;

        // Matches by id only.
        for(int i=0; i < sets.sets.Count; i++)
            if (sets.sets[i].id == _id)
                return true;
        return false;
    }

    #region Lightings, sanitary
    /// <summary>
    /// Plain auto-properties. Nothing in this class reads them.
    /// </summary>
    public bool showLightings
    {
        get;
        set;
    }

    public bool showSanitary
    {
        get;
        set;
    }

    public bool showDimensionLines
    {
        get{
            return URGui.handler.plan_with_dimension_lines;
        }
        set
        {
            // Writes the global dimension-lines flag and then refreshes, as
            // OnShowDimensionLineChange does.
            URGui.handler.plan_with_dimension_lines = value;
            OnShowDimensionLineChange();
        }
    }

    private void OnShowDimensionLineChange()
    {
        // Rebuilds the preview. In mode 1 it also moves the camera again, because the dimension
        // lines can change what the plan frame needs to show.
        PlanPreparer.Prepare();
        if (currentExportType == 1)
            HiddenControlPanel.UpdateCameraPosition(currentFlat, HiddenControlPanel.GUIWidgetPage.Plan);
    }

    public void OnShowWPEdges(bool _show)
    {
        // Passed straight to WallsPlanUI; this method has no effect on the plan preview.
        WallsPlanUI.WallsPlansRootLinesObjectEnable = _show;
    }

    public void OnShowEdges(bool _show)
    {
        WallsPlanUI.WallsPlansEdgesEnable = _show;
    }
    #endregion

    #region Input fields
    /// <summary>
    /// Holds the user's auto-scale setting while a mode 0 export runs with auto-scale turned off.
    /// </summary>
    bool saveAutoScalePlanSize = false;
    private Vector2 planResolution{
        get{
            // Returns 1000×1000 when no preset is selected. Otherwise it parses the stored width
            // and height, using the preset's values when parsing fails.
            if (currentPlanResolution == null)
                return Vector2.one * 1000;
            return new Vector2(
                CUtility.ToFloat(PlanWidth, currentPlanResolution.resolution.x),
                CUtility.ToFloat(PlanHeight, currentPlanResolution.resolution.y));
        }
    }


    public void SubmitXRes(string _s)
    {
        float x;
        if (float.TryParse(_s, out x))
        {
            // Clamped to between 500 and the tariff limit. Mode 1 stores the value and stops here,
            // with no aspect lock and no frame update.
            x = Mathf.Clamp(x, 500, StoreManager.Tariff.PlanExportLimit.x);
            if (currentExportType == 1)
            {
                PlanWidth = x.ToString();
                res_x.SetText(PlanWidth);
                return;
            }
            if (constrain.isOn)
            {
                // With the aspect lock on, the height is scaled by the same factor, clamped, and
                // the width is recomputed from the ratio. For example, from 2000×1000, typing 3000
                // with a y limit of 1200 gives a height of 1500, clamped to 1200, and a width of
                // 2400.
                float ratioX = x / planResolution.x;
                float yV = planResolution.y * ratioX;
                float ratio = x / yV;
                yV = Mathf.Clamp(yV, 500, StoreManager.Tariff.PlanExportLimit.y);
                x = yV * ratio;
                PlanWidth = Mathf.Round(x).ToString();
                PlanHeight = Mathf.Round(yV).ToString();
                res_y.SetText(PlanHeight);
            }
            else
                PlanWidth = x.ToString();
            res_x.SetText(PlanWidth);
            SubmitResolution();
        }
    }

    public void SubmitYRes(string _s)
    {
        float y;
        if (float.TryParse(_s, out y))
        {
            // Mirrors SubmitXRes, but for the height.
            y = Mathf.Clamp(y, 500, StoreManager.Tariff.PlanExportLimit.y);
            if (currentExportType == 1)
            {
                PlanHeight = y.ToString();
                res_y.SetText(PlanHeight);
                return;
            }
            if (constrain.isOn)
            {
                // The width follows the new height. For example, from 2000×1000, typing 1500 gives
                // 3000×1500 unless the x limit lowers the width, and then the height is recomputed
                // from the same ratio.
                float ratioY = y / planResolution.y;
                float xV = planResolution.x * ratioY;
                float ratio = xV / y;

                xV = Mathf.Clamp(xV, 500, StoreManager.Tariff.PlanExportLimit.x);
                y = xV / ratio;

                PlanHeight = Mathf.Round(y).ToString();
                PlanWidth = Mathf.Round(xV).ToString();
                res_x.SetText(PlanWidth);
            }
            else
                PlanHeight = y.ToString();
        }
        // These two steps sit outside the parse check, so text that does not parse resets the
        // field to the stored height and still resubmits.
        res_y.SetText(PlanHeight);
        SubmitResolution();
    }

    void SubmitResolution()
    {
        // Typed sizes always switch the preset to "Custom". The typed values are then stored in
        // it, with the larger value first.
        UpdateSettings();
        ResetToCustom();
        currentPlanResolution.SetResolution(res_x.text, res_y.text);
        // Height less than or equal to width selects album, so a square counts as landscape. The
        // frame is then redrawn.
        if (float.Parse(res_y.text) <= float.Parse(res_x.text))
            albumOrientation.SetValue(true);
        else
            bookOrientation.SetValue(true);
        frame.SetFrameResolution(currentPlanResolution, albumOrientation.isOn);
    }

    public void ResetToCustom()
    {
        // Does nothing if "Custom" is already selected or is not in the limited list.
        if(currentPlanResolution != null && currentPlanResolution.captionKey.Equals("Custom"))
            return;

        for (int i = 0; i < limitedPlanResolutions.Count; i++)
        {
            if (limitedPlanResolutions[i].captionKey.Equals("Custom")){
                currentPlanResolution = limitedPlanResolutions[i];
                planRatiosDD.SetValue(i);
            }
        }
    }

    public void SubmitPadding()
    {
        int pad = CUtility.ToInt(padding.text, 0);
        // The padding is capped at a third of the smaller side. For example, at 1200×900 the cap
        // is 300, so a padding of 400 becomes 300.
        int maxMiddle = Mathf.Min(CUtility.ToInt(PlanWidth, 0), CUtility.ToInt(PlanHeight, 0)) / 3;
        if (pad > maxMiddle)
            padding.SetText(maxMiddle.ToString());

        currentFlat.wSettings.planPadding = padding.text;
        UpdateSettings();
    }

    public void SubmitCamRot()
    {
        // While the plan is being centred, rotation is locked and the field is reset to the stored
        // value.
        if (HiddenControlPanel.PlanCentering)
        {
            cam_rot.SetText(currentFlat.wSettings.planRotation);
            return;
        }
        float camA;
        if (float.TryParse(cam_rot.text, out camA))
        {
            // The angle is normalised before it is stored. Only the camera's Y rotation changes; X
            // and Z stay the same.
            camA = FUtilities.ClampAngle(camA);
            currentFlat.wSettings.planRotation = camA.ToString();
            CCamera.main.transform.eulerAngles = new Vector3(CCamera.main.transform.eulerAngles.x, camA, CCamera.main.transform.eulerAngles.z);
        }
        // The camera is positioned again, the settings are pushed, and the fields are refreshed
        // even when the typed angle did not parse.
        HiddenControlPanel.UpdateCameraPosition(currentFlat, HiddenControlPanel.GUIWidgetPage.Plan);
        UpdateSettings();
        UpdateStrings();
    }
    #endregion



    /// <summary>
    /// Changes Fit in plane frame size
    /// </summary>
    /// <param name="_val">If <c>true</c> [_val].</param>
    public void OnFITChange(bool _val)
    {
        // Stored in the shared client configuration, so the choice also applies to later exports
        // and openings.
        UGlobalParameters.clientConfig.autoScalePlanSize = _val;
        UpdateFittedSize(UGlobalParameters.clientConfig.autoScalePlanSize);
    }
    public void SubmitSwapResolution()
    {
        // Swaps the field texts and stores both. Orientation and the frame are not updated here.
        string tmpRS = res_x.text;
        res_x.text = res_y.text;
        res_y.text = tmpRS;
        PlanWidth = res_x.text;
        PlanHeight = res_y.text;
        UpdateSettings();
    }

    public void OnChangeRatio(int _val)
    {
        if (limitedPlanResolutions.Count >= _val)
        {
            // The chosen preset is stored per floor. A fixed preset redraws the frame and rewrites
            // width and height; "Custom" instead takes the current field values as its resolution.
            currentPlanResolution = limitedPlanResolutions[_val];
            currentFlat.currentFloor.SetOption("planExportRatioPreset", currentPlanResolution.captionKey);
            if (!currentPlanResolution.captionKey.Equals("Custom"))
            {
                frame.SetFrameResolution(currentPlanResolution, albumOrientation.isOn);
                UpdateResolutions();
                return;
            }
            currentPlanResolution.SetResolution(res_x.text, res_y.text);
        }
    }

    public void OnChangeOrientation(bool _val)
    {
        // Calls with false are ignored, so only the toggle that is switching on saves the
        // orientation and redraws.
        if (!_val)
            return;
        currentFlat.currentFloor.SetOption("planExportOrientation", albumOrientation.isOn ? "1" : "0");
        frame.SetFrameResolution(currentPlanResolution, albumOrientation.isOn);
        UpdateResolutions();
    }

    public void UpdateResolutions()
    {
        // Album puts the larger preset side in the width and book puts it in the height. For
        // example, a preset of (1414, 1000) in book orientation gives a width of 1000 and a height
        // of 1414.
        if (albumOrientation.isOn)
        {
            PlanWidth = Mathf.RoundToInt(Mathf.Max(currentPlanResolution.resolution.x, currentPlanResolution.resolution.y)).ToString();
            PlanHeight =  Mathf.RoundToInt(Mathf.Min(currentPlanResolution.resolution.x, currentPlanResolution.resolution.y)).ToString();
        }
        else
        {
            PlanWidth = Mathf.RoundToInt(Mathf.Min(currentPlanResolution.resolution.x, currentPlanResolution.resolution.y)).ToString();
            PlanHeight =  Mathf.RoundToInt(Mathf.Max(currentPlanResolution.resolution.x, currentPlanResolution.resolution.y)).ToString();
        }
        
        res_y.SetText(PlanHeight);
        res_x.SetText(PlanWidth);
    }

    /// <summary>
    /// Updates the size of the plan, if Fit selected
    /// </summary>
    /// <param name="val">If <c>true</c> [val].</param>
    void UpdateFittedSize(bool val)
    {
        // Computes a bounds-based size from the current width, height and stored rotation. Fitting
        // uses both sides of that size; otherwise the larger side is used for a square, so
        // 1800×1200 becomes 1800×1800.
        Vector2 bFrameSize = FUtilities.RecountSizeByBoundsScene(new Vector2(float.Parse(PlanWidth), float.Parse(PlanHeight)), CUtility.ToFloat(currentFlat.wSettings.planRotation,0));
        string frameSize = "";
        if (val)
        {
            PlanWidth = frameSize = Mathf.RoundToInt(bFrameSize.x).ToString();
            res_x.text = frameSize;
            PlanHeight = frameSize = Mathf.RoundToInt(bFrameSize.y).ToString();
            res_y.text = frameSize;
        }
        else
        {
                PlanWidth = frameSize = PlanHeight = Mathf.RoundToInt(Mathf.Max(bFrameSize.x, bFrameSize.y)).ToString();
                res_y.text = frameSize;
                res_x.text = frameSize;
        }
    }

    private void SaveCurrentExportOptions()
    {
        // The keys written here are the ones RestoreLasExportedParams reads. The data is saved as
        // JSON in the floor option "lastExportParams".
        Hashtable exportParams = new Hashtable();

        CUtility.TrySetVector3(exportParams, "camPos", CCamera.current.transform.position);
        exportParams.Add("camZoom", CCamera.current.orthographicSize);
        exportParams.Add("camRot", cam_rot.text);
        if (currentPlanResolution != null)
            exportParams.Add("resKey", currentPlanResolution.captionKey);
        exportParams.Add("x", res_x.text);
        exportParams.Add("y", res_y.text);
        exportParams.Add("album", albumOrientation.isOn);
        
        currentFlat.currentFloor.SetOption("lastExportParams", JSON.JsonEncodeH(exportParams));
    }

    public void RestoreLastParams()
    {
        // Runs the restore and discards its result.
        RestoreLasExportedParams();
    }
    
    private bool RestoreLasExportedParams()
    {
        // Returns false when no saved data exists, when it is empty, or when it cannot be decoded,
        // so the caller falls back to the preset.
        if (!currentFlat.currentFloor.HasOption("lastExportParams"))
            return false;
        string data = currentFlat.currentFloor.GetOption("lastExportParams", "");
        if (string.IsNullOrEmpty(data))
            return false;

        Hashtable decodedData = JSON.JsonDecodeH(data);
        if (decodedData == null)
            return false;
        
        // Returns true as soon as the camera move starts. Rotation, preset and custom sizes are
        // applied only in the callback after the move, and saved camera values fall back to the
        // current ones.
        CommonHelper.RunCoroutine(CameraControl.handler.MoveToPosIE(
            CUtility.TryGetVector3(decodedData, "camPos", CameraControl.handler.tempCamPos), 
            CUtility.TryGetFloat(decodedData, "camZoom", CCamera.main.orthographicSize), 4f),
            () =>
            {
                cam_rot.SetText(CUtility.TryGetString(decodedData, "camRot", "0"));
                // The rotation goes through SubmitCamRot, so the same angle normalisation and
                // camera update apply as when it is typed.
                SubmitCamRot();
                string resKey = CUtility.TryGetString(decodedData, "resKey", "");
                if (!string.IsNullOrEmpty(resKey))
                {
                    for (int i = 0; i < limitedPlanResolutions.Count; i++)
                    {
                        if (limitedPlanResolutions[i].captionKey.Equals(resKey))
                        {
                            planRatiosDD.value = i;
                            OnChangeRatio(i);
                            planRatiosDD.RefreshShownValue();
                            break;
                        }
                    }

                    if (currentPlanResolution != null && currentPlanResolution.captionKey.Equals("Custom"))
                    {
                        // Saved custom sizes are sent through onEndEdit, so the same clamping and
                        // aspect rules apply as for typed input.
                        res_x.onEndEdit.Invoke(CUtility.TryGetString(decodedData, "x", res_x.text));
                        res_y.onEndEdit.Invoke(CUtility.TryGetString(decodedData, "y", res_y.text));
                    }
                }
            });
        return true;
    }
    #endregion
}
