/*
 * Runs the panel for creating renders and VR panoramas. When the panel opens, the scene switches
 * into a render lighting mode; the ambient colour, skybox, grid and panorama state are saved in
 * statics and written back when the panel closes. The panel builds toggle lists of render and
 * panorama resolutions from the store goods, and maps each toggle object to a goods id in resObjs
 * and panoObjs. The chosen goods ids are kept in profile settings. SetEnabled opens the panel,
 * subscribes to store events and prepares the lists; OnDisable reverses those steps. Render
 * requests capture a camera snapshot and a preview screenshot, then go through WWWHelper's payment
 * flow, and are retried after a purchase when the server reports "Out of limit".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.Analytics;
using System.IO;

public class RenderSettingsGUI : MonoBehaviour
{
    /// <summary>
    /// Multiplier on Time.deltaTime in ShowHideMenuIE, so a slide lasts about 1/animSpeed seconds:
    /// 1 gives about one second, 2 about half a second.
    /// </summary>
    public float animSpeed = 1f;

    /// <summary>
    /// Panels slid off screen by ShowHideMenuIE: top moves 100 units up, left 463 units left and
    /// right 360 units right.
    /// </summary>
    public RectTransform top;
    public RectTransform left;
    public RectTransform right;
    public RectTransform group3dParent;
    public RectTransform sunParent;
    public RectTransform panoParent;
    /// <summary>
    /// Icon dragged under the mouse by Place3D and put back at its start afterwards; the drag
    /// distance tells OnEndDragWalker whether the gesture was a click or a drop.
    /// </summary>
    public RectTransform walker;
    public GameObject resolutionsBlock;
    /// <summary>
    /// Template objects cloned once per listed goods by CreateResolutionsByGoods; clones are placed
    /// under the template's own parent.
    /// </summary>
    public GameObject resolutionButtonPrefab;
    public GameObject panoResPrefab;
    /// <summary>
    /// qualityParent hosts the whole quality choice. qualityTG_object holds the speed/HD toggle
    /// pair used when the tariff offers exactly two qualities; with more, the quality dropdown is
    /// shown instead.
    /// </summary>
    public GameObject qualityParent;
    public GameObject qualityTG_object;
    /// <summary>
    /// Shown only while StoreManager.localPreview exists. In that case OnChangeMode hides
    /// btnCreateRender and the resolutions block.
    /// </summary>
    public GameObject btnRenderLocal;
    public GameObject btnHelpRenderLocal;
    public GameObject btnCreateRender;

    /// <summary>
    /// Hidden by OnChangeMode; UpdateRenderButtonText switches off their Store, Count and Lock
    /// child objects.
    /// </summary>
    public GUIElementSetter quickPreviewButton;
    public GUIElementSetter quickPanoPreviewButton;

    public Toggle t_project;
    public Toggle walkerToggle;
    public Toggle t_3d;
    /// <summary>
    /// CreateRender starts a render for renderTogle and a panorama for panoToggle, each when it is
    /// on, so both can start from one click.
    /// </summary>
    public Toggle renderTogle;
    public Toggle panoToggle;
    public Toggle speed_quality_toggle;
    public Toggle hd_quality_toggle;
    /// <summary>
    /// Mirrors HiddenControlPanel.addLightToDarkRooms; set from it in SetEnabled and written back
    /// by OnEnableAutoLight.
    /// </summary>
    public Toggle enableAutoLight;
    public TextMeshProUGUI createRenderText;
    public TextMeshProUGUI createPreviewText;
    /// <summary>
    /// Easing curve sampled by ShowHideMenuIE; an output of 0 means the panels are in place and 1
    /// means they are fully off screen.
    /// </summary>
    public AnimationCurve curve;
    public Button showGallery;
    public Button buttonRender;
    public Button buttonAIRender;
    public Button balanceButton;

    /// <summary>
    /// Frame overlay around the render area: att is its aspect ratio, left/right are side margins,
    /// and needUpdate asks it to lay itself out again.
    /// </summary>
    public RenderViewControl renderViewControl;
    public CanvasGroup orientationCG;

    public Dropdown quality;
    public Dropdown panoQality;

    public ProPanelGUI camsManager;

    public PanoramaUI panoUI;

    /// <summary>
    /// Global flag checked by EnableRenderMode so that repeated calls with the same value do
    /// nothing; Reset clears it without restoring any saved settings.
    /// </summary>
    static public bool RenderModeEnabled { get; private set; } = false;

    /// <summary>
    /// Flat of the current project, delivered by OnCurrentProjectChange through flatSubscriber; the
    /// quality, walker and render code read their options and floor height from it.
    /// </summary>
    Flat currentFlat = null;
    /// <summary>
    /// Created on the first OnEnable, subscribed on every enable and unsubscribed on every disable.
    /// </summary>
    ProjectEventsSubscriber flatSubscriber = null;

    /// <summary>
    /// Maps each render resolution toggle object to its goods id. CreateResolutionsByGoods rebuilds
    /// it, and OnResolutionChange reads it to turn a toggle into a goods id.
    /// </summary>
    Dictionary<GameObject, int> resObjs = new Dictionary<GameObject, int>();
    /// <summary>
    /// Same mapping for panorama resolution toggles; OnPanoResChange reads it.
    /// </summary>
    Dictionary<GameObject, int> panoObjs = new Dictionary<GameObject, int>();

    /// <summary>
    /// Alias written as renderQuality when the HD toggle is chosen; UpdateQualities replaces it
    /// with the second tariff quality's alias when there are exactly two.
    /// </summary>
    string hqAlias = "simpatico";

    /// <summary>
    /// True shows the render workflow and false the panorama workflow. OnEnable applies it, and
    /// OnChangeRenderMode changes it.
    /// </summary>
    [SerializeField]
    [Tooltip("Устанавливает какой режим по умолчанию включен: рендер или панорама")]
    bool isRenderMode = true;

    /// <summary>
    /// Resolution of the selected render goods, else of the local preview goods, else (1,1).
    /// UpdateFame divides its parts to get the frame aspect, e.g. Res (1920,1080) gives 1.78 in
    /// landscape and 0.5625 in portrait.
    /// </summary>
    Vector2 currentRatio
    {
        get
        {
            if (LastSelectedRenderGoodsId > 0)
            {
                StoreManager.StoreGood g = StoreManager.GetGoods(LastSelectedRenderGoodsId);
                if (g != null)
                    return g.Res;
            }
            if (StoreManager.localPreview != null)
                return StoreManager.localPreview.Res;

            return Vector2.one;
        }
    }
    /// <summary>
    /// Persisted as a string in profile settings and parsed back, falling back to -1 when the
    /// setting is absent.
    /// </summary>
    int LastSelectedPanoramaGoodsId
    {
        get
        {
            return CUtility.ToInt(ProfileManager.GetSetting("lastSelectedPanoramaGoodsId", "-1"), -1);
        }
        set
        {
            ProfileManager.SetSetting("lastSelectedPanoramaGoodsId", value.ToString());
        }
    }
    /// <summary>
    /// Static so that other code can read the chosen render goods; stored in the same way as the
    /// panorama id.
    /// </summary>
    static public int LastSelectedRenderGoodsId
    {
        get
        {
            return CUtility.ToInt(ProfileManager.GetSetting("lastSelectedRenderGoodsId", "-1"), -1);
        }
        set
        {
            ProfileManager.SetSetting("lastSelectedRenderGoodsId", value.ToString());
        }
    }

    /// <summary>
    /// Linear search of renderGoods for the saved id. Returns null when the list is empty or the
    /// saved goods is no longer offered; UpdateRenderButtonText then shows the plain caption.
    /// </summary>
    StoreManager.StoreGood lastRenderGoods
    {
        get
        {
            if (StoreManager.renderGoods == null || StoreManager.renderGoods.Count == 0)
                return null;

            for (int i = 0; i < StoreManager.renderGoods.Count; ++i)
                if (StoreManager.renderGoods[i].id == LastSelectedRenderGoodsId)
                    return StoreManager.renderGoods[i];

            return null;
        }
    }
    /// <summary>
    /// Panorama counterpart of lastRenderGoods, searching panoramaGoods for the saved panorama id.
    /// </summary>
    StoreManager.StoreGood lastPanoGoods
    {
        get
        {
            if (StoreManager.panoramaGoods == null || StoreManager.panoramaGoods.Count == 0)
                return null;

            for (int i = 0; i < StoreManager.panoramaGoods.Count; ++i)
                if (StoreManager.panoramaGoods[i].id == LastSelectedPanoramaGoodsId)
                    return StoreManager.panoramaGoods[i];

            return null;
        }
    }

    /// <summary>
    /// Stored on the current project's flat. It reads false when there is no project or flat, and a
    /// value set then is dropped. When true, render tasks get the ext_png flag.
    /// </summary>
    public static bool disableBackground
    {
        get
        {
            return ProjectsManager.CurrentProject?.Flat?.DisableBackground == true;
        }
        set
        {
            if (ProjectsManager.CurrentProject?.Flat != null)
                ProjectsManager.CurrentProject.Flat.DisableBackground = value;
        }
    }

    /// <summary>
    /// The AI render button is visible only when the store offers AI goods and the tariff allows AI
    /// rendering.
    /// </summary>
    private bool AllowAIRedner
    {
        get
        {
            return StoreManager.renderAIGoods != null && StoreManager.Tariff.AllowAIRender;
        }
    }

    /// <summary>
    /// Clears the flag only; the saved statics stay, and the next EnableRenderMode(true) captures
    /// new ones.
    /// </summary>
    static public void Reset()
    {
        RenderModeEnabled = false;
    }

    /// <summary>
    /// Extra lights made by StandClient.PlaceAdditionalLights on the first enable. They are reused
    /// across toggles and destroyed when render mode ends.
    /// </summary>
    static List<Light> autoLights = null;

    /// <summary>
    /// State captured when render mode is entered and written back when it is left, so the editor
    /// view gets its own skybox, grid, panorama and ambient colour again.
    /// </summary>
    static Material savedSkyboxMaterial = null;
    static bool savedShowGrid = false;
    static bool savedShowPano = false;
    static Color savedEmbientSkyColor = ColorHelper.RGBFromHex("b9b9b9");

    /// <summary>
    /// Enters or leaves render lighting. Entering saves the ambient colour, skybox, grid and
    /// panorama state, applies the render ambient colour, drops the skybox and panorama when
    /// disableBG is set, and hides the grid. Leaving restores them and destroys the auto lights.
    /// Afterwards every Light and VRLight under the flat's 3D root follows the new state, with
    /// shadows off.
    /// </summary>
    static public void EnableRenderMode(bool en, bool disableBG = false, Flat flat = null)
    {
        if (RenderModeEnabled == en)
            return;

        if (en == false)
        {
            RenderSettings.ambientSkyColor = savedEmbientSkyColor;
            GraphicSetting.ShowGrid(savedShowGrid);
            EnvLoader.ShowPanorama = savedShowPano;
            RenderSettings.skybox = savedSkyboxMaterial;

            DestroyAutoLights();
        }
        else
        {
            savedEmbientSkyColor = RenderSettings.ambientSkyColor;
            savedSkyboxMaterial = RenderSettings.skybox;
            // Without a flat the grid is treated as shown, so leaving render mode turns it back
            // on.
            savedShowGrid = flat != null ? flat.showGrid : true;
            savedShowPano = EnvLoader.ShowPanorama;

            RenderSettings.ambientSkyColor = ColorHelper.RGBFromHex("4a4a4a");
            RenderSettings.skybox = disableBG ? null : savedSkyboxMaterial;

            // A panorama that was hidden stays hidden; a shown one is hidden only when the
            // background is disabled.
            if (savedShowPano)
                EnvLoader.ShowPanorama = !disableBG;

            GraphicSetting.ShowGrid(false);
        }

        // On entry the costly settings (soft sun shadows, AO, AA, HDR, deferred lighting) are
        // applied only above 20 FPS, e.g. at 15 FPS only lighting and sky change. Leaving always
        // calls EnableOldQ(false), which puts AO and AA back to the user's graphics settings.
        if (en)
        {
            if (UGlobalParameters.FPS > 20.0f)
                EnableOldQ(en);
        }
        else
            EnableOldQ(en);

        if (flat != null && flat.Root3D != null)
        {
            Light[] lights = flat.Root3D.GetComponentsInChildren<Light>();
            VRLight[] vrlights = flat.Root3D.GetComponentsInChildren<VRLight>();
            var allLights = new List<Behaviour>();
            allLights.AddRange(lights);
            allLights.AddRange(vrlights);

            if (allLights != null)
                for (int i = 0; i < allLights.Count; ++i)
                {
                    POPObject o = CUtility.GetPOPObject(allLights[i].gameObject);
                    // Catalog light objects also respect their own enable-light option, so a lamp
                    // switched off in the project stays dark in render mode; other lights simply
                    // follow en.
                    if (o != null && o is SurfacedObject && o.lot != null && o.lot.type == CatalogType.Light)
                        allLights[i].enabled = en && (o as SurfacedObject).GetOptionEnableLight(true, "");
                    else
                        allLights[i].enabled = en;

                    // Shadows are switched off in both directions, only for Light components;
                    // VRLight has no such setting here.
                    if (allLights[i] as Light != null)
                        (allLights[i] as Light).shadows = LightShadows.None;
                }
        }

        // Set last, so the early-return guard reflects the finished state.
        RenderModeEnabled = en;
    }

    /// <summary>
    /// The sun light is touched only while SunPositionManager does not draw the sun. AO and AA are
    /// forced on in render mode and otherwise follow GraphicSetting. The main camera gets HDR and
    /// deferred lighting only in render mode.
    /// </summary>
    static void EnableOldQ(bool en)
    {
        if (!SunPositionManager.DrawSun)
            if (SunPositionManager.handler != null && SunPositionManager.handler.sunLight != null)
            {
                SunPositionManager.handler.sunLight.enabled = en;
                SunPositionManager.handler.sunLight.shadows = en ? LightShadows.Soft : LightShadows.None;
            }

        PostProcessingManager.AOEnable = en || GraphicSetting.SSAOEffect;
        PostProcessingManager.AAEnable = en || GraphicSetting.antiAliasing;

        if (CCamera.main != null)
        {
            CCamera.main.allowHDR = en;
            CCamera.main.renderingPath = en ? RenderingPath.DeferredLighting : RenderingPath.UsePlayerSettings;
        }
    }

    /// <summary>
    /// Coroutine. On the first enable it creates the lights and waits one frame, then switches
    /// every light and its VRLightRectangle to en and moves it to the scene root. A disable before
    /// any light exists does nothing.
    /// </summary>
    static IEnumerator EnableAutoLights(Flat flat, bool en)
    {
        if (en && autoLights == null)
        {
            autoLights = StandClient.PlaceAdditionalLights(flat);
            yield return null;
        }

        if (autoLights != null)
        {
            for (int i = 0; i < autoLights.Count; ++i)
            {
                if (autoLights[i] != null)
                {
                    autoLights[i].enabled = en;
                    VRLightRectangle r = autoLights[i].GetComponent<VRLightRectangle>();
                    if (r != null)
                        r.enabled = en;
                    autoLights[i].transform.parent = null;
                }
            }
        }
    }

    /// <summary>
    /// Destroys the light objects and nulls the list, so the next enable builds a fresh set for the
    /// current flat.
    /// </summary>
    static void DestroyAutoLights()
    {
        if (autoLights != null)
        {
            for (int i = 0; i < autoLights.Count; ++i)
            {
                if (autoLights[i] != null)
                    GameObject.Destroy(autoLights[i].gameObject);
            }

            autoLights.Clear();
            autoLights = null;
        }
    }

    public void OnBalanceButtonClick()
    {
        UIAPI.OpenCabinet("balance");
    }

    /// <summary>
    /// Hidden until the tariff is initialised. The button is clickable for users outside a team, or
    /// for team members whose access mask grants balance rights. Tariff name, balance, trial
    /// markers and remaining days are pushed to named children through SendMessage.
    /// </summary>
    void UpdateBalance()
    {
        if (StoreManager.Tariff.Inited == false)
        {
            balanceButton.gameObject.SetActive(false);
            return;
        }
        balanceButton.gameObject.SetActive(true);
        balanceButton.interactable = UGlobalParameters.CurrentUser.InTeam == false || TeamObject.CanAccess(UGlobalParameters.CurrentUser.CurrentTeam.AccessMask, TeamObject.AccesRules.ACL_BALANCE);
        balanceButton.SendMessage("SetTextWithName", new KeyValuePair<string, string>("tarif", StoreManager.Tariff.Name));
        balanceButton.SendMessage("SetTextWithName", new KeyValuePair<string, string>("balance", StoreManager.CurrentBalance.Total.ToString("f0")));
        balanceButton.SendMessage("ActivateObjectWithName", new KeyValuePair<string, bool>("circle", StoreManager.Tariff.IsTrial));
        balanceButton.SendMessage("ActivateObjectWithName", new KeyValuePair<string, bool>("days", StoreManager.Tariff.IsTrial));
        // Hours until expiry divided by 24 and rounded up, clamped to 1..100000: 30 hours left
        // gives 1.25, shown as 2 days; an expired tariff gives a negative value, shown as 1.
        int days = Mathf.Clamp((int)Mathf.Ceil((float)(StoreManager.Tariff.ExpireDate - DateTime.UtcNow).TotalHours / 24.0f), 1, 100000);
        // Declension picks one of three word forms from the count, and the result is shown as
        // "<days> <word>".
        balanceButton.SendMessage("SetTextWithName", new KeyValuePair<string, string>("days", string.Format("{0} {1}", days, CUtility.Declension(days, new string[] { LanguageManager.GetTranslateWord("one_day"), LanguageManager.GetTranslateWord("two_days"), LanguageManager.GetTranslateWord("many_days") }))));
    }

    /// <summary>
    /// Records an undo entry for opening the panel, then opens it.
    /// </summary>
    public void SetEnabledWithUR(int _type)
    {
        UndoRedo.InsertIntoUndoRedo(new UROpenRenderMenu(_type));
        SetEnabled(_type);
    }

    /// <summary>
    /// Logs the project page to analytics and records an undo entry. Deactivating the object then
    /// runs OnDisable, which does all the cleanup.
    /// </summary>
    public void CloseWithUR()
    {
        AnalyticsManager.CustomPage("projects/" + currentFlat.MyProject.ProjectId + "/", "«" + currentFlat.MyProject.ProjectName + "» - Мои проекты (standalone)");
        UndoRedo.InsertIntoUndoRedo(new URCloseRenderMode(1));
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Drag state shared between Place3D and OnEndDragWalker: dragging is true while the icon
    /// follows the mouse, and deltaDragValue is the last drag distance in local units.
    /// </summary>
    bool dragging = false;
    float deltaDragValue = 0;
    Vector3 walkerpos = new Vector3(0, 136, 0);
    /// <summary>
    /// Moves the walker icon with the mouse, keeping the grab offset, until both buttons are up. It
    /// then records the distance moved and puts the icon back. dragging is cleared one frame later,
    /// after deltaDragValue is final, and OnEndDragWalker waits for that.
    /// </summary>
    IEnumerator Place3D()
    {
        if (walkerToggle.IsInteractable() == false || dragging == true)
            yield break;

        dragging = true;
        deltaDragValue = 0;
        walkerpos = walker.localPosition;
        Vector3 diff = walker.position - new Vector3(InputVCR.handler.mousePosition.x, InputVCR.handler.mousePosition.y, walker.localPosition.z);
        while (dragging)
        {
            walker.position = new Vector3(InputVCR.handler.mousePosition.x, InputVCR.handler.mousePosition.y, walker.localPosition.z) + diff;
            yield return null;
            if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1))
                break;
        }
        deltaDragValue = (walker.localPosition - walkerpos).magnitude;
        walker.localPosition = walkerpos;
        yield return null;
        dragging = false;
    }

    /// <summary>
    /// Waits for Place3D to finish, then reads the drag. Under 20 units counts as a click and
    /// switches to walk view. A longer drag dropped on the UI shows a hint; a drop on the scene
    /// starts walking from the pointed floor spot. Both switches record the previous view (1 for
    /// 3D, 0 otherwise) for undo.
    /// </summary>
    public IEnumerator OnEndDragWalker()
    {
        if (walkerToggle.IsInteractable() == false)
            yield break;

        yield return new WaitWhile(() => { return dragging == true; });

        if (deltaDragValue < 20.0f)
        {
            walkerToggle.isOn = true;
            UndoRedo.InsertIntoUndoRedo(new URChangeView((URGui.in3D ? 1 : 0), 2));
            StartCoroutine(URGui.handler.ChangeView(2, null));
        }
        else
        {
            if (FUtilities.IsPointOnInterface())
            {
                UITHintManager.ShowHintFromTranslation("214_walker_on_interface");
            }
            else
            {
                walkerToggle.isOn = true;

                UndoRedo.InsertIntoUndoRedo(new URChangeView((URGui.in3D ? 1 : 0), 2));

                Vector3 normPos = FUtilities.MouseRayToPlanePos;
                // Eye height is 1.7 above the current floor's total height, e.g. a floor at 3.0
                // puts the walker at 4.7.
                normPos.y = currentFlat.CurrentFloorTotalY + 1.7f;
                StartCoroutine(URGui.handler.GoToWalk(normPos));
            }
        }
    }

    /// <summary>
    /// Opens the panel. It saves the camera target, enables back-face rendering, activates the
    /// object (OnEnable runs first, so the isolate mode set below overrides OnEnable's), leaves any
    /// saved camera, clears selection and settings, and shows the camera list. It also borrows the
    /// panorama and sun scroll contents, subscribes to store events, builds the lists and syncs the
    /// view toggles. OnDisable undoes these steps.
    /// </summary>
    public void SetEnabled(int _type)
    {
        HiddenControlPanel.SaveCameraTargetPosition();

        EnableRenderBackFaces();

        gameObject.SetActiveIfNot(true);

        if (CamerasManager.inCamera)
            CamerasManager.ExitFromCam();

        MultiselectManager.DeselectAll3D();
        PlanObjectGUI.CloseSettings();
        camsManager.ShowCamsList();
        UITMain.ActivateIsolateMode(true, false, false);

        // The panorama list content moves into this panel with scrolling off; OnDisable puts it
        // back into its own viewport and turns scrolling on again.
        panoUI.sRect.content.SetParent(panoParent);
        panoUI.sRect.enabled = false;
        panoUI.CreateEnvList(currentFlat, false, null);

        // The sun panel's own host is hidden while its content is shown inside sunParent;
        // OnDisable moves the content back.
        URGui.handler.sunGUI.sunParent.parent.gameObject.SetActive(false);
        sunParent.gameObject.SetActive(true);
        URGui.handler.sunGUI.sRect.content.SetParent(sunParent);
        URGui.handler.sunGUI.ShowSettings(true);

        // The saved render orientation is copied to CamerasManager before the render cameras and
        // the ratio toggle are recomputed from it.
        CamerasManager.currentRatio = UGlobalParameters.currentRenderOrientationIdx;
        CamerasManager.handler.UpdateCamsForRender();
        camsManager.UpdateRatioToggle();

        enableAutoLight.SetValue(HiddenControlPanel.addLightToDarkRooms);

        MouseControl.watchMouse = false;

        StoreManager.OnUpdateStore += OnUpdateStore;
        StoreManager.OnTariffChange += OnTariffChange;

        StartCreatingRender(_type);

        // Called with null data, so only the balance is refreshed; the lists were just built by
        // StartCreatingRender.
        OnUpdateStore();
        EnableFrame(renderTogle.isOn);

        OnChangeView();
        URGui.handler.onGoToWalk.AddListener(OnChangeView);
        URGui.handler.onGoTo3dFromWalk.AddListener(OnChangeView);
    }

    /// <summary>
    /// Keeps the view toggles in line with the navigation state: the walker toggle while walking,
    /// otherwise the 3D toggle.
    /// </summary>
    private void OnChangeView()
    {
        if (URGui.walking)
            walkerToggle.isOn = true;
        else
            t_3d.isOn = true;
    }

    /// <summary>
    /// Shows or hides the frame overlay; enabling also asks it to lay itself out again, since the
    /// ratio may have changed while it was off.
    /// </summary>
    public void EnableFrame(bool _enable)
    {
        renderViewControl.gameObject.SetActive(_enable);
        renderViewControl.enabled = _enable;
        if (_enable == true)
            renderViewControl.needUpdate = true;
    }

    /// <summary>
    /// Sets up the panel content in order: qualities, render and panorama resolution lists, render
    /// lighting, and frame aspect from the chosen goods. The button text is updated through
    /// CommonHelper.WaitForFrame, the same way the list selection is made.
    /// </summary>
    public void StartCreatingRender(int _type)
    {
        UpdateQualities();
        CreateRenderResolutions();
        CreatePanoResolutions();

        EnableRenderMode(true, false, currentFlat);
        UpdateFame();
        CommonHelper.WaitForFrame(() => { UpdateRenderButtonText(); });
    }

    /// <summary>
    /// Rebuilds the render toggles and stores the id that ended up selected. It can differ from the
    /// saved one when that goods is no longer listed.
    /// </summary>
    private void CreateRenderResolutions()
    {
        if (StoreManager.renderGoods == null || StoreManager.renderGoods.Count == 0)
            return;

        resObjs = CreateResolutionsByGoods(StoreManager.renderGoods, resObjs, resolutionButtonPrefab, LastSelectedRenderGoodsId, out int currSelectedGoods);
        LastSelectedRenderGoodsId = currSelectedGoods;
    }

    /// <summary>
    /// Shortens currency codes to symbols, leading space included, e.g. "990 USD" becomes "990$"
    /// and "12 RUB" becomes "12₽".
    /// </summary>
    string ReplaceCurrency(string _s)
    {
        _s = _s.Replace(" RUB", "₽");
        _s = _s.Replace(" EUR", "€");
        _s = _s.Replace(" USD", "$");
        return _s;
    }

    /// <summary>
    /// Panorama counterpart of CreateRenderResolutions, storing its result in
    /// LastSelectedPanoramaGoodsId.
    /// </summary>
    private void CreatePanoResolutions()
    {
        if (StoreManager.panoramaGoods == null || StoreManager.panoramaGoods.Count == 0)
            return;
        panoObjs = CreateResolutionsByGoods(StoreManager.panoramaGoods, panoObjs, panoResPrefab, LastSelectedPanoramaGoodsId, out int currSelectedGoods);
        LastSelectedPanoramaGoodsId = currSelectedGoods;
    }

    /// <summary>
    /// Syncs a toggle list with goods. Existing objects are reused by matching goods id and missing
    /// ones are cloned from the prefab. Captions, resolution and price text are filled in, and
    /// objects without a Toggle are destroyed. The saved goods' toggle is selected, or the first
    /// listed one if that goods is gone, and objects no longer needed are destroyed. Example: saved
    /// id 7 is gone and the first kept goods has id 3, so its toggle is selected and 3 comes back
    /// through lastSelectedGoodId.
    /// </summary>
    private Dictionary<GameObject, int> CreateResolutionsByGoods(List<StoreManager.StoreGood> goods, Dictionary<GameObject, int> currObjs, GameObject sourcePrefab, int savedSelectedGoodsId, out int lastSelectedGoodId)
    {
        lastSelectedGoodId = savedSelectedGoodsId;
        Dictionary<GameObject, int> newObjs = new Dictionary<GameObject, int>();
        Toggle currSelected = null;
        KeyValuePair<Toggle, StoreManager.StoreGood> firstRenderGoods = new KeyValuePair<Toggle, StoreManager.StoreGood>();
        for (int i = 0; i < goods.Count; i++)
        {
            // Goods marked not for sale stay listed only while the user still holds units of them.
            if (goods[i].NotForSale == true && goods[i].count <= 0)
                continue;

            GameObject res = null;
            // ContainsValue and the key scan below are linear, so each goods costs a pass over the
            // current objects.
            if (currObjs.ContainsValue(goods[i].id) == false)
            {
                res = GameObject.Instantiate(sourcePrefab, sourcePrefab.transform.parent);
                res.SetActive(true);
            }
            else
            {
                foreach (var key in currObjs.Keys)
                    if (currObjs[key] == goods[i].id)
                    {
                        res = key;
                        break;
                    }
            }

            GUIElementSetter setter = res.GetComponentInChildren<GUIElementSetter>(true);
            setter.SetAllTextsWithName(new KeyValuePair<string, string>("caption", goods[i].shortCaption));
            string s = ReplaceCurrency(GetSPriceForGoods(goods[i]));

            setter.SetAllTextsWithName(new KeyValuePair<string, string>("Resolution", goods[i].Resolution));
            setter.SetAllTextsWithName(new KeyValuePair<string, string>("count", s));

            // The separator line is hidden on the entry for the list's last goods.
            if (i == goods.Count - 1)
                setter.ActivateObjectWithName(new KeyValuePair<string, bool>("Line", false));

            if (res.GetComponentInChildren<Toggle>() is Toggle t && t != null)
            {
                if (lastSelectedGoodId == goods[i].id)
                    currSelected = t;

                if (firstRenderGoods.Key == null)
                    firstRenderGoods = new KeyValuePair<Toggle, StoreManager.StoreGood>(t, goods[i]);

                // Only objects with a Toggle enter the new map; the rest are destroyed right away.
                newObjs.Add(res, goods[i].id);
            }
            else
                Destroy(res);
        }
        // Fallback when the saved goods is gone: the first kept goods becomes the selection, and
        // its id is returned to the caller.
        if (currSelected == null && firstRenderGoods.Key != null)
        {
            lastSelectedGoodId = firstRenderGoods.Value.id;
            currSelected = firstRenderGoods.Key;
        }

        // The selection is deferred by a frame, so it runs after the caller has stored the
        // returned map in resObjs or panoObjs.
        if (currSelected != null)
            CommonHelper.WaitForFrame(() => { currSelected.SetValue(true); });

        // Objects from the previous map that were not reused are destroyed, so removed goods
        // disappear from the panel.
        foreach (GameObject key in currObjs.Keys)
            if (newObjs.ContainsKey(key) == false)
                Destroy(key);

        return newObjs;
    }

    /// <summary>
    /// Fewer than two tariff qualities hides the quality choice. Exactly two uses the speed/HD
    /// toggles, and any stored value other than the second alias is reset to the first and saved.
    /// More than two fills the dropdown with captions and selects the entry whose alias matches the
    /// stored value. With no match the dropdown keeps its value.
    /// </summary>
    private void UpdateQualities()
    {
        if (StoreManager.Tariff.RenderQualitiesRender == null || StoreManager.Tariff.RenderQualitiesRender.Length < 2)
        {
            qualityParent.SetActive(false);
            return;
        }

        qualityParent.SetActive(true);

        string val = currentFlat.GetOption("renderQuality", "");
        if (StoreManager.Tariff.RenderQualitiesRender.Length == 2)
        {
            // Example: a stored value of "" or an unknown alias is replaced by the first quality's
            // alias, which is written back to the flat.
            if (string.IsNullOrEmpty(val) || !val.Equals(StoreManager.Tariff.RenderQualitiesRender[1].alias))
            {
                val = StoreManager.Tariff.RenderQualitiesRender[0].alias;
                currentFlat.SetOption("renderQuality", val);
            }
            if (val.Equals("") || string.IsNullOrEmpty(val) || val.Equals(StoreManager.Tariff.RenderQualitiesRender[0].alias))
                speed_quality_toggle.SetValue(true);
            else
                hd_quality_toggle.SetValue(true);

            hqAlias = StoreManager.Tariff.RenderQualitiesRender[1].alias;

            qualityTG_object.SetActive(true);
            quality.gameObject.SetActive(false);
            return;
        }

        qualityTG_object.SetActive(false);
        quality.gameObject.SetActive(true);
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        foreach (StoreManager.RenderQuality q in StoreManager.Tariff.RenderQualitiesRender)
            options.Add(new Dropdown.OptionData(q.caption));

        // AddOptions appends, so the options are cleared in OnDisable to keep entries from
        // doubling on the next opening.
        quality.AddOptions(options);

        for (int i = 0; i < StoreManager.Tariff.RenderQualitiesRender.Length; ++i)
            if (StoreManager.Tariff.RenderQualitiesRender[i].alias.Equals(val))
            {
                quality.SetValue(i);
                break;
            }
    }

    /// <summary>
    /// Toggle groups also report toggles switching off; those are ignored. HD stores hqAlias, speed
    /// stores an empty string, which UpdateQualities later turns into the first quality's alias.
    /// </summary>
    public void OnChangeQuality(Toggle _t)
    {
        if (_t.isOn == false)
            return;

        if (_t == hd_quality_toggle)
            currentFlat.SetOption("renderQuality", hqAlias);
        else
            currentFlat.SetOption("renderQuality", "");
    }


    /// <summary>
    /// The dropdown index maps straight to the tariff array index, since UpdateQualities added the
    /// captions in array order.
    /// </summary>
    public void OnChangeRenderQuality(int _i)
    {
        currentFlat.SetOption("renderQuality", StoreManager.Tariff.RenderQualitiesRender[_i].alias);
    }

    /// <summary>
    /// Indexes the tariff's panorama qualities and saves the alias on the flat as panoQuality.
    /// </summary>
    public void OnChangePanoQuality(int _i)
    {
        currentFlat.SetOption("panoQuality", StoreManager.Tariff.RenderQualitiesPanorama[_i].alias);
    }

    /// <summary>
    /// Saves the choice globally and applies it at once by enabling or disabling the auto lights.
    /// </summary>
    public void OnEnableAutoLight(bool _t)
    {
        HiddenControlPanel.addLightToDarkRooms = _t;
        StartCoroutine(EnableAutoLights(currentFlat, HiddenControlPanel.addLightToDarkRooms));
    }

    /// <summary>
    /// Uses the same rule as EnableRenderMode, based on the saved skybox and panorama state: the
    /// skybox is removed when val is true, and a panorama shown before render mode is hidden.
    /// </summary>
    public void OnDisableBG(bool val)
    {
        RenderSettings.skybox = val ? null : savedSkyboxMaterial;
        if (savedShowPano)
            EnvLoader.ShowPanorama = !val;
    }

    /// <summary>
    /// Ticks the sun settings GUI every frame while this panel is active.
    /// </summary>
    void Update()
    {
        URGui.handler.sunGUI.Update();
    }

    public void ShowHideMenu(bool _show)
    {
        StartCoroutine(ShowHideMenuIE(_show));
    }

    /// <summary>
    /// Slides the panels with the curve, run forward to hide and backward to show. The frame
    /// margins move from 310 to 0 as the panels leave, and end positions are set exactly after the
    /// loop. With a linear curve, showing at t=0.25 gives anim 0.75: left at x -347.25 and margins
    /// (int)77.5 = 77.
    /// </summary>
    IEnumerator ShowHideMenuIE(bool _show)
    {
        Vector3 lPos = Vector3.left * 463.0f;
        Vector3 rPos = Vector3.right * 360.0f;
        Vector3 tPos = Vector3.up * 100.0f;
        float t = 0;
        float anim = 0;
        while (t <= 1.0f)
        {
            anim = curve.Evaluate(_show ? (1.0f - t) : t);
            left.anchoredPosition = Vector3.Lerp(Vector3.zero, lPos, anim);
            right.anchoredPosition = Vector3.Lerp(Vector3.zero, rPos, anim);
            top.anchoredPosition = Vector3.Lerp(Vector3.zero, tPos, anim);
            renderViewControl.left = renderViewControl.right = (int)Mathf.Lerp(310, 0, anim);
            t += Time.deltaTime * animSpeed;
            renderViewControl.needUpdate = true;
            yield return null;
        }
        renderViewControl.left = renderViewControl.right = _show ? 310 : 0;
        renderViewControl.needUpdate = true;
        left.anchoredPosition = _show ? Vector3.zero : lPos;
        right.anchoredPosition = _show ? Vector3.zero : rPos;
        top.anchoredPosition = _show ? Vector3.zero : tPos;
    }

    /// <summary>
    /// Prepares the cut-scene preview with HiddenControlPanel.cutScene; OnDisable releases it with
    /// CutPreparer.Drop.
    /// </summary>
    private void UpdateScenePreviewState()
    {
        CutPreparer.Prepare(1.4f, HiddenControlPanel.cutScene, false);
    }

    /// <summary>
    /// Subscribes to project events and prepares the cut preview. It applies the auto-light setting
    /// and the current mode, logs analytics, and turns isolate mode off; when opened through
    /// SetEnabled, its later ActivateIsolateMode(true, ...) call wins. The AI render button is made
    /// once by cloning the render button.
    /// </summary>
    void OnEnable()
    {
        if (flatSubscriber == null)
        {
            flatSubscriber = new ProjectEventsSubscriber(OnCurrentProjectChange,
                                                         onProjectViewModeChange: OnProjectViewModeChange);
        }
        flatSubscriber.Subscribe();

        UpdateScenePreviewState();

        StartCoroutine(EnableAutoLights(currentFlat, HiddenControlPanel.addLightToDarkRooms));
        OnChangeMode(isRenderMode);
        AnalyticsChangeModeEvent(isRenderMode);
        UITMain.ActivateIsolateMode(false, false, false);

        if (buttonAIRender == null)
        {
            // The clone's listeners are dropped and replaced by one new event, so the AI button
            // only runs CreateAIRender and not the copied render action.
            GameObject newBtn = Instantiate(buttonRender.gameObject, buttonRender.transform.parent);
            buttonAIRender = newBtn.GetComponentInChildren<PopButton>();
            buttonAIRender.onClick.RemoveAllListeners();
            buttonAIRender.onClick = new Button.ButtonClickedEvent();
            buttonAIRender.onClick.AddListener(CreateAIRender);

            TextTranslationSetter tts = newBtn.GetComponentInChildren<TextTranslationSetter>();
            if (tts != null)
            {
                tts.SetTranslation("create_airender");
            }
        }

        // Shown again on each enable, since AI access depends on the current tariff and goods.
        buttonAIRender.gameObject.SetActive(AllowAIRedner);
    }

    /// <summary>
    /// Reverses SetEnabled and OnEnable: project events, back faces, right panel layout, isolate
    /// mode, the borrowed sun and panorama contents, frame, clipping and mouse watching. It also
    /// unsubscribes the store events, destroys the resolution toggles, leaves render mode, clears
    /// the dropdown options and releases the cut preview.
    /// </summary>
    void OnDisable()
    {
        flatSubscriber.Unsubscribe();

        DisableRenderBackFaces();

        // Centres the right panel on screen with zero size.
        URGui.handler.rightPanel.transform.position = new Vector2(Screen.width, Screen.height) * 0.5f;

        ((RectTransform)URGui.handler.rightPanel.transform).sizeDelta = Vector2.zero;

        UITMain.DeactivateIsolateMode(true, false);

        sunParent.gameObject.SetActive(false);
        URGui.handler.sunGUI.sRect.content.SetParent(URGui.handler.sunGUI.sRect.viewport);
        // Anchors the sun content across the top of its viewport with zero offsets, stretched to
        // the viewport width.
        URGui.handler.sunGUI.sRect.content.anchorMin = new Vector2(0, 1);
        URGui.handler.sunGUI.sRect.content.anchorMax = new Vector2(1, 1);
        URGui.handler.sunGUI.sRect.content.offsetMax = Vector2.zero;
        URGui.handler.sunGUI.sRect.content.offsetMin = Vector2.zero;

        EnableFrame(false);

        panoUI.sRect.content.SetParent(panoUI.sRect.viewport);
        panoUI.sRect.content.anchoredPosition = Vector2.zero;
        panoUI.sRect.enabled = true;

        CamerasManager.RestoreClipping();
        MouseControl.watchMouse = true;

        StoreManager.OnUpdateStore -= OnUpdateStore;
        StoreManager.OnTariffChange -= OnTariffChange;

        camsManager.HideCamsList();

        Clear();
        URGui.handler.sunGUI.CloseSettings();
        // Leaving render mode restores the saved sky, grid, panorama and ambient colour and
        // destroys the auto lights.
        EnableRenderMode(false, false, currentFlat);

        if (quality.options != null)
            quality.ClearOptions();
        if (panoQality != null && panoQality.options != null)
            panoQality.ClearOptions();

        CutPreparer.Drop();

        URGui.handler.onGoToWalk.RemoveListener(OnChangeView);
        URGui.handler.onGoTo3dFromWalk.RemoveListener(OnChangeView);
    }

    /// <summary>
    /// Null when the project is gone or has no flat.
    /// </summary>
    private void OnCurrentProjectChange(Project project)
    {
        currentFlat = project?.Flat;
    }

    /// <summary>
    /// Only the 2D and pre-3D modes refresh the view toggles; in them OnChangeView selects the 3D
    /// toggle, since walking is off.
    /// </summary>
    private void OnProjectViewModeChange(ProjectViewMode mode)
    {
        if (mode == ProjectViewMode.In2D || mode == ProjectViewMode.InPre3D)
            OnChangeView();
    }

    /// <summary>
    /// Added to the main camera on the first SetEnabled and afterwards only enabled or disabled.
    /// </summary>
    private BackfacesEnableAround backfacesEnableAround = null;

    /// <summary>
    /// Near clip distance saved in EnableRenderBackFaces and restored in DisableRenderBackFaces.
    /// </summary>
    private float originalNearClipPlane = 0;

    /// <summary>
    /// Saves the near clip distance and sets it to 0.01 while the panel is open, and turns on the
    /// back-face component, adding it once.
    /// </summary>
    private void EnableRenderBackFaces()
    {
        Camera cam = CCamera.main;
        originalNearClipPlane = cam.nearClipPlane;
        cam.nearClipPlane = 0.01f;
        if (backfacesEnableAround == null)
            backfacesEnableAround = cam.gameObject.TryAddComponent<BackfacesEnableAround>();
        else
            backfacesEnableAround.enabled = true;
    }

    /// <summary>
    /// Does nothing without a main camera. If the component reference was never stored, any such
    /// component is removed from the camera instead.
    /// </summary>
    private void DisableRenderBackFaces()
    {
        Camera cam = CCamera.main;
        if (cam == null)
            return;

        cam.nearClipPlane = originalNearClipPlane;
        if (backfacesEnableAround == null)
            cam.gameObject.TryRemoveComponent<BackfacesEnableAround>();
        else
            backfacesEnableAround.enabled = false;
    }

    /// <summary>
    /// Destroys every toggle object and starts with empty maps, so the next list build clones
    /// everything fresh.
    /// </summary>
    public void Clear()
    {
        foreach (GameObject pano in panoObjs.Keys)
            Destroy(pano);
        panoObjs = new Dictionary<GameObject, int>();

        foreach (GameObject res in resObjs.Keys)
            Destroy(res);
        resObjs = new Dictionary<GameObject, int>();
    }

    /// <summary>
    /// Switches between render and panorama workflows and refreshes the buttons.
    /// </summary>
    public void OnChangeRenderMode(bool _render)
    {
        this.isRenderMode = _render;
        OnChangeMode(isRenderMode);
        UpdateRenderButtonText();
    }

    /// <summary>
    /// Sets the create button caption for the current workflow. Selected goods with no units left
    /// and a price above the balance get a "buy" caption outside a team; team members get the plain
    /// caption with the button disabled. Free, affordable, unit-holding or missing goods get the
    /// plain caption. Example: count 0, price 50, balance 30, no team gives buy_create_render.
    /// </summary>
    public void UpdateRenderButtonText()
    {
        bool isTeam = UGlobalParameters.CurrentUser.InTeam;
        // Needs more than one selected camera; with exactly one, the single-view captions are
        // used.
        bool goodsForCams = CamerasManager.camsForRender != null && CamerasManager.camsForRender.Count > 1;

        buttonRender.interactable = true;

        // render panorama
        if (this.isRenderMode == false)
        {
            if (lastPanoGoods != null && lastPanoGoods.count <= 0)
            {
                if (lastPanoGoods.Price <= 0 || lastPanoGoods.Price <= StoreManager.CurrentBalance.Total)
                {
                    createRenderText.text = LanguageManager.GetTranslateWord("create panorama");
                }
                else
                {
                    if (isTeam)
                    {
                        createRenderText.text = LanguageManager.GetTranslateWord("create panorama");
                        buttonRender.interactable = false;
                    }
                    else
                        createRenderText.text = LanguageManager.GetTranslateWord("buy create panorama");
                }
            }
            else
                createRenderText.text = LanguageManager.GetTranslateWord("create panorama");

            quickPanoPreviewButton.ActivateObjectWithName(new KeyValuePair<string, bool>("Store", false));
            quickPanoPreviewButton.ActivateObjectWithName(new KeyValuePair<string, bool>("Count", false));
            quickPanoPreviewButton.ActivateObjectWithName(new KeyValuePair<string, bool>("Lock", false));
        }
        // render photo
        else
        {
            // The preview button caption also depends on whether several cameras are selected.
            if (goodsForCams)
                createPreviewText.text = LanguageManager.GetTranslateWord("preview selected views");
            else
                createPreviewText.text = LanguageManager.GetTranslateWord("quick preview");

            if (lastRenderGoods != null && lastRenderGoods.count <= 0)
            {
                if (lastRenderGoods.Price <= 0 || lastRenderGoods.Price <= StoreManager.CurrentBalance.Total)
                {
                    if (goodsForCams)
                        createRenderText.text = LanguageManager.GetTranslateWord("render selected views");
                    else
                        createRenderText.text = LanguageManager.GetTranslateWord("create_render");
                }
                else
                {
                    if (isTeam)
                    {
                        if (goodsForCams)
                            createRenderText.text = LanguageManager.GetTranslateWord("render selected views");
                        else
                            createRenderText.text = LanguageManager.GetTranslateWord("create_render");

                        buttonRender.interactable = false;
                    }
                    else
                    {
                        if (goodsForCams)
                            createRenderText.text = LanguageManager.GetTranslateWord("buy create renders");
                        else
                            createRenderText.text = LanguageManager.GetTranslateWord("buy_create_render");
                    }
                }
            }
            else if (goodsForCams)
                createRenderText.text = LanguageManager.GetTranslateWord("render selected views");
            else
                createRenderText.text = LanguageManager.GetTranslateWord("create_render");

            quickPreviewButton.ActivateObjectWithName(new KeyValuePair<string, bool>("Lock", false));
            quickPreviewButton.ActivateObjectWithName(new KeyValuePair<string, bool>("Count", false));
            quickPreviewButton.ActivateObjectWithName(new KeyValuePair<string, bool>("Store", false));

            // The AI button's visibility is rechecked here because store updates can change the
            // tariff or the AI goods.
            if (buttonAIRender != null)
                buttonAIRender.gameObject.SetActive(AllowAIRedner);
        }
    }

    /// <summary>
    /// Hides both quick preview buttons. In panorama mode it shows the create button and the
    /// resolution block (when panorama goods exist), hides the local render buttons and rebuilds
    /// the panorama list. In render mode a local preview goods switches to local rendering: the
    /// resolution block and create button are hidden and the local button is labelled with its
    /// resolution. Then it rebuilds the render list.
    /// </summary>
    void OnChangeMode(bool _render)
    {
        quickPreviewButton.gameObject.SetActive(false);
        quickPanoPreviewButton.gameObject.SetActive(false);

        if (_render == false)
        {
            btnCreateRender.SetActiveIfNot(true);

            resolutionsBlock.SetActive(StoreManager.HasPanoramaGoods);
            btnRenderLocal.SetActive(false);
            btnHelpRenderLocal.SetActive(false);
            CreatePanoResolutions();
            return;
        }

        // The local button is placed at index 4 among its siblings and moved to index 2 once it is
        // active.
        btnRenderLocal.transform.SetSiblingIndex(4);
        resolutionsBlock.SetActive(StoreManager.localPreview == null);
        btnRenderLocal.SetActive(StoreManager.localPreview != null);
        btnHelpRenderLocal.SetActive(StoreManager.localPreview != null);
        if (StoreManager.localPreview != null)
            btnRenderLocal.GetComponentInChildren<GUIElementSetter>(true).SetAllTextsWithName(new KeyValuePair<string, string>("Text", LanguageManager.GetTranslateWord("create_render_local") + " (" + StoreManager.localPreview.Resolution + ")"));
        if (btnRenderLocal.activeSelf)
        {
            btnCreateRender.SetActiveIfNot(false);
            btnRenderLocal.transform.SetSiblingIndex(2);
        }

        CreateRenderResolutions();
    }

    public void AnalyticsChangeModeEvent(bool _render)
    {
        if (_render)
            AnalyticsManager.CustomPage(string.Format("projects/{0}/create-render/", UGlobalParameters.ProjectId), string.Format("Создание рендера для «{0}» - Мои проекты (standalone)", UGlobalParameters.ProjectName));
        else
            AnalyticsManager.CustomPage(string.Format("projects/{0}/create-panorama/", UGlobalParameters.ProjectId), string.Format("Создание VR панорамы для «{0}» -Мои проекты(standalone)", UGlobalParameters.ProjectName));
    }

    /// <summary>
    /// The balance is refreshed on every call. The goods lists and the button text are rebuilt only
    /// when the store event carries data, which the call from SetEnabled does not.
    /// </summary>
    public void OnUpdateStore(Hashtable data = null)
    {
        UpdateBalance();
        if (data != null)
        {
            CreateResolutions();
            CreatePanoResolutions();
            UpdateRenderButtonText();
        }
    }

    private void OnTariffChange(Hashtable data = null)
    {
        UpdateBalance();
    }

    /// <summary>
    /// Renders every selected camera in turn. Team members are checked first: if remaining units
    /// are fewer than cameras and the total price is above the balance, a banner is shown and
    /// nothing is sent. Example: 3 cameras, 1 unit, price 20, balance 50 gives 60 &gt; 50, so the
    /// banner is shown. Global UI stays off during the loop, and the gallery opens only if every
    /// camera was sent.
    /// </summary>
    IEnumerator CreateRenderFromCameras(int goodsId)
    {
        if (CamerasManager.camsForRender == null || CamerasManager.camsForRender.Count == 0)
            yield break;

        if (UGlobalParameters.CurrentUser.InTeam)
        {
            StoreManager.StoreGood goods = StoreManager.GetGoods(goodsId);
            if (goods != null && goods.count < CamerasManager.camsForRender.Count)
                if (CamerasManager.camsForRender.Count * goods.Price > StoreManager.CurrentBalance.Total)
                {
                    ReleaseNoteManager.handler.ShowInfoBanneraByAlias("locked.teamrenderamount");
                    yield break;
                }
        }

        GLobalUI.enableGlobalUI = false;
        int stepCount = CamerasManager.camsForRender.Count;

        bool shouldWaitToBuy = false;
        int sentCount = 0;

        for (int i = 0; i < CamerasManager.camsForRender.Count; ++i)
        {
            if (CameraPosChecker.CameraNearObject(CamerasManager.camsForRender[i]))
            {
                bool doContinue = false;
                bool doBreak = false;
                // For a camera too close to an object, the first callback skips this camera and
                // the second renders it anyway.
                ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "123_camera_in_object", "208_continue", "33_cancel", () =>
                {
                    doContinue = true;
                    doBreak = true;
                }, () =>
                {
                    doContinue = true;
                }, true);

                yield return new WaitUntil(() => { return doContinue; });
                if (doBreak)
                    continue;
            }

            shouldWaitToBuy = false;
            ProgressBarManager.SetProgressStep(CamerasManager.camsForRender[i].name, i, stepCount);
            // Passing a callback makes the inner call leave the global UI alone and route errors
            // here. "Out of limit" waits for a purchase and then retries this camera once.
            yield return TryCreateScreenshotIE(goodsId, CamerasManager.camsForRender[i], () => { ++sentCount; }, (err) =>
            {
                if (err.Contains("Out of limit"))
                    shouldWaitToBuy = true;
                else
                    UITHintManager.ShowHintFromTranslation("Error sent task to render");
            });

            if (shouldWaitToBuy)
            {
                yield return StartCoroutine(WaitToBuyRenderGoodsForCameras());
                yield return TryCreateScreenshotIE(goodsId, CamerasManager.camsForRender[i], () => { ++sentCount; });
            }
        }

        if (sentCount > 0)
            UITHintManager.ShowHintFromTranslation("Task sent to render");

        GLobalUI.enableGlobalUI = true;
        ProgressBarManager.Hide();
        if (sentCount == CamerasManager.camsForRender.Count)
            UIAPI.ShowGallery(UGlobalParameters.ProjectId);
        // Goods counts are refreshed before the render cameras are recomputed, so both reflect the
        // units just used.
        bool updateGoods = false;
        StoreManager.UpdateGoods(() => { updateGoods = true; });
        while (updateGoods == false)
            yield return null;

        CamerasManager.handler.UpdateCamsForRender();
    }

    /// <summary>
    /// Waits one frame, then for the full-screen store widget to close, then one more frame. It
    /// stops if the panel was closed meanwhile; otherwise it refreshes the goods and waits for the
    /// refresh to finish.
    /// </summary>
    IEnumerator WaitToBuyRenderGoodsForCameras()
    {
        yield return null;
        while (UIAPI.FullScreenWidgetOpened)
            yield return null;

        yield return null;

        if (gameObject.activeSelf == false)
            yield break;

        bool updateGoods = false;
        StoreManager.UpdateGoods(() => { updateGoods = true; });
        while (updateGoods == false)
            yield return null;
    }

    /// <summary>
    /// Rebuilds the render resolution list when render goods exist.
    /// </summary>
    public void CreateResolutions()
    {
        if (StoreManager.renderGoods == null || StoreManager.renderGoods.Count == 0)
            return;

        CreateRenderResolutions();
    }

    /// <summary>
    /// Price text for a goods entry. Held units show the count, goods sold in sets show the set
    /// price ("from" prefix when there are several sets), a zero price shows "free", and anything
    /// else shows price and currency. Example: count 3 gives "3"; count 0, no set, price 0 gives
    /// the free word. disableRenderPrice forces the free case unless units or sets apply.
    /// </summary>
    string GetSPriceForGoods(StoreManager.StoreGood goods, bool disableRenderPrice = false)
    {
        float price = goods.Price;
        if (disableRenderPrice)
            price = 0;

        if (goods.count > 0)
            return string.Format("{0}", goods.count);
        else
        {
            if (goods.InSet)
            {
                if (goods.InSets)
                    return string.Format("{0} {1} {2}", LanguageManager.GetTranslateWord("from").ToLower(), FUtilities.ClampFloatSign(goods.PriceInSet, 2).ToString(), StoreManager.Currency);
                else
                    return string.Format("{0} {1}", FUtilities.ClampFloatSign(goods.PriceSet, 2).ToString(), StoreManager.Currency);
            }
            else if (price <= 0.0f)
                return LanguageManager.GetTranslateWord("free");
            else
                return string.Format("{0} {1}", FUtilities.ClampFloatSign(price, 2).ToString(), StoreManager.Currency);
        }
    }

    /// <summary>
    /// Ignores toggles switching off and toggles not in resObjs. It saves the goods id, then
    /// recomputes the frame aspect from the new resolution and updates the caption.
    /// </summary>
    public void OnResolutionChange(Toggle _t)
    {
        if (_t.isOn == false)
            return;

        if (resObjs.ContainsKey(_t.gameObject) == false)
            return;

        LastSelectedRenderGoodsId = resObjs[_t.gameObject];
        UpdateFame();
        UpdateRenderButtonText();
    }

    /// <summary>
    /// Unlike the render case, the frame is not updated, because panorama goods do not set the
    /// render frame aspect.
    /// </summary>
    public void OnPanoResChange(Toggle _t)
    {
        if (_t.isOn == false)
            return;

        if (panoObjs.ContainsKey(_t.gameObject) == false)
            return;

        LastSelectedPanoramaGoodsId = panoObjs[_t.gameObject];
        UpdateRenderButtonText();
    }

    /// <summary>
    /// Orientation 0 uses width/height, 1 uses height/width and 2 a square; other values leave att
    /// unchanged. Example: ratio (1600,1200) in orientation 1 gives 0.75.
    /// </summary>
    public void UpdateFame()
    {

        switch (UGlobalParameters.currentRenderOrientationIdx)
        {
            case 0:
                renderViewControl.att = currentRatio.x / currentRatio.y;
                break;
            case 1:
                renderViewControl.att = currentRatio.y / currentRatio.x;
                break;
            case 2:
                renderViewControl.att = 1.0f;
                break;
        }
        renderViewControl.needUpdate = true;
    }

    /// <summary>
    /// Moves the camera to the top preset and disables orbit control.
    /// </summary>
    public void OnShowTop(bool _show)
    {
        if (_show == false)
            return;

        HiddenControlPanel.UpdateCameraPosition(currentFlat, HiddenControlPanel.GUIWidgetPage.Top);
        MouseOrbit.handler.enabled = false;
    }

    /// <summary>
    /// Moves the camera to the 3D preset and disables orbit control.
    /// </summary>
    public void OnShowThreeD(bool _show)
    {
        if (_show == false)
            return;

        HiddenControlPanel.UpdateCameraPosition(currentFlat, HiddenControlPanel.GUIWidgetPage.View3D);
        MouseOrbit.handler.enabled = false;
    }

    /// <summary>
    /// Free view just re-enables orbit control and leaves the camera where it is.
    /// </summary>
    public void OnShowFreeView(bool _show)
    {
        if (_show == false)
            return;

        MouseOrbit.handler.enabled = true;
    }

    /// <summary>
    /// Returns at once if the required .NET is installed. Otherwise it downloads the install script
    /// into a folder named after the company in the temp path, runs the install task and checks
    /// that the dotnet executable exists. Any failure shows a validation hint, clears
    /// UGlobalParameters.Busy and stops.
    /// </summary>
    public static IEnumerator InstallDotNet()
    {
        var taskCheckDotnet = new Rendering.CheckDotnetTask();
        taskCheckDotnet.Run();
        while (!taskCheckDotnet.IsDone)
            yield return null;
        if (taskCheckDotnet.TargetVersionInstalled)
            yield break;

        string dotnetInstallSH = Path.Combine(Path.GetTempPath(), Application.companyName, "dotnet-install.sh");
        if (!Directory.Exists(Path.GetDirectoryName(dotnetInstallSH)))
            Directory.CreateDirectory(Path.GetDirectoryName(dotnetInstallSH));
        string url = "https://dot.net/v1/dotnet-install.sh";
        yield return LoadManager.LoadFile(url, dotnetInstallSH);
        if (!File.Exists(dotnetInstallSH))
        {
            UITHintManager.ShowHintFromTranslation("local_rendering_validation_fail");
            UGlobalParameters.Busy = false;
            yield break;
        }

        var taskInstall = new Rendering.InstallDotnetTask(dotnetInstallSH);
        taskInstall.Run();
        while (!taskInstall.IsDone)
            yield return null;
        if (!File.Exists(Rendering.Paths.DotnetPath))
        {
            UITHintManager.ShowHintFromTranslation("local_rendering_validation_fail");
            Debug.Log(Rendering.RenderLogger.Out());
            UGlobalParameters.Busy = false;
            yield break;
        }
    }

    /// <summary>
    /// Destroys every T component on the object and its active children.
    /// </summary>
    static void DestroyAllComponents<T>(GameObject go) where T : Component
    {
        T[] comps = go.GetComponentsInChildren<T>();
        foreach (T comp in comps)
        {
            Destroy(comp);
        }
    }

    /// <summary>
    /// Uploads a locally rendered image with its size, the saved project and camera info, paid with
    /// the local preview goods. paspFrame is the frame's height/width: preview 1920x1080 gives
    /// 0.5625, portrait inverts it to 1.78, square is 1. When it is below the screen's
    /// height/width, the field of view is recalculated for the frame.
    /// </summary>
    IEnumerator SendLocalRenderToGallery(byte[] data, int imgWidth, int imgHeight, bool openGallery, Vector3 camPos, Vector3 camEul, float camFov, string camName, DOFValue dof = null, ClippingValue clipping = null)
    {
        if (data == null || StoreManager.localPreview == null)
            yield break;

        Dictionary<string, object> fields = new Dictionary<string, object>();

        fields.Add("file_ext", "jpg");
        fields.Add("file", new MultipartFormFileSection("file", data, "file.jpg", "image/jpg"));
        fields.Add("w", imgWidth);
        fields.Add("h", imgHeight);
        byte[] saveData = ProjectSaverStatic.ProjectToBytes();
        fields.Add("project_file", new MultipartFormFileSection("project_file", saveData, "file.u3d", "multipart/form-data"));
        fields.Add("camInfo", GetCurrentCamPositionCamInfo(camName));
        float paspFrame = StoreManager.localPreview.Res.y / StoreManager.localPreview.Res.x;
        if (UGlobalParameters.currentRenderOrientationIdx == 1)
            paspFrame = 1.0f / paspFrame;
        else if (UGlobalParameters.currentRenderOrientationIdx == 2)
            paspFrame = 1;
        float screenRatio = (float)Screen.height / (float)Screen.width;
        float f = camFov;
        if (paspFrame < screenRatio)
            f = FOV.Hor2Vert(FOV.Vert2Hor(camFov), paspFrame);
        string string_data = Photograph.CreateRenderTaskCamString(camPos, camEul, f, dof, clipping, null, new string[]
        {
            "shId=0;action=uploadRender",
            string.Format("orientation={0}", UGlobalParameters.currentRenderOrientationIdx == 1 ? "vertical" : (UGlobalParameters.currentRenderOrientationIdx == 2 ? "square" : "horizontal"))
        });

        // The extra render info is appended after the camera task fields, separated by ";".
        string_data += ";" + Photograph.AddirionalRenderInfo;

        fields.Add("data", "{\"data\":\"" + string_data + "\"}");

        yield return WWWHelper.CheckAndPayProduct(StoreManager.localPreview.id, "localpreview", fields, LanguageManager.GetTranslateWord("render cost"), string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, StoreManager.localPreview.caption), (resp) =>
        {
            Hashtable respData = (Hashtable)resp.TryGetValue("data");
            if (respData != null && string.IsNullOrEmpty((string)respData.TryGetValue("imgUri", string.Empty)) == false)
            {
                Debug.Log(string.Format("Save preview ernder resp: {0}", resp));
                UITHintManager.ShowHintFromTranslation("local render saved");
            }
        }, () => { });

        // The gallery opens after the payment call finishes, whatever its result.
        if (openGallery)
            UIAPI.ShowGallery(UGlobalParameters.ProjectId);
    }

    /// <summary>
    /// Request id and reason stamped on button clicks and sent with every render request made
    /// afterwards, including retries.
    /// </summary>
    string clickRenderButtonTimeStump = "0";
    string requestRenderReason = "0";

    /// <summary>
    /// Starts a render, a panorama, or both, depending on the two toggles.
    /// </summary>
    public void CreateRender()
    {
        clickRenderButtonTimeStump = RequestId;
        requestRenderReason = "click_button";
        if (renderTogle.isOn)
            StartCoroutine(TryCreateScreenshot(LastSelectedRenderGoodsId));
        if (panoToggle.isOn)
            StartCoroutine(TryCreatePano(LastSelectedPanoramaGoodsId));
    }

    public void CreateRenderLocal()
    {
        CommonHelper.RunCoroutine(RenderLuxcoreLocal());
    }

    private IEnumerator RenderLuxcoreLocal()
    {
        UpdateScenePreviewState();

        Debug.Log(string.Format("Local render not supported on this platform."));
        yield return null;
    }

    public void CreateQuckPanoPreview()
    {
    }

    /// <summary>
    /// Checks that the goods is a listed panorama goods, then asks for confirmation when the camera
    /// is inside an object or outdoors. A team member who cannot afford the quick panorama preview
    /// goods is sent to the quick store. Global UI is off during the request. Success opens the
    /// gallery; "Out of limit" waits for a purchase and retries.
    /// </summary>
    IEnumerator TryCreatePano(int goodsId)
    {
        StoreManager.StoreGood goods = StoreManager.GetGoods(goodsId);
        if (goods == null || StoreManager.panoramaGoods.Contains(goods) == false)
        {
            Debug.Log(string.Format("GoodsId for pano not found or invalid! Id: {0}", goodsId));
            UITHintManager.ShowHintFromTranslation("create render error");
            yield break;
        }

        if (CameraPosChecker.CameraNearObject(CCamera.current))
        {
            bool doContinue = false;
            bool doBreak = false;
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "123_camera_in_object", "208_continue", "33_cancel", () =>
            {
                doContinue = true;
                doBreak = true;
            }, () =>
            {
                doContinue = true;
            }, true);

            while (doContinue == false)
                yield return null;

            if (doBreak)
                yield break;
        }

        if (CameraPosChecker.CameraOutdoor(currentFlat, CCamera.current.transform.position))
        {
            bool doContinue = false;
            bool doBreak = false;
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("screenshot.camera.outdoor.caption", "screenshot.camera.outdoor", "create", "33_cancel", () =>
            {
                doContinue = true;
                doBreak = true;
            }, () =>
            {
                doContinue = true;
            }, true);

            while (doContinue == false)
                yield return null;

            if (doBreak)
                yield break;
        }

        // Allowed when units remain or the price fits the balance, e.g. count 0, price 10, balance
        // 5 is not allowed.
        bool allowToCreate = goods.count > 0 || goods.Price <= StoreManager.CurrentBalance.Total;
        if (goods.id == StoreManager.PreviewPanoGoods?.id && !allowToCreate && UGlobalParameters.CurrentUser.InTeam)
        {
            UIAPI.OpenQuickStore(-1, "locked.quickpanopreview");
            yield break;
        }

        UnityEngine.Analytics.Analytics.CustomEvent("SendVRToRendering", new Dictionary<string, object>() { { "VRResolution", goods.caption } });

        GLobalUI.enableGlobalUI = false;
        bool waitToBuyGoods = false;
        yield return HiddenControlPanel.RenderPano(currentFlat, goods, () =>
        {
            UIAPI.ShowGallery(UGlobalParameters.ProjectId);
        }, (err) =>
        {
            if (err.Contains("Out of limit"))
                waitToBuyGoods = true;
            else
                UITHintManager.ShowHintFromTranslation(err);
        });
        GLobalUI.enableGlobalUI = true;

        // Started after global UI is back on, so the purchase screen can be used.
        if (waitToBuyGoods)
            StartCoroutine(WaitToBuyPanoGoods(goodsId));
    }

    /// <summary>
    /// Same wait as for cameras, but it retries only if the goods now has units, is free or is
    /// affordable; otherwise it shows an error hint. The retry runs the confirmation checks again.
    /// </summary>
    IEnumerator WaitToBuyPanoGoods(int goodsId)
    {
        yield return null;
        while (UIAPI.FullScreenWidgetOpened)
            yield return null;

        yield return null;

        if (gameObject.activeSelf == false)
            yield break;

        bool updateGoods = false;
        StoreManager.UpdateGoods(() => { updateGoods = true; });
        while (updateGoods == false)
            yield return null;

        StoreManager.StoreGood goods = StoreManager.GetGoods(goodsId);
        if (goods != null && (goods.count > 0 || goods.Price <= 0 || goods.Price <= StoreManager.CurrentBalance.Total))
        {
            yield return TryCreatePano(goodsId);
            yield break;
        }
        UITHintManager.ShowHintFromTranslation("Error sent task to render");
    }

    public void CreateQuckPreview()
    {
    }

    /// <summary>
    /// Millisecond timestamp and realtime since startup joined by an underscore, unique per click
    /// within one run.
    /// </summary>
    string RequestId { get => $"{PostUtility.TimeStampMilliSeconds}_{Time.realtimeSinceStartupAsDouble}"; }

    /// <summary>
    /// A project name starting with "prompt:" gives the prompt with that marker removed, e.g.
    /// "prompt:kitchen" gives "kitchen"; otherwise a built-in default prompt is used. One image is
    /// requested.
    /// </summary>
    private void CreateAIRender()
    {
        string prompt = currentFlat?.MyProject?.ProjectName.StartsWith("prompt:") == true ? currentFlat.MyProject.ProjectName.Replace("prompt:", "") : "фотореалистичный рендер";
        CreateAIRender(prompt, 1);
    }

    /// <summary>
    /// Refuses with a hint when the store has no AI goods. Otherwise it stamps the request and
    /// submits through the AI goods; the analytics event fires when the attempt ends.
    /// </summary>
    public void CreateAIRender(string prompt, int count)
    {
        if (StoreManager.renderAIGoods == null)
        {
            UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
            return;
        }

        clickRenderButtonTimeStump = RequestId;
        requestRenderReason = "click_button";
        CommonHelper.RunCoroutine(TryCreateScreenshot(StoreManager.renderAIGoods.id, () =>
        {
            AnalyticsManager.CustomEvent("project_event", "create_render_ai", UGlobalParameters.ProjectId);
        }, prompt, count));
    }

    /// <summary>
    /// Refreshes the render cameras first. With none selected it renders the current view and calls
    /// _callBack when that finishes. With cameras it waits for them to be saved, starts
    /// CreateRenderFromCameras separately and calls _callBack right away, before the renders are
    /// sent.
    /// </summary>
    IEnumerator TryCreateScreenshot(int goodsId, Action _callBack = null, string aiPrompt = null, int aiCount = 1)
    {
        CamerasManager.handler.UpdateCamsForRender();
        if (CamerasManager.camsForRender == null || CamerasManager.camsForRender.Count == 0)
        {
            yield return TryCreateScreenshotIE(goodsId, aiPrompt, aiCount);
            _callBack?.Invoke();
        }
        else
        {
            bool waitForSave = true;
            CamerasManager.handler.CheckToSaveCams(() => { waitForSave = false; });
            yield return new WaitWhile(() => { return waitForSave; });

            CommonHelper.RunCoroutine(CreateRenderFromCameras(goodsId));
            _callBack?.Invoke();
        }
    }

    /// <summary>
    /// Sets the global orientation to the camera's own for the duration of the request, because the
    /// inner call reads it for the orientation tag, then puts the previous value back.
    /// </summary>
    IEnumerator TryCreateScreenshotIE(int goodsId, FSCamera fsCam, Action callback = null, Action<string> errorCallback = null)
    {
        int currOrientation = UGlobalParameters.currentRenderOrientationIdx;
        UGlobalParameters.currentRenderOrientationIdx = fsCam.orientation;

        yield return TryCreateScreenshotIE(goodsId, fsCam.position, fsCam.euler, fsCam.fov, fsCam.name, new DOFValue() { enabled = fsCam.dofEnabled, aperture = fsCam.dof_aperture, focalDistance = fsCam.dof_focusLength }, new ClippingValue() { enabled = fsCam.clippingEnabled, far = fsCam.farClip, near = fsCam.nearClip }, callback, errorCallback, fsCam.cutWalls);

        UGlobalParameters.currentRenderOrientationIdx = currOrientation;
    }

    /// <summary>
    /// Confirms when the camera is inside an object. It then takes position, rotation, field of
    /// view, depth of field and clipping from the current camera; the camera name is used only when
    /// viewing through a saved camera.
    /// </summary>
    IEnumerator TryCreateScreenshotIE(int goodsId, string aiPrompt = null, int aiCount = 1)
    {
        if (CameraPosChecker.CameraNearObject(CCamera.current))
        {
            bool doContinue = false;
            bool doBreak = false;
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "123_camera_in_object", "208_continue", "33_cancel", () =>
            {
                doContinue = true;
                doBreak = true;
            }, () =>
            {
                doContinue = true;
            }, true);

            while (!doContinue)
                yield return null;

            if (doBreak)
                yield break;
        }

        var gId = goodsId;
        var camPos = CCamera.current.transform.position;
        var camEul = CCamera.current.transform.eulerAngles;
        var camFov = CCamera.current.fieldOfView;
        var camName = CamerasManager.inCamera && CamerasManager.currCamera != null ? CamerasManager.currCamera.name : string.Empty;
        var dof = CamerasManager.dof;
        var clipping = CamerasManager.clipping;
        var ap = aiPrompt;
        var ac = aiCount;

        yield return TryCreateScreenshotIE(gId, camPos, camEul, camFov, camName, dof, clipping, null, null, null, ap, ac);
    }

    /// <summary>
    /// Builds a JSON object naming the room under the camera (found within 1000 units unless a room
    /// is given), with its id and area, plus the camera name when there is one. With neither it
    /// encodes an empty object.
    /// </summary>
    public static string GetCurrentCamPositionCamInfo(string camName = null, Room room = null)
    {
        Hashtable camInfo = new Hashtable();
        Room r = room != null ? room : Room.GetRoomUnderPoint(CCamera.current.transform.position, 1000.0f);
        if (r != null)
        {
            camInfo.TrySetValue("room", r.translateKeySType);
            camInfo.TrySetValue("roomId", r.id);
            camInfo.TrySetValue("roomArea", r.realArea);
        }
        if (!string.IsNullOrEmpty(camName))
            camInfo.TrySetValue("camName", camName);
        DevDebug.Log("camInfo: " + JSON.JsonEncodeH(camInfo, true));
        return JSON.JsonEncodeH(camInfo, true);
    }

    /// <summary>
    /// Submits one render. Guests (project and user id "0") get the external auth form instead.
    /// Non-AI goods must be in renderGoods; AI renders skip that check. It builds the task data,
    /// captures a JPG preview and pays through CheckSavePayProduct. With a callback, results go to
    /// the callbacks and global UI is left alone; without one, success opens the gallery and "Out
    /// of limit" waits for a purchase and retries.
    /// </summary>
    IEnumerator TryCreateScreenshotIE(int goodsId, Vector3 camPos, Vector3 camEul, float camFov, string camName, DOFValue dof = null, ClippingValue clipping = null, Action callback = null, Action<string> errorCallback = null, bool? cutScene = null, string aiPrompt = null, int aiCount = 1)
    {
        if (UGlobalParameters.ProjectId == "0" && UGlobalParameters.CurrentUser.Id == "0")
        {
            Debug.LogWarning("ShowAuthForm");
            Application.ExternalCall("showAuthForm");
            yield break;
        }

        bool isAIRender = !string.IsNullOrEmpty(aiPrompt);

        StoreManager.StoreGood goods = StoreManager.GetGoods(goodsId);
        if (goods == null || StoreManager.renderGoods.Contains(goods) == false && !isAIRender)
        {
            Debug.Log(string.Format("GoodsId for render not found or invalid! Id: {0}", goodsId));
            yield break;
        }

        bool useCustomControl = callback != null;

        UnityEngine.Analytics.Analytics.CustomEvent("SendImageToRendering", new Dictionary<string, object>() { { "RenderResolution", goods.caption } });
        if (useCustomControl == false)
            GLobalUI.enableGlobalUI = false;

        // Preview is 640 wide with the goods' aspect, e.g. 1920x1080 goods gives 640x360. Machines
        // with more than 1100 MB of video memory and more than 10000 MB of RAM capture at full
        // goods resolution.
        float w = 640; float h = w * goods.Res.y / goods.Res.x;
        if (SystemInfo.graphicsMemorySize > 1100 && SystemInfo.systemMemorySize > 10000)
        {
            w = goods.Res.x;
            h = goods.Res.y;
        }

        Dictionary<string, object> fields = new Dictionary<string, object>();

        if (isAIRender)
        {
            // The prompt goes straight into a JSON string, e.g. prompt kitchen and count 1 give
            // {"prompt":"kitchen","n":1}; AI previews always use full resolution.
            fields.Add("data", string.Format("{{\"prompt\":\"{0}\",\"n\":{1}}}", aiPrompt, aiCount));

            w = goods.Res.x;
            h = goods.Res.y;
        }
        else
        {
            // Camera task with upload action, an ext_png flag when the background is disabled, and
            // the orientation word. The flat's quality config is applied to it, and a LUXCORE
            // marker is added when the flat asks for that renderer.
            string data = Photograph.CreateRenderTaskCamString(camPos, camEul, camFov, dof, clipping, cutScene, new[] { "shId=0;action=uploadRender", disableBackground ? "ext_png" : string.Empty,
            $"orientation={(UGlobalParameters.currentRenderOrientationIdx == 1 ? "vertical" : (UGlobalParameters.currentRenderOrientationIdx == 2 ? "square" : "horizontal"))}"});

            string configName = currentFlat.GetOption("renderQuality", "");
            data = HiddenControlPanel.UpdateRenderDataStringByConfigName(data, configName, false);

            if (ProjectsManager.CurrentFlat.GetOption("renderToLuxcore", false))
                data += ";#LUXCORE";

            fields.Add("data", "{\"data\":\"" + data + "\"}");
        }

        fields.Add("camInfo", GetCurrentCamPositionCamInfo(camName));
        fields.Add("request_id", clickRenderButtonTimeStump);
        fields.Add("request_reason", requestRenderReason);
        fields.Add("request_time", PostUtility.TimeStampMilliSeconds);

        if (isAIRender)
        {
            // AI previews are captured with normal scene lighting and no sun rays; render mode is
            // re-entered right after, which captures the restored settings again.
            EnableRenderMode(false, false, currentFlat);
            URGui.handler.sunGUI.EnableSunRay = false;
        }
        byte[] ss = ScreenShotManager.CreateScreenShot(CCamera.current, camPos, camEul, camFov, (int)w, (int)h, 1).EncodeToJPG();
        if (isAIRender)
        {
            EnableRenderMode(true, false, currentFlat);
            URGui.handler.sunGUI.EnableSunRay = true;
        }
        fields.Add("render_preview_image", new MultipartFormFileSection("render_preview_image", ss, "preview.jpg", "image/jpeg"));

        bool shouldWaitToBuy = false;
        yield return WWWHelper.CheckSavePayProduct(goods.id, isAIRender ? "uploadAIRender" : "uploadRender", "0", fields, LanguageManager.GetTranslateWord("render cost"), string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, goods.caption), (resp) =>
        {
            if ((bool)resp.TryGetValue("success", false))
            {
                AnalyticsManager.CustomEvent("project_event", "create_render", UGlobalParameters.ProjectId);
                if (useCustomControl)
                    callback?.Invoke();
                else
                {
                    UIAPI.ShowGallery(UGlobalParameters.ProjectId);
                    StoreManager.UpdateGoods();
                }
            }
            else if (useCustomControl)
            {
                errorCallback?.Invoke(resp.TryGetValue("errorText", "").ToString());
            }
            else
                UITHintManager.ShowHintFromTranslation("Error sent task to render");
        }, (err) =>
        {
            if (useCustomControl)
                errorCallback?.Invoke(err);
            else if (err.Contains("Out of limit"))
                shouldWaitToBuy = true;
            else
                UITHintManager.ShowHintFromTranslation("Error sent task to render");
        }, useCustomControl ? -1 : 0, 2, StoreManager.PreviewRenderGoods?.id == goodsId);
        // Global UI is restored only if this call disabled it.
        if (useCustomControl == false)
            GLobalUI.enableGlobalUI = true;

        if (shouldWaitToBuy)
        {
            yield return StartCoroutine(WaitToBuyRenderGoods(goodsId, aiPrompt, aiCount));
        }
    }

    /// <summary>
    /// Runs the three-argument version without an AI prompt and with a count of 1.
    /// </summary>
    IEnumerator WaitToBuyRenderGoods(int goodsId)
    {
        return WaitToBuyRenderGoods(goodsId, null, 1);
    }

    /// <summary>
    /// After the store closes and the goods refresh, it retries only if the goods has units, is
    /// free or is affordable. The retry uses the camera's state at retry time, not at the first
    /// attempt.
    /// </summary>
    private IEnumerator WaitToBuyRenderGoods(int goodsId, string aiPrompt, int aiCount)
    {
        yield return null;
        while (UIAPI.FullScreenWidgetOpened)
            yield return null;

        yield return null;

        if (gameObject.activeSelf == false)
            yield break;

        bool updateGoods = false;
        StoreManager.UpdateGoods(() => { updateGoods = true; });
        while (updateGoods == false)
            yield return null;

        StoreManager.StoreGood goods = StoreManager.GetGoods(goodsId);
        if (goods != null && (goods.count > 0 || goods.Price <= 0 || goods.Price <= StoreManager.CurrentBalance.Total))
        {
            yield return TryCreateScreenshotIE(goodsId, CCamera.current.transform.position, CCamera.current.transform.eulerAngles, CCamera.current.fieldOfView, (CamerasManager.inCamera && CamerasManager.currCamera != null ? CamerasManager.currCamera.name : string.Empty), CamerasManager.dof, CamerasManager.clipping, null, null, null, aiPrompt, aiCount);
            yield break;
        }
        UITHintManager.ShowHintFromTranslation("Error sent task to render");
    }

    /// <summary>
    /// Plays the panorama demonstration and logs the quick-panorama event.
    /// </summary>
    public void StartPanoDemo()
    {
        StartCoroutine(DemonstratePano());
        AnalyticsManager.CustomEvent("project_event", "create_panorama_quick", UGlobalParameters.ProjectId);
    }

    /// <summary>
    /// Three phases with global UI off. First, about 0.5 s levelling the pitch while the field of
    /// view moves to 80. Then about 8 s (0.125 per second) turning a full 360 degrees of yaw.
    /// Finally 0.5 s back to the starting angles and field of view. Pitches above 180 are shifted
    /// by -360 so the lerp takes the short way, e.g. 350 becomes -10 and moves 10 degrees, not 350.
    /// </summary>
    IEnumerator DemonstratePano()
    {
        GLobalUI.enableGlobalUI = false;
        Transform tr = CCamera.current.transform;
        Vector3 sRot = tr.transform.eulerAngles;
        var cRot = tr.transform.eulerAngles;
        var saveFov = CCamera.current.fieldOfView;
        var viewFov = 80.0f;
        cRot.x = 0;
        var fromRot = tr.transform.eulerAngles;
        if (fromRot.x > 180.0f)
            fromRot.x -= 360.0f;

        float t = 0;
        while (t <= 1.0f)
        {
            CCamera.current.fieldOfView = Mathf.Lerp(saveFov, viewFov, t);
            tr.transform.eulerAngles = Vector3.Lerp(fromRot, cRot, t);
            t += Time.deltaTime * 2.0f;
            yield return null;
        }
        t = 0;
        tr.transform.eulerAngles = cRot;
        cRot.y += 360f;
        fromRot = tr.transform.eulerAngles;
        while (t <= 1.0f)
        {
            tr.transform.eulerAngles = Vector3.Lerp(fromRot, cRot, t);
            t += Time.deltaTime * 0.125f;
            yield return null;
        }
        tr.transform.eulerAngles = fromRot;
        t = 0;
        if (sRot.x > 180.0f)
            sRot.x -= 360.0f;
        while (t < 1.0f)
        {
            CCamera.current.fieldOfView = Mathf.Lerp(viewFov, saveFov, t);
            tr.transform.eulerAngles = Vector3.Lerp(fromRot, sRot, t);
            t += Time.deltaTime * 2.0f;
            yield return null;
        }
        tr.transform.eulerAngles = sRot;
        GLobalUI.enableGlobalUI = true;
    }

    /// <summary>
    /// Appends render flags to a task string. R2V2_ configs get ceiling-plinth and cut-furniture
    /// flags, and the dark-room flag is added once. The override config pair, optional vray3 and
    /// addSmartPortals are appended, or replace an existing override entry; the rebuilt string
    /// starts with ";". Example: "a;rcOverrideFileSufix=x" becomes
    /// ";a;;&lt;pair&gt;;addSmartPortals".
    /// </summary>
    public static string SetVray3Suffix(string task, string renderConfigName = "", bool vray3 = false, bool addHideCutedFurnitureWhole = true)
    {
        if (addHideCutedFurnitureWhole && renderConfigName.Contains("R2V2_"))
            task += ";disableCeilPlinthOn3DTopView;hideCutedFurnitureWhole;";
        if (HiddenControlPanel.addLightToDarkRooms && !task.Contains("addLightToDarkRooms"))
            task += ";addLightToDarkRooms";
        if (!task.Contains("rcOverrideFileSufix"))
        {
            task += ";" + $"{HiddenControlPanel.GetRenderOverrideConfigPair(renderConfigName)}{(vray3 ? ";vray3" : "")};addSmartPortals{""}";
        }
        else
        {
            string[] l = task.Split(';');
            string t = string.Empty;
            for (int i = 0; i < l.Length; i++)
            {
                if (l[i].Contains("rcOverrideFileSufix"))
                    l[i] = $";{HiddenControlPanel.GetRenderOverrideConfigPair(renderConfigName)}{(vray3 ? ";vray3" : "")};addSmartPortals{""}";
                t += ";" + l[i];
            }
            return t;
        }
        return task;
    }

    /// <summary>
    /// Counts sphere and rectangle lights in the scene. With no spheres and fewer than two
    /// rectangles it asks the user: the first callback renders anyway, the second switches to view
    /// 0 and runs _putLight. Otherwise it renders directly. Example: 0 spheres and 1 rectangle
    /// prompts; 0 spheres and 2 rectangles render.
    /// </summary>
    void CheckForVRLights(System.Action _putLight, System.Action _render)
    {
        VRLightSphere[] vrl = FindObjectsOfType(typeof(VRLightSphere)) as VRLightSphere[];
        VRLightRectangle[] vrlr = FindObjectsOfType(typeof(VRLightRectangle)) as VRLightRectangle[];
        if (vrl == null || vrl.Length < 1)
        {
            if (vrlr == null || vrlr.Length < 2)
            {
                ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("warning"), LanguageManager.GetTranslateWord("216_no_light_in_scene"), LanguageManager.GetTranslateWord("217_yes"), LanguageManager.GetTranslateWord("218_no"), () =>
                {
                    if (_render != null)
                        _render();
                }, () =>
                {
                    CommonHelper.RunCoroutine(URGui.handler.ChangeView(0, null), () => { });
                    if (_putLight != null)
                        _putLight();
                }, true, true);
                return;
            }
        }
        if (_render != null)
            _render();
    }

    /// <summary>
    /// Turns orbit and walker mouse control on or off together through their static Active flags.
    /// </summary>
    public void EnableMouseControl(bool _enable)
    {
        MouseOrbit.Active = _enable;
        FindObjectOfType(typeof(CWalker));
        CWalker.Active = _enable;
    }
}
