/*
 * Polls keyboard and mouse input every frame through InputVCR.handler and turns key combinations
 * into editor actions such as undo and redo, clipboard, drawing tools, view and construct-mode
 * changes, widgets, camera moves, deletion and plinth toggles. Update first runs arrow-key
 * nudging, then refreshes the static modifier flags that other classes read, then walks a chain of
 * key checks. Early returns narrow which shortcuts stay live: first full-screen widgets or
 * confirmation balloons, then an unloaded scene or view-only flat, then isolate mode or the shapes
 * UI, then walls-plan mode. The current project arrives through a subscription made in OnEnable
 * and is cached for the flat-dependent shortcuts. Deletion collects undo/redo commands into a list
 * that is inserted as a single URList entry. Arrow nudging shares fields between coroutine
 * instances, so a new press redirects the running nudge instead of starting a second one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class HotKeysManager : MonoBehaviour
{
    /// <summary>
    /// Invoked when Tab is pressed in 3D with no input field focused and the pointer off the HTML
    /// interface; subscribers decide what the mode change does.
    /// </summary>
    public static Action OnChange3DGUIMode;
    /// <summary>
    /// Index into the pano camera list cycled by F9 (up) and F8 (down); it starts at -1, so the
    /// first F9 press makes it 0, and ShowPanocam wraps it back into range.
    /// </summary>
    private static int panoCameraIndex = -1;
    /// <summary>
    /// Modifier flags are rewritten once per frame in Update and read by other classes as static
    /// state; they are set after ShiftControl runs, so arrow nudging sees the values from the
    /// previous frame.
    /// </summary>
    public static bool AltDown { get; private set; }
    public static bool ShiftDown { get; private set; }
    /// <summary>
    /// Command keys count as Control as well, so Cmd-based shortcuts behave like their Ctrl
    /// equivalents.
    /// </summary>
    public static bool ControlDown { get; private set; }
    public static bool ControlOrShiftDown => ControlDown || ShiftDown;
    public static bool SpaceDown { get; private set; }
    /// <summary>
    /// Called on the frame the left mouse button goes down while Shift is held in 3D; other code
    /// assigns the handler.
    /// </summary>
    public static UnityEngine.Events.UnityAction HoldShiftAndLeftMouseBtnIn3D { get; set; }
    public static UnityEngine.Events.UnityAction EscapeBtnDownIn3D { get; set; }
    /// <summary>
    /// Set only by OnCurrentProjectChange and null until the subscription delivers a project.
    /// </summary>
    private Project currentProject;
    /// <summary>
    /// Null whenever there is no current project.
    /// </summary>
    private Flat currentFlat => currentProject?.Flat;
    /// <summary>
    /// waitBeforeStartMove is the delay in seconds between the first arrow-key step and the start
    /// of auto-repeat.
    /// </summary>
    private const float stepsPerSecond = 25f, waitBeforeStartMove = 0.5f;
    /// <summary>
    /// shiftInProgress marks a running nudge coroutine; stopMove tells it that a new arrow press
    /// arrived and its repeat delay must restart.
    /// </summary>
    private bool shiftInProgress, stopMove;
    /// <summary>
    /// Direction, key check and wait time are shared fields so that a newer arrow press can hand
    /// its values to the coroutine already running.
    /// </summary>
    private Vector3 shiftForSelected;
    private Func<bool> verificationMethodForSelected;
    private float timeForWait;
    private void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable so a disabled component stops receiving project
        // changes.
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, true);
    }
    private void OnDisable()
    {
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }
    private void OnCurrentProjectChange(Project project)
    {
        currentProject = project;
    }
    /// <summary>
    /// Does nothing in walls-plan mode or while Control is held. In orbit or camera-control mode it
    /// recenters the camera; in walking mode it turns the player toward
    /// MaterialSetterGUI.ClickedGO. The two branches test URGui.walking in opposite ways, so at
    /// most one runs.
    /// </summary>
    public static void StartFocusingOrCentering()
    {
        if (WallsPlansManager.Enabled) { return; }
        if (ProjectsManager.CurrentProjectSceneLoaded && !URGui.walking && !ControlDown)
        {
            if (MouseOrbit.handler.enabled || CameraControl.handler.enabled)
                CommonHelper.RunCoroutine(CameraControlFunctions.CenterCamera());
        }
        if (ProjectsManager.CurrentProjectSceneLoaded && URGui.walking && !ControlDown && MaterialSetterGUI.ClickedGO != null)
        {
            // The MouseLook is looked up two levels above the current camera transform;
            // GetComponent can return null, which the next line checks.
            MouseLook player = CCamera.current.transform.parent.parent.GetComponent<MouseLook>();
            if (player != null)
                CommonHelper.RunCoroutine(player.LookAtIE(MaterialSetterGUI.ClickedGO.transform));
        }
    }

    /// <summary>
    /// The shortcut checks are independent ifs, so one key press can reach several branches in the
    /// same frame when their conditions overlap.
    /// </summary>
    private void Update()
    {
        ShiftControl();
        AltDown = InputVCR.handler.GetKey(KeyCode.LeftAlt) || InputVCR.handler.GetKey(KeyCode.RightAlt);
        ShiftDown = InputVCR.handler.GetKey(KeyCode.LeftShift) || InputVCR.handler.GetKey(KeyCode.RightShift);
        ControlDown = InputVCR.handler.GetKey(KeyCode.LeftControl) || InputVCR.handler.GetKey(KeyCode.RightControl) ||
            InputVCR.handler.GetKey(KeyCode.LeftCommand) || InputVCR.handler.GetKey(KeyCode.RightCommand);
        SpaceDown = InputVCR.handler.GetKey(KeyCode.Space);
        // F12 and the Ctrl shortcuts up to the log folder run before any early return, so they
        // work even while a full-screen widget or balloon is shown.
        if (InputVCR.handler.GetKeyDown(KeyCode.F12))//devTools show
        {
            BrowserAPI.ShowDevTools();
        }
        // Passes the cached flat, which is null when there is no current project.
        if (InputVCR.handler.GetKeyDown(KeyCode.Keypad0) && ControlDown)
        {
            RenderSettingsGUI.EnableRenderMode(!RenderSettingsGUI.RenderModeEnabled, false, currentFlat);
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.Keypad1) && ControlDown)
        {
            URGui.handler.showObjectEdges = !URGui.handler.showObjectEdges;
        }
        // Reads the legacy Input manager button named "BackQuote" directly instead of going
        // through InputVCR.
        if (Input.GetButtonDown("BackQuote") && ControlDown)//crtl + ~
        {
            Application.OpenURL("file://" + ErrorManager.LogPath);
        }
        // Ctrl+9 opens the folder holding the log file; any exception from building the path or
        // opening it is swallowed.
        if (Input.GetKeyDown(KeyCode.Alpha9) && ControlDown)
        {
            try
            {
                Application.OpenURL("file://" + System.IO.Path.GetDirectoryName(ErrorManager.LogPath));
            }
            catch (Exception) { }
        }
        // From here on, shortcuts are suppressed while a full-screen widget or a confirmation
        // balloon is shown.
        if (UIAPI.FullScreenWidgetOpened)
        {
            return;
        }
        if (ConfirmBaloonGUI.Showed)
        {
            return;
        }
        // select next DOM element by TAB key
        if (InputVCR.handler.GetKeyDown(KeyCode.Tab))
        {
            // Moves UI focus to the selectable below the focused one; with nothing focused, Tab
            // does nothing here.
            var sel = GLobalUI.SelectableInFocus;
            if (sel != null) GLobalUI.SelectableInFocus = sel.FindSelectableOnDown();
        }
        // Shift+M opens the store, plain M and Ctrl+M start a dimension line, and Ctrl+Shift+M
        // does nothing, because the outer test excludes only the combination with both modifiers.
        if (InputVCR.handler.GetKeyDown(KeyCode.M) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)//К доски объявленй и Пометить измерение
        {
            if (!ControlDown || !ShiftDown)
            {
                if (ShiftDown)
                {
                    // Short-circuits so CurrentTeam is read only for users in a team, who also
                    // need the balance access rule.
                    if (!UGlobalParameters.CurrentUser.InTeam || TeamObject.CanAccess(UGlobalParameters.CurrentUser.CurrentTeam.AccessMask, TeamObject.AccesRules.ACL_BALANCE))
                        UIAPI.ShowStore();
                }
                else
                    DrawingManager.StartAddDimensionLine();
            }
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.P) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !ShiftDown)
        {
            DrawingManager.StartAddUserTexture();
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.F7))
        {
            StartCoroutine(OnOffPlinthOnWallPart());
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.F10))
        {
            PlacePopObjectToFloorByHeight(MultiselectManager.Selected);
        }
        // Everything below needs a loaded project scene and a flat that is not view-only.
        if (!ProjectsManager.CurrentProjectSceneLoaded || (ProjectsManager.CurrentFlat != null && ProjectsManager.CurrentFlat.ViewOnly))
            return;



        // Alt+Shift+S saves immediately. Busy stays true until the save coroutine finishes, and
        // the completion callback then shows a hint based on LastSaveProjectStatus.
        if (InputVCR.handler.GetKeyDown(KeyCode.S) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && AltDown && ShiftDown)
        {
            if (currentFlat != null)
            {
                UGlobalParameters.Busy = true;
                CommonHelper.RunCoroutine(currentFlat.MyProject.SaveNow(),
                    () =>
                    {
                        UGlobalParameters.Busy = false;
                        UITHintManager.ShowHintFromTranslation(currentFlat.MyProject.LastSaveProjectStatus == SaveProjectStatus.Successfully ? "project.saved" : "save error");
                    });
            }
        }

        // Ctrl+X cuts from the current floor and plain X minimizes or maximizes the active window;
        // Shift+X and Ctrl+Shift+X reach no action.
        if (InputVCR.handler.GetKeyDown(KeyCode.X) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ControlDown && ShiftDown)
            {

            }
            else if (ControlDown)
            {
                ClipboardManager.Cut(currentFlat.currentFloor);
            }
            else if (!ShiftDown)
            {
                ActiveWindowController.MinimizeMaximizeActiveWindow();
            }
        }

        // Q and E start coroutines that run while the key is held, with Q using +1 and E using -1;
        // Shift+E also reaches the export-menu check further down.
        if (InputVCR.handler.GetKeyDown(KeyCode.Q) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            StartCoroutine(DoZoomCamera(KeyCode.Q, 1f));
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.E) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            StartCoroutine(DoZoomCamera(KeyCode.E, -1f));
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.Z) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            // Ctrl+Shift+Z redoes and Ctrl+Z undoes. Because && binds tighter than ||, the call is
            // allowed either while an undo/redo is still Processing, or when no 3D build is
            // running and the stack is non-empty.
            if (ControlDown && ShiftDown)
            {
                if (!GLobalUI.PointerOnHTMLInterface && (UndoRedo.Processing || !FloorsManager.In3DBuildProgress && UndoRedo.RedoCount > 0))
                {
                    StartCoroutine(UndoRedo.Redo());
                }
            }
            else if (ControlDown)
            {
                if (!GLobalUI.PointerOnHTMLInterface && (UndoRedo.Processing || !FloorsManager.In3DBuildProgress && UndoRedo.UndoCount > 0))
                {
                    StartCoroutine(UndoRedo.Undo());
                }
            }
        }
        // Ctrl+Y redoes, Alt+Y highlights unsnapped furniture, and any other Y press mirrors the
        // selection. The outer test does not check PointerOnHTMLInterface, so the Alt and mirror
        // branches run even with the pointer over HTML.
        if (InputVCR.handler.GetKeyDown(KeyCode.Y) && !GLobalUI.FocusInInputField)
        {
            if (ControlDown)
            {
                if (!GLobalUI.PointerOnHTMLInterface && (UndoRedo.Processing || !FloorsManager.In3DBuildProgress && UndoRedo.RedoCount > 0))
                {
                    StartCoroutine(UndoRedo.Redo());
                }
            }
            else if (AltDown)
            //Select unsnapped objects
            {
                StartCoroutine(HightlightUnsnappedObjects(KeyCode.Y));
            }
            else
            {
                POPObjectUtils.MirrorObject(MultiselectManager.Selected);
            }
        }
        // Flips the flat's snap display. This test has no modifier condition, so Ctrl+Shift+U also
        // reaches it as well as the DontCut toggle below.
        if (InputVCR.handler.GetKeyDown(KeyCode.U) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && currentFlat != null)
        {
            URGui.SetupShowSnapsStatic(!currentFlat.snaps);
        }

        // Isolate mode (outside walls-plan mode) and the shapes UI block every shortcut below.
        if ((GLobalUI.IsolateModeOn && !WallsPlansManager.Enabled) || ShapesUI.isActive) { return; }
        if (InputVCR.handler.GetKeyDown(KeyCode.Delete))
        {
            if (GLobalUI.FocusInInputField || GLobalUI.PointerOnHTMLInterface) return;
            // A held mouse button means a drag is in progress, so Delete is ignored.
            if (InputVCR.handler.GetMouseButton(0) || InputVCR.handler.GetMouseButton(1) || InputVCR.handler.GetMouseButton(2))
            {
                return;//DELETE KEY PRESSED DURING MOVING IN 3D - deny deletion
            }
            DestroySelected(currentFlat.currentFloor);
        }
        // Escape first tries to cancel a confirmation balloon, then closes the active window
        // unless that window sets donCloseByEcape.
        if (InputVCR.handler.GetKeyDown(KeyCode.Escape))
        {
            ConfirmBaloonGUI.TryCancleByEscape();

            if (ActiveWindowController.currentActiveWindow != null && ActiveWindowController.currentActiveWindow.donCloseByEcape == false)
                ActiveWindowController.currentActiveWindow.CloseThisWindow();
        }

        // Ctrl+Shift+L locks or unlocks the selection, Shift+L opens the sun settings outside
        // walls-plan mode, and plain L or Ctrl+L starts a polygonal line.
        if (InputVCR.handler.GetKeyDown(KeyCode.L) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ControlDown && ShiftDown)
            {
                // The new value is the inverse of the primary selection's LockedByGroup; with no
                // primary selection it is false, so the command unlocks.
                var newLockStatus = MultiselectManager.Selected != null && !MultiselectManager.Selected.LockedByGroup;
                MultiselectManager.GetSelectedPOPobjects();
                MultiselectManager.ApplyToSelectedPOPObjects((POPObject pobj) =>
                {
                    pobj.Locked = newLockStatus;
                }, "Lock objects");
            }
            else if (ShiftDown)
            {
                if (!WallsPlansManager.Enabled)
                {
                    // FindObjectsInactive.Include lets this find a SunControlGUI whose GameObject
                    // is disabled.
                    var sunHandler = FindAnyObjectByType<SunControlGUI>(FindObjectsInactive.Include);
                    if (sunHandler != null) sunHandler.ShowSetingsInScene = true;
                }
            }
            else
            {
                DrawingManager.StartAddPolygonalLine();
            }
        }
        // Ctrl+Shift+O toggles lights; every other O combination adds a note object.
        if (InputVCR.handler.GetKeyDown(KeyCode.O) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ControlDown && ShiftDown)
            {
                // True only when the primary selection is a SurfacedObject with its light
                // currently off; otherwise every SurfacedObject in the selection gets false, and
                // objects of other types are skipped by the as-cast.
                var newStatus = MultiselectManager.Selected is SurfacedObject selectedSurfaced
                    && !selectedSurfaced.GetOptionEnableLight();

                MultiselectManager.ApplyToSelectedPOPObjects((POPObject pobj) =>
                {
                    (pobj as SurfacedObject)?.SetOptionEnableLight(newStatus);
                }, "On/Off lights");
            }
            else
            {
                DrawingManager.StartAddNoteObject();
            }
        }
        // Shift+R takes a screenshot outside walls-plan mode; every other R combination starts a
        // 2D figure.
        if (InputVCR.handler.GetKeyDown(KeyCode.R) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ShiftDown)
            {
                if (URGui.handler != null && !WallsPlansManager.Enabled)
                {
                    URGui.handler.StartCreateScreenShotNew(0);
                }
            }
            else
            {
                DrawingManager.StartAddFigure2D();
            }
        }
        // Ctrl+C copies and plain C starts a table; Shift+C and Ctrl+Shift+C reach no action.
        if (InputVCR.handler.GetKeyDown(KeyCode.C) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ControlDown && ShiftDown)
            {
            }
            else if (ControlDown)
            {
                ClipboardManager.Copy();
            }
            else if (!ShiftDown)
            {
                DrawingManager.StartAddTable();
            }
        }
        // Ctrl+V pastes onto the current floor, Shift+V loads a substrate image outside walls-plan
        // mode, and plain V toggles substrate visibility.
        if (InputVCR.handler.GetKeyDown(KeyCode.V) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ControlDown && ShiftDown)
            {
            }
            else if (ControlDown)
            {
                ClipboardManager.Paste(currentFlat.currentFloor);
            }
            else if (ShiftDown)
            {
                if (URGui.handler != null && !WallsPlansManager.Enabled)
                {
                    URGui.handler.StartSubstrateLoader();
                }
            }
            else
            {
                SubstrateControl.EnableSubstrate(!SubstrateControl.SubstrateShowed, false);
            }
        }
        // Ctrl+D duplicates only when ClipboardManager allows it, keeping Busy set until the
        // duplicate coroutine completes.
        if (InputVCR.handler.GetKeyDown(KeyCode.D) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ControlDown && ShiftDown)
            {
            }
            else if (ControlDown)
            {
                Debug.Log($"Duplicate allow {ClipboardManager.allowDuplicate}");
                if (ClipboardManager.allowDuplicate)
                {
                    UGlobalParameters.Busy = true;
                    CommonHelper.RunCoroutine(ClipboardManager.Duplicate(), () =>
                    {
                        UGlobalParameters.Busy = false;
                    });
                }
            }
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.T) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            DrawingManager.StartAddLabel();
        }
        // Shortcuts below this point are unavailable in walls-plan mode.
        if (WallsPlansManager.Enabled) { return; }
        // Ctrl+Shift+G ungroups, Ctrl+G groups the groupable selection, Shift+G opens the gallery
        // when a project id exists, and plain G toggles the grid.
        if (InputVCR.handler.GetKeyDown(KeyCode.G) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ControlDown && ShiftDown)
            {
                MultiselectManager.UnGroupSelected(MultiselectManager.Selected as GroupControl);
            }
            else if (ControlDown)
            {
                MultiselectManager.GroupSelectedObjects(MultiselectManager.GetSelectedGroupableObjects());
            }
            else if (ShiftDown)
            {
                if (!string.IsNullOrEmpty(UGlobalParameters.ProjectId))
                    UIAPI.ShowGallery(UGlobalParameters.ProjectId);
            }
            else
            {
                // The grid flag is stored on the flat first and then pushed to the UI, so both
                // agree.
                currentFlat.showGrid = !currentFlat.showGrid;
                UIAPI.UIShowGrid(currentFlat.showGrid);
            }
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.K) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        // if user in "Object info" GUI panel, do action with info panel toggle
        {
            // When the plan-object panel is open, its includeToPlan toggle is flipped instead of
            // changing objects directly.
            if (ControlDown && ShiftDown)
            {
                if (PlanObjectGUI.handler != null && PlanObjectGUI.handler.gameObject.activeSelf)
                    PlanObjectGUI.handler.togglesUIModule.includeToPlan.isOn =
                        !PlanObjectGUI.handler.togglesUIModule.includeToPlan.isOn;
                else
                    MultiselectManager.ApplyToSelectedPOPObjects(go =>
                        {
                            // With a primary selection, every selected object gets the inverse of
                            // the primary's includeToPlan, so all end up equal; with none, each
                            // object flips its own value.
                            if (MultiselectManager.Selected != null)
                            {
                                go.includeToPlan = !MultiselectManager.Selected.includeToPlan;
                            }
                            else
                            {
                                go.includeToPlan = !go.includeToPlan;
                            }
                        }, "Change POPObject", false
                    );
            }
        }
        // Ctrl+Shift+Backspace asks to clear the whole project and Ctrl+Backspace asks to clear
        // lightmaps; the action runs only from the yes callback, and the Ctrl-only branch does not
        // check input focus.
        if (InputVCR.handler.GetKeyDown(KeyCode.Backspace))
        {
            if (ControlDown && ShiftDown && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
                ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "clear all", "217_yes", "218_no",
                    () =>
                    {
                        // reset callback
                        return;
                    }, () =>
                    {
                        // yes callback
                        currentProject.Clear();
                    });
            else if (ControlDown)
                ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "clear all lightmaps", "217_yes", "218_no",
                    () =>
                    {
                        // reset callback
                        return;
                    }, () =>
                    {
                        // yes callback
                        this.ClearAllLightmaps();
                    });

        }
        // The body of this if is the whole if/else chain below. Shift+1 to Shift+3 switch to view
        // 0 to 2, and the plain digits change the construct mode only in 2D while no substrate
        // dialog is shown.
        if (InputVCR.handler.GetKeyDown(KeyCode.Alpha1)
            && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !WECommonGUI.Active)
            if (AltDown && ShiftDown)
            {
            }
            else if (ShiftDown)
            {
                WidgetGUICOntroller.Close();
                URGui.handler.ChangeView(0);
            }
            else
            {
                // Plain 1 selects the select-and-move mouse mode.
                if (!URGui.in3D && !SubstrateControl.ShowedDialog)
                    MouseModeManager.SetupMode(MouseMode.SelectAndMove);
            }
        // Plain 2 selects the Classic construct style and logs an analytics action; Ctrl+Shift+2
        // and Alt+Shift+2 reach no action.
        if (InputVCR.handler.GetKeyDown(KeyCode.Alpha2)
            && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !WECommonGUI.Active)
            if (ControlDown && ShiftDown)
            {
            }
            else if (AltDown && ShiftDown)
            {
            }
            else if (ShiftDown)
            {
                WidgetGUICOntroller.Close();
                URGui.handler.ChangeView(1);
            }
            else
            {
                if (!URGui.in3D && !SubstrateControl.ShowedDialog)
                {
                    AnalitycsSender.AddAction("hotkey.constructbycenter");
                    URGui.handler.OnConstructModeChange(GlobalProjectEditor.EditCommandStyle.Classic);
                }
            }
        // Shift+3 switches to view 2 and plain 3 selects the Double construct style.
        if (InputVCR.handler.GetKeyDown(KeyCode.Alpha3)
            && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !WECommonGUI.Active)
            if (ShiftDown)
            {
                WidgetGUICOntroller.Close();
                URGui.handler.ChangeView(2);
            }
            else
            {
                if (!URGui.in3D && !SubstrateControl.ShowedDialog)
                    URGui.handler.OnConstructModeChange(GlobalProjectEditor.EditCommandStyle.Double);
            }
        // Shift+4 opens the plan widget only when widget goods are owned; otherwise Shift+4 falls
        // through to the else and selects the Triple construct style.
        if (InputVCR.handler.GetKeyDown(KeyCode.Alpha4)
            && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !WECommonGUI.Active)
            if (ShiftDown && ControlDown)
            {
            }
            else if (ShiftDown && StoreManager.HasWidgetGoods)
            {
                WidgetGUICOntroller.OpenWidgetByAlias("plan");
            }
            else
            {
                if (!URGui.in3D && !SubstrateControl.ShowedDialog)
                    URGui.handler.OnConstructModeChange(GlobalProjectEditor.EditCommandStyle.Triple);
            }
        // Shift+5 opens the top widget when widget goods are owned; otherwise the Full construct
        // style is chosen.
        if (InputVCR.handler.GetKeyDown(KeyCode.Alpha5)
            && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !WECommonGUI.Active)
            if (ShiftDown && StoreManager.HasWidgetGoods)
            {
                WidgetGUICOntroller.OpenWidgetByAlias("top");
            }
            else
            {
                if (!URGui.in3D && !SubstrateControl.ShowedDialog)
                    URGui.handler.OnConstructModeChange(GlobalProjectEditor.EditCommandStyle.Full);
            }
        // Slash on either keyboard toggles the current flat's construct lock in 2D.
        if (InputVCR.handler.GetKeyDown(KeyCode.Slash) || InputVCR.handler.GetKeyDown(KeyCode.KeypadDivide))
        {
            if (!GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !WECommonGUI.Active && !URGui.in3D && !SubstrateControl.ShowedDialog)
                URGui.handler.OnConstructModeLock(!ProjectsManager.CurrentFlat.ConstructLock);
        }
        // Ctrl+Shift+6 shows the hidden flat marker only while 2 is also held, Shift+6 opens the
        // 3d widget, Ctrl+6 switches to the ruler, and plain 6 selects the Simple construct style.
        if (InputVCR.handler.GetKeyDown(KeyCode.Alpha6)
            && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !WECommonGUI.Active)
            if (ControlDown && ShiftDown)
            {
                if (InputVCR.handler.GetKey(KeyCode.Alpha2))
                    HiddenFlatMarker.Show();
            }
            else if (ShiftDown)
            {
                if (StoreManager.HasWidgetGoods)
                    WidgetGUICOntroller.OpenWidgetByAlias("3d");
            }
            else if (ControlDown)
            {
                MouseModeManager.SetupMode(MouseMode.Ruler);
            }
            else
            {
                if (!URGui.in3D && !SubstrateControl.ShowedDialog)
                {
                    AnalitycsSender.AddAction("hotkey.constructbybalcony");
                    URGui.handler.OnConstructModeChange(GlobalProjectEditor.EditCommandStyle.Simple);
                }
            }
        // Shift+7 opens the 360 widget when widget goods are owned.
        if (InputVCR.handler.GetKeyDown(KeyCode.Alpha7)
            && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !WECommonGUI.Active)
            if (ControlDown && ShiftDown)
            {
            }
            else if (ShiftDown)
            {
                if (StoreManager.HasWidgetGoods)
                    WidgetGUICOntroller.OpenWidgetByAlias("360");
            }
        // Ctrl+Shift+8 shows the hidden control panel only while 2 is also held; Shift+8 opens the
        // tour widget.
        if (InputVCR.handler.GetKeyDown(KeyCode.Alpha8)
            && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !WECommonGUI.Active)
            if (ShiftDown && ControlDown)
            {
                if (InputVCR.handler.GetKey(KeyCode.Alpha2))
                    HiddenControlPanel.Show();

            }
            else if (ShiftDown)
            {
                if (StoreManager.HasWidgetGoods)
                    WidgetGUICOntroller.OpenWidgetByAlias("tour");
            }
        // Ctrl+Shift+9 with 2 held while walking enables the first DragRigidBody found; this
        // combination also satisfies the earlier Ctrl+9 check that opens the log folder.
        if (InputVCR.handler.GetKeyDown(KeyCode.Alpha9)
            && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !WECommonGUI.Active)
            if (ShiftDown && ControlDown)
            {
                if (InputVCR.handler.GetKey(KeyCode.Alpha2) && URGui.walking)
                {
                    DragRigidBody dragBody = FindObjectOfType(typeof(DragRigidBody)) as DragRigidBody;
                    if (dragBody != null)
                    {
                        dragBody.enabled = true;
                        dragBody.StartSick();
                    }
                }

            }
            else if (ShiftDown)
            {
                if (StoreManager.HasWidgetGoods)
                    WidgetGUICOntroller.OpenWidgetByAlias("buildvr");
            }
        if (InputVCR.handler.GetKeyDown(KeyCode.Alpha0)
            && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && !WECommonGUI.Active)
            if (ShiftDown)
            {
                if (StoreManager.HasWidgetGoods)
                    WidgetGUICOntroller.OpenWidgetByAlias("webgl");
            }
        // Shift+E opens the export menu.
        if (InputVCR.handler.GetKeyDown(KeyCode.E) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ShiftDown)
            {
                GLobalUI.ShowExportMenu();
            }
        }

        // In 3D, Tab also moved UI focus earlier in this frame.
        if (InputVCR.handler.GetKeyDown(KeyCode.Tab) && URGui.in3D && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface) // TAB in 3D mode
        {
            OnChange3DGUIMode?.Invoke();
        }
        if (InputVCR.handler.GetMouseButtonDown(0) && ShiftDown && URGui.in3D)
        {
            HoldShiftAndLeftMouseBtnIn3D?.Invoke();
        }

        // Ctrl+middle click in orbit mode casts a ray up to 100 units against mask3D and centers
        // the orbit on the hit point.
        if (InputVCR.handler.GetMouseButtonDown(2) && ControlDown && URGui.in3D && MouseOrbit.Active && Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), out var hit, 100f, URGui.mask3D))
        {
            StartCoroutine(CenterToHit(hit));
        }

        // Ctrl+Shift+H toggles hiding the selected panorama when the panorama panel is open;
        // otherwise, if the tariff allows the objects list, it hides or shows the selection.
        if (InputVCR.handler.GetKeyDown(KeyCode.H) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ControlDown && ShiftDown)
            {
                if (MaterialSetterGUI.handler.panoramaUI.gameObject.activeSelf)
                {
                    var panoSelected = MaterialSetterGUI.handler.panoramaUI.GetSelectedPano();
                    if (panoSelected != null)
                    {
                        panoSelected.myPano.Hidden = !panoSelected.myPano.Hidden;
                        // Keeps the eye toggle in the panel in step with the new Hidden value.
                        panoSelected.eye_toggle.SetValue(panoSelected.myPano.Hidden);
                    }
                }

                else if (StoreManager.Tariff.AllowObjectsList)
                {
                    // The inverse of the primary selection's HiddenByGroup; with no primary
                    // selection it is false, so all selected objects become visible.
                    var newLockStatus = MultiselectManager.Selected != null && !MultiselectManager.Selected.HiddenByGroup;
                    MultiselectManager.ApplyToSelectedPOPObjects((POPObject pobj) =>
                    {
                        pobj.Hidden = newLockStatus;
                    }, LanguageManager.GetTranslateWord("undo.actions"));
                }
            }
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.U) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ControlDown && ShiftDown)
            {
                // The inverse of the primary selection's DontCut, or false when nothing is the
                // primary selection.
                var newStatus = MultiselectManager.Selected != null && !MultiselectManager.Selected.DontCut;

                MultiselectManager.ApplyToSelectedPOPObjects((POPObject pobj) =>
                {
                    pobj.DontCut = newStatus;
                }, "Cut objects");
            }
        }
        //Store preview
        if (InputVCR.handler.GetKeyDown(KeyCode.BackQuote) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface && ActiveWindowController.currentActiveWindow != null)
        {
            // DontRequireReceiver lets windows without a SwitchPreview method ignore the message.
            ActiveWindowController.currentActiveWindow.SendMessage("SwitchPreview", SendMessageOptions.DontRequireReceiver);
        }

        // Shift+B in 3D opens the environment panorama loader when the tariff allows uploads.
        if (InputVCR.handler.GetKeyDown(KeyCode.B) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface
            && URGui.in3D && StoreManager.Tariff.AllowUploadPanorama && ShiftDown && URGui.handler != null)
        {
            URGui.handler.StartEnvLoader();
        }

        if (InputVCR.handler.GetKeyDown(KeyCode.W) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface
            && StoreManager.HasWidgetGoods && ShiftDown && URGui.handler != null && URGui.handler.widgetButton != null)
        {
            // Shift+W presses the widget button through its onClick event, so the button's own
            // listeners run.
            var widgetBtn = URGui.handler.widgetButton.GetComponent<Button>();
            if (widgetBtn != null) widgetBtn.onClick.Invoke();
        }

        // Shift+F opens the floors menu; plain F focuses or centers the camera.
        if (InputVCR.handler.GetKeyDown(KeyCode.F) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (ShiftDown)
                FloorsManager.ShowFloorsMenu();
            else
                StartFocusingOrCentering();
        }

        // Holding F while pressing a bracket moves to the previous or next floor; holding C
        // instead cycles custom cameras when the tariff allows them.
        if (InputVCR.handler.GetKeyDown(KeyCode.LeftBracket) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (InputVCR.handler.GetKey(KeyCode.F))
                FloorsManager.SwitchToNextFloor(-1);
            else
        if (InputVCR.handler.GetKey(KeyCode.C) && StoreManager.Tariff.AllowUserCameras)
                CamerasManager.ShowNextCustomCam(-1);
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.RightBracket) && !GLobalUI.FocusInInputField && !GLobalUI.PointerOnHTMLInterface)
        {
            if (InputVCR.handler.GetKey(KeyCode.F))
                FloorsManager.SwitchToNextFloor(1);
            else
        if (InputVCR.handler.GetKey(KeyCode.C) && StoreManager.Tariff.AllowUserCameras)
                CamerasManager.ShowNextCustomCam(1);
        }

        // The index changes before ShowPanocam wraps it. With 3 cameras, F9 at index 2 gives 3,
        // which wraps to 0; F8 at index 0 gives -1, which wraps to 2.
        if (Input.GetKeyDown(KeyCode.F9))
        {
            panoCameraIndex++;
            this.ShowPanocam();
        }
        if (Input.GetKeyDown(KeyCode.F8))
        {
            panoCameraIndex--;
            this.ShowPanocam();
        }

        // Shift+F7 toggles whether the selected SurfacedObject counts as floor in VR; the option's
        // presence is the flag, so turning it off deletes the option rather than setting it false.
        if (Input.GetKeyDown(KeyCode.F7))
        {
            if (ShiftDown)
            {
                if (MultiselectManager.Selected is SurfacedObject surfacedObject)
                {
                    if (surfacedObject.HasOption("b_setAsFloorOnVR"))
                    {
                        surfacedObject.DeleteOption("b_setAsFloorOnVR");
                        UITHintManager.ShowHint("Object now is NOT floor for VR.");
                    }
                    else
                    {
                        surfacedObject.SetOption("b_setAsFloorOnVR", true);
                        UITHintManager.ShowHint("Object now is FLOOR for VR.");
                    }

                }
                else
                {
                    UITHintManager.ShowHint("Select object(furniture, free form)!");
                }
            }
        }

    }
    #region Use arrows to move selected objects

    /// <summary>
    /// Step per arrow press: 0.001 with Alt, 0.1 with Shift, otherwise 0.01; Alt wins when both are
    /// held.
    /// </summary>
    private float shiftValue => AltDown ? 0.001f : (ShiftDown ? 0.1f : 0.01f);

    /// <summary>
    /// Up and Down move along Vector3.forward and Left and Right along Vector3.right; each lambda
    /// keeps the nudge going only while its own key is held.
    /// </summary>
    private void ShiftControl()
    {
        if (InputVCR.handler.GetKeyDown(KeyCode.DownArrow))
            ShiftSelected(-shiftValue * Vector3.forward, () => InputVCR.handler.GetKey(KeyCode.DownArrow));
        if (InputVCR.handler.GetKeyDown(KeyCode.UpArrow))
            ShiftSelected(shiftValue * Vector3.forward, () => InputVCR.handler.GetKey(KeyCode.UpArrow));
        if (InputVCR.handler.GetKeyDown(KeyCode.LeftArrow))
            ShiftSelected(-shiftValue * Vector3.right, () => InputVCR.handler.GetKey(KeyCode.LeftArrow));
        if (InputVCR.handler.GetKeyDown(KeyCode.RightArrow))
            ShiftSelected(shiftValue * Vector3.right, () => InputVCR.handler.GetKey(KeyCode.RightArrow));
    }

    private void ShiftSelected(Vector3 shift, Func<bool> verificationMethod)
    {
        // Arrow keys typed into an input field do not move objects.
        if (GLobalUI.FocusInInputField) return;
        StartCoroutine(ShiftSelectedIE(shift, verificationMethod));
    }

    /// <summary>
    /// Each press first writes the shared fields. If a nudge is already running, this instance only
    /// sets stopMove and exits, and the running loop picks up the new direction and key check.
    /// Otherwise it prepares the drag, applies one step at once, waits waitBeforeStartMove while
    /// the key is held, then repeats every timeBetwenSteps until the key check fails.
    /// </summary>
    private IEnumerator ShiftSelectedIE(Vector3 shift, Func<bool> verificationMethod)
    {
        shiftForSelected = shift;
        verificationMethodForSelected = verificationMethod;
        timeForWait = waitBeforeStartMove;

        if (shiftInProgress)
        {
            stopMove = true;
            yield break;
        }
        shiftInProgress = true;
        // The first step happens only after preparation completes; if the key was released by
        // then, the loop never runs.
        yield return DragManager.PrepareForSimpleShift(MultiselectManager.GetSelected);
        Vector3 pos = shiftForSelected;
        // 0.04 s equals 1 / stepsPerSecond, giving up to 25 repeated steps per second, and never
        // more than one step per frame.
        float timeBetwenSteps = 0.04f;

        while (verificationMethodForSelected())
        {
            // pos holds the running total since preparation, so SimpleShift gets the accumulated
            // offset, while UpdateCenter gets only the single step.
            DragManager.SimpleShift(pos);
            MultiselectManager.Selected?.SendMessage("UpdateCenter", shiftForSelected, SendMessageOptions.DontRequireReceiver);
            float tfw = timeForWait;
            while (verificationMethodForSelected())
            {
                yield return null;
                tfw -= Time.deltaTime;
                if (tfw < 0 || stopMove) break;
            }
            // A new press resets the delay to the initial wait, so a changed direction pauses
            // before auto-repeat just like a first press.
            if (stopMove)
            {
                timeForWait = waitBeforeStartMove;
                stopMove = false;
            }
            else
            {
                timeForWait = timeBetwenSteps;
            }
            pos += shiftForSelected;
        }
        // The shared fields are cleared so the next press starts a fresh nudge.
        DragManager.AfterSimpleShift(pos);
        shiftForSelected = default;
        verificationMethodForSelected = null;
        shiftInProgress = false;
    }
    #endregion

    /// <summary>
    /// Moves the orbit target to the hit point and sets the distance to 30% of the hit distance,
    /// but at least 0.5: a hit at 10 gives 3, a hit at 1 gives 0.5. The coroutine finishes at once.
    /// </summary>
    private IEnumerator CenterToHit(RaycastHit hit)
    {
        float dist = Mathf.Max(hit.distance * 0.3f, 0.5f);
        DevDebug.Log($"Center to hit target point: {hit.point}, dist: {hit.distance}, target dist: {dist}");
        MouseOrbit.handler.SetTargetPosition(hit.point);
        MouseOrbit.handler.distance = dist;
        yield break;
    }

    /// <summary>
    /// Works only in 3D and only when the flat has pano cameras; both cases otherwise show a hint
    /// and leave the index unchanged.
    /// </summary>
    private void ShowPanocam()
    {
        if (!URGui.in3D)
        {
            UITHintManager.ShowHintFromTranslation("In 3D only!");
            return;
        }
        var pCams = CamerasManager.PanoCameras(currentFlat);
        if (pCams.Count <= 0)
        {
            UITHintManager.ShowHintFromTranslation("Create pano tour before!");
            return;
        }
        // Wrapping resets to the other end rather than taking a modulo, so an index of 5 with 3
        // cameras becomes 0.
        if (panoCameraIndex < 0)
        {
            panoCameraIndex = pCams.Count - 1;
        }
        else if (panoCameraIndex >= pCams.Count)
        {
            panoCameraIndex = 0;
        }
        CommonHelper.RunCoroutine(URGui.handler.GoToWalk(pCams[panoCameraIndex].position, pCams[panoCameraIndex].euler));
    }

    /// <summary>
    /// Runs while the key is held and yields before each change, so the frame of the press applies
    /// nothing. Walking height changes by 1 unit per second; the view height otherwise changes by 2
    /// units per second.
    /// </summary>
    private IEnumerator DoZoomCamera(KeyCode key, float sign)
    {
        while (InputVCR.handler.GetKey(key))
        {
            yield return null;
            if (URGui.walking)
            {
                URGui.handler.camHeightinWalk += sign * Time.deltaTime;
            }
            else
            {
                URGui.ChangeHeightViewValue(sign * 2f * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// In 3D, replaces the _LightMap texture with a white texture on the shared material of every
    /// MeshRenderer under Root3D; because shared materials are edited, every renderer using the
    /// same material is affected.
    /// </summary>
    private void ClearAllLightmaps()
    {
        if (URGui.in2D) { UITHintManager.ShowHint("Available in 3D only!"); return; }
        var meshrenderers = ProjectsManager.CurrentFlat.Root3D.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer m in meshrenderers)
        {
            if (m.sharedMaterial.HasTexture("_LightMap"))
                m.sharedMaterial.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
        }
    }

    /// <summary>
    /// In 3D, deletion is handed to Controls3DManager. In 2D it removes the selected objects,
    /// rebuilds the floor if walls or plan points changed, and records every step in one URList, so
    /// one undo reverses the whole deletion.
    /// </summary>
    public static void DestroySelected(Floor floor, bool skipWalls = false)
    {
        if (URGui.in3D)
        {
            CommonHelper.RunCoroutine(Controls3DManager.DestroyIE());
        }
        else
        {
            var list = new List<ICommand>();
            bool floorConstructChanged = false;

            // The floor construction is captured before anything is removed so that UpdateNewState
            // can later record the after-state.
            URFloorConstructChange ur_floor_construct_change = new URFloorConstructChange(floor);

            // The primary selection and, with Alt held, the hovered object are added to this list
            // below.
            var selectedObjects = MultiselectManager.GetSelected; // get list of all selected

            if (MultiselectManager.Selected != null)
            {
                // A table that cannot be unselected yet is not deleted; its selected element is
                // reset inside its own undo state and the method returns.
                if (MultiselectManager.Selected is DrawedTable && !(MultiselectManager.Selected as DrawedTable).CanUnselectNow)
                {
                    MultiselectManager.Selected.InitURState();
                    (MultiselectManager.Selected as DrawedTable).ResetToDefaultSelectedElement();
                    MultiselectManager.Selected.CheckAddUR();
                    return;
                }
                // The primary selection is unselected first, and that unselect is the first
                // command in the list.
                if (MultiselectManager.Selected.CanBeDeleteNow)
                {
                    selectedObjects.AddIfNotContains(MultiselectManager.Selected);
                    list.Add(new URUnSelectObject(MultiselectManager.Selected));
                    MultiselectManager.UnselectAll(true, true);
                }
            }
            // With Alt held, the hovered object is deleted too even if it is not selected.
            if (HoverManager.Hovered != null && AltDown)
            {
                HoverManager.UnHover(HoverManager.Hovered);
                selectedObjects.AddIfNotContains(HoverManager.Hovered);
            }

            if (selectedObjects != null && selectedObjects.Count > 0)
            {
                for (int i = 0; i < selectedObjects.Count; i++)//cleaning selected objects
                {
                    POPObject selectedObj = selectedObjects[i];

                    if (selectedObj == null || !selectedObj.CanBeDeleteNow)
                        continue;

                    MultiselectManager.RemoveFromSelecteObjectsList(selectedObj);

                    list.Add(new URRemoveFromMSObject(selectedObj));


                    // If removing the object leaves its group with 0 or 1 members, the group is
                    // dissolved and removed from the floor with ungroup and remove commands; for
                    // example, deleting one member of a two-member group dissolves the group.
                    // Otherwise the group's changed state is recorded.
                    if (selectedObj.inGroup && selectedObj.myGroup != null)
                    {
                        GroupControl group = selectedObj.myGroup;
                        group.InitURState();
                        group.RemoveFurniture(selectedObj);
                        if (group.Furnitures.Count <= 1)
                        {
                            list.Add(new URUnGroup(group));
                            list.Add(new URRemovePOPObj(group));
                            group.ClearFurnitures();
                            floor.RemoveGroup(group);
                        }
                        else
                        {
                            list.AddIfNotNull(group.GetUR());
                        }
                    }

                    if (selectedObj is UFWallsPlan)
                    {
                        // A wall is not given its own command; setting floorConstructChanged means
                        // the floor snapshot recorded later covers it.
                        if (!skipWalls)
                        {
                            floorConstructChanged = true;
                            (selectedObj as UFWallsPlan).DestroyThis(false);//undo redo destoryed wall after delete selected
                        }
                    }
                    else if (selectedObj is UFHole)
                    {
                        // A door or window is destroyed here only when its wall is not in the same
                        // selection or walls are being skipped; otherwise this loop leaves it
                        // alone.
                        var wallAlsoSelected = selectedObjects.Contains((selectedObj as UFHole).myWall);
                        if (!wallAlsoSelected || skipWalls)
                        {
                            if (selectedObj is UFDoor) list.Add(new URDoorRemove(selectedObj as UFDoor));
                            else if (selectedObj is UFWindow) list.Add(new URWindowRemove(selectedObj as UFWindow));

                            selectedObj.DestroyThis();
                        }
                    }
                    else if (selectedObj is GroupControl)
                    {
                        // A group supplies the commands needed to undo its own destruction.
                        list.AddRange((selectedObj as GroupControl).CollectURForDestroy());
                        selectedObj.DestroyThis();
                    }
                    else
                    {
                        list.Add(new URRemovePOPObj(selectedObj));
                        selectedObj.DestroyThis();
                    }
                }

                if (floorConstructChanged)
                {
                    ur_floor_construct_change.UpdateNewState();
                    list.Add(ur_floor_construct_change);
                }
                // Cleared after use so the block below does not add the same snapshot a second
                // time.
                ur_floor_construct_change = null;
            }
            else if (PlanManager.hoveredPoint != null)//remove selected part of room object
            {
                floorConstructChanged = true;
                PlanManager.hoveredPoint.DestroyPoint(false, false);
            }

            if (floorConstructChanged)
            {
                if (ur_floor_construct_change != null)
                {
                    ur_floor_construct_change.UpdateNewState();
                    list.Add(ur_floor_construct_change);
                }
                // The floor is rebuilt only after wall or plan-point changes.
                floor.ReBuildCommonFloor(false);
            }

            // Nothing is pushed onto the undo stack when no command was recorded.
            if (list.Count > 0)
            {
                UndoRedo.InsertIntoUndoRedo(new URList(list));
            }
        }
    }
    public static bool cursorInWindow
    {
        // True while the mouse position lies within the screen rectangle, edges included.
        get { return (InputVCR.handler.mousePosition.x >= 0 && InputVCR.handler.mousePosition.x <= Screen.width && InputVCR.handler.mousePosition.y >= 0 && InputVCR.handler.mousePosition.y <= Screen.height); }
    }

    private void PlacePopObjectToFloorByHeight(POPObject pobj)
    {
    }

    private void MoveFurnitureToFloor(FurnitureControl fc, Floor targetFloor)
    {
    }

    private void MoveGroupToFloor(GroupControl gr, Floor targetFloor)
    {
    }

    /// <summary>
    /// Works in 3D only. It uses the selected 3D parts, or the clicked object when none are
    /// selected. For each part that is one solid side of a wall with a room on that side, it flips
    /// that side's plinth flag, or with Control the ...Cail/Ceil flag, collects the affected rooms,
    /// and rebuilds plinths in those rooms once.
    /// </summary>
    IEnumerator OnOffPlinthOnWallPart()
    {
        if (URGui.in2D)
        {
            UITHintManager.ShowHintFromTranslation("This is available only in 3D");
            yield break;
        }

        List<Room> rooms = new List<Room>();
        List<POPObjectPart> objs = MultiselectManager.GetSelected3D;
        if (objs.Count == 0 && MaterialSetterGUI.ClickedGO != null) objs.Add(MaterialSetterGUI.ClickedGO);
        if (objs != null)
        {
            for (int i = 0; i < objs.Count; i++)//cleaning selected objects
            {
                UFWallsPlan wall = objs[i].myPObject as UFWallsPlan;
                if (wall == null) continue;
                // A wall has two solid sides, each tied to its own room; the clicked part's
                // GameObject tells which side was hit.
                if (wall.solidWallPart1 == objs[i].gameObject && wall.roomForPart1 != null)
                {
                    if (ControlDown)
                        wall.AddPlinthCailForPart1 = !wall.AddPlinthCailForPart1;
                    else
                        wall.AddPlinthForPart1 = !wall.AddPlinthForPart1;
                    rooms.AddIfNotContains(wall.roomForPart1);
                }
                if (wall.solidWallPart2 == objs[i].gameObject && wall.roomForPart2 != null)
                {
                    if (ControlDown)
                        wall.AddPlinthCeilForPart2 = !wall.AddPlinthCeilForPart2;
                    else
                        wall.AddPlinthForPart2 = !wall.AddPlinthForPart2;
                    rooms.AddIfNotContains(wall.roomForPart2);
                }
            }
        }

        // apply here plinth
        yield return UFWallsSolid.UpdatePlinthInRooms(rooms);
    }


    /// <summary>
    /// With a FurnitureControl as primary selection, moves it vertically onto the surface below
    /// when it is off, inside an undo state. Otherwise it unselects everything, highlights each
    /// free-standing furniture piece that is off its surface, keeps the highlight while the key is
    /// held, then removes it.
    /// </summary>
    IEnumerator HightlightUnsnappedObjects(KeyCode key)
    {
        if (currentFlat == null || currentFlat.currentFloor == null || currentFlat.currentFloor.furnitures == null ||
            currentFlat.currentFloor.furnitures.Count <= 0 || URGui.in2D)
            yield break;
        
        var raycastMask = LayerMask.GetMask("floor", "3DMoveObjects", "Default");

        if (MultiselectManager.Selected != null && MultiselectManager.Selected.instanceGO != null && MultiselectManager.Selected is FurnitureControl mSelected)
        {
            if (TryGetDistanceToSnap(MultiselectManager.Selected.instanceGO, raycastMask, out float distance))
            {
                MultiselectManager.Selected.InitURState();
                // The ray starts 0.05 above the pivot, so 0.05 - distance brings the pivot onto
                // the surface: a hit at 0.30 means the pivot is 0.25 above, and the object moves
                // by -0.25.
                MultiselectManager.Selected.Translate((0.05f - distance) * Vector3.up);
                MultiselectManager.Selected.Update2DFrom3D();
                MultiselectManager.Selected.CheckAddUR();
            }
            yield break;
        }

        MultiselectManager.UnselectAll(true, true);
        yield return null;
        yield return null;
        for (int i = 0; i < currentFlat.currentFloor.furnitures.Count; i++)
        {
            var furniture = currentFlat.currentFloor.furnitures[i];

            // Wall-attached furniture and pieces flagged DummyShiftToDown are not checked.
            if (furniture == null || furniture.instanceGO == null || (furniture.MyWall != null) || furniture.DummyShiftToDown)
                continue;

            if (TryGetDistanceToSnap(furniture.instanceGO, raycastMask, out float distance))
            {
                HighlightManager.Highlight(furniture.instanceGO, Color.red, Color.green, false);
            }
        }

        while (InputVCR.handler.GetKey(key))
        {
            yield return null;
        }

        HighlightManager.Dislight();
    }

    /// <summary>
    /// Temporarily moves the object to the ignore-raycast layer so the ray cannot hit the object
    /// itself, then casts 5 units down from 0.05 above the pivot. The result is true when the hit
    /// distance is outside 0.049 to 0.052: 0.050 counts as snapped, 0.06 does not. With no hit,
    /// distance stays 0 and the result is false.
    /// </summary>
    private bool TryGetDistanceToSnap(GameObject instanceGO, int mask, out float distance)
    {
        bool result = false;
        distance = 0f;
        var hashTable = FurnitureControl.SetupIgnoreRaycastLayer(instanceGO);
        if (Physics.Raycast(new Ray(instanceGO.transform.position + Vector3.up * 0.05f, -Vector3.up), out var hit, 5f, mask))
        {
            if (hit.distance < 0.049f || hit.distance > 0.052f)
            {
                result = true;
            }

            distance = hit.distance;
        }
        // The original layers are restored whether or not the ray hit anything.
        if (hashTable != null) FurnitureControl.RestoreLayers(hashTable);
        return result;
    }
}
