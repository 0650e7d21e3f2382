/*
 * Builds the editor's top toolbar from a UXML template and keeps it in step with the app:
 * undo/redo, ruler, render-related toggles, the project name and save status, the store balance,
 * settings, notifications, the field-of-view slider, and the shape and wall-plan tool strips. Init
 * runs once. It wires element callbacks, tooltips and BindingData links to URGui.handler and other
 * sources, and subscribes to project events. Most clicks log an analytics action and then raise a
 * public callback for the owning code to handle, while the setter properties push outside state
 * back into the toggles. Show attaches the root element and subscribes to store events; hiding
 * detaches it and unsubscribes. The mode handlers (shapes, walls plan, isolate, locked project)
 * swap which blocks are visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ModelsEngine;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UIElements;
using Vector2 = UnityEngine.Vector2;


public class UITTopPanel
{
    /// <summary>
    /// Callbacks for the owning code, raised after the analytics action is logged. They are invoked
    /// with ?. so any of them may stay unassigned.
    /// </summary>
    public Action onUndo;
    public Action onRedo;
    public Action onShowHistory;
    public Action onShowStore;
    public Action onOpenProjects;
    public Action onOpenGallery;
    public Action onOpenDesignProject;

    /// <summary>
    /// Toggle callbacks that receive the toggle's new value.
    /// </summary>
    public Action<bool> onRulerToggle;
    public Action<bool> onSunToggle;
    public Action<bool> onPanoToggle;
    public Action<bool> onPlanToggle;
    public Action<bool> onRenderToggle;

    /// <summary>
    /// These are static, so their subscribers hear the buttons of every UITTopPanel instance, not
    /// one in particular.
    /// </summary>
    public static Action OnCloseWallsPlansButton;
    public static Action OnShowWPExportButton;

    public static Action OnCloseShapesUIButton;
    public static Action<Shape.ShapeType> OnDragShapeButton;
    
    private VisualElement parent;
    private VisualElement main;
    private VisualElement urBlok;
    private VisualElement projNameBlok;
    private VisualElement renderBlok;
    private VisualElement userBlok;
    private VisualElement trialBlok;
    private VisualElement lockedProjBlok;
    private VisualElement balanceButton;
    private PInputField projectNameInput;
    private PIconButton statusIconButton;
    private VisualElement sliderBlok;

    private UITFloorsList uITFloorsList;
    private PSlider fovSlider;

    private UITSettingsPanel settingsPanel;
    private UITProjectActionsPanel actionsPanel;

    private VisualElement updateTariffButton;
    private PIconButton showExport;
    private ProjectEventsSubscriber flatSubscriber;

    /// <summary>
    /// Set at the start of Init. OnTariffChange checks it because the elements it touches are null
    /// before Init.
    /// </summary>
    private bool inited = false;

    /// <summary>
    /// Stops SaveStatusIconAnimator from starting a second loop while one is still running.
    /// </summary>
    private bool animatorRunning = false;

    public void Init(VisualElement _parent, UITScreenAreaController leftScreenAreaController)
    {
        // A repeated Init returns here, so handlers, bindings and static subscriptions are never
        // registered twice.
        if (inited) return;
        inited = true;
        
        // Keeps an existing subscriber if one is already set. The three handlers receive project
        // changes, save results and view-mode changes.
        flatSubscriber = flatSubscriber ?? new ProjectEventsSubscriber(OnCurrentProjectChange, onProjectSaved: OnProjectSaved, onProjectViewModeChange: OnProjectViewModeChange);
        flatSubscriber.Subscribe(true);
        
        // main is the "RootPanel" element inside the template instance, not the instance root.
        // Later code reaches sibling containers through main.parent.
        main = UXMLElements.DefaultElements.topPanel.Instantiate().Q<VisualElement>("RootPanel");
        parent = _parent;

        urBlok = main.Q<VisualElement>("URBlok");
        // Undo and Redo assign clicked with =, replacing any earlier handler. Most other buttons
        // here add with +=.
        urBlok.Q<PIconButton>("UndoButton").clicked = OnUndo;
        _ = new UITTooltipObject(urBlok.Q<PIconButton>("UndoButton"), "220_undo");
        urBlok.Q<PIconButton>("RedoButton").clicked = OnRedo;
        _ = new UITTooltipObject(urBlok.Q<PIconButton>("RedoButton"), "221_redo");
        urBlok.Q<PToggleContainer>("RulerToggle").onValueChanged += v =>
        {
            AnalitycsSender.AddAction("uitop.rulertoggle", v.ToString(), true);
            OnStartRuler(v);
        };

        // Ties the handler's RulerModeEnabled to the RulerActivated setter, so a ruler mode
        // switched on or off elsewhere is reflected in the toggle's highlight and value.
        new BindingData<bool, bool>(URGui.handler, nameof(URGui.handler.RulerModeEnabled), this, nameof(RulerActivated));
        _ = new UITTooltipObject(urBlok.Q<PToggleContainer>("RulerToggle"), "ruler", "helper-rulertoggle", ScrollViewMode.Vertical);

        projNameBlok = main.Q<VisualElement>("ProjectNameBlok");
        projectNameInput = projNameBlok.Q<PInputField>();
      
        statusIconButton = projNameBlok.Q<PIconButton>("StatusIconButton");
        statusIconButton.clicked = OnStatusIconClick;
        // AddLastSaveTime fills the last save time into the translated caption's format string
        // when the tooltip is shown. The error icon's tooltip has no formatter.
        _ = new UITTooltipObject(statusIconButton.Q<VisualElement>("icon-normal"), "project saved in cloud at time", captionFormater: AddLastSaveTime);
        _ = new UITTooltipObject(statusIconButton.Q<VisualElement>("icon-local"), "project saved local at time", captionFormater: AddLastSaveTime);
        _ = new UITTooltipObject(statusIconButton.Q<VisualElement>("icon-error"), "project saved error");
        // Both submitting and ending the edit route to the same rename handler.
        projectNameInput.onSubmit += OnSubmitProjectRename;
        projectNameInput.onEndEdit += OnSubmitProjectRename;
        // SetValueWithoutNotify keeps a name change coming from elsewhere from re-entering
        // OnSubmitProjectRename through onSubmit.
        URGui.handler.onProjectNameChange += val => projectNameInput.SetValueWithoutNotify(val);

        renderBlok = main.Q<VisualElement>("RenderBlok");
        renderBlok.Q<PToggleContainer>("SunToggle").onValueChanged += v =>
        {
            AnalitycsSender.AddAction("uitop.sun", v.ToString(), true);
            OnSunToggle(v);
        };
        _ = new UITTooltipObject(renderBlok.Q<PToggleContainer>("SunToggle"), "sun light", "helper-sun", ScrollViewMode.Vertical);
        renderBlok.Q<PToggleContainer>("PanoToggle").onValueChanged += v =>
        {
            AnalitycsSender.AddAction("uitop.loadpano", v.ToString(), true);
            OnPanoToggle(v);
        };
        _ = new UITTooltipObject(renderBlok.Q<PToggleContainer>("PanoToggle"), "panorama", "helper-panorama", ScrollViewMode.Vertical);
        renderBlok.Q<PToggleContainer>("PlanToggle").onValueChanged += v =>
        {
            AnalitycsSender.AddAction("uitop.exportplan", v.ToString(), true);
            OnPlanToggle(v);
        };
        _ = new UITTooltipObject(renderBlok.Q<PToggleContainer>("PlanToggle"), "Plan_export", "helper-exportplan", ScrollViewMode.Vertical);

        renderBlok.Q<PToggleContainer>("RenderToggle").onValueChanged += v =>
        {
            // Analytics are logged only when the render toggle is switched on. The callback fires
            // in both directions.
            if (v) AnalitycsSender.AddAction("uitop.createscreenshotbutton", "", true);
            OnRenderToggle(v);
        };
        _ = new UITTooltipObject(renderBlok.Q<PToggleContainer>("RenderToggle"), "215_create_screenshot", "helper-createscreenshotbutton", ScrollViewMode.Vertical);
        // Mirrors RenderModeEnabled into the toggle, so leaving render mode elsewhere clears the
        // button.
        new BindingData<bool, bool>(URGui.handler, nameof(URGui.handler.RenderModeEnabled), this, nameof(ShowRenderMode));
        var galButton = renderBlok.Q<VisualElement>("GalleryButton");
        var galleryActionsBlok = galButton.Q<VisualElement>("ActionsList");
        galButton.RegisterCallback<PointerEnterEvent>(OnPointerOver);
        // Leaving the gallery button hides the list again, so the list exists only while the
        // pointer is over the button.
        galButton.RegisterCallback<PointerLeaveEvent>(ev => { galleryActionsBlok.SetVisible(false); });

        // Shows the gallery action list on hover only when the gallery button is enabled in the
        // hierarchy. The estimate entry is shown only when the language is "ru" and the tariff
        // allows estimate export.
        void OnPointerOver(PointerEnterEvent ev)
        {
            if (!galButton.enabledInHierarchy)
                return;
            galleryActionsBlok.SetVisible(true);
            galleryActionsBlok.BringToFront();
            var openEstimateButton = galleryActionsBlok.Q<VisualElement>("OpenEstimate");
            openEstimateButton.SetVisible(UGlobalParameters.lang.Equals("ru") && StoreManager.Tariff.AllowExportEstimate);
        }

        galleryActionsBlok.Q<VisualElement>("OpenGallery").AddManipulator(new Clickable(OnOpenGallery));
        galleryActionsBlok.Q<VisualElement>("OpenGallery").Q<Label>().BindLabel("project gallery");
        galleryActionsBlok.Q<VisualElement>("OpenDesignProject").AddManipulator(new Clickable(OnOpenDesignProject));
        galleryActionsBlok.Q<VisualElement>("OpenDesignProject").Q<Label>().BindLabel("design project");
        galleryActionsBlok.Q<VisualElement>("OpenDesignProject").BindElement(LockedElementManager.LockedElementType.diamondMiddleRight, "editor.designProject", "locked.designProject");

        galleryActionsBlok.Q<VisualElement>("OpenEstimate").AddManipulator(new Clickable(() =>
        {
            AnalitycsSender.AddAction("uitop.startcreatesmeta", "", true);
            HiddenControlPanel.ExportEstimateStatic();
        }));
        galleryActionsBlok.Q<VisualElement>("OpenEstimate").Q<Label>().BindLabel("estimate");

        uITFloorsList = new UITFloorsList();
        uITFloorsList.Init(renderBlok);

        userBlok = main.Q<VisualElement>("UserBlok");
        userBlok.Q<PIconButton>("ShopButton").clicked += OnShowStore;
        _ = new UITTooltipObject(userBlok.Q<PIconButton>("ShopButton"), "shop");
        userBlok.Q<PIconButton>("ProjectsButton").clicked += OnOpenProjects;
        userBlok.Q<PIconButton>("ProjectsButton").Q<Label>().BindLabel("projects");
        
        // The settings panel lives in a "SettingsParent" sibling under main.parent. Its own close
        // event routes through OnSettingsToggle(false).
        settingsPanel = new UITSettingsPanel(main.parent.Q<VisualElement>("SettingsParent"), UITMain.RightScreenAreaController);
        settingsPanel.onClose += () => OnSettingsToggle(false);
        userBlok.Q<PToggleContainer>("SettingsToggle").onValueChanged += v =>
        {
            AnalitycsSender.AddAction("uitop.projectsettings", v.ToString(), true);
            OnSettingsToggle(v);
        };
        // Bound by the string name of ShowSettingsPanel, so the toggle highlight follows
        // settingsPanel.isActive however the panel was opened or closed.
        new BindingData<bool, bool>(settingsPanel, nameof(settingsPanel.isActive), this, "ShowSettingsPanel");
        _ = new UITTooltipObject(userBlok.Q<PToggleContainer>("SettingsToggle"), "2_settings");
        // Opening an old-style action window closes the settings panel.
        ActiveWindowController.OnOpenOldActionWindow += () => OnSettingsToggle(false);

        SetupFov();

        trialBlok = main.Q<VisualElement>("TrialBlok");
        trialBlok.Q<VisualElement>("Button").AddManipulator(new Clickable(() =>
        {
            AnalitycsSender.AddAction("uitop.trialbutton", "", true);
            UIAPI.OpenQuickStoreByTariff("proplus", "buy_proplus_from_trial");
        }));
        // InitBalanceBlok must run inside Init because OnTariffChange and UpdateBalance use
        // balanceButton without a null check.
        InitBalanceBlok();

        actionsPanel = new UITProjectActionsPanel(main.parent.Q<VisualElement>("ActionsParent"), leftScreenAreaController);

        var notificationBlok = main.Q<VisualElement>("NotificationBlok");
        var notificationButton = notificationBlok.Q<PIconButton>();
        // Inactive objects are included in the search. If no NotificationUI exists, the count
        // badge, the button click and the highlight binding are all skipped, but marking as read
        // still hides the badge.
        var notificationUI = UnityEngine.Object.FindAnyObjectByType<NotificationUI>(FindObjectsInactive.Include);
        if (notificationUI != null)
        {
            NotificationManager.AddDelegate(res =>
            {
                // The badge is hidden when the count is zero and otherwise shows the count, for
                // example 3 unread gives "3".
                notificationBlok.Q<Label>().SetVisible(res.Count() > 0);
                notificationBlok.Q<Label>().text = res.Count().ToString();
            });
            notificationButton.clicked += () => notificationUI.ShowList(true);
            new BindingData<bool, bool>(notificationUI, nameof(notificationUI.IsActive), this, "NotificationActive");
        }

        NotificationManager.onMarkAsRead += () => notificationBlok.Q<Label>().SetVisible(false);

        var shapesUI = new UITShapesUI();
        shapesUI.Init(main, CloseShapesUIButton, DragShapeButton);
        ShapesUI.OnShowShapesUI += OnShowShapesUI;

        InitWallsPlans();
        WallsPlanUI.OnShowWallsPlansUI += OnShowWallsPlans;

        lockedProjBlok = main.Q<VisualElement>("LockedProjectBlok");
        lockedProjBlok.Q<Label>("projectLockedLabel").BindLabel("projectlocked");
        updateTariffButton = lockedProjBlok.Q<VisualElement>("UpGradeTarifBUtton").Q<VisualElement>("RootElement");
        updateTariffButton.AddManipulator(new Clickable(() =>
        {
            AnalitycsSender.AddAction("uitop.upgradetarif", "", true);
            URGui.handler.OpenURL("/cabinet/tariff-managment/?tariff=proplus");
        }));
        updateTariffButton.Q<Label>().BindLabel("upgrade tarif");

        var noInternetBlok = main.Q<VisualElement>("NoInternetBlok");
        noInternetBlok.Q<Label>().BindLabel("check internet");
        // The no-internet block follows the connection-lost flag directly: true shows it and false
        // hides it.
        StatusManager.onLostConnection += val => noInternetBlok.SetVisible(val);
      
        var modelImportCaption = main.Q<VisualElement>("ImportModelCaptionBlok");
        modelImportCaption.Q<Label>("Caption").BindLabel("model settings");
        // The import-model caption's back button hides the import UI through UITMain.
        modelImportCaption.Q<PIconButton>("BackButton").clicked += () => UITMain.HideImportModelUI();
    }

    string AddLastSaveTime(string formatString)
    {
        // Converts the current project's last save timestamp to local time and inserts it as {0}
        // in day.month.two-digit-year hours:minutes:seconds form. It needs CurrentProject to be
        // non-null.
        return string.Format(formatString, PostUtility.TimeStumpToLocalTime(flatSubscriber.CurrentProject.LastSaveProjectTimeStump).ToString("dd.MM.yy HH:mm:ss"));
    }

    private void CloseShapesUIButton()
        => OnCloseShapesUIButton?.Invoke();

    private void DragShapeButton(Shape.ShapeType t)
        => OnDragShapeButton?.Invoke(t);

    private void OnCurrentProjectChange(Project project)
    {
        // Project events can arrive before Init has built the input. The null check skips them
        // until then.
        if (projectNameInput != null)
        {            
            // A null project gives an empty name and a not-locked state.
            projectNameInput.SetValueWithoutNotify(project?.ProjectName ?? "");            
            OnShowLockedProject(project?.Flat.ViewOnly ?? false);
            if (updateTariffButton != null && lockedProjBlok != null && project != null)
            {
                // The upgrade button appears only outside a team. The label is unbound before
                // rebinding so it follows one translation key at a time.
                updateTariffButton.SetVisible(!project.InTeam);
                lockedProjBlok.Q<Label>("viewOnlyLabel").UnBindLabel();
                lockedProjBlok.Q<Label>("viewOnlyLabel").BindLabel(project.InTeam ? "viewonly in team" : "viewonly");
            }
        }
    }

    /// <summary>
    /// Show(true) and Show(false) are expected to alternate, because each Show(true) adds the store
    /// handlers again.
    /// </summary>
    public void Show(bool _show)
    {
        if (_show)
        {
            parent?.Add(main);
            StoreManager.OnUpdateStore += OnUpdateStore;
            StoreManager.OnTariffChange += OnTariffChange;
            UpdateBalance();
            // Called directly with no data to apply the current team and tariff state immediately,
            // not only when the next store event arrives.
            OnTariffChange();
        }
        else
        {
            // Hiding also closes the project actions panel and stops balance and tariff updates to
            // the detached panel.
            main.RemoveFromHierarchy();
            HideActionPanel();
            StoreManager.OnUpdateStore -= OnUpdateStore;
            StoreManager.OnTariffChange -= OnTariffChange;
        }
    }

    public void HideActionPanel() => actionsPanel.Show(false);

    private void OnSubmitProjectRename(string _val)
    {
        AnalitycsSender.AddAction("uitop.renameproject", _val, true);
        UGlobalParameters.handler.OnProjectNameChange(_val);
    }

    private void OnTariffChange(Hashtable data = null)
    {
        if (!inited) return;
        // Read-only means a team member whose team access mask lacks the balance right. Such users
        // get a disabled balance button, and team users never see the shop button.
        var readOnly = UGlobalParameters.CurrentUser.InTeam && !TeamObject.CanAccess(UGlobalParameters.CurrentUser.CurrentTeam.AccessMask, TeamObject.AccesRules.ACL_BALANCE);
        balanceButton.SetEnabled(!readOnly);
        userBlok.Q<PIconButton>("ShopButton").SetVisible(!UGlobalParameters.CurrentUser.InTeam);
        // Plan export stays disabled until the wall-plan goods are loaded. showExport is set in
        // InitWallsPlans.
        showExport?.SetEnabled(StoreManager.wallPlanGoods != null);
    }

    private void InitBalanceBlok()
    {
        balanceButton = main.Q<VisualElement>("BalanceButton");
        balanceButton.AddManipulator(new Clickable(OnBalanceButtonClick));
        _ = new UITTooltipObject(balanceButton, "token balance");
    }

    private void OnBalanceButtonClick()
    {
        UIAPI.OpenCabinet("balance");
    }

    private void UpdateBalance()
    {
        // Does nothing until the tariff is initialised, so Show may leave the block blank until an
        // OnUpdateStore event arrives.
        if (!StoreManager.Tariff.Inited) return;
        balanceButton.Q<Label>("tariffname").text = StoreManager.Tariff.Name;
        // "f0" shows the total balance rounded to a whole number.
        balanceButton.Q<Label>("balance").text = StoreManager.CurrentBalance.Total.ToString("f0");
        var daysLabel = balanceButton.Q<Label>("days");
        daysLabel.SetVisible(StoreManager.Tariff.IsTrial);
        balanceButton.Q<VisualElement>("circle").SetVisible(StoreManager.Tariff.IsTrial);
        // Remaining days are the hours left divided by 24, rounded up and clamped to 1..100000.
        // For example, 30 hours left gives 1.25, shown as 2; an expired trial gives a negative
        // value, shown as 1.
        var d = Mathf.Clamp((int)Mathf.Ceil((float)(StoreManager.Tariff.ExpireDate - DateTime.UtcNow).TotalHours / 24f), 1, 100000);
        // Passes the translated one/two/many day forms so the word agrees with the number d.
        daysLabel.text = string.Format("{0} {1}", d,
          CUtility.Declension(d, new[] { LanguageManager.GetTranslateWord("one_day"), LanguageManager.GetTranslateWord("two_days"), LanguageManager.GetTranslateWord("many_days") }));
    }

    private void OnUndo()
    {
        AnalitycsSender.AddAction("uitop.undo", "", true);
        onUndo?.Invoke();
    }
    private void OnRedo()
    {
        AnalitycsSender.AddAction("uitop.redo", "", true);
        onRedo?.Invoke();
    }

    /// <summary>
    /// This setter and the similar ones below only update the toggle's highlight class and value.
    /// They never call the on*Toggle callbacks themselves.
    /// </summary>
    public bool RulerActivated { set {
            urBlok.Q<PToggleContainer>("RulerToggle").EnableInClassList("icon-button-selected", value);
            urBlok.Q<PToggleContainer>("RulerToggle").SetValue(value, false);
        } }

    /// <summary>
    /// Bound to NotificationUI.IsActive in Init so the notification button is highlighted while the
    /// list is open.
    /// </summary>
    public bool NotificationActive { set { main.Q<PIconButton>("NotificationButton").EnableInClassList("icon-button-selected", value); } }
    private void OnStartRuler(bool _val) => onRulerToggle?.Invoke(_val);

    /// <summary>
    /// SunModeActivated, ShowPanoWindow and ShowPlanExport are not bound here. The owning code sets
    /// them.
    /// </summary>
    public bool SunModeActivated { set {
            renderBlok.Q<PToggleContainer>("SunToggle").EnableInClassList("icon-button-selected", value);
            renderBlok.Q<PToggleContainer>("SunToggle").SetValue(value, false);
        } }
    private void OnSunToggle(bool _val) => onSunToggle?.Invoke(_val);

    public bool ShowPanoWindow { set {
            renderBlok.Q<PToggleContainer>("PanoToggle").EnableInClassList("icon-button-selected", value);
            renderBlok.Q<PToggleContainer>("PanoToggle").SetValue(value, false);
        } }
    private void OnPanoToggle(bool _val) => onPanoToggle?.Invoke(_val);

    public bool ShowRenderMode
    {
        set
        {
            renderBlok.Q<PToggleContainer>("RenderToggle").EnableInClassList("icon-button-selected", value);
            renderBlok.Q<PToggleContainer>("RenderToggle").SetValue(value, false);
        }
    }
    private void OnRenderToggle(bool _val) => onRenderToggle?.Invoke(_val);

    public bool ShowPlanExport { set {
            renderBlok.Q<PToggleContainer>("PlanToggle").EnableInClassList("icon-button-selected", value);
            renderBlok.Q<PToggleContainer>("PlanToggle").SetValue(value, false);
        } }
    private void OnPlanToggle(bool _val) => onPlanToggle?.Invoke(_val);

    public bool ShowSettingsPanel
    {
        set
        {
            userBlok.Q<PToggleContainer>("SettingsToggle").EnableInClassList("icon-button-selected", value);
            userBlok.Q<PToggleContainer>("SettingsToggle").SetValue(value, false);
        }
    }
    /// <summary>
    /// Before Init settingsPanel is null and the call is ignored.
    /// </summary>
    public void OnSettingsToggle(bool _val)
    {
        if (settingsPanel != null)
            settingsPanel.Show(_val);
    }

    /// <summary>
    /// The status icon opens the project actions panel and also raises onShowHistory.
    /// </summary>
    private void OnStatusIconClick()
    {
        actionsPanel?.Show(true);
        onShowHistory?.Invoke();
        AnalitycsSender.AddAction("uitop.showactionlist","",true);
    }

    private void OnProjectSaved(SaveProjectStatus status)
    {
        // A cancelled save leaves the icons as they were. Otherwise each icon is shown only when
        // its status matches, so any other status hides all three.
        if (status == SaveProjectStatus.Canceled)
            return;

        statusIconButton.Q<VisualElement>("icon-normal").SetVisible(status == SaveProjectStatus.Successfully);
        statusIconButton.Q<VisualElement>("icon-local").SetVisible(status == SaveProjectStatus.SuccessfullyLocal);
        statusIconButton.Q<VisualElement>("icon-error").SetVisible(status == SaveProjectStatus.Error);
    }

    /// <summary>
    /// Loops once per yielded step while a current project exists. During a save it pulses the
    /// status icon's opacity with PingPong, for example 1 at the start, 0.5 once sin reaches 1.5,
    /// and 0 at 2, and it restores the previous opacity when the save ends. The flag is cleared
    /// once the project becomes null.
    /// </summary>
    async Task SaveStatusIconAnimator()
    {
        if (animatorRunning) return;
        animatorRunning = true;
        while (flatSubscriber?.CurrentProject != null)
        {
            if (flatSubscriber?.CurrentProject?.SaveInProcess == true)
            {
#pragma warning disable CS0436
                float sin = 1f;
                var oldOpacity = statusIconButton.style.opacity;

                while (flatSubscriber?.CurrentProject?.SaveInProcess == true)
                {
                    statusIconButton.style.opacity = Mathf.PingPong(sin, 1f);
                    await Task.Yield();
                    // Advancing by deltaTime times 3 makes one fade from full to zero take about a
                    // third of a second.
                    sin += Time.deltaTime * 3f;
                }
              
                statusIconButton.style.opacity = oldOpacity;
#pragma warning restore CS0436
            }

            await Task.Yield();
        }

        animatorRunning = false;
    }

    private void OnProjectViewModeChange(ProjectViewMode mode)
    {
        // Only the 2D and pre-3D modes change the slider's visibility. Any other mode leaves it as
        // it is.
        if (mode == ProjectViewMode.In2D)
        {
            sliderBlok?.SetVisible(false);
        }
        else if (mode == ProjectViewMode.InPre3D)
        {
            sliderBlok?.SetVisible(true);
        }
    }

    private void OnShowStore()
    {
        AnalitycsSender.AddAction("uitop.storebutton", "", true);
        onShowStore?.Invoke();
    }
    private void OnOpenProjects()
    {
        AnalitycsSender.AddAction("uitop.myprojects", "", true);
        onOpenProjects?.Invoke();
    }
    private void OnOpenGallery()
    {
        AnalitycsSender.AddAction("uitop.showgallery", "", true);
        onOpenGallery?.Invoke();
    }
    private void OnOpenDesignProject()
    {
        AnalitycsSender.AddAction("uitop.showdesignproject", "", true);
        onOpenDesignProject?.Invoke();
    }

    private void SetupFov()
    {
        sliderBlok = main.Q<VisualElement>("CenterBlok").Q<VisualElement>("SliderBlok");
        var plusButton = sliderBlok.Q<VisualElement>(nameof(CommonClasses.PlusButton));
        var minusButton = sliderBlok.Q<VisualElement>(nameof(CommonClasses.MinusButton));
        // Holding plus lowers the field of view by 10 degrees per second, which zooms in, and
        // holding minus raises it. Each press starts a coroutine that runs while the left mouse
        // button is held.
        plusButton.RegisterCallback<PointerDownEvent>(ev => CommonHelper.RunCoroutine(SetFov(-10)));
        minusButton.RegisterCallback<PointerDownEvent>(ev => CommonHelper.RunCoroutine(SetFov(10)));

        fovSlider = new PSlider();
        // Reversed so that the slider's direction matches the zoom direction of the plus and minus
        // buttons, with a smaller field of view meaning more zoom.
        fovSlider.ReversedDirection = true;
        sliderBlok.Q<VisualElement>(nameof(CommonClasses.SliderParent)).Add(fovSlider);
        // The slider starts at the camera's current field of view, limited to the range 30 to 120.
        fovSlider.Show(URGui.handler.mainCameraFov, 30, 120);
        fovSlider.ShowActiveArea = false;
        fovSlider.Thumb.EnableInClassList("ds_ThumbStyle", false);
        fovSlider.Thumb.EnableInClassList("vs_ThumbStyle", true);
        // A two-way binding: dragging the slider writes mainCameraFov, and camera changes move the
        // slider.
        new BindingData<float, float>(URGui.handler, nameof(URGui.handler.mainCameraFov), this, nameof(FovSliderValue), BindingData<float, float>.Direction.Both);
        // Hidden at start. OnProjectViewModeChange shows it in pre-3D mode.
        sliderBlok.SetVisible(false);
    }

    public float FovSliderValue
    {
        get => fovSlider.Value;
        set
        {
            // The setter tolerates a missing slider, but the getter does not.
            if (fovSlider != null)
            {
                fovSlider.Value = value;
                fovSlider.UpdatePositions();
            }
        }
    }

    private IEnumerator SetFov(float step)
    {
        // Accumulates from the camera's field of view at press time and clamps each frame to the
        // slider limits. For example, holding plus for half a second from 60 gives 55.
        float fov = URGui.handler.mainCameraFov;
        while(Input.GetMouseButton(0))
        {
            fov += step * Time.deltaTime;
            URGui.handler.mainCameraFov = Mathf.Clamp(fov, fovSlider.MinLimit, fovSlider.MaxLimit);
            yield return null;
        }
    }

    private void OnUpdateStore(Hashtable data) => UpdateBalance();

    /// <summary>
    /// Shapes mode shows the shapes caption and strip, and hides the slider, ruler, project name,
    /// render block and mode buttons. Closing it shows them again regardless of the view mode.
    /// </summary>
    private void OnShowShapesUI(bool _show)
    {
        main.Q<VisualElement>("ShapesUICaptionBlok").SetVisible(_show);
        main.Q<VisualElement>("CenterBlok").Q<VisualElement>("SliderBlok").SetVisible(!_show);
        main.Q<VisualElement>("CenterBlok").Q<VisualElement>("ShapesBlok").SetVisible(_show);
        main.Q<VisualElement>("RulerBlok").SetVisible(!_show);
        projNameBlok.SetVisible(!_show);
        renderBlok.SetVisible(!_show);
        userBlok.Q<VisualElement>("ModeButtons").SetVisible(!_show);
    }

    /// <summary>
    /// Isolate mode swaps the blocks for the import-model caption and always closes settings. The
    /// user block is disabled only when both _show and disableUserBlok are true, and it is
    /// re-enabled in every other case.
    /// </summary>
    public void OnIsolateMode(bool _show, bool disableUserBlok = false)
    {
        main.Q<VisualElement>("ImportModelCaptionBlok").SetVisible(_show);
        main.Q<VisualElement>("CenterBlok").Q<VisualElement>("SliderBlok").SetVisible(!_show);
        urBlok.SetVisible(!_show);
        projNameBlok.SetVisible(!_show);
        renderBlok.SetVisible(!_show);
        userBlok.Q<VisualElement>("ModeButtons").SetVisible(!_show);
        settingsPanel.Show(false);

        if (_show && disableUserBlok)
        {
            userBlok.SetEnabled(false);
        }
        else
        {
            userBlok.SetEnabled(true);
        }
    }

    private void InitWallsPlans()
    {
        var wpBlok = main.Q<VisualElement>("CenterBlok").Q<VisualElement>("WallsPlansBlok");
        main.Q<VisualElement>("WallsPlansCaptionBlok").Q<Label>("Caption").BindLabel("walls plan");
        main.Q<VisualElement>("WallsPlansCaptionBlok").Q<PIconButton>("BackButton").clicked += () => OnCloseWallsPlansButton?.Invoke();
        // Each tool button starts a DrawingManager placement directly, with no analytics logging.
        wpBlok.Q<PIconButton>("SizeButton").clicked += DrawingManager.StartAddDimensionLine;
        wpBlok.Q<PIconButton>("PolyButton").clicked += DrawingManager.StartAddPolygonalLine;
        wpBlok.Q<PIconButton>("NoteButton").clicked += DrawingManager.StartAddNoteObject;
        wpBlok.Q<PIconButton>("ShapeButton").clicked += DrawingManager.StartAddFigure2D;
        wpBlok.Q<PIconButton>("LabelButton").clicked += DrawingManager.StartAddLabel;
        PIconButton tableButton = wpBlok.Q<PIconButton>("TableButton");
        tableButton.clicked += DrawingManager.StartAddTable;
        // The table and picture tools are also registered with the locked-element manager under
        // their editor and locked keys.
        tableButton.BindElement(LockedElementManager.LockedElementType.diamondBottomRightSmall, "editor.addingtable", "locked.addingtable");
        PIconButton pictureButton = wpBlok.Q<PIconButton>("PictureButton");
        pictureButton.clicked += DrawingManager.StartAddUserTexture;
        pictureButton.BindElement(LockedElementManager.LockedElementType.diamondBottomRightSmall, "editor.imageDrawing", "locked.imageDrawing");
        var snaps = wpBlok.Q<PToggleContainer>("SnapsToggle");
        // The snaps toggle writes EditSettings.MoveSnaps, and each state change re-syncs the
        // highlight with the toggle's value.
        snaps.onValueChanged += val => EditSettings.MoveSnaps = val;
        snaps.onChangeState += () => snaps.EnableInClassList("icon-button-selected", snaps.Value);
        new BindingData<bool, bool>(this, nameof(WallsPlansSnapsEnabled), this, nameof(WallsPlansSnapsEnabled));

        // Kept in a field so OnTariffChange can enable the export button once the wall-plan goods
        // exist.
        showExport = main.Q<VisualElement>("ExportWPBlok").Q<PIconButton>();
        showExport.clicked += () => OnShowWPExportButton?.Invoke();
        _ = new UITTooltipObject(showExport, "Plan_export");
    }

    /// <summary>
    /// The getter reads the stored snap setting; the setter only moves the toggle and leaves
    /// EditSettings untouched.
    /// </summary>
    public bool WallsPlansSnapsEnabled
    {
        get
        {
            return EditSettings.MoveSnaps;
        }

        set
        {
            main.Q<VisualElement>("CenterBlok").Q<VisualElement>("WallsPlansBlok").Q<PToggleContainer>("SnapsToggle").SetValue(value, false);
        }
    }

    /// <summary>
    /// Walls-plan mode has the same layout swap as shapes mode, plus the export block, which is
    /// shown only while walls-plan mode is active.
    /// </summary>
    private void OnShowWallsPlans(bool _show)
    {
        main.Q<VisualElement>("WallsPlansCaptionBlok").SetVisible(_show);
        main.Q<VisualElement>("CenterBlok").Q<VisualElement>("SliderBlok").SetVisible(!_show);
        main.Q<VisualElement>("CenterBlok").Q<VisualElement>("WallsPlansBlok").SetVisible(_show);
        main.Q<VisualElement>("RulerBlok").SetVisible(!_show);
        projNameBlok.SetVisible(!_show);
        renderBlok.SetVisible(!_show);
        userBlok.Q<VisualElement>("ModeButtons").SetVisible(!_show);
        main.Q<VisualElement>("ExportWPBlok").SetVisible(_show);
    }

    /// <summary>
    /// A view-only project hides undo/redo, the render block and the settings toggle, and shows the
    /// locked notice.
    /// </summary>
    private void OnShowLockedProject(bool _show)
    {
        lockedProjBlok.SetVisible(_show);
        urBlok.SetVisible(!_show);
        renderBlok.SetVisible(!_show);
        userBlok.Q<PToggleContainer>("SettingsToggle").SetVisible(!_show);
    }
}
