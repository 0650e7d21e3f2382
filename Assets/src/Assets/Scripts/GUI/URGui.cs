/*
 * Ties the planner's top-level GUI to the scene. Awake publishes the instance through the static
 * handler and builds the 2D and 3D culling masks. Start restores graphics, hint and help-icon
 * state from stored prefs, and Update keeps a screen-scale measure, held-direction camera shifts
 * and a full-screen change event current. Switching between plan, orbit 3D and walk mode runs as
 * coroutines that move the main camera, create or destroy the walker instance and hand control
 * between CameraControl and MouseOrbit. Many static members reach instance state through handler
 * without checking it, so they need Awake to have run first.
 */
using OLDE;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Awake overwrites the static handler, so if two instances exist, the last one to wake receives
/// every static call.
/// </summary>
public class URGui : MonoBehaviour {
    #region object_links
    /// <summary> Объект солнца </summary>
    public Light sunLight;
    /// <summary> Объект квадратного источника по верхней грани квартиры </summary>
    public VRLightRectangle vrSun;
    public Button cancelBackup;
    #endregion
    /// <summary>
    /// The mode that ResetConstructModeToDefault passes to OnConstructModeChange. It is a constant,
    /// exposed read-only.
    /// </summary>
    public int DefaultConstructMode => defaultConstructMode;
    private const int defaultConstructMode = 1;
    /// <summary>
    /// height is added to GUIScreen.Top in OnEnable and removed in OnDisable. Changing it while the
    /// component is enabled would make the two amounts differ.
    /// </summary>
    public float topButtonsY = 7;
    private float height = 30;
    public GameObject widgetButton;
    public GameObject photograph;
    public GameObject leftPanel;
    public GameObject rightPanel;
    public GameObject widgetPanel;
    public GameObject backupButtonPrefab;
    public GameObject backupParent;
    public GameObject floorsManager;
    public GameObject tutorialButton;
    public GameObject pipetteObject;
    public GameObject brushObject;
    public GameObject navigationArrows;
    public GameObject infoIcon;
    public GameObject diskUsageModal;
    public GameObject openSupportButton;
    public GameObject feedbackForm;
    public GameObject buyMoreButtonInProfile;
    public RenderSettingsGUI renderSettingsGUI;
    public SunControlGUI sunGUI;
    public UnityEngine.UI.Image[] interfaceImages;
    public Sprite[] saveStatusImages;

    public Texture2D[] constructModeIcons;
    public Texture2D[] constructModeIcons_add;

    /// <summary>
    /// Created on the first OnEnable and reused after that, so every enable and disable cycle
    /// subscribes and unsubscribes the same handler pair instead of stacking new ones.
    /// </summary>
    private ProjectEventsSubscriber projSubscriber;

    /// <summary>
    /// Null until OnEnable has created the subscriber, and null again whenever the subscriber
    /// reports no current project. Most callers below therefore check it first.
    /// </summary>
    private Project currentProject => projSubscriber?.CurrentProject;

    /// <summary>
    /// Reserves screen margins for the top and bottom bars. OnDisable subtracts exactly the same
    /// amounts, so the two methods must stay symmetric or GUIScreen margins drift with each enable
    /// cycle.
    /// </summary>
    private void OnEnable() {
        GUIScreen.Top += height;
        GUIScreen.Down += 30;

        if(projSubscriber == null) {
            projSubscriber = new ProjectEventsSubscriber(onProjectSaved: OnProjectSaved, onProjectViewModeChange: OnProjectViewModeChange);
        }
        projSubscriber.Subscribe();
    }
    private void OnDisable() {
        GUIScreen.Top -= height;
        GUIScreen.Down -= 30;

        if(projSubscriber != null) {
            projSubscriber.Unsubscribe();
        }
    }

    /// <summary>
    /// Puts the static state back to the same values as the field initializers: text size 26, scale
    /// distance 0, not walking. Statics outlive the instance, so this is the only way they return
    /// to defaults.
    /// </summary>
    public static void Reset() {
        textSizeInt = 26;
        scaleDist = 0;
        walking_local = false;
    }

    /// <summary>
    /// Set in Awake. Static helpers such as ConstructModeLock, currentConstructMode and the walking
    /// setter use it without a null check.
    /// </summary>
    public static URGui handler;
    public GUIElementSetter upgradePlanObject;

    /// <summary>
    /// Parent для отображения StoreGoodsLine
    /// </summary>
    public GameObject storeGoodsParent;
    /// <summary>
    /// StoreGoodsLine для отображения текущих баллов пользователя
    /// </summary>
    public GameObject storeGoodsLine;

    private UnityEngine.Rect uRect;

    public UnityEngine.UI.InputField downFloorAlphaInput;
    public UnityEngine.UI.Slider downFloorAlphaSlider;

    public AnimationCurve zoomCurve;

    /// <summary>
    /// Both masks are built once in Awake. CullingMask and the view-mode handlers switch the main
    /// camera between them.
    /// </summary>
    public static int mask2D, mask3D;
    public UnityEvent onGoToWalk, onGoTo3dFromWalk;

    public static Action OnVRButtonClick;
    public static Action onFullScreenChanged;
    [Obsolete("Use Statusmanager.onLostConnection")]
    public static Action<bool> onLostConnection;

    /// <summary>
    /// in3D is false while WallsPlansManager is enabled or no project is loaded, so both of those
    /// states get the 2D mask.
    /// </summary>
    public static int CullingMask {
        get {
            if(!in3D) {
                return mask2D;
            } else {
                return mask3D;
            }
        }
    }

    /// <summary>
    /// Both masks share floor, MainPlane, Substrate, Ignore Raycast, SoftShadows and UI, so those
    /// layers render in both views. The 2D-only layers (plan walls, sizes, labels, furniture,
    /// points) and the 3D-only layers (Wall3D, ceil, Default, 3D controls) never overlap.
    /// </summary>
    private void Awake() {
        handler = this;

        mask2D = FUtilities.GetMaskForLayers(
            LayerMask.NameToLayer("Furniture"),
            LayerMask.NameToLayer("2DWalls"),
            LayerMask.NameToLayer("2DDoom"),
            LayerMask.NameToLayer("SimplePoint"),
            LayerMask.NameToLayer("WallObjects"),
            LayerMask.NameToLayer("3DLabels"),
            LayerMask.NameToLayer("2DFloor"),
            LayerMask.NameToLayer("MainPlane"),
            LayerMask.NameToLayer("Substrate"),
            LayerMask.NameToLayer("Ignore Raycast"),
            LayerMask.NameToLayer("floor"),
            LayerMask.NameToLayer("WallSizes"),
            LayerMask.NameToLayer("SoftShadows"),
            LayerMask.NameToLayer("UI")
            );
        mask3D = FUtilities.GetMaskForLayers(
            LayerMask.NameToLayer("Wall3D"),
            LayerMask.NameToLayer("ceil"),
            LayerMask.NameToLayer("Default"),
            LayerMask.NameToLayer("floor"),
            LayerMask.NameToLayer("MainPlane"),
            LayerMask.NameToLayer("Substrate"),
            LayerMask.NameToLayer("Ignore Raycast"),
            LayerMask.NameToLayer("SoftShadows"),
            LayerMask.NameToLayer("3DMoveObjects"),
            LayerMask.NameToLayer("3DControls"),
            LayerMask.NameToLayer("Normalmapped"),
            LayerMask.NameToLayer("Ignore Raycast 3D"),
            LayerMask.NameToLayer("UI")
        );

        // The camera starts with the plan mask. The window size is recorded here so
        // ChangeFullScreen has a windowed size to restore even if the first toggle leaves full
        // screen.
        CCamera.main.cullingMask = mask2D;
        saveScreenWidth = Screen.width;
        saveScreenHeight = Screen.height;
    }

    /// <summary>
    /// For a view-only project, this forces both the wall and door locks on. Otherwise it reapplies
    /// the lock stored in the flat. It then copies the flat's snap setting into the global edit
    /// settings.
    /// </summary>
    private void OnCurrentProjectChange(Project project) {
        if(currentProject != null) {
            if(currentProject.ViewOnly) {
                ConstructModeLock(true);
                SetConstructLock(true, true);
            } else {
                ConstructModeLock(ConstructLockStatus);
                SetConstructLock(ConstructLockStatus);
            }
            SetupShowSnapsStatic(currentProject.Flat.snaps);
        }
    }

    /// <summary>
    /// Forwards to EnableWidgetRightPanel. Nothing else is switched.
    /// </summary>
    public static void EnableRightPanel(bool _enable) {
        EnableWidgetRightPanel(_enable);
    }

    /// <summary>
    /// Does nothing when there is no instance or widgetPanel is unassigned.
    /// </summary>
    public static void EnableWidgetRightPanel(bool _enable) {
        if (handler != null && handler.widgetPanel != null)
            handler.widgetPanel.SetActive(_enable);
    }

    // Use this for initialization
    void Start() {
        // The widget panel and the floors manager are turned on before the stored settings are
        // applied.
        EnableRightPanel(true);
        if (floorsManager != null)
            floorsManager.SetActive(true);

        UserActivityManager.Init();
        
        if (LocalPrefs.HasKey("unitySSAOEffect")) {
            // A view-only project forces SSAO on whatever is stored. A null project counts as not
            // view-only, because null != true, so the stored value applies. A missing key turns
            // the effect off.
            GraphicSetting.SSAOEffect = currentProject?.ViewOnly != true ? LocalPrefs.GetInt("unitySSAOEffect", 0) == 1 : true;
        } else {
            GraphicSetting.SSAOEffect = false;
        }

        if (LocalPrefs.HasKey("unityantiAliasing")) {
            // Same rule as SSAO: on for view-only projects, the stored value otherwise, off when
            // the key is absent.
            GraphicSetting.antiAliasing = currentProject?.ViewOnly != true ? LocalPrefs.GetInt("unityantiAliasing", 0) == 1 : true;
        } else {
            GraphicSetting.antiAliasing = false;
        }
        // Anti-aliasing reaches post-processing here. SSAO is only pushed later, through
        // ActivatePostEffects when the view enters InPre3D.
        PostProcessingManager.AAEnable = GraphicSetting.antiAliasing;

        if (LocalPrefs.HasKey("unityQualityLevel")) {
            // SetupQuality also writes the level back under the same key.
            SetupQuality(LocalPrefs.GetInt("unityQualityLevel", 0));
        } else {
            // With no stored key, the default level 5 is applied and persisted, so the next launch
            // takes the HasKey branch.
            SetupQuality(5);
        }

        // Hints are only overridden when a key exists. Otherwise EditSettings keeps its own
        // default.
        if (LocalPrefs.HasKey("showHints")) {
            EditSettings.showHInts = LocalPrefs.GetInt("showHints", 0) == 1;
        }
        tutorialButton.gameObject.SetActive(UGlobalParameters.clientConfig.showTutorials);

        // Pushes the stored arrows, down-floor alpha, interface color, size-text size and walker
        // collision into the widgets and runtime statics.
        UpdateSettingsValues();

        // When wall editing is disabled for an editable project, the mouse starts in
        // select-and-move instead of construction.
        if(currentProject != null && !currentProject.ViewOnly && UGlobalParameters.DisableEditWalls) {
            MouseModeManager.SetupMode(MouseMode.SelectAndMove);
        }

        // With the help button disabled, the icon's parent is hidden and the version check below
        // is skipped.
        if (UGlobalParameters.clientConfig.disableHelpButton) {
            infoIcon.transform.parent.gameObject.SetActive(false);
            return;
        } else {
            // The info icon shows when the stored version is empty or differs from
            // ProfileManager.currentInfoVersion. OnInfoButtonClick stores the current version, so
            // the icon stays hidden until that version changes.
            string currentInfoVersion = ProfileManager.GetSetting("currentInfoVersion", "");
            if(string.IsNullOrEmpty(currentInfoVersion) || !currentInfoVersion.Equals(ProfileManager.currentInfoVersion)) {
                infoIcon.SetActive(true);
            } else {
                infoIcon.SetActive(false);
            }
        }
    }

    [Obsolete("Use Statusmanager.onLostConnection")]
    public static void DisplayLostConnection(bool lost) {
        onLostConnection?.Invoke(lost);
    }

    /// <summary>
    /// Returns when no instance exists. The alpha text uses "f2", so 0.5 shows as "0.50". The size
    /// drawers are refreshed with the static textSizeInt, not a stored setting.
    /// </summary>
    public static void UpdateSettingsValues() {
        if(handler == null) return;
        handler.SetupShowNaviArrows(UserSettings.ShowNaviArrows);
        handler.downFloorAlphaSlider.value = UserSettings.downFloorAlpha;
        handler.downFloorAlphaInput.SetText(UserSettings.downFloorAlpha.ToString("f2"));
        handler.ApplyInterfaceColor(UserSettings.interfaceColor);
        handler.UpdateSizeSizes(URGui.textSizeInt);
        CWalker.isCollidy = UserSettings.walkerCollidy;
    }

    public void OnInfoButtonClick() {
        // Hiding the icon and saving the version together mark the current info as seen.
        infoIcon.SetActive(false);
        ProfileManager.SetSetting("currentInfoVersion", ProfileManager.currentInfoVersion);
        // The support button only appears when DailyAdvice has a "support_url" point, the same
        // point OpenSupportURL later opens.
        openSupportButton.SetActive(DailyAdvice.HasInfoPoint("support_url"));
    }

    /// <summary>
    /// Sets the drawn alpha to 0 without touching UserSettings.downFloorAlpha, so
    /// ResetDownFloorDraw can bring back the stored value.
    /// </summary>
    public static void HideDownFloorDraw() {
        if(handler == null) return;
        handler.ApplyDownFloorAlpha(0);
    }

    public static void ResetDownFloorDraw() {
        if(handler == null) return;
        handler.ApplyDownFloorAlpha(UserSettings.downFloorAlpha);
    }

    public void ApplyDownFloorAlpha(float _alpha) {
        // One chained assignment gives the lower floor's walls and wall objects the same clamped
        // alpha. For example 1.4 becomes 1 and -0.2 becomes 0.
        UGlobalParameters.handler.downWallObjectsColor.a = UGlobalParameters.handler.downWallsColor.a = Mathf.Clamp01(_alpha);
    }

    public void UpdateDownFloorAlpha() {
        // The slider's value is stored and applied directly. The text field is refreshed with two
        // decimals so both widgets agree.
        UserSettings.downFloorAlpha = downFloorAlphaSlider.value;
        downFloorAlphaInput.SetText(UserSettings.downFloorAlpha.ToString("f2"));
        ApplyDownFloorAlpha(downFloorAlphaSlider.value);
    }

    /// <summary>
    /// Reads and writes the UserSettings flag. Each assignment also re-evaluates the edge detector.
    /// </summary>
    public bool showObjectEdges {
        get { return UserSettings.showObjectEdges; }
        set {
            UserSettings.showObjectEdges = value;
            UpdateEdgeDetector();
        }
    }

    public void UpdateEdgeDetector() {
        // Edges are drawn only in 3D. OnProjectViewModeChange calls this after every mode change,
        // so a toggle made in 2D takes effect on the next 3D entry.
        PostProcessingManager.EdgeDetectEnable = (in3D && UserSettings.showObjectEdges);
    }

    /// <summary>
    /// Text that does not parse leaves the slider, field and setting unchanged. Parsed values are
    /// clamped, so "1.7" becomes 1 and the field shows "1.00". float.TryParse follows the current
    /// culture's decimal separator.
    /// </summary>
    public void SetDownFloorAlpha(string _val) {
        float a = 0;
        if(float.TryParse(_val, out a)) {
            a = Mathf.Clamp01(a);
            downFloorAlphaSlider.SetValue(a);
            downFloorAlphaInput.SetText(a.ToString("f2"));
            UserSettings.downFloorAlpha = a;
            ApplyDownFloorAlpha(a);
        }
    }

    public void ApplyInterfaceColor(Color _c) {
    }

    public void ResetInterfaceColor() {
        // Passes a fixed light grey to ApplyInterfaceColor. UpdateInterfaceColor then saves the
        // first interface image's color into UserSettings.
        ApplyInterfaceColor(new Color(0.87f, 0.87f, 0.87f));
        UpdateInterfaceColor();
    }

    /// <summary>
    /// Both the chooser's start color and UpdateInterfaceColor read interfaceImages[0], hence the
    /// empty-array guard.
    /// </summary>
    public void ChangeInterfaceColor() {
        if(interfaceImages == null || interfaceImages.Length == 0)
            return;
        POPColorChooser.CreateColorChooser(interfaceImages[0].color, ApplyInterfaceColor, UpdateInterfaceColor);
    }

    public void ShowFloorsButton() {
    }

    /// <summary>
    /// Text that does not parse is ignored. Numbers are clamped to 0..1000, so "1500" applies 1000,
    /// and the clamped value is saved as a string.
    /// </summary>
    public void StartUpdateSizeSizes(string _str) {
        int a;
        if(int.TryParse(_str, out a)) {
            a = Mathf.Clamp(a, 0, 1000);
            UpdateSizeSizes(a);
            UserSettings.sizeText = a.ToString();
        }
    }

    /// <summary>
    /// Uses FindObjectsOfType, which only returns active objects, and sets the font size on every
    /// wall-size and simple-size drawer it finds. textSizeInt keeps the size so
    /// UpdateSettingsValues can apply it again later.
    /// </summary>
    void UpdateSizeSizes(int _size) {
        WallSizeDrawer[] sizes = FindObjectsOfType(typeof(WallSizeDrawer)) as WallSizeDrawer[];
        foreach(WallSizeDrawer ws in sizes) {
            ws.tm.fontSize = _size;
        }

        SimpleSizeDrawer[] simples = FindObjectsOfType(typeof(SimpleSizeDrawer)) as SimpleSizeDrawer[];
        foreach(SimpleSizeDrawer item in simples) {
            item.tm.fontSize = _size;
        }

        textSizeInt = _size;
    }

    public void UpdateInterfaceColor() {
        if(interfaceImages == null || interfaceImages.Length == 0)
            return;
        UserSettings.interfaceColor = interfaceImages[0].color;
    }

    void UpdateAutoSaveInterval() {
    }

    /// <summary>
    /// Copies the runtime walker collision flag into UserSettings so it is persisted.
    /// </summary>
    void UpdateWalkerCollidy() {
        UserSettings.walkerCollidy = CWalker.isCollidy;
    }

    /// <summary>
    /// Recounts wall lengths on every wall plan in the scene and optionally shows their size
    /// drawers at once. WallSizesManager then checks the flat for sizes to combine, which needs a
    /// current project.
    /// </summary>
    public void UpdateDrawSizes(bool showSizeImmediate = true, bool updateVisible = true) {
        UFWallsPlan[] wallsplans = FindObjectsOfType(typeof(UFWallsPlan)) as UFWallsPlan[];
        for(int i = 0; i < wallsplans.Length; i++) {
            wallsplans[i].CountLengthsAndUpdateSizeVisible(updateVisible);
            if(showSizeImmediate) ShowSizeImmedate(wallsplans[i]);
        }
        WallSizesManager.CheckForCombine(currentProject.Flat);
    }

    /// <summary>
    /// Performs the same steps as UpdateDrawSizes, including the combine check on the current
    /// project's flat.
    /// </summary>
    public void UpdateDrawInnerSizes(bool showSizeImmediate = true, bool updateVisible = true) {
        UFWallsPlan[] wallsplans = FindObjectsOfType(typeof(UFWallsPlan)) as UFWallsPlan[];
        for(int i = 0; i < wallsplans.Length; i++) {
            wallsplans[i].CountLengthsAndUpdateSizeVisible(updateVisible);
            if(showSizeImmediate) ShowSizeImmedate(wallsplans[i]);
        }
        WallSizesManager.CheckForCombine(currentProject.Flat);
    }

    /// <summary>
    /// Each side's drawer follows the flat flag that matches it: sides facing outside the room use
    /// DrawOuterSizes, inner sides use DrawInnerSizes.
    /// </summary>
    void ShowSizeImmedate(UFWallsPlan ws) {
        if(ws.leftDr.IsOutRoom) {
            ws.leftDr.Show(ws.myFlat.DrawOuterSizes);
        } else {
            ws.leftDr.Show(ws.myFlat.DrawInnerSizes);
        }
        if(ws.rightDr.IsOutRoom) {
            ws.rightDr.Show(ws.myFlat.DrawOuterSizes);
        } else {
            ws.rightDr.Show(ws.myFlat.DrawInnerSizes);
        }
    }

    /// <summary>
    /// Открывает внешний URL
    /// </summary>
    /// <param name="_url">URL</param>
    /// <param name="addAuth">необходимо ли добавлять токен для бесшовной авторизации</param>
    public static void OpenURLStatic(string _url, bool addAuth = true) {
        // Empty or null input is ignored. The checks run in a fixed order: a product id opens the
        // store on that good, a tariff alias opens the store on that tariff, any promocode in the
        // URL goes with either, and a "/cabinet" path opens the cabinet's layouts page. Only the
        // remaining URLs are opened externally.
        if(string.IsNullOrEmpty(_url)) {
            return;
        }
        string productId = WWWHelper.GetProductIdFromUrl(_url);
        string tariffAlias = WWWHelper.GetTariffAliasFromUrl(_url);
        string promocode = WWWHelper.GetPromocodeFromUrl(_url);
        if(!string.IsNullOrEmpty(productId)) {
            UIAPI.ShowStoreWithGoods(productId, promocode);
        } else if(!string.IsNullOrEmpty(tariffAlias)) {
            UIAPI.ShowStoreWithTarif(tariffAlias, promocode);
        } else if(_url.Contains("/cabinet")) {
            UIAPI.OpenCabinet("layouts");
        } else {
            //Делаем абсолютный url
            if(!_url.StartsWith("http") && !_url.StartsWith("mailto")) {
                _url = string.Format("https://{0}/{1}{2}", WWWHelper.HostUrl, UGlobalParameters.lang, _url);
            }
            // In the web player, the page's goToWebsite function receives the URL and a translated
            // "open in new tab" label. It returns before UTM markers or tokens are added.
            if(CApplication.IsWebPlayer) {
                UnityEngine.Debug.LogFormat("Open URL {0}", _url);
                Application.ExternalCall("goToWebsite", _url, LanguageManager.GetTranslateWord("open in new tab"));
                return;
            }
            // UTM markers are only added outside the web player.
            _url = UGlobalParameters.AddUtmMarker(_url);
            // The seamless token is requested only when addAuth is set, the user is authorized,
            // and the URL contains the API root domain or one of two development hosts. In that
            // case the coroutine opens the URL after the token arrives.
            if(addAuth && ((_url.Contains(APITelromex.RootDomain) || _url.Contains("app.dev.example") || _url.Contains("app2.dev.example")) && UGlobalParameters.CurrentUser.Authorized)) {
                CommonHelper.RunCoroutine(OpenURLWithAuth(_url), null);
            } else {
                UnityEngine.Debug.LogFormat("Open URL {0}", _url);
                Application.OpenURL(_url);
                // Social-login pages additionally start ShootDownBySocialLogin, which may quit the
                // application.
                if(_url.Contains("/social-") || _url.Contains("/social/")) {
                    CommonHelper.RunCoroutine(ShootDownBySocialLogin(), null);
                }
            }
        }
    }

    /// <summary>
    /// Marks the app busy, waits one second, then polls focus every frame for up to five seconds of
    /// real time, which timeScale does not affect. If focus returns, busy is cleared and it stops.
    /// Otherwise quitting is allowed and the application quits.
    /// </summary>
    private static IEnumerator ShootDownBySocialLogin() {
        UGlobalParameters.Busy = true;
        yield return new WaitForSeconds(1);
        var startTime = Time.realtimeSinceStartup;
        while((Time.realtimeSinceStartup - startTime) < 5) {
            yield return null;
            if(FocusChecker.inFocus) {
                UGlobalParameters.Busy = false;
                yield break;
            }
        }
        GLobalUI.allowQuit = true;
        CApplication.Quit();
    }

    /// <summary>
    /// Busy stays set while the token request runs. An empty token leaves the URL unchanged, and it
    /// is still opened.
    /// </summary>
    private static IEnumerator OpenURLWithAuth(string url) {
        UGlobalParameters.Busy = true;
        string token = String.Empty;
        yield return GetSeamlessAuthenticationToken(tk => token = tk);
        if(!string.IsNullOrEmpty(token)) {
            url = UGlobalParameters.AddAccesTokenParametr(url, token);
        }
        UnityEngine.Debug.LogFormat("Open URL {0}", url);
        Application.OpenURL(url);
        UGlobalParameters.Busy = false;
    }

    /// <summary>
    /// The token stays empty if the request fails (the error handler does nothing), if "success" is
    /// false, or if "data" is missing. The callback runs once after the request finishes, in every
    /// case, and may be null.
    /// </summary>
    public static IEnumerator GetSeamlessAuthenticationToken(System.Action<string> callback) {
        string token = String.Empty;
        yield return WWWHelper.WWWPop("/users/getseamlessauthenticationtoken", resp => {
            Hashtable respData = JSON.JsonDecodeH(resp);
            if(CUtility.TryGetBool(respData, "success")) {
                Hashtable data = CUtility.TryGetHash(respData, "data");
                if(data != null) {
                    token = CUtility.TryGetString(data, "token");
                }
            }
        }, err => { }, false);
        callback?.Invoke(token);
    }

    //*******************************************************
    /// <summary>
    /// Перейти в список проектов
    /// </summary>
    public void ShowProjectsList() {
        UIAPI.OpenCabinet("layouts");
    }

    /// <summary>
    /// Перейти по ссылке "Техническая поддержка"
    /// Ссылка должна находится Среди DailyAdvise.supportPoints. 
    /// Если таковой нет, то нужно использовать нестатический метод OpenURL.
    /// </summary>
    public void OpenSupportURL() {
        // Does nothing when no "support_url" point exists. The point's URL is opened without the
        // seamless token.
        var point = DailyAdvice.GetInfoPoint("support_url");
        if(point != null) {
            OpenURLStatic(point.actionUrl, false);
        }
    }

    public void OpenFeedbackUI() {
        // feedbackForm must carry a FeedbackFormView component.
        feedbackForm.GetComponent<FeedbackFormView>().Show();
    }

    //Нестатический метод для использования из GuiElementReceiver (шоткаты и т.д.)
    /// <summary>
    /// Отркрывает ссылку с параметрами утм меток
    /// </summary>
    /// <param name="_url"></param>
    public void OpenURL(string _url) {
        // Uses the default addAuth of true, so matching hosts get the seamless token.
        OpenURLStatic(_url);
    }

    /// <summary>
    /// Открывает ссылку с добавлением язца в начало ссылки без аутентификации.
    /// Ссылка должна быть для аутентификации со следующим форматом "/{0}/login?redirect=/"
    /// </summary>
    /// <param name="_url">Формлированная ссылка аутентификации. Формат: "/{0}/login?redirect=/"</param>
    public static void OpenURLAddLangWOAuthStatic(string _url) {
        // _url is a format string. "/{0}/login?redirect=/" with lang "de" becomes
        // "/de/login?redirect=/", which OpenURLStatic then makes absolute without a token.
        OpenURLStatic(string.Format(_url, UGlobalParameters.lang), false);
    }

    //Нестатический метод для использования из GuiElementReceiver (шоткаты и т.д.)
    /// <summary>
    /// Открывает ссылку с добавлением язца в начало ссылки без аутентификации.
    /// Ссылка должна быть для аутентификации со следующим форматом "/{0}/login?redirect=/"
    /// </summary>
    /// <param name="_url">Формлированная ссылка аутентификации. Формат: "/{0}/login?redirect=/"</param>
    public void OpenURLAddLangWOAuth(string _url) {
        OpenURLAddLangWOAuthStatic(_url);
    }

    public void OpenStore(string _url = "") {
        UIAPI.ShowStore();
    }

    public void AnalyticsSendUIClickEvent(string _eventName) {
        // Sends a "ui_click" analytics event that carries the clicked element's name and the
        // current project id.
        AnalyticsManager.CustomEvent("ui_click", _eventName, UGlobalParameters.ProjectId, null, null);
    }

    public void ShowGallery() {
        // Does nothing while the project id is "0".
        if(UGlobalParameters.ProjectId == "0")
            return;
        UIAPI.ShowGallery(UGlobalParameters.ProjectId);
    }

    public static void ShowCabinetStatic(string page = "") {
        UIAPI.OpenCabinet(page);
    }

    public void ShowCabinet() {
        // Team members are sent to the "profileTeam" page, everyone else to "profile".
        ShowCabinetStatic(UGlobalParameters.CurrentUser.InTeam ? "profileTeam" : "profile");
    }

    public void ShowDesignProject() {
        if(UGlobalParameters.ProjectId == "0")
            return;
        UIAPI.ShowDesignProject(UGlobalParameters.ProjectId);
    }

    public void OnByMoreClick() {
        OpenStore(StoreManager.StoreUrl);
    }

    /// <summary>
    /// Opens the store on the next tariff, then logs an analytics event that moves from the current
    /// alias to that next alias.
    /// </summary>
    public void OnUpTariffClick() {
        UIAPI.ShowStoreWithTarif(StoreManager.Tariff.NextTariffAlias);
        AnalyticsManager.CustomEvent("tariff_subscriptiom", StoreManager.Tariff.Alias, StoreManager.Tariff.NextTariffAlias, null, null);
    }


    public void OnWebMyProjectsGo() {
    }

    /// <summary>
    /// Partners get no balance panel. If the panel is already open, the click is ignored, so lines
    /// are not added twice. Every other open rebuilds the lines from StoreManager.
    /// </summary>
    public void OnUserBalanceClick() {
        if(UGlobalParameters.isPartner) {
            return;
        }

        if(storeGoodsParent.activeSelf)
            return;

        storeGoodsParent.SetActive(true);
        // The buy-more button is hidden for team members.
        buyMoreButtonInProfile.SetActive(UGlobalParameters.CurrentUser.InTeam == false);

        // A fresh list each time. OnStoreGoodsClose destroys the lines from the previous opening.
        gosGoods = new List<GameObject>();

        //Стоимость создания нового проекта
        if(StoreManager.projectPlace != null && StoreManager.projectPlace.count > 0) {
            AddGoodsLine(StoreManager.projectPlace.caption, StoreManager.projectPlace.count);
        }

        //Стоимость созданиязагрузки своей текстуры
        if(StoreManager.texturePlace != null && StoreManager.texturePlace.count > 0) {
            AddGoodsLine(StoreManager.texturePlace.caption, StoreManager.texturePlace.count);
        }

        //Стоимость создания 1 рендера
        if(StoreManager.renderGoods != null) {
            for(int i = 0; i < StoreManager.renderGoods.Count; i++) {
                if(StoreManager.renderGoods[i] != null && StoreManager.renderGoods[i].count > 0) {
                    AddGoodsLine(StoreManager.renderGoods[i].caption, StoreManager.renderGoods[i].count);
                }
            }
        }

        //Стоимость создания 1 панорамы
        if(StoreManager.panoramaGoods != null) {
            for(int i = 0; i < StoreManager.panoramaGoods.Count; i++) {
                if(StoreManager.panoramaGoods[i] != null && StoreManager.panoramaGoods[i].count > 0) {
                    AddGoodsLine(StoreManager.panoramaGoods[i].caption, StoreManager.panoramaGoods[i].count);
                }
            }
        }

        //Стоимость 1 дня перехода на про
        if(StoreManager.proGoods != null) {
            for(int i = 0; i < StoreManager.proGoods.Count; i++) {
                if(StoreManager.proGoods[i] != null && StoreManager.proGoods[i].count > 0) {
                    AddGoodsLine(StoreManager.proGoods[i].caption, StoreManager.proGoods[i].count);
                }
            }
        }

        //Cтоимость публикации проекта
        if(StoreManager.WidgetPublishPlan != null && StoreManager.WidgetPublishPlan.count > 0) {
            AddGoodsLine(StoreManager.WidgetPublishPlan.caption, StoreManager.WidgetPublishPlan.count);
        }

        //Стоимость публикации вида сверху
        if(StoreManager.WidgetPublishTop != null && StoreManager.WidgetPublishTop.count > 0) {
            AddGoodsLine(StoreManager.WidgetPublishTop.caption, StoreManager.WidgetPublishTop.count);
        }

        //Стоимость публикации 3Д тура
        if(StoreManager.WidgetPublish3D != null && StoreManager.WidgetPublish3D.count > 0) {
            AddGoodsLine(StoreManager.WidgetPublish3D.caption, StoreManager.WidgetPublish3D.count);
        }

        //Стоимость публикации 360 тура
        if(StoreManager.WidgetPublish360 != null && StoreManager.WidgetPublish360.count > 0) {
            AddGoodsLine(StoreManager.WidgetPublish360.caption, StoreManager.WidgetPublish360.count);
        }

        //Стоимость публикации навигационного тура
        if(StoreManager.WidgetPublishTour != null && StoreManager.WidgetPublishTour.count > 0) {
            AddGoodsLine(StoreManager.WidgetPublishTour.caption, StoreManager.WidgetPublishTour.count);
        }
    }

    /// <summary>
    /// Null until the panel is first opened, which is why OnStoreGoodsClose checks it.
    /// </summary>
    List<GameObject> gosGoods;

    /// <summary>
    /// Clones the inactive template, activates it and parents it beside the template with
    /// worldPositionStays false, so it keeps its local layout values. It then fills the texts named
    /// "Caption" and "Count": a count of 3 shows as "3".
    /// </summary>
    private void AddGoodsLine(string caption, int count) {
        GameObject newGo = Instantiate(storeGoodsLine);
        newGo.SetActive(true);
        newGo.transform.SetParent(storeGoodsLine.transform.parent, false);
        GUIElementSetter ges = newGo.GetComponentInChildren<GUIElementSetter>(true);
        if(ges != null) {
            ges.SetTextWithName(new KeyValuePair<string, string>("Caption", caption));
            ges.SetTextWithName(new KeyValuePair<string, string>("Count", count.ToString()));
        }
        gosGoods.Add(newGo);
    }

    /// <summary>
    /// Destroys every line made by AddGoodsLine, empties the list and hides the panel. Before any
    /// opening it only returns.
    /// </summary>
    public void OnStoreGoodsClose() {
        if(gosGoods == null)
            return;
        for(int i = 0; i < gosGoods.Count; i++) {
            UnityEngine.Object.Destroy(gosGoods[i]);
        }
        gosGoods.Clear();
        storeGoodsParent.SetActive(false);
    }

    //*******************************************************

    /// <summary>
    /// Размер диагонали в Unity метрах
    /// </summary>
    public static float scaleDist = 0;

    /// <summary>
    /// Обновление
    /// </summary>
    void Update() {
        // Recomputed every frame as the world distance between the plane points
        // FUtilities.ScreenToPointOnPlane returns for v5 (0,5) and v85 (80,5). It therefore
        // changes with zoom.
        scaleDist = Vector3.Magnitude(FUtilities.ScreenToPointOnPlane(v5) - FUtilities.ScreenToPointOnPlane(v85));

        // Camera shifts are applied before the full-screen check. localFullScreen starts false, so
        // a launch in full screen fires onFullScreenChanged on the first frame.
        AddShifts();
        if(Screen.fullScreen != localFullScreen) {
            onFullScreenChanged?.Invoke();
            localFullScreen = Screen.fullScreen;
        }
    }

    /// <summary>
    /// An empty link only shows the "not implemented" hint. Otherwise the link is a format string
    /// that receives the language code and is opened without a token.
    /// </summary>
    void OpenEducationLink(string url) {
        if(!string.IsNullOrEmpty(url)) {
            OpenURLAddLangWOAuthStatic(url);
            return;
        }
        UITHintManager.ShowHintFromTranslation("not implemented");
    }

    //*************************************
    public void ShowHotKeys() {
        OpenEducationLink(UGlobalParameters.clientConfig.educationButtonsLink);
    }

    public void OpenInstructions() {
        OpenEducationLink(UGlobalParameters.clientConfig.educationInstructionsLink);
    }

    /// <summary>
    /// Переключить видимость сетки.
    /// </summary>
    public void ShowGrid() {
        // Flips the flat's grid flag. It needs a loaded project.
        currentProject.Flat.showGrid = !currentProject.Flat.showGrid;
    }

    /// <summary>
    /// True while the panorama UI is active anywhere in the hierarchy.
    /// </summary>
    public bool EnvLoaderActive => MaterialSetterGUI.handler.panoramaUI.gameObject.activeInHierarchy;

    /// <summary>
    /// In 3D it lists environments only when the project id is not "0". In 2D it first switches to
    /// 3D and opens the list from the completion callback. In 3D with id "0" it does nothing.
    /// </summary>
    public void StartEnvLoader() {
        if(in3D && UGlobalParameters.ProjectId != "0") {
            MaterialSetterGUI.handler.panoramaUI.CreateEnvList(currentProject.Flat);
        } else if(!in3D) {
            CommonHelper.RunCoroutine(GoTo3D(), () => MaterialSetterGUI.handler.panoramaUI.CreateEnvList(currentProject.Flat));
        }
    }

    /// <summary>
    /// In 3D it only flips the substrate's visibility. In 2D it clears the selection, creates an
    /// empty substrate if the floor has none, and opens its editing UI.
    /// </summary>
    public void StartSubstrateLoader() {
        if(in3D) {
            SubstrateControl.EnableSubstrate(!SubstrateControl.SubstrateShowed, false);
        } else {
            MultiselectManager.UnselectAll();
            if(currentProject.Flat.currentFloor.substrate == null) {
                currentProject.Flat.currentFloor.CreateSubstrate(new FSSubstrate());
            }

            SubstrateControl.EnableAndShowUI(currentProject.Flat.currentFloor.substrate);
        }
    }

    //***************************************************************************
    public static float GetDeValuateZoom(float val) {
        return CalcZoomDV(val, 0, 1, 0);
    }
    /// <summary>
    /// Each call halves the interval toward the side where the curve crosses val. It stops when the
    /// curve value is within 0.001 of val. It needs handler and its zoomCurve.
    /// </summary>
    private static float CalcZoomDV(float val, float s, float v, int count) {
        float half = (s + v) * 0.5f;
        float cur = handler.zoomCurve.Evaluate(half);
        // The depth check comes first. If val is outside the curve's range on [0,1], the tolerance
        // is never met, so the recursion stops after 101 halvings and returns the midpoint, which
        // by then sits at one end of the interval.
        if(count > 100) return half;
        if(Mathf.Abs(val - cur) < 0.001f) return half;
        if(val > cur) {
            return CalcZoomDV(val, half, v, count + 1);
        } else {
            return CalcZoomDV(val, s, half, count + 1);
        }
    }

    /// <summary>
    /// Позиционирует камеру в области дистанции расположения камеры от объекта или расстояния между камерой и контуром этажа/помещения/скруглений проекта
    /// </summary>
    /// <value>float - значение в диапазоне 0.0-1.0</value>
    public static float ZoomViewValue {
        // The walk branch returns camHeightinWalk, a height rather than a 0..1 fraction. Orbit
        // returns distance over maximum distance, perspective plan returns a fixed 0.5, and
        // orthographic plan returns size over maximum size.
        get {
            if(walking) {
                return handler.camHeightinWalk;
            } else {
                if(in3D) {
                    return MouseOrbit.Distance / MouseOrbit.MaxDistance;
                } else {
                    if(!CCamera.main.orthographic) {
                        return 0.5f;
                    } else {
                        return CameraControl.tempOSize / CameraControl.MaxOrthoSize;
                    }
                }
            }

        }
        // The value is clamped and passed through zoomCurve before use. With a linear curve and
        // MaxDistance 40, 0.5 gives an orbit distance of 20. Orthographic size runs from 0.05 to
        // MaxOrthoSize, and perspective plan z from 5 to 20. Walk mode stores the raw, unclamped
        // value as camera height.
        set {
            float val = value;

            val = Mathf.Clamp01(val);
            if(handler != null && handler.zoomCurve != null)
                val = handler.zoomCurve.Evaluate(val);

            if(walking) {
                handler.camHeightinWalk = value;
            } else {
                if(in3D) {
                    MouseOrbit.Distance = Mathf.Lerp(0, MouseOrbit.MaxDistance, val);
                } else {
                    if(!CCamera.main.orthographic) {
                        CCamera.main.transform.position =
                            new Vector3(CCamera.main.transform.position.x, CCamera.main.transform.position.y,
                              Mathf.Lerp(5, 20, val));
                    } else {
                        CameraControl.tempOSize = Mathf.Lerp(0.05f, CameraControl.MaxOrthoSize, val);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when no MouseOrbit instance exists.
    /// </summary>
    public static void ChangeHeightViewValue(float val) {
        if(MouseOrbit.handler != null) {
            MouseOrbit.handler.MoveTargetHeight(val);
        }
    }

    //**************************************
    /// <summary>
    /// Изменяет видимость окна.
    /// </summary>
    public void ChangeFullScreen() {
        // Entering full screen saves the windowed size, the maximize flag and the window rect,
        // then switches to the desktop resolution. Leaving restores the saved size and restores
        // the window through RevertWindowAfterFrame.
        if(Screen.fullScreen == false) {
            saveScreenWidth = Screen.width;
            saveScreenHeight = Screen.height;

            LocalPrefs.SetInt("appMaximizeFlag", WindowApplicationHandler.IsMaximized ? 1 : 0);
            LocalPrefs.SetString("windowRect", ProjectsViewer.WindowRect);

            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        } else {
            Screen.SetResolution(saveScreenWidth, saveScreenHeight, false);
            StartCoroutine(RevertWindowAfterFrame());
        }

        Debug.Log("Set windowRect: " + LocalPrefs.GetString("windowRect"));
    }

    /// <summary>
    /// Waits one frame so that the resolution change, which Unity applies at the end of the frame,
    /// is in place before the saved window rect is restored.
    /// </summary>
    IEnumerator RevertWindowAfterFrame() {
        yield return null;
        ProjectsViewer.RevertSavedWindow();
    }

    /// <summary>
    /// Открыть условия лицензионного соглашения
    /// </summary>
    public void OpenTermsOfService() {
        // After the link opens, CloseFullScreen drops out of full screen.
        OpenEducationLink(UGlobalParameters.clientConfig.agreementsLink);
        CloseFullScreen();
    }

    /// <summary>
    /// Открыть обучающие ролики
    /// </summary>
    public void OpenTutorial() {
        OpenEducationLink(UGlobalParameters.clientConfig.educationVideosLink);
        CloseFullScreen();
    }

    /// <summary>
    /// Last full-screen state Update has seen. A difference from Screen.fullScreen fires
    /// onFullScreenChanged once.
    /// </summary>
    bool localFullScreen;

    /// <summary>
    /// Событие изменения по скроллу
    /// </summary>
    /// <param name="_val"></param>
    public void OnGScrollChange(float _val) {
        // Like the ZoomViewValue setter, but without clamping or a walk branch. Orbit distance
        // runs to the handler's distMaxDeltaLimit instead of MaxDistance.
        float val = _val;
        if(zoomCurve != null)
            val = zoomCurve.Evaluate(_val);

        if(in3D) {
            MouseOrbit.handler.distance = Mathf.Lerp(0, MouseOrbit.handler.distMaxDeltaLimit, val);
        } else {
            if(!CCamera.main.orthographic) {
                CCamera.main.transform.position =
                    new Vector3(CCamera.main.transform.position.x, CCamera.main.transform.position.y, Mathf.Lerp(5, 20, val));
            } else {
                CameraControl.tempOSize = Mathf.Lerp(0.05f, CameraControl.MaxOrthoSize, val);
            }
        }
    }

    /// <summary>
    /// Returns when already windowed. Otherwise it clears the flag and sets a windowed resolution
    /// the size of the desktop.
    /// </summary>
    public void CloseFullScreen() {
        if(Screen.fullScreen == false) {
            return;
        }
        Screen.fullScreen = !Screen.fullScreen;
        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, false);
    }

    /// <summary>
    /// Each flag is checked on its own, so two held directions combine. Orbit steps are 10 ×
    /// deltaTime and plan steps 1 × deltaTime: at 60 fps that is about 0.167 and 0.017 per frame.
    /// In walk mode the flags only invoke the matching move or rotate callbacks.
    /// </summary>
    private void AddShifts() {
        if(aLeft) {
            if(in3D) {
                if(walking) {
                    if(OnRotateLeft != null) {
                        OnRotateLeft();
                    }
                } else {
                    MouseOrbit.handler.SetShift(true, -Time.deltaTime * 10);
                }
            } else {
                CameraControl.handler.AddShift(true, -Time.deltaTime);
            }
        }
        if(aBottom) {
            if(in3D) {
                if(walking) {
                    if(OnMoveBackward != null) {
                        OnMoveBackward();
                    }
                } else {
                    MouseOrbit.handler.SetShift(false, -Time.deltaTime * 10);
                }
            } else {
                CameraControl.handler.AddShift(false, -Time.deltaTime);
            }
        }
        if(aTop) {
            if(in3D) {
                if(walking) {
                    if(OnMoveForward != null) {
                        OnMoveForward();
                    }
                } else {
                    MouseOrbit.handler.SetShift(false, Time.deltaTime * 10);
                }
            } else {
                CameraControl.handler.AddShift(false, Time.deltaTime);
            }
        }
        if(aRight) {
            if(in3D) {
                if(walking) {
                    if(OnRotateRight != null) {
                        OnRotateRight();
                    }
                } else {
                    MouseOrbit.handler.SetShift(true, Time.deltaTime * 10);
                }
            } else {
                CameraControl.handler.AddShift(true, Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Held-direction flags read every frame by AddShifts. They stay set until the code that set
    /// them clears them.
    /// </summary>
    public bool aLeft { get; set; }
    public bool aRight { get; set; }
    public bool aTop { get; set; }
    public bool aBottom { get; set; }

    /// <summary>
    /// Invoked once per frame from AddShifts while walking and the matching flag is set. A null
    /// callback is skipped.
    /// </summary>
    public Action OnMoveForward, OnMoveBackward, OnRotateLeft, OnRotateRight;


    /// <summary>
    /// Marks the app busy, closes settings, clears the selection and waits a frame. Type 1 places
    /// an eye-level camera on the floor under the current camera, entering 3D first if needed and
    /// returning to walk mode if the user was walking. Both types end in 3D with the render
    /// settings open.
    /// </summary>
    IEnumerator StartScreenShot(int _type) {
        UGlobalParameters.Busy = true;
        PlanObjectGUI.CloseSettings();
        MultiselectManager.UnselectAll();
        yield return null;

        if(_type == 1) {
            Vector3 p = new Vector3(CCamera.main.transform.position.x, MouseOrbit.handler.tempos.y, CCamera.main.transform.position.z);
            Floor f = currentProject.Flat.GetFloorByHeight(CCamera.main.transform.position.y);
            //+1.7f, cause we store in floor y is from ceil, and normal floor y is from floor
            p.y = f.TotalYPosition + 1.7f;

            // Adding the up vector gives a usable horizontal heading even when the camera looks
            // straight down. In plan view the camera's up is world forward, so the flattened
            // direction becomes world forward.
            Vector3 dir = CCamera.main.transform.forward + CCamera.main.transform.up;
            dir.y = 0;
            dir = Vector3.Normalize(dir);

            Vector3 e = Quaternion.LookRotation(dir, Vector3.up).eulerAngles;
            e.x = e.z = 0;

            // Saved before MovetoPos, because MovetoPos calls DestroyWalker, which clears walking.
            bool wasInWalk = walking;
            if(!in3D) {
                // Records a 2D-to-3D undo step, using the same view indices as ChangeView: 0 plan,
                // 1 orbit, 2 walk.
                UndoRedo.InsertIntoUndoRedo(new URChangeView(0, 1));
                yield return GoTo3D();
            }
            // The orbit target is placed 5 units ahead along the flattened heading, and the
            // current field of view is kept.
            yield return MovetoPos(p, e, p + dir * 5, true, CCamera.main.fieldOfView, 1);
            if(wasInWalk) {
                yield return GoToWalk(p, e);
            }
        }

        // Type 0 only makes sure the view is 3D before the render settings open.
        if(_type == 0 && !in3D) {
            UndoRedo.InsertIntoUndoRedo(new URChangeView(0, 1));
            yield return GoTo3D();
        }
        EnvLoader.CloseLoadBal();
        CreateScreenShotBaloon(_type);
        UGlobalParameters.Busy = false;
    }

    public void CheckCamInObject() {
        Debug.Log(CameraPosChecker.CameraNearObject(CCamera.current));
    }

    public void StartCreateScreenShotNew(int _type) {
        // The render needs a tariff that allows it and an editable project. Either failure shows a
        // message and returns.
        if(!StoreManager.Tariff.AllowCreateRender) {
            // render available only higher than free
            ReleaseNoteManager.handler.ShowInfoBanneraByAlias("locked.canCreateRender");
            return;
        }
        //Если проект в И или Об - Рендер недоступен
        if(currentProject.ViewOnly) {
            UITHintManager.ShowHintFromTranslation("not allowed in view mode");
            return;
        }

        // The screenshot coroutine starts only when ShowAuthForm returns false. The analytics
        // event is sent whichever way that check goes.
        if(!ProjectSaverStatic.ShowAuthForm()) {
            StartCoroutine(StartScreenShot(_type));
            UGlobalParameters.SetProjectStateFlag("beginRender", true);
        }

        Analytics.CustomEvent("OpenCreateRender");
    }

    bool showedShotRect = false;

    /// <summary>
    /// Показать окно скриншота
    /// </summary>
    /// <param name="_show">If set to <c>true</c> show screen shot.</param>
    public void ShowScreenShotQuality(bool _show) {
        if(_show) {
            UGlobalParameters.OnScreenShotButton = true;
            showedShotRect = true;
            StartCoroutine(ApplyLevelAfter());
        } else {
            UGlobalParameters.OnScreenShotButton = false;
            showedShotRect = false;
            GraphicsManager.SetLevel(0, true);
        }
    }

    /// <summary>
    /// Checks every frame, about 42 frames at 60 fps. If the window is hidden before 0.7 s pass, it
    /// stops without touching the graphics level, the material balloon or the selection.
    /// </summary>
    IEnumerator ApplyLevelAfter() {
        float time = 0;
        while(time < 0.7f) {
            yield return null;
            time += Time.deltaTime;
            if(!showedShotRect) {
                yield break;
            }
        }

        if(showedShotRect) {
            GraphicsManager.SetLevel(2);
        }

        MaterialSetterGUI.CloseMaterialBaloon();
        MultiselectManager.DeselectAll3D();
    }

    /// <summary>
    /// The getter always reports true. Only assigning true acts: it switches to select-and-move and
    /// saves that mode.
    /// </summary>
    public bool OnSelectModeEnable {
        get { return true; }
        set {
            if(value) {
                MouseModeManager.SetupMode(MouseMode.SelectAndMove);
                UserSettings.mouseMode = (int)MouseMode.SelectAndMove;
            }
        }
    }

    /// <summary>
    /// True when there is no instance or no project. Only a loaded view-only project makes it
    /// false.
    /// </summary>
    public static bool CanEditProject {
        get {
            if(handler != null && handler.currentProject != null && handler.currentProject.ViewOnly) {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Like OnConstructModeChange with type 0, but without the 2D-only check. The finish callback
    /// returns to select-and-move only if the mode is still Creator, so a mode the user picked in
    /// the meantime is kept.
    /// </summary>
    public bool OnConstructModeEnable {
        get { return true; }
        set {
            if(value) {
                if(!CanEditProject)
                    return;
                MouseModeManager.SetupMode(MouseMode.Creator);
                UserSettings.mouseMode = (int)MouseMode.Creator;
                if(currentProject != null && currentProject.Flat.currentFloor != null) {
                    CommonHelper.RunCoroutine(PlanManager.StartBuildWalls(currentProject.Flat.currentFloor, 0,
                      () => {
                          if(MouseModeManager.currentMode == MouseMode.Creator) {
                              MouseModeManager.SetupMode(MouseMode.SelectAndMove);
                          }
                      }
                      ), null);
                    OpenHelperByConstructType(0);
                }
            }
        }
    }

    /// <summary>
    /// Refused for view-only projects and in 3D. The helper for the construction type is shown
    /// before wall building starts.
    /// </summary>
    public void OnConstructModeChange(int _val) {
        DevDebug.Log($"=============================OnConstructModeChange {_val}");
        if(!CanEditProject)
            return;

        if(in3D)
        {
            UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            return;
        }
        if(currentProject != null && currentProject.Flat.currentFloor != null) {
            OpenHelperByConstructType(_val);
            CommonHelper.RunCoroutine(PlanManager.StartBuildWalls(currentProject.Flat.currentFloor, _val, () => {
                if(MouseModeManager.currentMode == MouseMode.Creator) {
                    MouseModeManager.SetupMode(MouseMode.SelectAndMove);
                }
            }), null);
        }
    }

    /// <summary>
    /// Type 0 gets the construct-by-center helper. Every other type gets the start helper.
    /// </summary>
    private void OpenHelperByConstructType(int _val) {
        if(_val == 0)
            HelperManager.ShowHelperByAlias("helper.constructbycenter");
        else
            HelperManager.ShowHelperByAlias("helper.start");
    }

    /// <summary>
    /// Releases the lock and applies it at once, then restarts wall building with the last saved
    /// construction mode.
    /// </summary>
    public void ActivateLastBuildWallMode() {
        SetConstructLock(false, true);
        OnConstructModeChange(currentConstructMode);
    }

    private static int local_currentConstructMode;
    /// <summary>
    /// The setter mirrors the value into the current flat and refreshes the cursor. It dereferences
    /// handler, so it needs an instance.
    /// </summary>
    public static int currentConstructMode {
        get {
            return local_currentConstructMode;
        }
        set {
            Debug.Log($"Set currentConstructMode, value: {value}");
            local_currentConstructMode = value;
            if(handler.currentProject != null)
                handler.currentProject.Flat.ConstructMode = value;
            CursorManager.OnConstructModeChange();
        }
    }

    /// <summary>
    /// Only the apply = true path changes anything, by routing to OnConstructModeLock. Otherwise it
    /// just returns.
    /// </summary>
    public static void SetConstructLock(bool _value, bool apply = false) {
        if(handler == null) return;
        if(apply)
            handler.OnConstructModeLock(_value);
    }

    /// <summary>
    /// False without an instance or project. Otherwise it reads the lock stored on the flat.
    /// </summary>
    public static bool ConstructLockStatus => handler != null && handler.currentProject != null && handler.currentProject.Flat.ConstructLock;

    /// <summary>
    /// Stores the lock on the flat first, so that ConstructLockStatus and later project loads see
    /// it, then applies it.
    /// </summary>
    public void OnConstructModeLock(bool _val) {
        if(currentProject != null) currentProject.Flat.ConstructLock = _val;
        ConstructModeLock(_val);
    }

    /// <summary>
    /// A negative stored construction mode means there is no mode to restore. The mouse goes to
    /// select-and-move and the stored lock is left untouched.
    /// </summary>
    public void RestoringSavedConstructModeLock() {
        if(currentProject != null && CanEditProject) {
            if(currentProject.Flat.ConstructMode < 0) {
                MouseModeManager.SetupMode(MouseMode.SelectAndMove);
                return;
            }

            bool locked = currentProject.Flat.ConstructLock;

            OnConstructModeLock(locked);
        }
    }

    public static void ResetConstructModeToDefault() {
        if(handler == null) return;
        handler.OnConstructModeChange(defaultConstructMode);
    }

    /// <summary>
    /// One flag locks both wall editing and door selection. Locking drops a selected hole or wall
    /// plan, since those can no longer be edited. Then every point on every floor picks its color
    /// again so the points reflect the lock.
    /// </summary>
    public static void ConstructModeLock(bool _val) {
        UGlobalParameters.DisableEditWalls = _val;
        UGlobalParameters.DisableSelectDoors = _val;
        if(_val) {
            if(MultiselectManager.Selected != null) {
                if(MultiselectManager.Selected is UFHole || MultiselectManager.Selected is UFWallsPlan) {
                    MultiselectManager.UnselectAll();
                }
            }
        }

        if(handler.currentProject != null && handler.currentProject.Flat.floors != null) {
            for(int i = 0; i < handler.currentProject.Flat.floors.Count; i++) {
                if(handler.currentProject.Flat.floors[i] != null && handler.currentProject.Flat.floors[i].points != null) {
                    for(int k = 0; k < handler.currentProject.Flat.floors[i].points.Count; k++) {
                        handler.currentProject.Flat.floors[i].points[k].ChooseColor();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Splits metres by truncation, not rounding: 2.5 gives "2" + metres word + " 50" + centimetres
    /// word, and 2.999 gives 2 and 99.
    /// </summary>
    string SplitLength(float _l) {
        return
        Mathf.FloorToInt(_l) + LanguageManager.GetTranslateWord("64_meters") + " " +
          Mathf.FloorToInt((_l - Mathf.FloorToInt(_l)) * 100) + LanguageManager.GetTranslateWord("68_santimeters");
    }

    /// <summary>
    /// The getter always returns true and the setter ignores its value.
    /// </summary>
    public bool onAutosaveChange { get { return true; } set { } }

    /// <summary>
    /// Text that parses is clamped: values below 5 become 0 and values above 600 become 600, so "3"
    /// gives 0 and "900" gives 600. Text that does not parse does nothing.
    /// </summary>
    public string onASValuChange {
        get { return ""; }

        set {
            float a = 0;
            if(FUtilities.FloatTryParse(value, out a)) {
                if(a < 5) {
                    a = 0;
                } else if(a > 600) {
                    a = 600;
                }
                UpdateAutoSaveInterval();
            }
        }
    }

    /// <summary>
    /// The Setup* toggles share one pattern: update GraphicSetting, push the change live where a
    /// manager exists, and persist it as 1 or 0. Start reads the anti-aliasing, SSAO, quality and
    /// hint keys back.
    /// </summary>
    public void SetupAA(bool _val) {
        GraphicSetting.antiAliasing = _val;
        PostProcessingManager.AAEnable = GraphicSetting.antiAliasing;
        LocalPrefs.SetInt("unityantiAliasing", GraphicSetting.antiAliasing ? 1 : 0);
        Debug.Log($"SetupAA: {GraphicSetting.antiAliasing}");
    }

    public void SetupSSAO(bool _val) {
        GraphicSetting.SSAOEffect = _val;
        // SSAO goes live right away here, unlike at startup, where it waits for the next 3D entry.
        PostProcessingManager.AOEnable = GraphicSetting.SSAOEffect;
        LocalPrefs.SetInt("unitySSAOEffect", GraphicSetting.SSAOEffect ? 1 : 0);
    }

    public void SetupMipmaps(bool _val) {
        GraphicSetting.generateMipmaps = _val;
        LocalPrefs.SetInt("unityMipmaps", GraphicSetting.generateMipmaps ? 1 : 0);
    }

    public void SetupShowHints(bool _val) {
        EditSettings.showHInts = _val;
        LocalPrefs.SetInt("showHints", _val ? 1 : 0);
    }

    public void SetupShowSnaps(bool _val) {
        SetupShowSnapsStatic(_val);
    }

    /// <summary>
    /// Sets the global snap flag and stores it on the current flat. OnCurrentProjectChange reads
    /// Flat.snaps back when a project becomes current.
    /// </summary>
    public static void SetupShowSnapsStatic(bool _val) {
        DevDebug.Log($"Set snap to: {_val}");
        EditSettings.MoveSnaps = _val;
        if(ProjectsManager.CurrentFlat != null) {
            ProjectsManager.CurrentFlat.snaps = _val;
        }
    }

    /// <summary>
    /// Exists only while the arrows are shown. It forwards UITMain's LeftPanelWidth into
    /// ArrowsLeftPosition, so the arrows follow the left panel's width.
    /// </summary>
    BindingData<float, float> arrowsBinding;

    /// <summary>
    /// Showing creates the binding once, if UITMain exists. Hiding disposes it and clears the
    /// field, so the next show builds a new one.
    /// </summary>
    public void SetupShowNaviArrows(bool _val) {
        UserSettings.ShowNaviArrows = _val;
        navigationArrows.SetActive(_val);
        if(_val) {
            if(arrowsBinding == null && UITMain.handler != null) {
                arrowsBinding = new BindingData<float, float>(UITMain.handler, "LeftPanelWidth", this, "ArrowsLeftPosition", BindingData<float, float>.Direction.Forward, null, null);
            }
        } else if(arrowsBinding != null) {
            arrowsBinding.Dispose();
            arrowsBinding = null;
        }
    }

    /// <summary>
    /// Only toggles visibility. It changes neither the stored setting nor the binding.
    /// </summary>
    public static void ShowNaviArrows(bool _val) {
        if(handler == null) return;
        handler.navigationArrows.SetActive(_val);
    }

    /// <summary>
    /// x = (panel width + 8) × uiScale. A 300-wide panel at scale 1.5 puts the arrows at x 462.
    /// </summary>
    public float ArrowsLeftPosition {
        set {
            Vector3 pos = navigationArrows.transform.position;
            pos.x = (value + 8f) * UITMain.uiScale;
            navigationArrows.transform.position = pos;
        }
    }

    /// <summary>
    /// The toggle is inverted: true turns walker collision off. The result is then saved through
    /// UpdateWalkerCollidy.
    /// </summary>
    public void SetupWalkerCollidy(bool _val) {
        CWalker.isCollidy = !_val;
        UpdateWalkerCollidy();
    }

    public void SetupMotionOptimization(bool _val) {
        PerfomanceManager.CameraTrackerEnabled = _val;
        LocalPrefs.SetInt("3dmoveOptimize", _val ? 1 : 0);
    }

    public void SetupPaiseInBackground(bool _val) {
        LocalPrefs.SetInt("pauseInBackground", _val ? 1 : 0);
    }

    /// <summary>
    /// Turning the cache off deletes the key instead of storing 0, so key-presence checks see it as
    /// absent.
    /// </summary>
    public static void OnUseLocalCache(bool val) {
        LoadManager.useLocalCache = val;
        if(val) {
            LocalPrefs.SetInt("useLocalCache", 1);
        } else {
            LocalPrefs.DeleteKey("useLocalCache");
        }
    }

    /// <summary>
    /// The level is truncated to an int, so 2.9 selects level 2. The plan anti-aliasing flag is
    /// read before the quality change and written back after it, so changing quality leaves that
    /// flag as it was.
    /// </summary>
    public void SetupQuality(float _level) {
        bool curQualityAA = PostProcessingManager.AAForPlanEnable;
        QualitySettings.SetQualityLevel((int)_level);
        GraphicSetting.unityQualityLevel = (int)_level;
        LocalPrefs.SetInt("unityQualityLevel", GraphicSetting.unityQualityLevel);
        PostProcessingManager.AAForPlanEnable = curQualityAA;
    }

    public void TrySaveButton() {
        UITHintManager.ShowHintFromTranslation("deprecated");
    }

    /// <summary>
    /// Reading gives the global snap flag. Writing goes through SetupShowSnapsStatic, so the flat
    /// is updated too.
    /// </summary>
    public bool useMoveSnaps {
        get { return EditSettings.MoveSnaps; }
        set { SetupShowSnapsStatic(value); }
    }

    /// <summary>
    /// The getter always reports true. Assigning true or false shows or hides the floors menu.
    /// </summary>
    public bool onFloorsToggleChange {
        get {
            return true;
        }
        set {
            if(value) {
                FloorsManager.ShowFloorsMenu();
            } else {
                FloorsManager.HideFloorsMenu();
            }
        }
    }

    public void UpdateLastSavedText() {
    }

    public void ShowLastSavedText(bool _show) {
    }

    //***
    void OnPreProjectSave() {
    }

    /// <summary>
    /// A failed save records the project id under "criticalReboot" in the profile and shows a
    /// dialog whose two buttons both reboot. A license error switches to the view-only message.
    /// Success does nothing here.
    /// </summary>
    void OnProjectSaved(SaveProjectStatus status) {

        System.DateTime dateTime = new System.DateTime(1970, 1, 1);
        dateTime = dateTime.ToLocalTime();
        dateTime.AddSeconds(UGlobalParameters.lastModified);

        switch(status) {
            case SaveProjectStatus.Error: {
                Hashtable error = new Hashtable();
                error.Add("projectId", UGlobalParameters.ProjectId);
                ProfileManager.SetSettingByNameJSON("criticalReboot", error);
                ConfirmBaloonGUI.handler.CreateConfirmationBaloon(
                    LanguageManager.GetTranslateWord("critical error"),
                    LanguageManager.GetTranslateWord("critical error message"),
                    LanguageManager.GetTranslateWord("reboot"),
                    string.Empty,
                    () => CApplication.Reboot() , () => CApplication.Reboot()); 
                //error message: server can't save project\nA reboot will be performed. Your work may be lost.\nThanks for your understanding.
            }
            break;
            case SaveProjectStatus.ErrorLicense:
                ShowMessageAboutLicenseRevoked();
                break;
            case SaveProjectStatus.Successfully:
                break;
        }
    }

    /// <summary>
    /// In2D returns to the plan: it restores wall GUI and labels, animates the camera down, lowers
    /// the work plane to -0.2 and frees resources. InStartTo3D hands the mouse to 3D and raises the
    /// plane to -0.02. InPre3D switches the camera to perspective with the 3D mask and restores the
    /// saved pose. Any other mode re-enables the global UI. The edge detector is re-evaluated after
    /// every mode.
    /// </summary>
    void OnProjectViewModeChange(ProjectViewMode mode) {
        if(mode == ProjectViewMode.In2D) {
            UGlobalParameters.showingWallGUI = true;

            Controls3DManager.SetTargetToNullImmidliate();
            UGlobalParameters.handler.typeLabelPrefab.transform.parent.gameObject.SetActive(true);

            EnvLoader.CloseLoadBal();
            StartCoroutine(SwitchCameraTo2DView());
            SpaceLimiter.SetupWorkPlaneOverfloor(-0.2f);
            GraphicSetting.ShowCubemap = false;
            CommonHelper.RunCoroutine(ResourceCollector.TryFreeResources(), null);
            // Only with administrator mode on, the cut root and objects whose names start with
            // "zaplatka_" are removed on return to plan.
            if(HiddenControlPanel.AdministaratorModeEnabled)
            {
                if(OLDE.Extensions.cutRoot != null)
                    Destroy(OLDE.Extensions.cutRoot);
                CommonHelper.RunCoroutine(UFWallsSolid.DestroyAllObjectsWitName("zaplatka_"), null);
            }
        } else if(mode == ProjectViewMode.InStartTo3D) {
            MouseControl.GoTo3D();
            SpaceLimiter.SetupWorkPlaneOverfloor(-0.02f);
            UGlobalParameters.handler.typeLabelPrefab.transform.parent.gameObject.SetActive(false);
        } else if(mode == ProjectViewMode.InPre3D) {
            ActivatePostEffects(GraphicSetting.SSAOEffect, GraphicSetting.antiAliasing);
            MouseOrbit.ActiveInGlobalUIDisable = true;
            CCamera.main.orthographic = false;
            // Passing false disables CameraControl, and through ActivateMouseOrbit(false) it
            // enables MouseOrbit with a target, so orbit control takes over.
            ActivateCameraControl(false);
            UGlobalParameters.showingWallGUI = false;

            CCamera.main.cullingMask = mask3D;
            // A disabled background clears to a solid color. Otherwise the skybox is drawn.
            CCamera.main.clearFlags = RenderSettingsGUI.disableBackground ? CameraClearFlags.SolidColor : CameraClearFlags.Skybox;

            CommonHelper.RunCoroutine(SetupCameraFor3D(), null);
        } else {
            GLobalUI.enableGlobalUI = true;
            MouseOrbit.ActiveInGlobalUIDisable = false;
            ProjectInicializator.PrintEnvValues();
        }

        UpdateEdgeDetector();
    }

    /// <summary>
    /// The orbit target's position becomes the plan camera position, but the previous height is
    /// kept so the plan zoom does not change. Walk mode is left without moving the orbit target.
    /// </summary>
    private IEnumerator SwitchCameraTo2DView() {
        float oldHeight = currentProject.saveCamPosition.y;
        currentProject.saveCamPosition = MouseOrbit.TargetCamPosition;
        currentProject.saveCamPosition.y = oldHeight;
        yield return ReturnFromWalk(false);
        yield return null;
        float t = 0;
        Quaternion qDown = Quaternion.LookRotation(-Vector3.up, Vector3.forward);
        // Each frame lerps from the current pose rather than a fixed start, with t rising by 3 ×
        // deltaTime, so the move eases out and lasts about a third of a second.
        while(t < 1) {
            t += Time.deltaTime * 3f;
            CCamera.main.transform.position = Vector3.Lerp(CCamera.main.transform.position, currentProject.saveCamPosition, t);
            CCamera.main.transform.rotation = Quaternion.Lerp(CCamera.main.transform.rotation, qDown, t);
            yield return null;
        }
        // If the view went back to 3D during the animation, the plan setup below is skipped.
        if(in3D) yield break;
        // In plan view SSAO is turned off while anti-aliasing keeps its setting. The camera then
        // snaps to the saved position, straight-down rotation and ortho size.
        ActivatePostEffects(false, GraphicSetting.antiAliasing);
        yield return null;
        CCamera.main.cullingMask = mask2D;
        CCamera.main.clearFlags = CameraClearFlags.SolidColor;
        ActivateCameraControl(true);
        CCamera.main.transform.rotation = Quaternion.LookRotation(-Vector3.up, Vector3.forward);
        CCamera.main.transform.position = currentProject.saveCamPosition;
        CCamera.main.orthographicSize = currentProject.saveOrthoSize;
        CCamera.main.orthographic = true;
    }

    /// <summary>
    /// The warning shows only for a loaded project that is not view-only: a null project gives null
    /// == false, which is false. Both buttons mark the project view-only.
    /// </summary>
    public static void ShowMessageAboutLicenseRevoked() {
        //Также не выводым сообщение для открытого проекта доступного только для просмотра с помощью ссылки
        if(ProjectsManager.CurrentProject?.ViewOnly == false) {
            ConfirmBaloonGUI.handler.CreateConfirmationBaloon(
            LanguageManager.GetTranslateWord("warning"),
            LanguageManager.GetTranslateWord("license has been revoked"),
            LanguageManager.GetTranslateWord("got it"),
            string.Empty,
            () => MarkCurrentProjectAsViewOnly(),
            ()=> MarkCurrentProjectAsViewOnly());
        }
    }

    public static void ShowMessageAboutTeamTariffTimeExpired() {
        //Также не выводым сообщение для открытого проекта доступного только для просмотра с помощью ссылки
        if(ProjectsManager.CurrentProject?.ViewOnly == false) {
            ConfirmBaloonGUI.handler.CreateConfirmationBaloon(
            LanguageManager.GetTranslateWord("warning"),
            LanguageManager.GetTranslateWord("tariff team expired message"),
            LanguageManager.GetTranslateWord("got it"),
            string.Empty,
            () => MarkCurrentProjectAsViewOnly(),
            ()=> MarkCurrentProjectAsViewOnly());
        }
    }

    /// <summary>
    /// Does nothing without a current project or when that project is not active. Otherwise it
    /// marks the project view-only and notifies project-change listeners so they can react.
    /// </summary>
    private static void MarkCurrentProjectAsViewOnly() {
        Project proj = ProjectsManager.CurrentProject;
        if(proj == null) {
            return;
        }

		if (!proj.IsActive) {
			return;
		}

        proj.ViewOnly = true;
        ProjectsManager.CallOnCurrentProjectChange(proj);
    }

    //**************************************************************
    public static void OnSaveAs() {
        if(handler != null && handler.currentProject != null && handler.currentProject.ViewOnly) {
            UITHintManager.ShowHintFromTranslation("not allowed in view mode");
            return;
        }
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("clone project", "clone project?", "with content", "without content",
          () => {
              handler.ConfirmSaveAs(false);
          },
          () => {
              handler.ConfirmSaveAs(true);
          },
          () => { });
    }

    /// <summary>
    /// Обработчик события клонировании проекта на кнопку Да диадога подтвеждения создания проекта
    /// </summary>
    /// <param name="withContent">При создании проекта: true - с контентом, false - без контента.</param>
    public void ConfirmSaveAs(bool withContent) {
        UGlobalParameters.Busy = true;
        CommonHelper.RunCoroutine(ProjectSaverStatic.CopyCurrentProject(withContent, hData => {
            Hashtable projData = CUtility.TryGetHash(hData, "p_" + UGlobalParameters.ProjectId);
            if(projData != null) {
                Hashtable hs = CUtility.TryGetHash(projData, "data");
                if(hs != null && hs.ContainsKey("url") &&
                hs.ContainsKey("name") && hs.ContainsKey("id")) {
                    RenderDeamonClient.ShowPaymentBaloon(LanguageManager.GetTranslateWord("saved"),
                    string.Format(LanguageManager.GetTranslateWord("selected saved to new project"), (string)hs["name"]),() => {
                        if(CApplication.IsWebPlayer) {
                            Application.OpenURL(CUtility.TryGetString(hs, "url"));
                        } else {
                            currentProject.ProjectName = CUtility.TryGetString(hs, "name", "My flat");
                            currentProject.ResetProjectId(CUtility.TryGetString(hs, "id", UGlobalParameters.ProjectId));
                            onProjectNameChange?.Invoke(UGlobalParameters.ProjectName);
                            //Сброс даты последнего изменения проекта
							UGlobalParameters.lastModified = 0;
                            //сброс времени на открытия проекта на ограниченно доступные.
                            TimeExpiredCalculator.Reset();
                            // get panorama from response data
                            EnvLoader.panoramaFile = (string)CUtility.TryGetValue(hs, "panoramaFile", string.Empty);
                            CameraControl.CentreCamera(CameraControl.GetBoundsOfCurrentFloor());
                        }
                    });
                } else {
                    UITHintManager.ShowHintFromTranslation("error saving selected to project");
                }
            } else {
                UITHintManager.ShowHintFromTranslation("error saving selected to project");
            }
            UGlobalParameters.Busy = false;
        }, err => {
            UITHintManager.ShowHintFromTranslation("error saving selected to project");
            UGlobalParameters.Busy = false;
        }), () => {
            UGlobalParameters.Busy = false;
        });
    }

    //BACKUP

    public void ApplyBackup() {
    }

    /// <summary>
    /// Only disables the cancel button.
    /// </summary>
    public void CancelBackup() {
        cancelBackup.interactable = false;
    }

    public Action<string> onProjectNameChange;

    public void StartLoadBackup(TMPro.TextMeshProUGUI _t) {
    }

    List<GameObject> backUpObjects;

    /// <summary>
    /// Destroys the entries from the previous build, disables cancel, and starts a new list.
    /// </summary>
    public void CreateBackupsMenu() {
        if(backUpObjects != null) {
            for(int i = 0; i < backUpObjects.Count; i++) {
                Destroy(backUpObjects[i]);
            }
        }
        cancelBackup.interactable = false;
        backUpObjects = new List<GameObject>();
    }

    public static bool Backuping {
        get;
        set;
    }

    //****

    public void OnPlanToggleClick() {
        // Records an undo step from walk (2) or orbit (1) to plan (0). ChangeView(0) then acts
        // only if the view is in 3D.
        UndoRedo.InsertIntoUndoRedo(new URChangeView(walking ? 2 : 1, 0));

        StartCoroutine(ChangeView(0, null));
    }

    /// <summary>
    /// Acts only when not already in orbit 3D, and records a step from walk (2) or plan (0) to
    /// orbit (1).
    /// </summary>
    public void On3DToggleClick() {
        if(!in3D || walking) {
            UndoRedo.InsertIntoUndoRedo(new URChangeView(walking ? 2 : 0, 1));
            StartCoroutine(ChangeView(1, null));
        }
    }

    /// <summary>
    /// Acts only when not walking, and records a step from orbit (1) or plan (0) to walk (2).
    /// </summary>
    public void OnWalkToggleClick() {
        if(!walking) {
            UndoRedo.InsertIntoUndoRedo(new URChangeView(in3D ? 1 : 0, 2));
            StartCoroutine(ChangeView(2, null));
        }
    }

    public void OnVRClick() {
        if(OnVRButtonClick != null) {
            OnVRButtonClick();
        }
    }

    /// <summary>
    /// Reading checks for ruler mode. Assigning does nothing.
    /// </summary>
    public bool RulerModeEnabled {
        get {
            return MouseModeManager.currentMode == MouseMode.Ruler;
        }
        set {

        }
    }

    public void OnRulerEnable(bool _val) {
        if(_val) {
            MouseModeManager.SetupMode(MouseMode.Ruler);
        } else {
            MouseModeManager.SetupMode(MouseMode.SelectAndMove);
        }
    }

    /// <summary>
    /// Any active saved-camera view is reset first. _act runs only when a transition actually
    /// happened. Walk from 3D starts at the camera's x and z at floor height + 1.7. Walk from plan
    /// passes Vector3.zero so that GoToWalk chooses the position.
    /// </summary>
    public IEnumerator ChangeView(int _ind, Action _act) {
        if(CamerasManager.inCamera) {
            CamerasManager.ResetWithoutChangeView();
        }

        switch(_ind) {
            //2D
            case 0:
                if(in3D) {
                    yield return StartCoroutine(GoTo2D());
                    if(_act != null)
                        _act();
                }
                break;
            //3D
            case 1:
                if(in3D) {
                    if(walking) {
                        yield return StartCoroutine(ReturnFromWalk(true));
                        if(_act != null)
                            _act();
                    }
                } else {
                    yield return StartCoroutine(GoTo3D());
                    if(_act != null)
                        _act();
                }
                break;
            //Walk
            case 2:
                if(!walking) {
                    if(in3D) {
                        Vector3 p = new Vector3(CCamera.main.transform.position.x, MouseOrbit.handler.tempos.y, CCamera.main.transform.position.z);
                        p.y = currentProject.Flat.CurrentFloorTotalY + 1.7f;

                        yield return StartCoroutine(GoToWalk(p));
                    } else {
                        yield return StartCoroutine(GoToWalk(Vector3.zero));
                    }

                    if(_act != null) {
                        _act();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The same switch run without waiting. Its walk entry uses a fixed height of 1.4 and, from
    /// plan, the camera's own x and z, so the first-room fallback is not used.
    /// </summary>
    public void ChangeView(int _ind) {
        if(CamerasManager.inCamera) {
            CamerasManager.ResetWithoutChangeView();
        }

        switch(_ind) {
            //2D
            case 0:
                if(in3D) {
                    StartCoroutine(GoTo2D());
                }
                break;

            //3D
            case 1:
                if(in3D) {
                    if(walking) {
                        StartCoroutine(ReturnFromWalk(true));
                    }
                } else {
                    StartCoroutine(GoTo3D());
                }
                break;

            //Walk
            case 2:
                if(!walking) {
                    if(in3D) {
                        StartCoroutine(GoToWalk(new Vector3(MouseOrbit.TargetCamPosition.x, 1.4f, MouseOrbit.TargetCamPosition.z)));
                    } else {
                        StartCoroutine(GoToWalk(new Vector3(CCamera.main.transform.position.x, 1.4f, CCamera.main.transform.position.z)));
                    }
                }
                break;
        }
    }

    void ShowDoors(bool show) {
    }

    void ShowWindows(bool show) {
    }

    void ShowFurniture(bool show) {
        currentProject.Flat.currentFloor.ShowFurnitures(show);
    }

    void ShowLabels(bool show) {
        currentProject.Flat.currentFloor.ShowLabels(show);
    }

    void ShowSize(bool show) {
        currentProject.Flat.currentFloor.ShowSizes(show);
    }

    //***
    public static void OnOffSubstrate() {
        // Toggles the tagged substrate's renderer and collider together, both based on the
        // renderer's current state. It needs both components on the object.
        GameObject g = GameObject.FindGameObjectWithTag("Substrate");
        if(g != null) {
            bool v = g.GetComponent<Renderer>().enabled;
            g.GetComponent<Renderer>().enabled = !v;
            g.GetComponent<Collider>().enabled = !v;
        }
    }

    /// <summary>
    /// The filter flag flips even when no project is loaded. The floor's sizes are only updated
    /// when the flat draws inner or outer sizes.
    /// </summary>
    public static void ONOFWallSizes() {
        Plan2DFilter.showSize = !Plan2DFilter.showSize;
        bool _sizesVis = false;
        if(handler == null || handler.currentProject == null) return;
        if(handler.currentProject.Flat.DrawOuterSizes || handler.currentProject.Flat.DrawInnerSizes) {
            _sizesVis = true;
        }
        if(_sizesVis && handler.currentProject != null && handler.currentProject.Flat.currentFloor != null) {
            handler.currentProject.Flat.currentFloor.ShowSizes(Plan2DFilter.showSize);
        }
    }

    void ShowSubstrate(bool show) {
        GameObject g = GameObject.FindGameObjectWithTag("Substrate");
        if(g != null) {
            g.GetComponent<Renderer>().enabled = show;
            g.GetComponent<Collider>().enabled = show;
        }
    }

    /// <summary>
    /// Runs when an undo step exists or an undo is already processing. Otherwise it returns.
    /// </summary>
    public void TryUndo() {
        if(UndoRedo.UndoCount == 0 && !UndoRedo.Processing) {
            return;
        }
        StartCoroutine(UndoRedo.Undo(1));
    }

    /// <summary>
    /// Same rule as TryUndo, using the redo count.
    /// </summary>
    public void TryRedo() {
        if(UndoRedo.RedoCount == 0 && !UndoRedo.Processing) {
            return;
        }
        StartCoroutine(UndoRedo.Redo(1));
    }

    void ActivateOculusCam(GameObject camSur) {
        _ = UGlobalParameters.EnableOculusMode;
    }

    /// <summary>
    /// The heading comes from the camera's forward plus up with pitch and roll removed, so in plan
    /// view it matches world forward, as in StartScreenShot.
    /// </summary>
    public IEnumerator GoToWalk(Vector3 pos) {
        Vector3 _eulerRotation = Quaternion.LookRotation(Vector3.Normalize(CCamera.main.transform.forward + CCamera.main.transform.up), Vector3.up).eulerAngles;
        _eulerRotation.x = _eulerRotation.z = 0;
        yield return StartCoroutine(GoToWalk(pos, _eulerRotation));
    }

    /// <summary>
    /// Global UI is off for the whole transition. In plan view it first enters 3D with the camera
    /// at pos looking 2 units ahead. Vector3.zero means "choose": the first room's centre, or the
    /// origin if there are no rooms, at floor height + 1.7.
    /// </summary>
    public IEnumerator GoToWalk(Vector3 pos, Vector3 _eulerRotation) {
        GLobalUI.enableGlobalUI = false;
        if(!in3D) {
            yield return StartCoroutine(GoTo3D1(pos, _eulerRotation, pos + Quaternion.Euler(_eulerRotation) * Vector3.forward * 2f, false, CCamera.main.fieldOfView));
        }

        if(pos == Vector3.zero) {
            if(currentProject.Flat.currentFloor.rooms != null && currentProject.Flat.currentFloor.rooms.Count > 0)
                pos = currentProject.Flat.currentFloor.rooms[0].centerOfRoom;
            pos.y = currentProject.Flat.CurrentFloorTotalY + 1.7f;
        }

        // Moves one unit along world forward until a downward ray of 100 units hits no wall layer,
        // so the walker does not appear inside a wall.
        while(Physics.Raycast(pos, -Vector3.up, 100, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("Wall3D"), LayerMask.NameToLayer("2DWalls")))) {
            pos += Vector3.forward;
        }

        Vector3 _pos = new Vector3(pos.x, 0.1f, pos.z);
        walkerInstance = Instantiate(walker, _pos, Quaternion.Euler(new Vector3(0, CCamera.main.transform.eulerAngles.y, 0)));
        walkerInstance.transform.eulerAngles = _eulerRotation;
        walking = true;

        yield return null;
        pos3D2Walk = CCamera.main.transform.position;
        rot3D2Walk = CCamera.main.transform.rotation;
        savedAngelCameraToGoTo3DFromWalk = CCamera.main.transform.eulerAngles.x;
        GameObject camSur = CUtility.GetObjectWithTag(walkerInstance, "CameraSurrogate");
        if(camSur != null) {
            camSur.transform.localPosition = new Vector3(camSur.transform.localPosition.x, pos.y, camSur.transform.localPosition.z);
        }
        ActivateMouseOrbit(true);
        float t = 0;

        // t rises by 2 × deltaTime, so the camera takes about half a second to move from its 3D
        // pose to the surrogate before being parented to it.
        while(t < 1) {
            yield return null;
            t += Time.deltaTime * 2f;
            if(camSur != null) {
                CCamera.main.transform.position = Vector3.Lerp(pos3D2Walk, camSur.transform.position, t);
                CCamera.main.transform.rotation = Quaternion.Lerp(rot3D2Walk, camSur.transform.rotation, t);
            }
        }
        if(camSur != null) {
            CCamera.main.transform.parent = camSur.transform;
            CCamera.main.transform.localPosition = Vector3.zero;
            CCamera.main.transform.localRotation = Quaternion.identity;
        }
        UGlobalParameters.showingWallGUI = false;
        // View-only projects enter walk mode with a fixed field of view of 73.
        if(currentProject.ViewOnly)
            CCamera.main.fieldOfView = 73;

        ActivateOculusCam(camSur);

        // The walk height is recorded only when the camera ended up parented to the surrogate.
        if(CCamera.current.transform.parent != null) {
            camHeightinWalk = pos.y;
        }
        GLobalUI.enableGlobalUI = true;
    }

    /// <summary>
    /// Replaces any existing walker, raises the spawn height by the floor root's y, and finds the
    /// surrogate by global tag. At speedToMoveWalk23D 4 the rotation blend lasts about a quarter
    /// second before the camera is parented.
    /// </summary>
    public IEnumerator GoToWalk2(Vector3 pos, Vector3 _eulerRotation) {
        DestroyWalker();
        float floorY = pos.y;
        if(currentProject.Flat.currentFloor.root3DObject != null) {
            floorY += currentProject.Flat.currentFloor.root3DObject.transform.position.y;
        }
        Vector3 _pos = new Vector3(pos.x, floorY, pos.z);
        walkerInstance = Instantiate(walker, _pos, Quaternion.Euler(new Vector3(0, CCamera.main.transform.eulerAngles.y, 0)));
        walking = true;
        yield return null;
        pos3D2Walk = CCamera.main.transform.position + (CCamera.main.transform.rotation * new Vector3(0, 0, -0.3f));
        rot3D2Walk = CCamera.main.transform.rotation;

        savedAngelCameraToGoTo3DFromWalk = CCamera.main.transform.eulerAngles.x;

        GameObject camSur = GameObject.FindGameObjectWithTag("CameraSurrogate");
        ActivateMouseOrbit(true);
        if(camSur != null) {
            camSur.transform.localEulerAngles = Vector3.zero;
            Quaternion bQ = CCamera.main.transform.rotation;
            Quaternion eQ = camSur.transform.rotation;
            Vector3 bP = camSur.transform.position;
            Vector3 eP = camSur.transform.position;
            float time = 0;
            while(time < 1) {
                yield return null;
                time += Time.deltaTime * speedToMoveWalk23D;
                CCamera.main.transform.rotation = Quaternion.Lerp(bQ, eQ, time);
                CCamera.main.transform.position = Vector3.Lerp(bP, eP, time);
            }

            CCamera.main.transform.parent = camSur.transform;
            CCamera.main.transform.localPosition = Vector3.zero;
            CCamera.main.transform.localRotation = Quaternion.identity;
        }
        UGlobalParameters.showingWallGUI = false;
    }

    /// <summary>
    /// Makes sure the view is 3D, replaces the walker with one at y 0.73 facing the given yaw, then
    /// moves the camera through MoveToWalkPos.
    /// </summary>
    public IEnumerator GoToWalk3(Vector3 pos, Vector3 _eulerRotation, bool activeControl, float fov) {
        if(!in3D) {
            yield return StartCoroutine(GoTo3D());
        }
        DestroyWalker();
        Vector3 _pos = new Vector3(pos.x, 0.73f, pos.z);
        walkerInstance = Instantiate(walker, _pos, Quaternion.Euler(new Vector3(0, _eulerRotation.y, 0)));
        walking = true;
        yield return null;
        yield return MoveToWalkPos(pos, _eulerRotation, activeControl, fov);
        yield return null;
    }

    /// <summary>
    /// Only direct children of the walker are searched, and the last one tagged CameraSurrogate
    /// wins. Yaw goes on the walker and pitch on the surrogate. The blend is skipped when position
    /// and rotation already match within 1e-6. Walking and look control are enabled only when
    /// activeControl is set.
    /// </summary>
    IEnumerator MoveToWalkPos(Vector3 pos, Vector3 _eulerRotation, bool activeControl, float fov, float speed = 1) {
        if(walkerInstance == null) {
            yield break;
        }
        Vector3 _pos = new Vector3(pos.x, 0.73f, pos.z);
        walkerInstance.transform.position = _pos;
        walkerInstance.transform.rotation = Quaternion.Euler(new Vector3(0, _eulerRotation.y, 0));
        Transform camSur = null;
        foreach(Transform t in walkerInstance.transform) {
            if(t.gameObject.CompareTag("CameraSurrogate")) {
                camSur = t;
            }
        }
        ActivateMouseOrbit(true);
        if(camSur != null) {
            camSur.localRotation = Quaternion.Euler(_eulerRotation.x, 0, 0);
            camSur.position = new Vector3(camSur.position.x, pos.y, camSur.position.z);
            Quaternion bQ = CCamera.main.transform.rotation;
            Quaternion eQ = camSur.rotation;
            Vector3 bP = CCamera.main.transform.position;
            Vector3 eP = camSur.position;
            bool process = false;
            //add precision for comparing floats:
            if(!Extensions.EqualsAp(eP, bP, 0.000001f)) {
                process = true;
            }
            if(!Extensions.EqualsAp(eQ, bQ, 0.000001f)) {
                process = true;
            }
            if(process) {
                float bFov = mainCameraFov;
                float time = 0;
                while(time < 1) {
                    CCamera.main.transform.rotation = Quaternion.Lerp(bQ, eQ, time);
                    CCamera.main.transform.position = Vector3.Lerp(bP, eP, time);
                    mainCameraFov = Mathf.Lerp(bFov, fov, time);
                    // At speed 1 the move lasts about a quarter second. MoveCameraToPos passes 2,
                    // which halves that.
                    time += Time.deltaTime * speedToMoveWalk23D * speed;
                    yield return null;
                }
            }
            CCamera.main.transform.parent = camSur;
            CCamera.main.transform.localPosition = Vector3.zero;
            CCamera.main.transform.localRotation = Quaternion.identity;
            mainCameraFov = fov;
        } else {
            Debug.LogError("Camera's surogate not found!");
            yield break;
        }
        UGlobalParameters.showingWallGUI = false;
        walkerInstance.GetComponent<CWalker>().enabled = activeControl;
        walkerInstance.GetComponent<MouseLook>().enabled = activeControl;
        walkerInstance.GetComponent<MouseLook>().UpdateStartParams();
    }

    /// <summary>
    /// Going to 3D, the orbit target is placed 2 units in front of the camera before the walker is
    /// destroyed. ActivateMouseOrbit(false) then gives control back to the orbit. If
    /// DragRigidBody.sickStarted is set, its root is reactivated and every furniture control
    /// restores itself.
    /// </summary>
    public IEnumerator ReturnFromWalk(bool to3D) {
        Vector3 camposition = CCamera.main.transform.position;
        if(to3D) {
            MouseOrbit.handler.ResetTargetToPosition(CCamera.main.transform.position + CCamera.main.transform.forward * 2f);
        }
        DestroyWalker();
        ActivateMouseOrbit(false);
        if(DragRigidBody.sickStarted)
        {
            if(DragRigidBody.handler._root != null)
                DragRigidBody.handler._root.SetActive(true);

            FurnitureControl[] controls = FindObjectsOfType(typeof(FurnitureControl)) as FurnitureControl[];
            if(controls != null) {
                for(int i = 0; i < controls.Length; i++) {
                    controls[i].RestoreFromSick();
                }
            }
        }

        yield return null;

        // The event fires a frame after the walker is gone, and only when returning to 3D.
        if(to3D) {
            onGoTo3dFromWalk?.Invoke();
        }
    }

    /// <summary>
    /// The camera is unparented first because Destroy also removes child objects. walking is
    /// cleared even when there was no walker.
    /// </summary>
    void DestroyWalker() {
        if(walkerInstance != null) {
            CCamera.main.transform.parent = null;
            Destroy(walkerInstance);
        }

        walking = false;
    }

    static bool walking_local = false;
    /// <summary>
    /// Проект находится в бродилке
    /// </summary>
    public static bool walking {
        get { return walking_local; }
        set {
            walking_local = value;
            if(value) {
                handler.onGoToWalk?.Invoke();
            }
        }
    }

    /// <summary>
    /// Reads 1.6 when no flat is loaded. Writing stores the value on the flat and, while walking,
    /// moves the camera's parent (the surrogate) to that local height.
    /// </summary>
    public float camHeightinWalk {
        get {
            if(currentProject?.Flat == null) {
                return 1.6f;
            }
            return currentProject.Flat.camHeightinWalk;
        }
        set {
            if(currentProject?.Flat != null) {
                currentProject.Flat.camHeightinWalk = value;
            }
            if(walking && CCamera.current.transform.parent != null) {
                CCamera.current.transform.parent.localPosition =
                  new Vector3(CCamera.current.transform.parent.localPosition.x, value, CCamera.current.transform.parent.localPosition.z);
            }
        }
    }

    /// <summary>
    /// Values are clamped to 30..120, so 150 sets 120. While a saved camera view is active, its fov
    /// follows.
    /// </summary>
    public float mainCameraFov {
        get {
            if(CCamera.main != null)
                return CCamera.main.fieldOfView;
            else
                return 0;
        }
        set {
            value = Mathf.Clamp(value, 30, 120);
            if(CCamera.main != null)
                CCamera.main.fieldOfView = value;
            if(CamerasManager.inCamera && CamerasManager.currCamera != null) {
                CamerasManager.currCamera.fov = CCamera.main.fieldOfView;
            }
        }
    }

    public void ChangeCAmFov(float step) {
        mainCameraFov += step;
    }

    public bool CameraInWall(Camera cam) {
        return CameraInWall(cam.transform.position);
    }

    /// <summary>
    /// Casts a ray down up to 100 units against plan walls. It counts as inside when the wall
    /// plan's height exceeds the hit distance: a 2.7 wall hit 1.7 below gives true, and one 3.0
    /// below gives false.
    /// </summary>
    public bool CameraInWall(Vector3 _camPos) {
        RaycastHit hit;
        Ray ray = new Ray(_camPos, -Vector3.up);
        if(Physics.Raycast(ray, out hit, 100, 1 << LayerMask.NameToLayer("2DWalls"))) {
            var me = hit.collider.gameObject.GetComponent<UFWallsPlan>();
            if(me == null) {
                return false;
            }
            if(me.height > hit.distance) {
                return true;
            }
        }
        return false;
    }

    public bool RenderModeEnabled => RenderSettingsGUI.RenderModeEnabled;

    void CreateScreenShotBaloon(int _type) {
        renderSettingsGUI.SetEnabledWithUR(_type);
    }

    /// <summary>
    /// A given good opens the quick store on it. Without one, the renders purchase page opens.
    /// </summary>
    public static void ShowBaloonCreateRenderLate(string url, string text, StoreManager.StoreGood _storeGood = null) {

        if(_storeGood != null) {
            UIAPI.OpenQuickStore(_storeGood.id, null);
        } else {
            UIAPI.OpenBuyRenders(null, "");
        }
    }

    /// <summary>
    /// Only the second callback does anything: it opens the URL with the seamless token when the
    /// URL is not empty.
    /// </summary>
    public static void ShowBaloonCreateRenderLateWIthKey(string url, string _key) {
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", _key, "217_yes", "218_no",
          null,
          () => {
              if(!string.IsNullOrEmpty(url))
                  URGui.OpenURLStatic(url, true);
          });
    }

    /// <summary>
    /// Hands the image URI to the page's wallPost function and finishes after one frame.
    /// </summary>
    System.Collections.IEnumerator PostToWallFBIE(SaveScreenshotResponce resp) {
        Debug.Log("Start post to FB wall! ");
        Application.ExternalCall("wallPost", resp.imgUri);
        Debug.Log("wallPost(" + resp.imgUri + ")");
        yield return null;
    }

    /// <summary>
    /// Does the same as PostToWallFBIE: the page's wallPost receives the image URI.
    /// </summary>
    System.Collections.IEnumerator PostToWallOKIE(SaveScreenshotResponce resp) {
        Debug.Log("Start post to OK wall! ");
        Application.ExternalCall("wallPost", resp.imgUri);
        Debug.Log("wallPost(" + resp.imgUri + ")");
        yield return null;
    }

    /// <summary>
    /// Clears the stored upload URL, asks the page for one, and polls each frame for up to 100
    /// seconds until UploadCallbackHandler fills it. If none arrives, nothing is uploaded.
    /// </summary>
    System.Collections.IEnumerator PostToWallIE(Texture2D tex) {
        Debug.Log("Start post to VK wall!");
        UploadCallbackHandler.wallUploadServerUrl = string.Empty;
        Application.ExternalCall("getWallUploadServer");
        float time = 0;
        bool end = false;
        while(!end) {
            yield return null;
            time += Time.deltaTime;
            if(!string.IsNullOrEmpty(UploadCallbackHandler.wallUploadServerUrl) || time > 100) {
                break;
            }
        }

        if(!string.IsNullOrEmpty(UploadCallbackHandler.wallUploadServerUrl)) {
            WWWForm form = new WWWForm();
            // The texture is PNG-encoded and sent as form field "photo".
            form.AddBinaryData("photo", tex.EncodeToPNG());

            WWW www = WWWHelper.GetWWW(UploadCallbackHandler.wallUploadServerUrl, form);
            yield return www;
            if(string.IsNullOrEmpty(www.error)) {
                // Double quotes become single quotes, then escaped \' sequences become plain
                // double quotes. So {"a":1} is passed on as {'a':1}.
                string url = www.text.Replace("\"", "'").Replace("\\'", "\"");
                Application.ExternalCall("wallPost", url);
                Debug.Log($"wallPost({url}),");
            } else {
                Debug.LogWarning("Upload photo to wall error: " + www.error);
            }
        }
    }

    public void SwitchTo2D() {
        StartCoroutine(GoTo2D());
    }

    void SwitchTo3D() {
        StartCoroutine(GoTo3D());
    }

    void SwitchToWalk() {
        // Enters walk mode at the current floor's stored start position and rotation.
        StartCoroutine(GoToWalk(currentProject.Flat.currentFloor.startWalkPosition, currentProject.Flat.currentFloor.startWalkRotation));
    }

    public static void UpwardFloors() {
        Debug.LogWarning("!!!!!!!!!!!!!!!!! Remove this method!!!!!!!!");
    }

    static bool in3d_local = false;
    public static bool in2D {
        get { return !in3D; }
    }

    /// <summary>
    /// Проект находится в 3Д
    /// </summary>
    public static bool in3D {
        get {
            if(WallsPlansManager.Enabled || handler?.currentProject == null)
                return false;
            return handler.currentProject.In3D;
        }
    }

    public IEnumerator GoTo3D() {
        yield return GoTo3D(null);
    }

    public static bool InRestoring3DPosition { get; set; } = false;

    /// <summary>
    /// Global UI stays off while the project builds its 3D view. The callback is passed on to
    /// Project.GoTo3D. Without a project only the UI flag is toggled.
    /// </summary>
    public IEnumerator GoTo3D(Action onFirstFloorBuildedCallback) {
        GLobalUI.enableGlobalUI = false;
        if(currentProject != null) {
            yield return currentProject.GoTo3D(onFirstFloorBuildedCallback);
        }
        GLobalUI.enableGlobalUI = true;
    }

    /// <summary>
    /// Hides the material balloon and clears both the 3D and the general selection.
    /// </summary>
    public static void UnselectObject() {
        MaterialSetterGUI.HideMaterialBaloon();
        MultiselectManager.DeselectAll3D();
        MultiselectManager.UnselectAll();
    }

    /// <summary>
    /// Показать модальное окно с информацией о заполненности диска
    /// </summary>
    /// <param name="percent">Процент заполненности диска</param>
    public void ShowDiskSpaceModal(float percent) {
        ShowDiskSpaceModal(percent, StoreManager.Tariff.Alias);
    }

    /// <summary>
    /// Nothing is shown at 15 or above. The bar scales to 1 - percent/100, so 7 gives 0.93. Each
    /// band below 15 gets its own color and a percent string ("5", "10" or "15") inserted into
    /// "&lt;alias&gt;_space_ending_description". At 0 or below, the "empty" caption and description
    /// are used with no percent.
    /// </summary>
    public void ShowDiskSpaceModal(float percent, string alias) {
        if(percent >= 15) {
            return;
        }

        diskUsageModal.SetActive(true);

        string spaceCaption = string.Format("{0} {1} {2} {3}",
            LanguageManager.GetTranslateWord("localcache.used"),
            FUtilities.KBytesToSpace(ProfileManager.DiskUsage.UsedDiskSpace),
            LanguageManager.GetTranslateWord("from_1"),
            FUtilities.KBytesToSpace(ProfileManager.DiskUsage.TotalDiskSpace));

        diskUsageModal.SendMessage("SetTextWithName", new KeyValuePair<string, string>("Free space", spaceCaption));
        diskUsageModal.SendMessage("SetTransvormScale",
            new KeyValuePair<string, Vector3>("Image", new Vector3(1f - (percent * 0.01f), 1, 1)));

        string captionKeyName = "space_ending_caption";
        string descriptionKeyName = alias + "_space_ending_description";
        string percentForKey = "";
        if(percent <= 0) {
            captionKeyName = "space_empty_caption";
            descriptionKeyName = alias + "_space_empty_description";
            diskUsageModal.SendMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Image", ColorHelper.RGBFromHex("FF473F")));
        } else if(percent < 5) {
            diskUsageModal.SendMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Image", ColorHelper.RGBFromHex("FF473F")));
            percentForKey = "5";
        } else if(percent < 10) {
            diskUsageModal.SendMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Image", ColorHelper.RGBFromHex("FFF59B")));
            percentForKey = "10";
        } else if(percent < 15) {
            diskUsageModal.SendMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Image", ColorHelper.RGBFromHex("269CFF")));
            percentForKey = "15";
        }

        diskUsageModal.SendMessage("SetTextWithName",
            new KeyValuePair<string, string>("Description",
                string.Format(LanguageManager.GetTranslateWord(descriptionKeyName), percentForKey)));

        diskUsageModal.SendMessage("SetTextWithName",
            new KeyValuePair<string, string>("Caption",
                LanguageManager.GetTranslateWord(captionKeyName)));
    }

    /// <summary>
    /// Opens the store on the next tariff with an empty promocode.
    /// </summary>
    public void GoToIncreaseDiskSpace() {
        UIAPI.ShowStoreWithTarif(StoreManager.Tariff.NextTariffAlias, "");
    }

    /// <summary>
    /// A zero vector means "no saved position", so SetupCameraFor3D will centre the camera on the
    /// next 3D entry.
    /// </summary>
    public void ResetSavedCameraPosition() {
        if(currentProject != null) {
            currentProject.saved3DCameraPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// InRestoring3DPosition is true while the pose is being restored. Without a saved position the
    /// orbit camera is centred. Otherwise the saved position, rotation and target are restored.
    /// </summary>
    IEnumerator SetupCameraFor3D() {
        InRestoring3DPosition = true;
        // If we already have saved camera position in current project then move to this position.
        if(Extensions.EqualsAp(currentProject.saved3DCameraPosition, Vector3.zero, 0.000001f)) {
            MouseOrbit.handler.CenterCamera();
        } else {
            yield return GoTo3D1(currentProject.saved3DCameraPosition, currentProject.saved3DCameraEuler,
                                 currentProject.saved3DCameraTargetPosition, true, CCamera.main.fieldOfView);
        }
        InRestoring3DPosition = false;
        yield break;
    }

    /// <summary>
    /// Unparents the camera from any walker surrogate first. From plan view the move is started in
    /// the first-floor callback and not awaited. In 3D it is awaited. Furniture is restored
    /// afterwards if DragRigidBody.sickStarted is set.
    /// </summary>
    public IEnumerator GoTo3D1(Vector3 pos, Vector3 rot, Vector3 targetPosition, bool activeControl, float fov) {

        CCamera.main.transform.parent = null;
        if(!in3D) {
            yield return StartCoroutine(GoTo3D(() => CommonHelper.RunCoroutine(MovetoPos(pos, rot, targetPosition, activeControl, fov), null)));
        } else {
            yield return MovetoPos(pos, rot, targetPosition, activeControl, fov);
        }

        if(DragRigidBody.sickStarted)
        {
            FurnitureControl[] controls = FindObjectsOfType(typeof(FurnitureControl)) as FurnitureControl[];
            if(controls != null) {
                for(int i = 0; i < controls.Length; i++) {
                    controls[i].RestoreFromSick();
                }
            }
        }
    }

    /// <summary>
    /// Orbit control is off during the move, and any walk ends through DestroyWalker. The final
    /// pose and fov are always set exactly, even when no blend ran. A frame later the orbit is
    /// re-targeted and re-enabled, but only when it has a target, so without one it stays inactive.
    /// </summary>
    IEnumerator MovetoPos(Vector3 pos, Vector3 rot, Vector3 targetPosition, bool activeControl, float fov, float speed = 1)
    {
        MouseOrbit.Active = false;
        float t = 0;
        Quaternion bQ = CCamera.main.transform.rotation;
        Quaternion eQ = Quaternion.Euler(rot);
        Vector3 bP = CCamera.main.transform.position;
        Vector3 eP = pos;
        float bFov = mainCameraFov;
        DestroyWalker();
        bool process = false;
        //add precision for comparing floats:
        if(!Extensions.EqualsAp(eP, bP, 0.000001f)) {
            process = true;
        }
        if(!Extensions.EqualsAp(eQ, bQ, 0.000001f)) {
            process = true;
        }
        if(process) {
            while(t < 1) {
                CCamera.main.transform.position = Vector3.Lerp(bP, eP, t);
                CCamera.main.transform.rotation = Quaternion.Lerp(bQ, eQ, t);
                mainCameraFov = Mathf.Lerp(bFov, fov, t);
                t += Time.deltaTime * speedToMoveWalk23D * speed;
                yield return null;
            }
        }
        CCamera.main.transform.rotation = eQ;
        CCamera.main.transform.position = eP;
        mainCameraFov = fov;

        yield return null;
        if(MouseOrbit.handler != null && MouseOrbit.handler.target != null) {
            MouseOrbit.handler.ResetTargetToPosition(targetPosition);
            MouseOrbit.handler.OnEnable();
            MouseOrbit.Active = activeControl;
        }
        yield return null;
    }

    /// <summary>
    /// Chooses the mover by view. Walk and orbit move at double speed, and plan view moves the 2D
    /// camera with the point's ortho size and speed 10. Without an instance it ends at once.
    /// </summary>
    public static IEnumerator MoveCameraToPos(CamPoint cam) {
        if(handler == null) {
            yield break;
        }

        if(walking) {
            yield return handler.MoveToWalkPos(cam.pos, cam.rot, true, cam.fov, 2);
        } else if(in3D) {
            yield return handler.MovetoPos(cam.pos, cam.rot, cam.target, true, cam.fov, 2);
        } else if(in2D) {
            yield return CameraControl.handler.MoveToPosIE(cam.pos, cam.orthSize, 10);
        }
    }

    public void ActivatePostEffects(bool ssao, bool aa) {
        PostProcessingManager.AOEnable = ssao;
        PostProcessingManager.AAEnable = aa;
    }

    /// <summary>
    /// Rebuilds the 3D view by going to plan and back. A walk session is resumed at the camera
    /// position it had before.
    /// </summary>
    public IEnumerator Rebuild3D() {
        if(in2D) { //maybe fixed wrong 3d build after change walls in bodl plan env.
            yield break;
        }
        bool wasWalkState = walking;
        Vector3 camPos = CCamera.main.transform.position;
        yield return StartCoroutine(GoTo2D());
        if(wasWalkState) {
            yield return StartCoroutine(GoToWalk(camPos));
        } else {
            yield return StartCoroutine(GoTo3D());
        }
    }

    /// <summary>
    /// Global UI is off while the project switches to plan. Without a project only the flag is
    /// toggled.
    /// </summary>
    public IEnumerator GoTo2D() {
        GLobalUI.enableGlobalUI = false;
        if(currentProject != null) {
            yield return currentProject.GoTo2D();
        }
        GLobalUI.enableGlobalUI = true;
    }

    /// <summary>
    /// The parameter is inverted relative to the orbit. True (walk or plan camera control) disables
    /// MouseOrbit and hides its target. False enables it with a target from CalcTargetFor3DCam.
    /// </summary>
    private void ActivateMouseOrbit(bool act) {
        if(MouseOrbit.handler != null) {
            if(!act) {
                MouseOrbit.handler.target = CalcTargetFor3DCam(MouseOrbit.handler.target).transform;
            } else if(MouseOrbit.handler.target != null) {
                MouseOrbit.handler.target.gameObject.SetActive(false);
            }
            MouseOrbit.handler.enabled = !act;
        }
    }

    /// <summary>
    /// The plan camera control gets act and the orbit gets the opposite, so exactly one of them
    /// drives the camera.
    /// </summary>
    public void ActivateCameraControl(bool act) {
        if(CameraControl.handler != null) {
            CameraControl.handler.enabled = act;
        }
        ActivateMouseOrbit(act);
    }

    GameObject camTarget;

    /// <summary>
    /// The first call adopts the current target or creates a new "CamTarget" object. Later calls
    /// reactivate and return that same cached object, whatever currTarget is.
    /// </summary>
    GameObject CalcTargetFor3DCam(Transform currTarget) {
        if(camTarget == null) {
            if(currTarget != null) {
                camTarget = currTarget.gameObject;
            } else {
                camTarget = new GameObject("CamTarget");
            }
        } else {
            camTarget.SetActive(true);
        }
        return camTarget;
    }

    //**************************************************************
    // скриншоты 
    int saveScreenWidth = 1280;
    /// <summary>
    /// Windowed size restored by ChangeFullScreen. Awake overwrites it with the startup screen
    /// size, so these defaults matter only before Awake.
    /// </summary>
    int saveScreenHeight = 800;

    /// <summary>
    /// Показать плановый рендер
    /// </summary>
    public bool planShot = true;
    /// <summary>
    /// Показать верхний рендер
    /// </summary>
    public bool topShot = true;
    /// <summary>
    /// Показать перспективный рендер
    /// </summary>
    public bool viewShot = true;
    /// <summary>
    /// Показать видео
    /// </summary>
    public bool videoShot = true;
    /// <summary>
    /// Two points 80 units apart along x, at the same y of 5. Update measures the world distance
    /// between their plane points as scaleDist.
    /// </summary>
    private Vector3 v5 = new Vector3(0, 5, 0);
    private Vector3 v85 = new Vector3(80, 5, 0);
    /// <summary>
    /// Показать мебель с растворенными объектами 
    /// </summary>
    public bool plan_with_furniture = true;
    /// <summary>
    /// Показывать углы стен на плане
    /// </summary>
    public bool plan_with_cornersSymbols = true;
    /// <summary>
    /// Показать линии размеров
    /// </summary>
    public bool plan_with_dimension_lines = true;
    public bool plan_with_wall_sizes;
    public bool planVertical;
    public bool exporting;
    public UnityEngine.Rect exportButtonRect;
    public float _3d_Button_x;
    private string tempString;

    private Vector3 pos3D2Walk = Vector3.zero;
    private Quaternion rot3D2Walk = Quaternion.identity;
    /// <summary>
    /// Written with the camera pitch whenever walk mode is entered.
    /// </summary>
    private float savedAngelCameraToGoTo3DFromWalk = 45;
    /// <summary>
    /// Multiplies the per-frame blend step, so a speed-1 camera move takes about 1/4 second.
    /// </summary>
    private float speedToMoveWalk23D = 4f;

    private float substrate3DPosition = 0.1f;
    private float substrate2DPosition;

    /// <summary>
    /// The one walker in the scene. DestroyWalker clears it and resets walking.
    /// </summary>
    private GameObject walkerInstance;
    public GameObject walker;
    public GameObject oculusCams;
    public string testData;
    private bool newProject;

    /// <summary>
    /// Shared size for size-label text. Reset and this initializer both set 26, and UpdateSizeSizes
    /// overwrites it.
    /// </summary>
    public static int textSizeInt = 26;
    public static int dimensionLineTextSizeInt = 20;
}
