/*
 * Controls the widget panel, whose toggles are told apart by GameObject name: plan, top, 3d, 360,
 * tour, walk, buildvr and webgl. OnEnable subscribes to project, floor and view-mode events,
 * project status updates, administrator-mode changes and store updates. OnDisable removes the
 * subscriber, administrator and store handlers and switches every toggle off. Project or status
 * changes fetch results for the current flat through HiddenControlPanel.GetResults into
 * LoadResults, which fills each sub-menu and then colours the toggles by task status. Store state
 * decides whether the panel is visible and which toggles are usable, and static members reach the
 * instance through the cached Handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WidgetGUICOntroller : MonoBehaviour {

    public ToggleGroup tGroup;
    public List<Toggle> toggles;
    public CanvasGroup widgetCG;
    public CanvasGroup floorsCG;

    public WidgetCommonElement planMenu;
    public WidgetCommonElement topMenu;
    public WidgetCommonElement top3dMenu;
    public WidgetCommonElement top360Menu;
    public WidgetCommonElement buildVRMenu;
    public ExportWebGLSettings webgl;
    public TourSettings tourMenu;

    /// <summary>
    /// The colour methods below index this list at positions 0 to 5, so it needs at least six
    /// entries.
    /// </summary>
    public List<Color> statusColors;

    private ProjectEventsSubscriber flatSubscriber;

    #region PROPERTIES

    public static bool IsOpened {
        // This is true only when an instance is found and its component is enabled.
        get { return Handler != null && Handler.enabled; }
    }

    public static bool OneOfPanelsIsOpened {
        // This is true when any non-null toggle is on, and false when there is no instance or
        // toggle list.
        get {
            if (Handler != null && Handler.toggles != null) {
                foreach (Toggle tog in Handler.toggles) {
                    if (tog == null) continue;
                    if (tog.isOn) return true;
                }
            }
            return false;
        }
    }
    private static WidgetGUICOntroller _handler;
    private static WidgetGUICOntroller Handler {
        get {
            // Awake sets the cache; before that, the first access searches the scene, including
            // inactive objects.
            if (_handler != null) return _handler;

            _handler = FindAnyObjectByType<WidgetGUICOntroller>(FindObjectsInactive.Include);
            return _handler;
        }
    }

    #endregion //PROPERTIES

    public static void Close() {
        // Isolate mode is cleared first, and toggles are turned off with notifications only if any
        // of them is on.
        GLobalUI.IsolateModeOn = false;
        if (Handler != null && Handler.tGroup.AnyTogglesOn()) {
            Handler.tGroup.SetAllTogglesOff(true);
        }
    }
    void Awake() {
        _handler = this;

        URGui.handler.onGoToWalk.AddListener(OnGoToWalk);
    }

    private void OnCurrentProjectChange(Project project) {
        // Results are fetched only for a non-null project.
        if (project != null) {
            HiddenControlPanel.GetResults(project?.Flat, LoadResults);
        }
    }

    private void OnProjectViewModeChange(ProjectViewMode mode){
        // 2D keeps only plan and tour open, pre-3D closes exactly those two, and other modes
        // change nothing.
        if (mode == ProjectViewMode.In2D){
            OnGoTo2D();
        }

        if (mode == ProjectViewMode.InPre3D){
            OnGoTo3D();
        }
    }

    public void ShowWidgetPreview() {
        HiddenControlPanel.PreviewWidget();
    }

    private void OnGoTo2D() {
        if (toggles != null) {
            for(int x = 0; x < toggles.Count; x++) {
                if (toggles[x].isOn) {
                    string n = toggles[x].gameObject.name;
                    if (n != "plan" && n != "tour") toggles[x].isOn = false;
                }
            }
        }
    }

    private void OnGoTo3D() {
        if (toggles != null){
            for (int x = 0; x < toggles.Count; x++) {
                if (toggles[x].isOn) {
                    string n = toggles[x].gameObject.name;
                    if (n == "plan" || n == "tour") toggles[x].isOn = false;
                }
            }
        }
    }

    private void OnGoToWalk() {
        if (toggles != null) {
            for (int x = 0; x < toggles.Count; x++) {
                if (toggles[x].isOn) {
                    toggles[x].isOn = false;
                }
            }
        }
    }

    private void CheckWidgetStatus(Hashtable data){
        // The store event's data is ignored. The panel is shown and its toggles refreshed only
        // when widget goods exist; otherwise it is faded out and stops taking clicks.
        if (StoreManager.HasWidgetGoods){
            widgetCG.interactable = true;
            widgetCG.blocksRaycasts = true;
            widgetCG.alpha = 1;

            UpdateToggles();
            return;
        }

        widgetCG.interactable = false;
        widgetCG.blocksRaycasts = false;
        widgetCG.alpha = 0;
    }
    void OnEnable() {
        // The subscriber is created once and reused on later enables. Its callbacks cover project
        // change, floor switch and view mode, with three slots left null.
        if (flatSubscriber == null) flatSubscriber = new ProjectEventsSubscriber(project => OnCurrentProjectChange(project), sFloor => OnSwitchFloor(sFloor), null, null, null, mode => OnProjectViewModeChange(mode));
        flatSubscriber.Subscribe();
        PlanSettingsGUI.currentExportType = 1;
        HiddenControlPanel.OnStartGUIWidgetPage(flatSubscriber.CurrentFlat);
        // This requests a fresh status for the current project, and OnProjectStatusUpdateCallback
        // is registered under the same "project" key.
        StatusManager.UpdateNow("project", new List<string>() { UGlobalParameters.ProjectId });
        StatusManager.RegistryCallback("project", OnProjectStatusUpdateCallback);
        HiddenControlPanel.OnAdministaratorModeChange += OnAdministratorModeChange;

        StoreManager.OnUpdateStore += CheckWidgetStatus;
        // It is called once directly so the panel starts in the right state without waiting for a
        // store update.
        CheckWidgetStatus(null);
    }

    private void OnProjectStatusUpdateCallback(object listProjectIds) {
        // The payload is a list of project ids, and results are refetched at most once, when the
        // current project is among them.
        List<string> listProjectIdsCast = listProjectIds as List<string>;
        if (listProjectIdsCast == null || flatSubscriber == null || flatSubscriber.CurrentProject == null) return;

        for (int i = 0; i < listProjectIdsCast.Count; i++) {
            if (listProjectIdsCast[i].Equals(flatSubscriber.CurrentProject.ProjectId)) {
                HiddenControlPanel.GetResults(flatSubscriber.CurrentFlat, LoadResults);
                break;
            }
        }
    }

    private void UpdateToggles() {
        if (toggles != null) {
            // Plan, top, 3d, 360 and tour need their store item plus either a remaining publish
            // count or a tariff that allows widgets. Walk and buildvr need the item and that
            // tariff. Webgl is shown only when ProfileManager.AllowCreatePIA and the tariff both
            // allow it, and it is usable when the walk item exists. Toggles with other names are
            // left unchanged.
            for (int x = 0; x < toggles.Count; x++) {

                if (toggles[x].gameObject.name.Equals("plan")) {
                    toggles[x].interactable = StoreManager.widgetPlan != null && (StoreManager.WidgetPublishPlanCount > 0 || StoreManager.Tariff.AllowCreateWidget);
                } else if (toggles[x].gameObject.name.Equals("top")) {
                    toggles[x].interactable = StoreManager.widgetTop != null && (StoreManager.WidgetPublishTopCount > 0 || StoreManager.Tariff.AllowCreateWidget);
                } else if (toggles[x].gameObject.name.Equals("3d")) {
                    toggles[x].interactable = StoreManager.widget3D != null && (StoreManager.WidgetPublish3DCount > 0 || StoreManager.Tariff.AllowCreateWidget);
                } else if (toggles[x].gameObject.name.Equals("360")) {
                    toggles[x].interactable = StoreManager.widget360 != null && (StoreManager.WidgetPublish360Count > 0 || StoreManager.Tariff.AllowCreateWidget);
                } else if (toggles[x].gameObject.name.Equals("tour")) {
                    toggles[x].interactable = StoreManager.widgetTour != null && (StoreManager.WidgetPublishTourCount > 0 || StoreManager.Tariff.AllowCreateWidget);
                } else if (toggles[x].gameObject.name.Equals("walk")) {
                    toggles[x].interactable = StoreManager.widgetWalk != null && StoreManager.Tariff.AllowCreateWidget;
                } else if (toggles[x].gameObject.name.Equals("buildvr")) {
                    toggles[x].interactable = StoreManager.widgetBuildVR != null && StoreManager.Tariff.AllowCreateWidget;
                } else if (toggles[x].gameObject.name.Equals("webgl")) {
                    toggles[x].gameObject.SetActive(ProfileManager.AllowCreatePIA && StoreManager.Tariff.AllowCreateWidget);
                    toggles[x].interactable = StoreManager.widgetWalk != null;
                }
            }
        }
    }

    private void OnAdministratorModeChange(bool val) {
        // The new mode value is ignored, and the toggles are recomputed from the store.
        UpdateToggles();
    }

    public static void OpenWidgetByAlias(string _alias) {
        // The alias is a toggle's GameObject name. Only the first matching toggle that is
        // interactable is switched on, and nothing happens while the global UI is disabled.
        if (!GLobalUI.enableGlobalUI) return;
        if (Handler.toggles != null) {
            for (int x = 0; x < Handler.toggles.Count; x++) {
                if (Handler.toggles[x].gameObject.name.Equals(_alias) && Handler.toggles[x].interactable) {
                    Handler.toggles[x].isOn = true;
                    return;
                }
            }
        }
    }

    public static Color ColorGetStatusColor(RenderTaskStatus _stat){
        // InQuickImport shares the InProcess colour and Reject shares the Fail colour; unknown
        // states fall back to index 0.
        switch(_stat){
            case RenderTaskStatus.None:
                return Handler.statusColors[0];
            case RenderTaskStatus.Waiting:
                return Handler.statusColors[1];
            case RenderTaskStatus.InProcess:
                return Handler.statusColors[2];
            case RenderTaskStatus.Complete:
                return Handler.statusColors[3];
            case RenderTaskStatus.Fail:
                return Handler.statusColors[4];
            case RenderTaskStatus.Cancel:
                return Handler.statusColors[5];

            case RenderTaskStatus.InQuickImport:
                return Handler.statusColors[2];
            case RenderTaskStatus.Reject:
                return Handler.statusColors[4];
            default:
                return Handler.statusColors[0];
        }
    }

    public static Color GetShareStatusColor(PublishType _stat) {
        // This uses the same palette, so Published matches Complete and Rejected matches Fail.
        switch (_stat) {
            case PublishType.None:
                return Handler.statusColors[0];
            case PublishType.InProcess:
                return Handler.statusColors[2];
            case PublishType.Published:
                return Handler.statusColors[3];
            case PublishType.Rejected:
                return Handler.statusColors[4];
            default:
                return Handler.statusColors[0];
        }
    }

    private void UpdateToggleStatus(){
        if (toggles != null) {
            for (int x = 0; x < toggles.Count; x++) {
                // Each toggle and its children receive SetTextureColorWithName with a "Status" key
                // and the colour of the matching menu's task status. DontRequireReceiver avoids
                // errors when nothing handles the message, and the walk toggle gets no colour.
                if (toggles[x] == null) continue;
                if (toggles[x].gameObject.name.Equals("plan")) {
                    toggles[x].BroadcastMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Status", ColorGetStatusColor(planMenu.taskStatus)), SendMessageOptions.DontRequireReceiver);
                } else if (toggles[x].gameObject.name.Equals("top")) {
                    toggles[x].BroadcastMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Status", ColorGetStatusColor(topMenu.taskStatus)), SendMessageOptions.DontRequireReceiver);
                } else if (toggles[x].gameObject.name.Equals("3d")) {
                    toggles[x].BroadcastMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Status", ColorGetStatusColor(top3dMenu.taskStatus)), SendMessageOptions.DontRequireReceiver);
                } else if (toggles[x].gameObject.name.Equals("360")) {
                    toggles[x].BroadcastMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Status", ColorGetStatusColor(top360Menu.taskStatus)), SendMessageOptions.DontRequireReceiver);
                } else if (toggles[x].gameObject.name.Equals("tour")) {
                    toggles[x].BroadcastMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Status", ColorGetStatusColor(tourMenu.taskStatus)), SendMessageOptions.DontRequireReceiver);
                } else if (toggles[x].gameObject.name.Equals("buildvr")) {
                    toggles[x].BroadcastMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Status", ColorGetStatusColor(buildVRMenu.taskStatus)), SendMessageOptions.DontRequireReceiver);
                } else if (toggles[x].gameObject.name.Equals("webgl")) {
                    toggles[x].BroadcastMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Status", ColorGetStatusColor(webgl.taskStatus)), SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// A floor switch only requests a new project status, and any reload of results follows through
    /// the status callback.
    /// </summary>
    private void OnSwitchFloor(Floor floor) => StatusManager.UpdateNow("project", new List<string>() { UGlobalParameters.ProjectId });
    void OnDisable() {
        // Every toggle is switched off here, and the right-side canvas group is made interactable
        // again.
        flatSubscriber.Unsubscribe();
        if (toggles != null) {
            for (int x = 0; x < toggles.Count; x++) {
                toggles[x].isOn = false;
            }
        }
        HiddenControlPanel.OnStopGUIWidgetPage();
        GLobalUI.handler.rightCG.interactable = true;
        HiddenControlPanel.OnAdministaratorModeChange -= OnAdministratorModeChange;

        StoreManager.OnUpdateStore -= CheckWidgetStatus;
    }

    void RecievePreview(string _type, string _url) {
        // Only the matching menu's preview is refreshed; the url is not used, and "tour" or
        // unknown types do nothing.
        switch (_type) {
            case "top":
                topMenu.UpdatePreview();
                break;
            case "view3d":
                top3dMenu.UpdatePreview();
                break;
            case "view360":
                top360Menu.UpdatePreview();
                break;
            case "tour":
                break;
        }
    }

    void LoadResults(Hashtable _res) {
        // Each section of the response feeds one menu: plan, top, ddd for the 3D menu, video for
        // the 360 menu, virtual_tour as an array, vr and webgl.
        if (_res == null) return;

        Hashtable htPlan = (Hashtable)CUtility.TryGetValue(_res, "plan");
        planMenu.CreateFromHT(htPlan);
        // The plan's "original" url is saved on the current floor only when the plan section
        // exists, and the same holds for top below.
        if (htPlan != null) flatSubscriber.CurrentFlat.currentFloor.saveWidgetPlanOriginalUrl = CUtility.TryGetString(htPlan, "original");

        Hashtable htTop = (Hashtable)CUtility.TryGetValue(_res, "top");
        topMenu.CreateFromHT(htTop);
        if (htTop != null) flatSubscriber.CurrentFlat.currentFloor.saveTopViewOriginalUrl = CUtility.TryGetString(htTop, "original");

        Hashtable ht3d = (Hashtable)CUtility.TryGetValue(_res, "ddd");
        top3dMenu.CreateFromHT(ht3d);

        Hashtable ht360 = (Hashtable)CUtility.TryGetValue(_res, "video");
        top360Menu.CreateFromHT(ht360);

        tourMenu.CreateFromArray(CUtility.TryGetArray(_res, "virtual_tour"));

        Hashtable htVR = (Hashtable)CUtility.TryGetValue(_res, "vr");
        buildVRMenu.CreateFromHT(htVR);

        Hashtable htWEBGL = (Hashtable)CUtility.TryGetValue(_res, "webgl");
        webgl.CreateFromHT(htWEBGL);

        // This runs after all menus are filled, since it colours the toggles from their
        // taskStatus.
        UpdateToggleStatus();
    }
}
