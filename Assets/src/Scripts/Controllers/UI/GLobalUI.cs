/*
 * A scene singleton, stored in handler during Awake, that holds the main UI canvases, prefabs and
 * table tools. Static properties expose these and return null or a default while no instance
 * exists. It also keeps the UI scale in LocalPrefs and a counter that switches interaction on the
 * main canvas groups. It answers pointer and input-focus queries and runs a polling coroutine that
 * records which 3D-canvas element is under the pointer. Unity's quit requests pass through
 * WantsToQuit, which refuses them until allowQuit is set. A coroutine saves settings, asks for
 * confirmation, saves projects and stores window state, then sets allowQuit and quits through
 * CApplication.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine.UIElements;
using TMPro;
using Toggle = UnityEngine.UI.Toggle;
using Cursor = UnityEngine.Cursor;

public class GLobalUI : MonoBehaviour
{
    public static GLobalUI handler;
    public CanvasGroup cGroup, leftCG, rightCG;
    public RectTransform mainUITransform;
    public Toggle scaleModeToggle;
    public CanvasGroup[] groups;
    public RectTransform[] rectsDisableInStand;
    public EventSystem eSystem;
    public const string scaleFactorName = "interfaceScale";
    public const string scaleModeName = "ScaleWithScreenSize";
    public const string useNewCatalogUIName = "useNewCatalogUI";
    public float defDPI = 120f;
    public Text textConnectToServerStatus;
    public PlanSettingsGUI planSettings;
    public float sizeLineWidth = 1f;
    public static bool IsolateModeOn
    {
        get
        {
            return isolateModeOn;

        }
        set
        {
            DevDebug.Log($"================== IsolateModeOn {value}");
            isolateModeOn = value;
            // Turning isolate mode on calls HideURList on hcp. Turning it off only stores the
            // flag.
            if (isolateModeOn)
            {
                UGlobalParameters.handler.hcp.HideURList();
            }
        }
    }
    /// <summary>
    /// Возвращает размер линии при малых размерах передмета (до 4 градусов) для лучшей отрисовки.
    /// </summary>
    public static float SizeLineWidth
    {
        get
        {
            //чтобы компилировалось одинакого линии в редакторе и в браузере
            if (handler == null)
                return 4f;
            else 
                return handler.sizeLineWidth * 4;
        }
    }
    public GraphicRaycaster gr3DCanvas;
    public static GameObject Canvas3D
    {
        get
        {
            // Returns null both when no handler exists and when the 3D canvas raycaster is not
            // assigned.
            if (handler == null || handler.gr3DCanvas == null)
                return null;
            return handler.gr3DCanvas.gameObject;
        }
    }

    public GameObject polyLinePrefab;

    public static GameObject PolyLinePrefab
    {
        get
        {

            if (handler == null)
                return null;
            return handler.polyLinePrefab;
        }
    }

    public GameObject dimensionLinePrefab;

    public static GameObject DimensionLinePrefab
    {
        get
        {

            if (handler == null)
                return null;
            return handler.dimensionLinePrefab;
        }
    }

    public GameObject noteObjectPrefab;

    public static GameObject NoteObjectPrefab
    {
        get
        {

            if (handler == null)
                return null;
            return handler.noteObjectPrefab;
        }
    }

    public GameObject figure2DPrefab;

    public static GameObject Figure2DPrefab
    {
        get
        {

            if (handler == null)
                return null;
            return handler.figure2DPrefab;
        }
    }

    public GameObject polygonalChainPrefab;

    public static GameObject PolygonalChainPrefab
    {
        get
        {
            if (handler == null)
                return null;
            return handler.polygonalChainPrefab;
        }
    }

    public GameObject labelPrefab;


    public static GameObject LabelPrefab
    {
        get
        {
            if (handler == null)
                return null;

            return handler.labelPrefab;
        }
    }

    public GameObject drawedTablePrefab;
    public TableCellClusterController rowController;
    public TableCellClusterController columnController;
    public TableBuilder rowBuilder;
    public TableBuilder columnBuilder;
    public static GameObject TableUI
    {
        get
        {
            if (handler == null)
                return null;

            // Returns the drawn-table prefab asset, not an instance in the scene.
            return handler.drawedTablePrefab;
        }
    }

    public static string ConnectToServerStatus
    {
        private get
        {
            return "";
        }
        set
        {
        }
    }

    public static float GlobalUIScale
    {
        get
        {                        
            return UITMain.uiScale;
        }
    }

    void Awake()
    {
        // The handler is assigned first so that the static properties work for anything called
        // later in Awake.
        handler = this;
        isolateModeOn = false;
        // Falls back to a CanvasGroup on this object when none is assigned in the inspector.
        // enableGlobalUI reads and writes cGroup.
        if (cGroup == null)
            cGroup = gameObject.GetComponent<CanvasGroup>();
        SetEditorScalers();

        // On a Retina display with no stored scale, 2 is written first, so the InterfaceScale read
        // below returns 2 instead of the default 1. A scale the user already saved is kept.
        if (UGlobalParameters.IsRetina && !LocalPrefs.HasKey(scaleFactorName))
        {
            LocalPrefs.SetFloat(scaleFactorName, 2f);
        }

        // Applies the stored scale without saving it, so only OnUIScaleChange listeners react and
        // SetBodyZoom is not called.
        SetUIScale(InterfaceScale);
    }

    void OnEnable()
    {
        StartCoroutine(UpdateHovered());
    }

    public static bool MouseOverTourUIElements
    {
        get
        {
            // Reads the element found by the last UpdateHovered poll, so the answer can be up to
            // 0.2 s out of date.
            if (hovered3DCanvasUIElement == null)
                return false;
            if (hovered3DCanvasUIElement.GetComponentInParent<FSCameraGUI>() != null)
                return true;
            if (hovered3DCanvasUIElement.GetComponentInParent<LinkObjectGUI>() != null)
                return true;
            return false;
        }
    }

    static GameObject hovered3DCanvasUIElement;
    IEnumerator UpdateHovered()
    {
        // With no 3D raycaster or event system assigned, the coroutine ends at once and the
        // hovered element stays null.
        if (gr3DCanvas == null || eSystem == null)
            yield break;
        PointerEventData pointerEventData = new PointerEventData(eSystem);
        List<RaycastResult> results = new List<RaycastResult>();

        while (enabled)
        {
            // Polls every 0.2 s instead of every frame, reusing the same event data and result
            // list. Only the topmost hit, results[0], is kept.
            yield return new WaitForSeconds(0.2f);
            pointerEventData.position = InputVCR.handler.mousePosition;

            results.Clear();
            gr3DCanvas.Raycast(pointerEventData, results);
            if (results.Count > 0)
            {
                hovered3DCanvasUIElement = results[0].gameObject;
            }
            else
            {
                hovered3DCanvasUIElement = null;
            }
        }
    }

    void SetEditorScalers()
    {
        // Passing true includes inactive children, so scalers on hidden panels also switch to
        // constant pixel size.
        CanvasScaler[] csInEditorUI = gameObject.GetComponentsInChildren<CanvasScaler>(true);
        if (csInEditorUI == null)
            return;
        for (int i = 0; i < csInEditorUI.Length; i++)
        {
            csInEditorUI[i].uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        }
    }

    public void CheckStandalone()
    {
        if (rectsDisableInStand != null)
        {
            for (int i = 0; i < rectsDisableInStand.Length; i++)
            {
                rectsDisableInStand[i].gameObject.SetActive(false);
            }
        }
    }

    public void EnableTopLeftRight(bool _val)
    {
        // The right group is shown or hidden by activating its GameObject. The left group stays
        // active and is hidden through alpha, interactability and raycast blocking.
        if (rightCG.gameObject.activeSelf != _val)
        {
            rightCG.gameObject.SetActive(_val);
        }
        leftCG.interactable = _val;
        leftCG.alpha = _val ? 1f : 0f;
        leftCG.blocksRaycasts = _val;
    }

    public static void ShowExportMenu()
    {
        if (handler == null || handler.planSettings == null) return;
        if (!StoreManager.Tariff.AllowPlanExport)
        {
            UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
            return;
        }
        // Passing the inverse of Opened makes this a toggle: a call while the export panel is open
        // closes it.
        handler.planSettings.OnShowSimpleExport(!PlanSettingsGUI.Opened);
    }

    /// <summary>
    /// Counts outstanding disable requests as a value at or below zero. Setting false decrements
    /// it, setting true increments it, and anything above zero is clamped to 0. The UI is
    /// interactable only at 0. For example, two false and one true leave -1, still disabled, and a
    /// second true re-enables. Extra true values cannot bank credit against later disables.
    /// </summary>
    static int enableguiCounter = 0;

    public static bool enableGlobalUI
    {
        get
        {
            if (handler != null)
            {
                // With a canvas group present, the getter reports its interactable state instead
                // of the counter.
                if (handler.cGroup != null)
                    return handler.cGroup.interactable;
                else
                    return enableguiCounter == 0;
            }
            else
            {
                return enableguiCounter == 0;
            }
        }
        set
        {
            if (value)
            {
                enableguiCounter++;
            }
            else
            {
                enableguiCounter--;
            }

            if (enableguiCounter > 0)
                enableguiCounter = 0;

            bool val = enableguiCounter == 0;

            if (handler != null)
            {
                if (handler.cGroup != null)
                    handler.cGroup.interactable = val;
                if (handler.groups != null)
                {
                    for (int i = 0; i < handler.groups.Length; i++)
                    {
                        handler.groups[i].interactable = val;
                    }
                }

            }
            // Fires on every assignment, even when the resulting state did not change.
            OnEnableInterface?.Invoke(val);
        }
    }

    public static bool allowQuit;

    public static bool showGlobalUI
    {
        get
        {
            return handler.gameObject.activeSelf;
        }
        set
        {
        }
    }
 
    public static EventSystem CurrentEventSystem
    {
        get
        {
            if (handler != null)
            {               
                    return handler.eSystem;                
            }
            return null;
        }
    }

    public static bool FocusInUITInputField
    {
        get
        {
            EventSystem cur = EventSystem.current;
            if (cur== null)
            {
                return false;
            }

            GameObject curSelectedGO = cur.currentSelectedGameObject;
            if (curSelectedGO== null)
            {
                return false;
            }

            PanelEventHandler peh = curSelectedGO.GetComponent<PanelEventHandler>();
            if (peh != null)
            {
                // Handles UI Toolkit panels, where the selected UGUI object is the panel's
                // PanelEventHandler. The check asks that panel's focus controller whether the
                // focused element is a string, float or int text field. Any other field type gives
                // false.
                return (peh.panel.focusController.focusedElement is TextInputBaseField<string> ||
                    peh.panel.focusController.focusedElement is TextInputBaseField<float> ||
                    peh.panel.focusController.focusedElement is TextInputBaseField<int>);
            }
            return false;
        }
    }

    public static bool FocusInInputField
    {
        get
        {
            // True for focus in a UGUI or TMP input field, found through the event system, or in a
            // UI Toolkit text field.
            return InputFieldInFocus != null || FocusInUITInputField;
        }
    }

    public static Selectable InputFieldInFocus
    {
        get
        {
            // The getter reads the handler's event system, while the setter selects through
            // EventSystem.current. A null value in the setter is ignored and does not clear the
            // selection.
            if (CurrentEventSystem != null)
            {
                if (CurrentEventSystem.currentSelectedGameObject != null)
                {
                    // обычные поля ввода UGUI
                    var result = CurrentEventSystem.currentSelectedGameObject.GetComponent<InputField>();
                    if (result != null)
                        return result;

                    // обычные поля ввода TMP
                    return CurrentEventSystem.currentSelectedGameObject.GetComponent<TMP_InputField>();
                }
            }
            return null;
        }
        set
        {
            if (value != null)
            {
                EventSystem.current.SetSelectedGameObject(value.gameObject);
            }
        }
    }

    // Focused UGUI selectables
    public static Selectable SelectableInFocus
    {
        get
        {
            // Returns any Selectable under selection, such as buttons and toggles, not only input
            // fields.
            if (CurrentEventSystem != null)
            {
                if (CurrentEventSystem.currentSelectedGameObject != null)
                {
                    return CurrentEventSystem.currentSelectedGameObject.GetComponent<Selectable>();
                }
            }
            return null;
        }
        set
        {
            if (value != null)
            {
                EventSystem.current.SetSelectedGameObject(value.gameObject);
            }
        }
    }

    public static Action onOpenOtherWindow;
    public static Action<float> OnUIScaleChange;
    public static Action<bool> OnEnableInterface;

    public void SetUIScale(float val, bool save = false)
    {
        // Listeners are notified before the value is saved, and saving happens only when asked.
        OnUIScaleChange?.Invoke(val);
        if (save)
        {
            SaveUIScale(val);
        }
    }

    public static float InterfaceScale 
    {
        get
        {
            // Returns 1 when no scale has been stored.
            return LocalPrefs.GetFloat(scaleFactorName, 1f);
        }
    }

    void SaveUIScale(float val)
    {
        LocalPrefs.SetFloat(scaleFactorName, val);
        // Saving also passes the scale to UIAPI.SetBodyZoom.
        UIAPI.SetBodyZoom(val);
    }

    static bool isolateModeOn = false;
    public static bool PointerOnHTMLInterface;

    #region Close App

    /// <summary>
    /// Registers the quit hooks once when the game loads. They are static and do not depend on a
    /// GLobalUI instance.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void RunOnStart()
    {
        UnityEngine.Application.wantsToQuit += WantsToQuit;
        UnityEngine.Application.quitting += Quit;
    }

    static void Quit()
    {
        UnityEngine.Debug.Log("Quitting the Player");
    }

    static bool WantsToQuit()
    {
        UnityEngine.Debug.Log("Player prevented from quitting.");
        // Returning false cancels Unity's quit. If isolate mode refuses to exit, the close
        // sequence is not started at all. Otherwise the close coroutine starts, and because
        // allowQuit is still false the request is cancelled. AllowAndQuitIE later sets allowQuit
        // before quitting again.
        if (IsolateModeOn && UITMain.CurrentIsolateMode != null)
        {
            if (!UITMain.CurrentIsolateMode.TryExitFromMode())
            {
                return false;
            }
        }
        StartCloseApplication();       

        return allowQuit;
    }

    System.Collections.IEnumerator WaitForActiveUWR()
    {
        // Waits while WWWHelper reports an active request, stopping after about 15 s of summed
        // deltaTime, then waits one more end of frame.
        float t = 0f;
        while (WWWHelper.HasActiveUWR)
        {
            yield return null;
            t += Time.deltaTime;
            if (t > 15f)
                break;
        }

        yield return new WaitForEndOfFrame();
    }

    public static void StartCloseApplication(bool showConfirm = true)
    {
        // Does nothing without a handler. The coroutine is run through CommonHelper, not on this
        // MonoBehaviour.
        if (handler == null) return;        
        CommonHelper.RunCoroutine(ApllicationContinueQuit(showConfirm), null);
    }

    public static IEnumerator PrepareForQuit()
    {
        // Browsers are hidden, then settings are saved, stats sent and recording stopped, each
        // step finishing before the next begins.
        UIAPI.HideBrowsers = true;
        yield return ProfileManager.SaveSettingsOnServer();

        yield return AnalitycsSender.SendStatNow();


        yield return ScreenCaptureController.StopRecord();
    }

    
    static System.Collections.IEnumerator ApllicationContinueQuit(bool showConfirm = true)
    {
        UGlobalParameters.Busy = true;
        bool waitForAsk = true;
        bool doQuit = true;
        AnalitycsSender.AddAction("uitop.exitapp", "", true);
        // Preparation runs before the confirmation, so settings and stats are saved even if the
        // user then cancels.
        yield return PrepareForQuit();
        UGlobalParameters.EnableAnimationRing = false;
        if (showConfirm)
        {
            waitForAsk = true;
            doQuit = true;
            // The first callback cancels the quit and the second only ends the wait. Either one
            // unblocks the loop below.
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "close application", "217_yes", "218_no", () =>
            {
                waitForAsk = false;
                doQuit = false;
            }, () =>
            {
                waitForAsk = false;
            }, true
                );
            // Waits frame by frame until a dialog callback fires, with no timeout.
            while (waitForAsk)
                yield return null;
        }
        // The animation ring is turned off only while the dialog is shown, or skipped when no
        // confirmation is asked.
        UGlobalParameters.EnableAnimationRing = true;


        if (doQuit)
        {

            // Open projects are saved and closed before the session-end statistics are sent.
            yield return ProjectsManager.SaveAndCloseAllUnsavedOpenedProjects();

            if (UGlobalParameters.CurrentUser.Initialized)
                AnalitycsSender.AddAction("user.endsession", AnalitycsSender.EndsessionID, true);
            AnalyticsManager.CustomEvent("standalone", "exit");
            yield return AnalitycsSender.SendStatNow();
            yield return new WaitForSeconds(1f);
            // A team user's team id is stored under teamIdOnClose and the user is switched to team
            // 0. Otherwise the key is removed.
            if (UGlobalParameters.CurrentUser.InTeam)
            {            
                LocalPrefs.SetInt("teamIdOnClose", UGlobalParameters.CurrentUser.CurrentTeamId);
                yield return UGlobalParameters.CurrentUser.ChangeCurrentTeam(0);
            }
            else
            {
                LocalPrefs.DeleteKey("teamIdOnClose");
            }
            AllowAndQuit();
        }
        else
        {
            // When the user cancels, the browsers hidden during preparation are shown again.
            UIAPI.HideBrowsers = false;
        }
        UGlobalParameters.Busy = false;
    }

    void AskAndClose()
    {
        // Only the second callback does anything. It records the window state and calls
        // AllowAndQuit, without the save steps of ApllicationContinueQuit.
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "close application", "217_yes", "218_no", null, () =>
          {
              bool max = WindowApplicationHandler.IsMaximized;
              LocalPrefs.SetInt("appMaximizeFlag", max ? 1 : 0);
              if (max)
              {
                  WindowApplicationHandler.NormalizeWindow();
              }
              else
              {
                  if (UGlobalParameters.CurrentUser.Initialized)
                      LocalPrefs.SetString("windowRect", WindowApplicationHandler.GetWindowRectString());
              }
              WindowApplicationHandler.SetBeginWindow();
              AllowAndQuit();
          }, true
            );
    }

    public static void AllowAndQuit()
    {
        CommonHelper.RunCoroutine(AllowAndQuitIE(), null);
    }

    public static IEnumerator AllowAndQuitIE()
    {
        // Waits, with no timeout, until no project save is in progress, then closes the main
        // browser and waits one frame.
        while (ProjectsManager.AnyProjectSaveInProgress)
        {
            yield return null;
        }

        yield return BrowserAPI.MainBrowser.QuitBrowser();

        yield return null;

        bool max = WindowApplicationHandler.IsMaximized; 
        LocalPrefs.SetInt("appMaximizeFlag", max ? 1 : 0);
        // A maximized window is only flagged and normalized, and its rect is not stored. A normal
        // window's rect is stored only for an initialized user.
        if (max)
        {
            WindowApplicationHandler.NormalizeWindow();
        }
        else
        {
            if (UGlobalParameters.CurrentUser.Initialized)
                LocalPrefs.SetString("windowRect", WindowApplicationHandler.GetWindowRectString());
        }
        WindowApplicationHandler.SetBeginWindow();

        // Prefs are saved before allowQuit is set, so everything is on disk before WantsToQuit
        // lets the next quit request through.
        LocalPrefs.Save();

        allowQuit = true;
        CApplication.Quit();
    }

    #endregion

    public static void DropCursor()
    {
        // A null texture restores the default system cursor, which is also made visible and
        // unlocked.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }
}
