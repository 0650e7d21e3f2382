/*
 * Builds a two-tab settings panel from a UXML template: one tab for app-wide options and one for
 * the current project. It registers with the right screen area controller, so showing it hides the
 * other windows there. Each control writes into an AppSettings or ProjectSettings instance.
 * BindingData objects link named properties of those instances to a control's property or to one
 * of this panel's write-only setters, which restyle the big buttons. Project actions such as
 * flips, rotation and duplication are forwarded as ProjectSettings delegates, not performed here.
 * Only the two-argument constructor builds the UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;


public class UITSettingsPanel : IScreenAreaWindow 
{
    /// <summary>
    /// Invoked by the close icon in the top bar. The panel does not hide itself there, so the
    /// subscriber decides what closing does.
    /// </summary>
    public Action onClose;
    AppSettings appSettings;
    ProjectSettings projectSettings;
    /// <summary>
    /// The default of 0 is the first enum member, project; Init also sets it explicitly.
    /// </summary>
    SettingsType currentView = 0;

    /// <summary>
    /// Container that main is attached to on show. If it is null, Show(true) still updates state
    /// but adds nothing.
    /// </summary>
    VisualElement parent;
    VisualElement main;
    VisualElement projectToggle;
    VisualElement commonToggle;
    VisualElement projectBlok;
    VisualElement commonBlok;

    VisualElement snapsButton;
    VisualElement blockWalls;
    VisualElement showSubstrate;
    VisualElement showGrid;
    UITScreenAreaController rightScreenAreaController;
    public UITSettingsPanel() { }
    /// <summary>
    /// Registering first lets the controller treat this panel as one of its windows; Init then
    /// builds the element tree and all bindings once.
    /// </summary>
    public UITSettingsPanel(VisualElement _parent, UITScreenAreaController rightScreenAreaController)
    {
        parent = _parent;
        this.rightScreenAreaController = rightScreenAreaController;
        this.rightScreenAreaController.RegistryWindow(this);
        Init();
    }

    /// <summary>
    /// Showing attaches main, refreshes the cache text, hides the controller's other windows and
    /// closes the active window. Hiding only detaches main, so the same tree and bindings are
    /// reused on the next show.
    /// </summary>
    public void Show(bool _show) 
    {
        // main stays null when the parameterless constructor was used, so Show is a no-op then.
        if (main == null)
            return;
        if (_show)
        {
            parent?.Add(main);
            OnSettingsEnter();
            rightScreenAreaController.HideAllEcept(this);
            ActiveWindowController.CloseActiveWindow();
        }else
        {
            main.RemoveFromHierarchy();
        }

        isActive = _show;
    }
    public bool isActive
    {
        set;get;
    }

    /// <summary>
    /// Refreshes the settings values and the cache label. The cache size is divided by 1024*1024,
    /// so 5,242,880 becomes 5.0 and the text ends in "5.0MB" after the translated prefix.
    /// </summary>
    public void OnSettingsEnter()
    {
        URGui.UpdateSettingsValues();
        float size = LoadManager.GetCacheSize() / (1024f * 1024f);
        // Skips the text update if appSettings has not been created yet.
        if (appSettings!=null)
            appSettings.CacheSize = string.Format("{0} {1}MB", LanguageManager.GetTranslateWord("localcache.used"), size.ToString("f1"));
    }

    /// <summary>
    /// Subscribed to appSettings.onClearCache in InitCommon. It writes "0MB" directly after
    /// clearing instead of measuring the cache again.
    /// </summary>
    public void OnClearCache() 
    {
        LoadManager.TryClearCache();
        appSettings.CacheSize = string.Format("{0} 0MB", LanguageManager.GetTranslateWord("localcache.used"));
        UITHintManager.ShowHintFromTranslation("localcache.cleared");
    }
    void Init()
    {
        currentView = SettingsType.project;

        // Every later Q lookup assumes the template contains these named elements.
        main = UXMLElements.DefaultElements.projSettingsPanel.Instantiate().Q<VisualElement>("RootPanel");
        projectBlok = main.Q<VisualElement>("ProjectBlok");
        commonBlok = main.Q<VisualElement>("CommonBlok");

        VisualElement topParent = main.Q<VisualElement>("TopParent");

        projectToggle = topParent.Q<VisualElement>("ProjectToggle");
        projectToggle.AddManipulator(new Clickable(() =>
        {
            currentView = SettingsType.project;
            SwitchView();
        }));
        UITTranslationsManager.BindLabel(projectToggle.Q<Label>(), "134_project");
        
        commonToggle = topParent.Q<VisualElement>("CommonToggle");
        commonToggle.AddManipulator(new Clickable(() =>
        {
            currentView = SettingsType.common;
            SwitchView();
        }));
        UITTranslationsManager.BindLabel(commonToggle.Q<Label>(), "common");

        // The first PIconButton under TopParent acts as the close button.
        topParent.Q<PIconButton>().clicked += () => 
        {
            onClose?.Invoke(); 
        };

        // Both settings objects must exist before InitCommon and InitProjectSettings, because the
        // controls read their initial values from them and the bindings reference them.
        appSettings = new AppSettings();
        projectSettings = new ProjectSettings();
        // Fills CacheSize before InitCommon binds it to the cache Info label.
        OnSettingsEnter();

        InitCommon();
        InitProjectSettings();
        // Applies the initial project tab styling and visibility.
        SwitchView();
    }

    void InitCommon()
    {
        //Controls
        VisualElement cBlok = commonBlok.Q<VisualElement>("ControlBlok");
        // The controls block is hidden in this panel.
        cBlok.SetVisible(false);

        //Scale
        VisualElement bigBlok = commonBlok.Q<VisualElement>("ScaleBlok");
        UITTranslationsManager.BindLabel(bigBlok.Q<Label>("Caption"), "interface size");

        VisualElement winscale = bigBlok.Q<VisualElement>("winScale").Q<VisualElement>("Button");

        UITTranslationsManager.BindLabel(winscale.Q<Label>(), "win scale");
        // Each scale button passes its own fixed scale value to the global UI handler.
        winscale.AddManipulator(new Clickable(() =>
        {
            GLobalUI.handler.SetUIScale(1, true);
        }));

        VisualElement macscale = bigBlok.Q<VisualElement>("macScale").Q<VisualElement>("Button");
        UITTranslationsManager.BindLabel(macscale.Q<Label>(), "mac scale");
        macscale.AddManipulator(new Clickable(() =>
        {
            GLobalUI.handler.SetUIScale(2, true);
        }));

        //Other/////////
        
        VisualElement otherBlok = commonBlok.Q<VisualElement>("ArrowsBlok");
        PSimpleToggle mString = new PSimpleToggle();
        // Passes an empty caption; the label is bound to a translation key afterwards instead.
        mString.Init(otherBlok, UXMLElements.DefaultElements.simpleToggle, appSettings.ShowArrows, (val) =>
        {
            appSettings.ShowArrows = val;
        }, "");
        new BindingData<bool, bool>(appSettings, "ShowArrows", mString, "Value");
        UITTranslationsManager.BindLabel(mString.main.Q<Label>(), "navigation arrows");

        //quality
        VisualElement performanceBlok = commonBlok.Q<VisualElement>("QualityBlok");
        UITTranslationsManager.BindLabel(performanceBlok.Q<Label>("Caption"), "performance");
        VisualElement sBlok = performanceBlok.Q<VisualElement>("SliderBlok");

        UITTranslationsManager.BindLabel(sBlok.Q<Label>("faster"), "faster");
        UITTranslationsManager.BindLabel(sBlok.Q<Label>("detailed"), "detailed");
        PIntSlider qProvider = new PIntSlider();
        sBlok.Q<VisualElement>("SliderParent").Add(qProvider);
        // Slider range is 0 to 5, starting at the stored quality. Only the end-of-change event
        // writes the value back, so intermediate drag positions are not applied.
        qProvider.Show(appSettings.CurrentQuality, 0, 5);
        qProvider.onEndChangeValue += (val) => 
        {
            appSettings.CurrentQuality = val;
        };

        PSimpleToggle toggleAA = new PSimpleToggle();
        toggleAA.Init(performanceBlok, UXMLElements.DefaultElements.simpleToggle, appSettings.AntiAliasing, (val) => 
        {
            appSettings.AntiAliasing = val;
        }, "anti aliasing");
        new BindingData<bool, bool>(appSettings, "AntiAliasing", toggleAA, "Value");
        // Spacing between the stacked toggles.
        toggleAA.main.style.marginBottom = 8;

        PSimpleToggle toggleEdges = new PSimpleToggle();
        toggleEdges.Init(performanceBlok, UXMLElements.DefaultElements.simpleToggle, appSettings.ObjectsEdges, (val) => 
        {
            appSettings.ObjectsEdges = val;
        }, "show object edges");
        new BindingData<bool, bool>(appSettings, "ObjectsEdges", toggleEdges, "Value");

        toggleEdges.main.style.marginBottom = 8;

        PSimpleToggle stopToggle = new PSimpleToggle();
        stopToggle.Init(performanceBlok, UXMLElements.DefaultElements.simpleToggle, appSettings.AutoStopApp, (val) => 
        {
            appSettings.AutoStopApp = val;
        }, "pause in background");
        new BindingData<bool, bool>(appSettings, "AutoStopApp", stopToggle, "Value");

        stopToggle.main.style.marginBottom = 8;

        PSimpleToggle optimizationToggle = new PSimpleToggle();
        optimizationToggle.Init(performanceBlok, UXMLElements.DefaultElements.simpleToggle, appSettings.CameraMovingOptimization, (val) => { appSettings.CameraMovingOptimization = val; }, "3d motion optimization");
        new BindingData<bool, bool>(appSettings, "CameraMovingOptimization", optimizationToggle, "Value");


        //cache
        VisualElement cacheBlok = commonBlok.Q<VisualElement>("CacheBlok");
        PSimpleToggle chToggle = new PSimpleToggle();
        // This overload fills an existing element in the template instead of instantiating the
        // toggle template.
        chToggle.Init(cacheBlok.Q<VisualElement>("UseCacheToggle"), 
            appSettings.UseLocalCache, 
            (val) =>
            {
                appSettings.UseLocalCache = val;
            },
            "localcache.use"
        );
        chToggle.main.Q<PIconButton>("About").clicked += () => 
        {
        };
        new BindingData<bool, bool>(appSettings, "UseLocalCache", chToggle, "Value");

        cacheBlok.Q<PIconButton>("About").clicked += () => 
        {
            ReleaseNoteManager.handler.ShowInfoBanneraByAlias("info.localCache", cacheBlok.Q<PIconButton>("About"));
        };

        VisualElement clearBlok = cacheBlok.Q<VisualElement>("ClearBlok");
        Label projUsedMemory = clearBlok.Q<Label>("Info");
        // Label text follows CacheSize, which OnSettingsEnter and OnClearCache rewrite.
        new BindingData<string, string>(appSettings, "CacheSize", projUsedMemory, "text");

        VisualElement clearButton = clearBlok.Q<VisualElement>("ClearButton");
        // The button raises the settings event rather than calling OnClearCache, so other
        // subscribers to onClearCache also run.
        clearButton.AddManipulator(new Clickable(() =>
        {
            appSettings.onClearCache?.Invoke();
        }));
        appSettings.onClearCache += OnClearCache;
        UITTranslationsManager.BindLabel(clearButton.Q<Label>(), "82_clearall");
    }

    void InitProjectSettings()
    {
        VisualElement uBlok = projectBlok.Q<VisualElement>("UnitsBlok");
        UITTranslationsManager.BindLabel(uBlok.Q<Label>("Caption"), "112_metric_system");

        VisualElement dropdownButton = uBlok.Q<VisualElement>("DropdownButton");
        dropdownButton.AddManipulator(new Clickable(() =>
        {
            ShowMetricDD(dropdownButton);
        }));
        // The dropdown button caption follows MetricSystemCaption, so a choice made in
        // ShowMetricDD shows up here.
        new BindingData<string, string>(projectSettings, "MetricSystemCaption", dropdownButton.Q<Label>(), "text");

        //buttons
        VisualElement buttonsBlok = projectBlok.Q<VisualElement>("BigButtonsBlok");
        snapsButton = buttonsBlok.Q<VisualElement>("Snaps");

        // Each big button flips its ProjectSettings flag and sends the new value to analytics. The
        // active style is applied only through the binding to this panel's matching setter.
        snapsButton.AddManipulator(new Clickable(() =>
        {
            projectSettings.MoveSnaps = !projectSettings.MoveSnaps;
            AnalitycsSender.AddAction("uitop.snaps", projectSettings.MoveSnaps.ToString(), true);
        }));
        UITTranslationsManager.BindLabel(snapsButton.Q<Label>(), "53_snaps");
        new UITTooltipObject(snapsButton, null, "helper-snaps", ScrollViewMode.Horizontal, 1f);
        // The binding targets this panel's write-only SnapsEnabled setter, which needs snapsButton
        // assigned just above.
        new BindingData<bool, bool>(projectSettings, "MoveSnaps", this, "SnapsEnabled");

        blockWalls = buttonsBlok.Q<VisualElement>("Lock");
        blockWalls.AddManipulator(new Clickable(() =>
        {
            projectSettings.BlockWalls = !projectSettings.BlockWalls;
            AnalitycsSender.AddAction("uitop.constructlock", projectSettings.BlockWalls.ToString(), true);
        }));
        UITTranslationsManager.BindLabel(blockWalls.Q<Label>(), "block walls");
        new UITTooltipObject(blockWalls, null, "helper-constructlock", ScrollViewMode.Horizontal, 3f);
        new BindingData<bool, bool>(projectSettings, "BlockWalls", this, "BlockWalls");

        showSubstrate = buttonsBlok.Q<VisualElement>("Substrate");
        showSubstrate.AddManipulator(new Clickable(() =>
        {
            projectSettings.ShowSubstrate = !projectSettings.ShowSubstrate;
            AnalitycsSender.AddAction("uitop.showsubstrate", projectSettings.ShowSubstrate.ToString(), true);
        }));
        UITTranslationsManager.BindLabel(showSubstrate.Q<Label>(), "76_substrate_button");
        new BindingData<bool, bool>(projectSettings, "ShowSubstrate", this, "ShowSubstrate");

        showGrid = buttonsBlok.Q<VisualElement>("Grid");
        showGrid.AddManipulator(new Clickable(() =>
        {
            projectSettings.ShowGrid = !projectSettings.ShowGrid;
            AnalitycsSender.AddAction("uitop.showgrid", projectSettings.ShowGrid.ToString(), true);
        }));
        UITTranslationsManager.BindLabel(showGrid.Q<Label>(), "63_net");
        new UITTooltipObject(showGrid, null, "helper-showgrid", ScrollViewMode.Horizontal, 3f);
        new BindingData<bool, bool>(projectSettings, "ShowGrid", this, "ShowGrid");
        //walls
        VisualElement wBlok = projectBlok.Q<VisualElement>("WallsBlok");
        UITTranslationsManager.BindLabel(wBlok.Q<Label>("Caption"), "show walls sizes");

        PSimpleToggle toggleInner = new PSimpleToggle();
        toggleInner.Init(wBlok, UXMLElements.DefaultElements.simpleToggle, projectSettings.ShowInnerWallSizes, (val) => 
        {
            projectSettings.ShowInnerWallSizes = val;
        }, "");
        new BindingData<bool, bool>(projectSettings, "ShowInnerWallSizes", toggleInner, "Value");
        UITTranslationsManager.BindLabel(toggleInner.main.Q<Label>(), "inner");
        toggleInner.main.style.marginBottom = 8;

        PSimpleToggle toggleOuter = new PSimpleToggle();
        toggleOuter.Init(wBlok, UXMLElements.DefaultElements.simpleToggle, projectSettings.ShowOuterWallSizes, (val) => 
        {
            projectSettings.ShowOuterWallSizes = val;
        }, "");
        new BindingData<bool, bool>(projectSettings, "ShowOuterWallSizes", toggleOuter, "Value");
        UITTranslationsManager.BindLabel(toggleOuter.main.Q<Label>(), "outer");

        //actions
        VisualElement actionsBlok = projectBlok.Q<VisualElement>("ActionsBlok");
        UITTranslationsManager.BindLabel(actionsBlok.Q<Label>("Caption"), "actions with project");

        // Action buttons only raise ProjectSettings delegates; with no subscriber, a click does
        // nothing.
        actionsBlok.Q<PIconButton>("FlipHorizontal").clicked += () =>
        {
            projectSettings.onProjectHorFlip?.Invoke();
        };
        new UITTooltipObject(actionsBlok.Q<PIconButton>("FlipHorizontal"), "flip hor", null, ScrollViewMode.VerticalAndHorizontal);

        actionsBlok.Q<PIconButton>("FlipVertical").clicked += () =>
        {
            projectSettings.onProjectVertFlip?.Invoke();
        };
        new UITTooltipObject(actionsBlok.Q<PIconButton>("FlipVertical"), "flip ver", null, ScrollViewMode.VerticalAndHorizontal);
        actionsBlok.Q<PIconButton>("RotateButton").clicked += () =>
        {
            projectSettings.onProjRotate?.Invoke();
        };
        new UITTooltipObject(actionsBlok.Q<PIconButton>("RotateButton"), "rotate by 90", null, ScrollViewMode.VerticalAndHorizontal);

        //buttons

        VisualElement buttonBlok = projectBlok.Q<VisualElement>("ProjButtonsBlok");

        //add copy project
        VisualElement dupProj = buttonBlok.Q<VisualElement>("DuplicateProject");
        VisualElement dupButton = dupProj.Q<VisualElement>("Button");
        dupButton.AddManipulator(new Clickable(() =>
        {
            projectSettings.onProjectDuplicate?.Invoke();
        }));
        UITTranslationsManager.BindLabel(dupProj.Q<Label>(), "project.duplicate");

        VisualElement copyIdBlok = buttonBlok.Q<VisualElement>("CopyID");
        VisualElement copyButton = copyIdBlok.Q<VisualElement>("Button");
        copyButton.AddManipulator(new Clickable(() =>
        {
            projectSettings.CopyProjectIdToClipboard();
        }));
        // Label shows "ID " followed by the current project id from CopyIDButtonText.
        new BindingData<string, string>(this, "CopyIDButtonText", copyIdBlok.Q<Label>(), "text");

    }
    /// <summary>
    /// Builds a new dropdown on every click. The option index is written to MetricSystem: 0 foot, 1
    /// meters, 2 millimeters, 3 inch. Picking "inch" stores 3, and the current MetricSystem value
    /// marks the selected entry.
    /// </summary>
    void ShowMetricDD(VisualElement _parent)
    {
        PDropDown dd = new PDropDown();

        void cb(int val)
        {

            projectSettings.MetricSystem = val;
        }

        List<string> strings = new List<string>()
        {
            LanguageManager.GetTranslateWord("foot"),
            LanguageManager.GetTranslateWord("64_meters"),
            LanguageManager.GetTranslateWord("millimeters"),
            LanguageManager.GetTranslateWord("inch")

        };
        dd.Show(cb, projectSettings.MetricSystem, strings, _parent);
    }
    /// <summary>
    /// Write-only targets for the BindingData in InitProjectSettings. Each adds or removes
    /// settingsButtonBig-active on its button, so they must not be set before that method assigns
    /// the elements.
    /// </summary>
    public bool SnapsEnabled
    {
        set
        {
            snapsButton.EnableInClassList("settingsButtonBig-active", value);
        }
    }
    public bool BlockWalls
    {
        set
        {
            blockWalls.EnableInClassList("settingsButtonBig-active", value);
        }
    }
    public bool ShowSubstrate
    {
        set
        {
            showSubstrate.EnableInClassList("settingsButtonBig-active",value);
        }
    }
    public bool ShowGrid
    {
        set
        {
            showGrid.EnableInClassList("settingsButtonBig-active", value);
        }
    }

    public string CopyIDButtonText
    {
        get
        {
            return "ID " + UGlobalParameters.ProjectId;
        }
    }

    /// <summary>
    /// Since currentView holds one of two values, exactly one tab is styled active and exactly one
    /// block is visible.
    /// </summary>
    void SwitchView()
    {
        commonToggle.EnableInClassList("replace-cat-toggle-active", currentView == SettingsType.common);
        projectToggle.EnableInClassList("replace-cat-toggle-active", currentView == SettingsType.project);
        commonBlok.SetVisible(currentView == SettingsType.common);
        projectBlok.SetVisible(currentView == SettingsType.project);
    }

    

    public void HideWindow() { Show(false); }


    /// <summary>
    /// project is declared first, making it the zero default used by currentView.
    /// </summary>
    enum SettingsType { project, common}
}
