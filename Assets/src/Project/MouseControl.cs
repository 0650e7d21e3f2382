/*
 * Turns each frame's InputVCR mouse state into 2D plan editing and 3D object picking. Update
 * checks the current mode and UI state, then starts one click coroutine at a time, guarded by the
 * static clickBusy flag. In 2D, CheckOneLeftClick2D times the press to tell a click from a drag
 * and picks a point or wall through CheckClicked and the Setup methods. It then moves the pick
 * every frame through DragPoint, DragWall or DragMultiWalls, and on release EndClick checks the
 * result, reverts it, or merges and splits with nearby points and walls and records undo commands.
 * The dragged item lives in the static dPoint and dWall plus offset fields that the Setup methods
 * fill and the drag and check methods read, so setup must come first and EndClick clears it. In
 * 3D, CheckOneLeftClick3D picks among the objects under the cursor and steps through stacked ones
 * on repeated clicks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MouseControl : MonoBehaviour {
    /// <summary>
    /// Set in Awake to the instance that last woke; the static Enable property goes through it and
    /// reports false while it is null.
    /// </summary>
    public static MouseControl handler;
    /// <summary>
    /// Becomes true in TryDragWalls once the cursor has left buttonDownPos; EndClick, StopActivity
    /// and the 2D cancel paths reset it.
    /// </summary>
    private bool dragging;
    /// <summary>
    /// Screen position at the press. OnMouseClick resets it to the current position, so later
    /// comparisons measure movement since the pick rather than since the press.
    /// </summary>
    private Vector3 buttonDownPos;
    /// <summary>
    /// Reference for reverting and for move deltas. For one point it is the point's old position,
    /// for one wall the start point's old position, and for a multi-wall drag the cursor's plane
    /// position at setup.
    /// </summary>
    private Vector3 prevPos;
    private Vector3 tempPos;
    /// <summary>
    /// Offset from the cursor's plane position to the dragged point, so grabbing a point off-centre
    /// does not make it jump onto the cursor; CheckDraggedPoint zeroes it.
    /// </summary>
    private Vector3 shift;
    /// <summary>
    /// startDelta, endDelta and midDelta are the wall's start, end and midpoint minus the cursor
    /// plane position at grab time; adding them to a later cursor position moves the wall rigidly.
    /// </summary>
    private Vector3 startDelta;
    private Vector3 endDelta;
    private Vector3 midDelta;
    /// <summary>
    /// startPos is the point that FUtilities.MinDistToLinePos returns for the wall and cursor.
    /// startDir is the unit vector from it toward the cursor, and the snapped drag projects cursor
    /// motion onto that direction. If the cursor lies exactly on that point, startDir is zero and
    /// the projection yields zero, so the snapped drag holds the wall at its grab position.
    /// </summary>
    private Vector3 startPos;
    private Vector3 startDir;
    /// <summary>
    /// Each distinct endpoint of the selected walls, mapped to its offset from the cursor at setup.
    /// An endpoint shared by two selected walls is stored once, so it is moved once.
    /// </summary>
    private Dictionary<SimplePoint, Vector3> mPoints;
    public static SimplePoint dPoint;
    /// <summary>
    /// Never assigned here. While it is non-null OnMouseClick skips picking, and StopDrawPoints and
    /// GoTo3D destroy its walls.
    /// </summary>
    public static SimplePoint nPoint;
    public static UFWallsPlan dWall;
    private Vector3 temp;
    /// <summary>
    /// Highest room id seen when a point drag starts; CheckNewRoomSettings treats any room with a
    /// larger id as created by the drag.
    /// </summary>
    private int maxRoomId;
    /// <summary>
    /// xhit and zhit hold the snapping raycast results from DrawPointDoom. Their positions are
    /// copied into locals before being handed to GLDrawer.
    /// </summary>
    private RaycastHit xhit;
    private RaycastHit zhit;
    private float rayCastLength = 200;
    private Project currentProject;
    /// <summary>
    /// Index of the next object to pick among those stacked under the cursor. It grows with each 3D
    /// click and drops back to 0 when the click falls outside currCastedMouseRec, a 30×30 pixel box
    /// around the previous click.
    /// </summary>
    private int currCastedIndexInSelect;
    private Rect currCastedMouseRec;

    /// <summary>
    /// Screen position of the last right-button press seen by SimpleRightClickOrEscapeCheck, used
    /// to decide whether the release was a click without movement.
    /// </summary>
    private Vector3 posOnMouseRightDown = Vector3.zero;
    
    #region VAR AREA
    private static bool wmlocal = true;
    /// <summary>
    /// When false, Update returns at once and a pending 3D click is dropped. The setter logs only
    /// when the value becomes true.
    /// </summary>
    public static bool watchMouse
    {
        get { return wmlocal; }
        set
        {
            wmlocal = value;
            if(value)
                Debug.Log("watchMouse set " + value);
        }
    }
    #endregion

    #region Actions

    public UnityAction SlidingLeftClickIn2D { get; set; }
    
    public UnityAction SimpleLeftClickIn2D { get; set; }
    
    public UnityAction SimpleLeftClickIn3D { get; set; }
    
    public UnityAction SimpleRightClickIn3D { get; set; }
    
    /// <summary>
    /// Receives the picked 3D object, the group's instance when the object is grouped, or null when
    /// the object is locked by its group.
    /// </summary>
    public UnityAction<GameObject> ClickToNotLockedGameObject { get; set; }

    #endregion
    
    /// <summary>
    /// Null while no project is current, which makes CheckOneLeftClick2D exit at once.
    /// </summary>
    private Flat currentFlat => currentProject?.Flat;

    private void OnEnable()
    {
        // Pairs with the unsubscribe in OnDisable, so currentProject follows project switches only
        // while this component is enabled.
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
    /// Press length in seconds that separates a click from a drag; at 0.2, a press released within
    /// 0.2 s counts as a click.
    /// </summary>
    [SerializeField]
    private static float ClickCheckTime = 0.2f;
    /// <summary>
    /// Shared by both click coroutines so a new press is ignored while one is still running. Every
    /// exit path of each coroutine that sets it clears it again.
    /// </summary>
    private static bool clickBusy = false;
    /// <summary>
    /// Set when a short press in Creator mode did not move the cursor. Right-button release, a
    /// press on the interface and StopActivity clear it. Outside code reads it through
    /// DrawWallsNow.
    /// </summary>
    private static bool drawWalls = false;
    /// <summary>
    /// Swallows the next 2D click once: CheckOneLeftClick2D clears it and exits without doing
    /// anything else.
    /// </summary>
    public static bool skipOneClick = false;

    private void Awake() {
        handler = this;
    }

    public static bool Enable {
        get { return handler != null && handler.enabled; }
        set {
            if(handler != null)
                handler.enabled = value;
        }
    }

    public static bool DrawWallsNow
    {
        get => drawWalls;
    }
    
    /// <summary>
    /// Yields every frame until InputVCR reports a button-0 release; it ends on the frame after
    /// that release.
    /// </summary>
    private static System.Collections.IEnumerator WaitForMouseUp() {
        bool mouseUp = false;
        while (!mouseUp) {
            if (InputVCR.handler.GetMouseButtonUp(0)) {
                mouseUp = true;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Runs for one left press in 2D. tDelta adds up the held time frame by frame. Before it
    /// reaches ClickCheckTime, cursor movement picks the hovered item and starts dragging at once,
    /// or ends the loop when nothing was picked. After the threshold, each held frame drags the
    /// pick. Release decides the outcome: a short press gives a click or slide, and a long press
    /// goes through EndClick.
    /// </summary>
    private System.Collections.IEnumerator CheckOneLeftClick2D() {
        if (currentFlat == null || currentProject.ViewOnly)
        {
            yield break;
        }

        // Checked before clickBusy is set, so the skipped press blocks nothing.
        if (skipOneClick) {
            skipOneClick = false;
            yield break;
        }

        clickBusy = true;
        // Creator mode gives up the press right away; there clicks are handled by other code that
        // reads DrawWallsNow.
        if (MouseModeManager.currentMode == MouseMode.Creator) {
            clickBusy = false;
            yield break;
        }
        
        float tDelta = 0.0f;
        buttonDownPos = InputVCR.handler.mousePosition;

        while (InputVCR.handler.GetMouseButton(0)) {
            yield return null;
            tDelta += Time.deltaTime;
            if (tDelta > MouseControl.ClickCheckTime) {
                if (TryDragWalls())
                {
                    continue;
                }
            } else {
                // The cursor moved within the click window. Pushing tDelta just under the
                // threshold lets the next frame's increment cross it, so that frame takes the drag
                // branch; if the loop ends first, tDelta stays below it and the short-press
                // handling still runs.
                if (buttonDownPos != InputVCR.handler.mousePosition) {
                    tDelta = MouseControl.ClickCheckTime - 0.0000001f;
                    OnMouseClick();
                    if (TryDragWalls())
                    {
                        continue;
                    }
                    break;
                } else if (tDelta < MouseControl.ClickCheckTime && tDelta + Time.deltaTime > MouseControl.ClickCheckTime) {
                    OnMouseClick();
                }
            }
        }
        // Short press: dragged walls stop being drawn. An unmoved, released press fires
        // SimpleLeftClickIn2D, and a moved or still-held one fires SlidingLeftClickIn2D.
        if (tDelta < MouseControl.ClickCheckTime) {
            if(dPoint != null)
                dPoint.StopDrawMyWalls();
            if(dWall!=null) {
                dWall.pointEnd.StopDrawMyWalls();
                dWall.pointStart.StopDrawMyWalls();
            }

            if (MouseModeManager.currentMode == MouseMode.Creator) {
                if(buttonDownPos == InputVCR.handler.mousePosition)
                    drawWalls = true;
                 
            } else if (buttonDownPos == InputVCR.handler.mousePosition && !InputVCR.handler.GetMouseButton(0)) {
                SimpleLeftClickIn2D?.Invoke();
            } else {
                SlidingLeftClickIn2D?.Invoke();
            }
        } else if(!EndClick()) {
            SimpleLeftClickIn2D?.Invoke();
        }
        clickBusy = false;
    }
    
    /// <summary>
    /// With nPoint set, no new item is picked; the press position is moved to the cursor in either
    /// case.
    /// </summary>
    private void OnMouseClick() {
        if(nPoint == null)
            CheckClicked();
        buttonDownPos = InputVCR.handler.mousePosition;
    }

    /// <summary>
    /// Finishes a drag on release and returns whether a point or wall was being dragged. It clears
    /// dWall, dPoint and dragging on every path, so the next press starts fresh.
    /// </summary>
    private bool EndClick() {
        if (dPoint != null) {
            SnapsManager.ClearSnaps();
            CheckDraggedPoint(dPoint);
        }
        if (dWall != null) {
            // Multi-wall drag. If any moved point collides or lies outside the allowed space,
            // every point goes back to prevPos plus its offset, which is its position at setup.
            // Example: a point at (3,0,2) grabbed with the cursor at (1,0,1) is stored with offset
            // (2,0,1) and returns to (3,0,2).
            if (MultiselectManager.SelectedContains(dWall.gameObject) && MultiselectManager.SelectedCount<UFWallsPlan>() > 1) {
                bool cancel = false;
                foreach (SimplePoint p in mPoints.Keys) {
                    if (p.WallCollided() || SpaceLimiter.OutOfLimit(p.thisTransform.localPosition)) {
                        cancel = true;
                        break;
                    }
                }
                if (cancel) {
                    foreach (SimplePoint p in mPoints.Keys) {
                        p.transform.position = prevPos + mPoints[p];
                        p.ReCalculateConnectedWalls();
                        p.StopDrawMyWalls();
                    }
                } else {
                    // The moves were applied while dragging, and CheckPointLite applies merges and
                    // splits immediately. Each move is recorded as current minus setup position.
                    // Moves are gathered before CheckPointLite changes the topology, and the move
                    // group is placed ahead of the split group in the undo entry.
                    List<ICommand> movesGroup = new List<ICommand>();
                    List<ICommand> splitsGroup = new List<ICommand>();
                    foreach (SimplePoint p in mPoints.Keys) {
                        movesGroup.Add(new PointMove(p, p.transform.position - (prevPos + mPoints[p])));
                    }
                    foreach (SimplePoint p in mPoints.Keys) {
                        CheckPointLite(p, ref splitsGroup);
                    }
                    foreach (SimplePoint p in mPoints.Keys)
                    {
                        p.StopDrawMyWalls();
                    }
                    Debug.LogFormat("Split count {0}, move count {1}",splitsGroup.Count, movesGroup.Count);

                    URList splitsGroupUR = new URList(splitsGroup.ToArray());
                    splitsGroupUR.message = "Splits group";
                    URList movesGroupUR = new URList(movesGroup.ToArray());
                    movesGroupUR.message = "Moves group";

                    List<ICommand> container = new List<ICommand>();
                    // Empty groups are left out, and no undo entry is added when both are empty.
                    if (movesGroupUR.commands.Length != 0)
                    {
                        container.Add(movesGroupUR);
                    }
                    if (splitsGroupUR.commands.Length != 0)
                    {
                        container.Add(splitsGroupUR);
                    }

                    if (container.Count > 0)
                    {
                        UndoRedo.InsertIntoUndoRedo(new URList(container.ToArray()));
                    }
                    

                    currentFlat.currentFloor.ReBuildCommonFloor(false);
                }
            } else {
                CheckDraggedWall(dWall);
            }
            SnapsManager.ClearSnaps();
        }

        // Taken before the fields are cleared, so the caller can tell whether this release ended a
        // drag.
        bool result = dWall != null || dPoint != null;
        dWall = null;
        dPoint = null;
        dragging = false;

        return result;
    }

    /// <summary>
    /// Returns false when wall editing is disabled or nothing was picked, which makes an
    /// early-moving press leave the click loop. A wall that is part of a multi-selection of more
    /// than one wall moves the whole selection.
    /// </summary>
    private bool TryDragWalls()
    {
        if (UGlobalParameters.DisableEditWalls)
        {
            return false;
        }
        // Any movement from the pick position marks the press as a drag.
        if (!dragging && buttonDownPos != InputVCR.handler.mousePosition) {
            dragging = true;
        }
        if (dPoint != null) {
            DragPoint(dPoint);
        } else if (dWall != null) {
            if (MultiselectManager.SelectedContains(dWall.gameObject) && MultiselectManager.SelectedCount<UFWallsPlan>() > 1) {
                DragMultiWalls();
            } else {
                DragWall(dWall);
            }
        }
        else
        {
            return false;
        }

        return true;
    }
    
    private void Update() {
        // Update does nothing while the global GUI is active, the camera-move or ruler mode is on,
        // or mouse watching is off; the next check also skips frames during clipboard,
        // screen-picker or contour editing work.
        if (WECommonGUI.isActive ||  (MouseModeManager.currentMode == MouseMode.MoveCam ||  !watchMouse) || MouseModeManager.currentMode == MouseMode.Ruler) {
            return;
        }

        if (ClipboardManager.InProcess || ScreenPicker.Enabled || AdvContour.Editing) {
            return;
        }
        
        if (URGui.in3D) {
            if (ShapesUI.isActive) {
                return;
            }

            // Runs on every allowed 3D frame, before the clickable check, so that it sees the
            // right-button press as well as the release.
            if (SimpleRightClickOrEscapeCheck())
            {
                SimpleRightClickIn3D?.Invoke();
            }
            
            bool clickable = GLobalUI.enableGlobalUI && HotKeysManager.cursorInWindow && !SubstrateControl.ShowedDialog && !CamerasManager.inCamera;

            // A 3D click starts only when the UI allows it, the cursor is not over the interface,
            // and no click coroutine is running.
            if (InputVCR.handler.GetMouseButtonDown(0) && clickable && !FUtilities.IsPointOnInterface() && !clickBusy) {
                StartCoroutine(CheckOneLeftClick3D());
                return;
            }
        } else {
            
            // With Space or Alt held, left presses are ignored in 2D. A press that lands on the
            // interface cancels any drawing or dragging instead of starting a click.
            if (InputVCR.handler.GetMouseButtonDown(0) && GLobalUI.enableGlobalUI && HotKeysManager.cursorInWindow && !SubstrateControl.ShowedDialog && !HotKeysManager.SpaceDown && !HotKeysManager.AltDown) {
                if(!FUtilities.IsPointOnInterface()){ 
                    if (!clickBusy) {
                        StartCoroutine(CheckOneLeftClick2D());
                    } 
                } else {
                    StopDrawPoints();
                    dWall = null;
                    dPoint = null;
                    dragging = false;
                    drawWalls = false;
                }
            }
            // Releasing the right button while the left is up cancels everything in progress and
            // returns to SelectAndMove mode.
            if (InputVCR.handler.GetMouseButtonUp(1) && !InputVCR.handler.GetMouseButton(0)) {
                StopDrawPoints();
                dWall = null;
                dPoint = null;
                dragging = false;
                drawWalls = false;

                MouseModeManager.SetupMode(MouseMode.SelectAndMove);
            }
            // Draws the Creator-mode cursor marker every allowed 2D frame; it returns early in
            // other modes.
            DrawPointDoom();
        }
    }

    /// <summary>
    /// Reports true for a right click whose release lies within 0.1 pixel of its press, or for any
    /// Escape release. The press position is recorded only on frames where this runs, so a press on
    /// a skipped frame leaves the earlier position in place.
    /// </summary>
    private bool SimpleRightClickOrEscapeCheck()
    {
        bool result = false;

        if (InputVCR.handler.GetMouseButtonDown(1))
        {
            posOnMouseRightDown = InputVCR.handler.mousePosition;
        }

        if (InputVCR.handler.GetMouseButtonUp(1))
        {
            if ((posOnMouseRightDown - InputVCR.handler.mousePosition).magnitude < 0.1f)
            {
                result = true;
            }
        }

        if (InputVCR.handler.GetKeyUp(KeyCode.Escape))
        {
            return true;
        }

        return result;
    }

    /// <summary>
    /// Casts the mouse ray 1000 units through the 3D mask minus the MainPlane layer and sorts the
    /// hits nearest first. Each POPObject is listed once, from its nearest hit, and castedGOs holds
    /// the matching GameObject (the ShowHintClickMe target when present). A hit on the 3DControls
    /// layer returns an empty result, though castedGOs keeps entries already added for nearer hits.
    /// </summary>
    public static List<POPObject> GetPopObjectsUnderMouseByDistance(ref List<GameObject> castedGOs) {
        int mask = FUtilities.RemoveLayersFromMask(URGui.mask3D, new int[] {LayerMask.NameToLayer("MainPlane")});
        List<RaycastHit> raycastHits = new List<RaycastHit>();
        raycastHits.AddRange(Physics.RaycastAll(FUtilities.MouseRay, 1000, mask));
        raycastHits.Sort((RaycastHit a, RaycastHit b) => a.distance.CompareTo(b.distance));
        List<POPObject> array = new List<POPObject>();
        castedGOs = new List<GameObject>();
        POPObject po;
        for (int i = 0; i < raycastHits.Count; i++) {
            if (raycastHits[i].collider.gameObject != null) {
                if (raycastHits[i].collider.gameObject.layer == LayerMask.NameToLayer("3DControls")) {
                    return new List<POPObject>();
                }
                po = CUtility.GetPOPObject(raycastHits[i].collider.gameObject);
                if (po != null) {
                    // Hits on a disabled MeshRenderer are skipped, except on light sources.
                    if (raycastHits[i].collider.gameObject.GetComponent<MeshRenderer>() != null) {
                        if (!raycastHits[i].collider.gameObject.GetComponent<MeshRenderer>().enabled) {
                            if (!(po is LightSourceControl))
                                continue;
                        }
                    }
                    if (!array.Contains(po)) {
                        array.Add(po);
                        ShowHintClickMe showHintClickMe = CUtility.POPGetSHCFor(raycastHits[i].collider.gameObject);
                        castedGOs.Add(showHintClickMe != null ? showHintClickMe.forGO : raycastHits[i].collider.gameObject);
                    }
                }
            }
        }
        return array;
    }

    /// <summary>
    /// Handles one 3D left click after release. Any cursor movement, a press on a move axis or the
    /// interface, or mouse watching turned off cancels the pick. Repeated clicks inside the 30×30
    /// box step through stacked objects: with three under the cursor they pick indices 0, 1 and 2,
    /// then 3 + 1 &gt; 3 resets the index to 0.
    /// </summary>
    private System.Collections.IEnumerator CheckOneLeftClick3D() {
        clickBusy = true;
        Vector3 bPos = InputVCR.handler.mousePosition;
        while (InputVCR.handler.GetMouseButton(0)) {
            yield return null;
        }
        if (ObjectHoverrHelper.mouseOnMoveAxis) {
            clickBusy = false;
            yield break;
        } else {
            if (InputVCR.handler.mousePosition != bPos || FUtilities.IsPointOnInterface() || !watchMouse) {
                clickBusy = false;
                currCastedIndexInSelect = 0;
                currCastedMouseRec = new Rect();
                yield break;
            }
            List<GameObject> castedGOs = null;
            GetPopObjectsUnderMouseByDistance(ref castedGOs);
            bool act = (castedGOs.Count > 0);
            if (currCastedIndexInSelect + 1 > castedGOs.Count || !currCastedMouseRec.Contains(Input.mousePosition))
            {
                currCastedIndexInSelect = 0;
            }

            if (act)
            {
                GameObject tg = castedGOs[currCastedIndexInSelect];
                if (tg != null)
                {
                    var pop = CUtility.GetPOPObject(tg);
                    if (pop != null)
                    {
                        // An object outside the grid is refused with a hint, and the cycling state
                        // is reset.
                        if (pop.IsOutOfLimit)
                        {
                            UITHintManager.ShowHintFromTranslation("object outside the grid");
                            clickBusy = false;
                            currCastedIndexInSelect = 0;
                            currCastedMouseRec = new Rect();
                            yield break;
                        }
                    }
                }
                currCastedMouseRec = new Rect(Input.mousePosition.x - 15, Input.mousePosition.y - 15, 30, 30);
                currCastedIndexInSelect++;
                if (tg != null)
                {
                    POPObject p = CUtility.GetPOPObject(tg);
                    if (p != null) {
                        if (p.LockedByGroup)
                        {
                            UITHintManager.ShowHintFromTranslation("object locked");
                            tg = null;
                        }
                        else
                        {
                            // A grouped object stands for its group: the group's 3D instance is
                            // built and handed on in its place.
                            if (p.Groupable && p.inGroup)
                            {
                                p.myGroup.Build3D();
                                tg = p.myGroup.instanceGO;
                            }
                        }
                    }
                }
                ClickToNotLockedGameObject?.Invoke(tg);
            } else {
                // Clicking empty space fires SimpleLeftClickIn3D unless Ctrl or Shift is held.
                if(!HotKeysManager.ControlOrShiftDown)
                    SimpleLeftClickIn3D?.Invoke();
            }
            clickBusy = false;
        }
    }

    /// <summary>
    /// Sends PlayAnimationDO only when the object has an AnimationPlayer component.
    /// </summary>
    private void TryPlayAnimation(GameObject go) {
        AnimationPlayer ap = go.GetComponent<AnimationPlayer>();
        if (ap != null) {
            go.SendMessage("PlayAnimationDO");
        }
    }

    /// <summary>
    /// Plane position of the Creator-mode cursor marker, recomputed each allowed frame by
    /// DrawPointDoom.
    /// </summary>
    public static Vector3 doomPos = new Vector3();
    private void DrawPointDoom() {
        // Shown only in Creator mode, with no draw point present and nothing being dragged.
        if (UFDrawPoint.ufDrawPExists || MouseModeManager.currentMode != MouseMode.Creator || dPoint != null || dWall != null) {
            return;
        }
        bool snapped = false;
        bool snappedZ = false;
        doomPos = FUtilities.MouseRayToPlanePos;
        int mask = FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DDoom"), LayerMask.NameToLayer("SimplePoint") });
        if (EditSettings.MoveSnaps) {
            // With snaps on, rays along ±x look for a point whose z is within 0.08 of the cursor;
            // its z is taken and y is set to 0. Example: cursor (2,0,1.05) and a point at
            // (5,0,1.00) give (2,0,1.00). The −x ray is tried only when the +x ray hits nothing,
            // whatever the +x ray hit.
            if (Physics.Raycast(new Ray(doomPos, Vector3.right), out zhit, rayCastLength, mask) || 
                Physics.Raycast(new Ray(doomPos, -Vector3.right), out zhit, rayCastLength, mask)) {
                if (zhit.collider.CompareTag("UFPoint") && Mathf.Abs(zhit.transform.position.z - doomPos.z) < 0.08f) {
                    doomPos = new Vector3(doomPos.x, 0, zhit.transform.position.z);
                    snappedZ = true;
                }
            }
            // The same test along ±z, starting from the possibly z-snapped position, takes the x
            // of a point within 0.08.
            if (Physics.Raycast(new Ray(doomPos, Vector3.forward), out xhit, rayCastLength, mask) || 
                Physics.Raycast(new Ray(doomPos, -Vector3.forward), out xhit, rayCastLength, mask)) {
                if (xhit.collider.CompareTag("UFPoint") && Mathf.Abs(xhit.transform.position.x - doomPos.x) < 0.08f) {
                    doomPos = new Vector3(xhit.transform.position.x, 0, doomPos.z);
                    snapped = true;
                }
            }
            if (snapped) {
                Vector3 pos1 = xhit.transform.position;
                Vector3 pos2 = doomPos;
                GLDrawer.AddDrawer(delegate () {
                    GL.Begin(GL.LINES);
                    GL.Color(UGlobalParameters.handler.dragHintColor);
                    GL.Vertex(pos1);
                    GL.Vertex(pos2);
                    GL.End();
                });
            }
            if (snappedZ) {
                Vector3 pos1 = zhit.transform.position;
                Vector3 pos2 = doomPos;
                GLDrawer.AddDrawer(delegate () {
                    GL.Begin(GL.LINES);
                    GL.Color(UGlobalParameters.handler.dragHintColor);
                    GL.Vertex(pos1);
                    GL.Vertex(pos2);
                    GL.End();
                });
            }
        }

        // The disc is a fan of 24 triangles, each 15° wide (7.5° either side of its centre angle),
        // with radius half of SimplePoint.PointScale; it is tinted reddish when outside the
        // allowed space.
        GLDrawer.AddDrawer(delegate ()
        {
            GL.Begin(GL.TRIANGLES);
            if (SpaceLimiter.OutOfLimit(doomPos)) {
                GL.Color(new Color(1, 0.5f, 0.5f, 0.5f));
            } else {
                GL.Color(new Color(0.5f, 0.5f, 0.5f, 0.5f));
            }
            float i = 0;
            float angle = 0;
            float delta = 360f / 24 / 2;
            for (; i < 24; i++) {
                angle = i * delta * 2;
                GL.Vertex(doomPos);
                GL.Vertex(doomPos + Quaternion.AngleAxis(angle + delta, Vector3.up) * Vector3.right * SimplePoint.PointScale * 0.5f);
                GL.Vertex(doomPos + Quaternion.AngleAxis(angle - delta, Vector3.up) * Vector3.right * SimplePoint.PointScale * 0.5f);
            }
            GL.End();
        });
    }
    
    /// <summary>
    /// Public form of the cancel that right-button release performs, without changing the mouse
    /// mode.
    /// </summary>
    public void StopActivity()
    {
        StopDrawPoints();
        dWall = null;
        dPoint = null;
        dragging = false;
        drawWalls = false;    
    }

    /// <summary>
    /// Destroys nPoint's wall only when it has exactly one.
    /// </summary>
    private void StopDrawPoints() {
        if (nPoint == null) {
            return;
        }
        if (nPoint.walls.Count == 1) {
            nPoint.walls[0].DestroyThis();
        }
    }

    /// <summary>
    /// All or nothing: if any point would leave the allowed space, nothing moves this frame. Walls
    /// are recalculated only after every point has moved, so walls shared by two moved points use
    /// both new positions.
    /// </summary>
    private void DragMultiWalls() {
        if (mPoints == null) {
            return;
        }
        foreach (SimplePoint p in mPoints.Keys) {
            if (SpaceLimiter.OutOfLimit(FUtilities.MouseRayToPlanePos + mPoints[p])) {
                return;
            }
        }
        foreach (SimplePoint p in mPoints.Keys) {
            if (p == null)
                continue;
            if (p.thisTransform == null)
                continue;
            p.thisTransform.position = FUtilities.MouseRayToPlanePos + mPoints[p];
        }
        foreach (SimplePoint p in mPoints.Keys) {
            if (p == null)
                continue;
            p.CalculateWallsPPoints();
        }
        tempPos = FUtilities.MouseRayToPlanePos;
    }

    private void DragWall(UFWallsPlan w) {
        if (w == null) {
            return;
        }

        // Free mode (snaps off or Ctrl held): the wall follows the cursor at its grab offsets, and
        // startPos is refreshed so that a later snapped drag projects from the wall's current
        // line.
        if (!EditSettings.MoveSnaps || HotKeysManager.ControlDown )
        {
            if (SpaceLimiter.OutOfLimit(FUtilities.MouseRayToPlanePos + startDelta) || SpaceLimiter.OutOfLimit(FUtilities.MouseRayToPlanePos + endDelta))
            {
                return;
            }
        
            w.pointStart.thisTransform.position = FUtilities.MouseRayToPlanePos + startDelta;
            w.pointEnd.thisTransform.position = FUtilities.MouseRayToPlanePos + endDelta;
            startPos = FUtilities.MinDistToLinePos(w, FUtilities.MouseRayToPlanePos);
        }
        else {
            // Snapped mode: motion is limited to the component along startDir, and the start, end
            // and midpoint are all checked against the allowed space.
            tempPos = startPos + Vector3.Project(FUtilities.MouseRayToPlanePos - startPos, startDir);

            if (SpaceLimiter.OutOfLimit(tempPos + startDelta) || SpaceLimiter.OutOfLimit(tempPos + endDelta) || SpaceLimiter.OutOfLimit(tempPos + midDelta))
            {
                return;
            }
            
            Vector3 snapPoint = tempPos + startDelta;
            // The start point's snap is tried first, then the end point's; either one shifts the
            // whole wall and keeps its length. Example: startDelta (−1,0,0), endDelta (1,0,0) and
            // a start snap to (4,0,2) put the end at (4,0,2) − (−1,0,0) + (1,0,0) = (6,0,2).
            if (!SnapsManager.PointSnapped(tempPos + startDelta, out snapPoint)) {
                if (SnapsManager.PointSnapped(tempPos + endDelta, out snapPoint)) {
                    w.pointEnd.thisTransform.position = snapPoint;
                    w.pointStart.thisTransform.position = snapPoint - endDelta + startDelta;
                } else {
                    w.pointStart.thisTransform.position = tempPos + startDelta;
                    w.pointEnd.thisTransform.position = tempPos + endDelta;
                }
            } else {
                w.pointStart.thisTransform.position = snapPoint;
                w.pointEnd.thisTransform.position = snapPoint - startDelta + endDelta;
            }
        }
        w.pointEnd.CalculateWallsPPoints();
        w.pointStart.CalculateWallsPPoints();
        tempPos = FUtilities.MouseRayToPlanePos;
    }

    /// <summary>
    /// Casts 200-unit rays along x and z through _pos, from 100 units before it, against
    /// SimplePoint colliders other than the wall's own endpoints. A hit replaces the previous
    /// choice when its distance to _pos is below dist, which then takes the hit's distance along
    /// the ray. The chosen hits supply _res.z and _res.x and get guide lines. The result is true
    /// when either axis was aligned.
    /// </summary>
    private bool CheckDrag(Vector3 _pos, out Vector3 _res, UFWallsPlan _w) {
        _res = _pos;
        RaycastHit xHit = new RaycastHit();
        RaycastHit zHit = new RaycastHit();
        RaycastHit[] raycastHits;
        float dist = 2000.0f;
        bool res1 = false;
        bool res2 = false;
        raycastHits = Physics.RaycastAll(_pos - Vector3.right * 100, Vector3.right, 200, (1 << LayerMask.NameToLayer("SimplePoint")));
        for (int i = 0; i < raycastHits.Length; i++) {
            if (_w.pointEnd.thisTransform != raycastHits[i].transform && _w.pointStart.thisTransform != raycastHits[i].transform && Vector3.Distance(_pos, raycastHits[i].transform.position) < dist) {
                xHit = raycastHits[i];
                dist = raycastHits[i].distance;
                _res.z = raycastHits[i].transform.position.z;
                res1 = true;
            }
        }
        dist = 200.0f;
        raycastHits = Physics.RaycastAll(_pos - Vector3.forward * 100, Vector3.forward, 200, (1 << LayerMask.NameToLayer("SimplePoint")));
        for (int i = 0; i < raycastHits.Length; i++) {
            if (_w.pointEnd.thisTransform != raycastHits[i].transform && _w.pointStart.thisTransform != raycastHits[i].transform && Vector3.Distance(_pos, raycastHits[i].transform.position) < dist) {
                zHit = raycastHits[i];
                dist = raycastHits[i].distance;
                _res.x = raycastHits[i].transform.position.x;
                res2 = true;
            }
        }

        var from = _res;
        if (res1) {
            GLDrawer.AddDrawer(() =>
            {
                GL.Begin(GL.LINES);
                GL.Color(UGlobalParameters.handler.dragHintColor);
                GL.Vertex(from);
                GL.Vertex(xHit.transform.position);
                GL.End();
            });
        }
        if (res2) {
            GLDrawer.AddDrawer(() => {
                GL.Begin(GL.LINES);
                GL.Color(UGlobalParameters.handler.dragHintColor);
                GL.Vertex(from);
                GL.Vertex(zHit.transform.position);
                GL.End();
            });
        }

        return (res1 || res2);
    }

    private void DragPoint(SimplePoint p) {
        if (p == null) {
            return;
        }

        // Cursor plus the grab offset; a frame whose position falls outside the allowed space is
        // skipped, and the point stays where it was.
        tempPos = FUtilities.MouseRayToPlanePos + shift;
        
        if (SpaceLimiter.OutOfLimit(tempPos))
        {
            return;
        }
        
        p.thisTransform.position = SnapsManager.GetSnapPoint(tempPos);
        p.CalculateWallsPPoints();

    }

    /// <summary>
    /// Pick priority: hovered point, then hovered wall, then whatever lies under the mouse on the
    /// 2DWalls or SimplePoint layer. The last case needs wall editing enabled and does not replace
    /// an existing pick.
    /// </summary>
    private void CheckClicked() {
        if (PlanManager.hoveredPoint != null) {
            currentFlat.currentFloor.InitURState();
            SetupDPoint(PlanManager.hoveredPoint);
        } else if (PlanManager.hoveredWall != null) {
            currentFlat.currentFloor.InitURState();
            SetupDWall(PlanManager.hoveredWall);
        } else if (!UGlobalParameters.DisableEditWalls) {
            GameObject res = FUtilities.UnderTheMouse();
            if (res != null) {
                if (res.layer == LayerMask.NameToLayer("2DWalls")) {
                    if(dWall == null)
                        SetupDWall(res.GetComponent<UFWallsPlan>());
                } else if (res.layer == LayerMask.NameToLayer("SimplePoint")) {
                    if(dPoint == null)
                        SetupDPoint(res.GetComponent<SimplePoint>());
                }
            }
        }
    }

    /// <summary>
    /// Refuses a wall with either end outside the allowed space. A wall within a multi-selection of
    /// more than one wall sets up a group drag; otherwise the single-wall offsets, projection line
    /// and snaps are recorded.
    /// </summary>
    private void SetupDWall(UFWallsPlan wall) {
        if (wall == null) {
            return;
        }

        if (SpaceLimiter.OutOfLimit(wall.pointEnd.thisTransform.localPosition) || SpaceLimiter.OutOfLimit(wall.pointStart.thisTransform.localPosition))
        {
            return;
        }
        
        dWall = wall;
        if (MultiselectManager.SelectedContains(wall.gameObject) && MultiselectManager.SelectedCount<UFWallsPlan>() > 1) {
            SetupMultiWalls(wall);
        }
        else
        {
            dWall.pointEnd.DrawMyWalls();
            dWall.pointStart.DrawMyWalls();
            prevPos = dWall.pointStart.thisTransform.position;
            startPos = FUtilities.MinDistToLinePos(wall, FUtilities.MouseRayToPlanePos);
            startDir = (FUtilities.MouseRayToPlanePos - startPos).normalized;
            tempPos = FUtilities.MouseRayToPlanePos;
            startDelta = wall.pointStart.thisTransform.position - tempPos;
            endDelta = wall.pointEnd.thisTransform.position - tempPos;
            midDelta = wall.MidPoint - tempPos;
            SnapsManager.CreateSnapsForWallDrag(dWall);
        }
    }

    /// <summary>
    /// prevPos is set to the cursor, so prevPos plus a stored offset gives each point's setup
    /// position, which EndClick uses to revert and to compute moves.
    /// </summary>
    private void SetupMultiWalls(UFWallsPlan _w) {
        mPoints = new Dictionary<SimplePoint, Vector3>();
        tempPos = FUtilities.MouseRayToPlanePos;
        prevPos = FUtilities.MouseRayToPlanePos;
        foreach (POPObject po in MultiselectManager.selectedObjectsList2D) {
            if (po == null)
                continue;
            UFWallsPlan w = po as UFWallsPlan;
            if (w == null)
                continue;
            if (!mPoints.ContainsKey(w.pointEnd)) {
                mPoints.Add(w.pointEnd, w.pointEnd.transform.position - tempPos);
                w.pointEnd.DrawMyWalls();
            }
            if (!mPoints.ContainsKey(w.pointStart)) {
                mPoints.Add(w.pointStart, w.pointStart.transform.position - tempPos);
                w.pointStart.DrawMyWalls();
            }
        }
    }

    /// <summary>
    /// Refuses a point outside the grid with a hint. The snap call reads dPoint.walls[0], so a
    /// picked point is expected to have at least one wall.
    /// </summary>
    private void SetupDPoint(SimplePoint point) {
        if (point == null) {
            return;
        }

        if (SpaceLimiter.OutOfLimit(point.thisTransform.localPosition))
        {
            UITHintManager.ShowHintFromTranslation("object outside the grid");
            return;
        }
        
        dPoint = point;
        dPoint.DrawMyWalls();
        prevPos = dPoint.thisTransform.position;
        shift = dPoint.thisTransform.position - FUtilities.MouseRayToPlanePos;
        GetMaxRoomId();
        SnapsManager.CreateSnapsForPoint(dPoint, (dPoint.walls[0].unlinkable) ? 1 : 0);
        SnapsManager.CreateSnaps(currentFlat.DownFloor);
    }

    /// <summary>
    /// If the floor has no room list, the earlier value is kept.
    /// </summary>
    private void GetMaxRoomId() {
        if (currentFlat.currentFloor.rooms != null) {
            maxRoomId = 0;
            for (int i = 0; i < currentFlat.currentFloor.rooms.Count; i++) {
                if (currentFlat.currentFloor.rooms[i].id > maxRoomId) {
                    maxRoomId = currentFlat.currentFloor.rooms[i].id;
                }
            }
        }
    }

    /// <summary>
    /// Only the first room found with an id above maxRoomId is selected; the result reports whether
    /// one was found.
    /// </summary>
    private bool CheckNewRoomSettings(bool newRoom) {
        if (currentFlat.currentFloor.rooms != null) {
            for (int i = 0; i < currentFlat.currentFloor.rooms.Count; i++) {
                if (currentFlat.currentFloor.rooms[i].id > maxRoomId) {
                    StartCoroutine(WaitForNewRoom(currentFlat.currentFloor.rooms[i], newRoom));
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Polls each frame until the room's ceiling object exists, then selects the room.
    /// </summary>
    private System.Collections.IEnumerator WaitForNewRoom(Room _r, bool _new) {
        while (_r.ceilGOF == null) {
            yield return null;
        }
        MultiselectManager.Selected = _r;
    }

    
    /// <summary>
    /// Destroys the walls and GameObjects of the dragged and drawn points; the static fields still
    /// refer to the destroyed objects afterwards.
    /// </summary>
    public static void GoTo3D() {
        if (dPoint != null) {
            for (int i = 0; i < dPoint.walls.Count; i++) {
                dPoint.walls[i].DestroyThis();
            }
            Destroy(dPoint.gameObject);
        }

        if (nPoint != null) {
            for (int i = 0; i < nPoint.walls.Count; i++) {
                nPoint.walls[i].DestroyThis();
            }
            Destroy(nPoint.gameObject);
        }
    }

    /// <summary>
    /// Finishes a single-point drag. A collision sends the point back to prevPos. Otherwise the
    /// point merges with its common point, splits its common wall, or just marks its rooms dirty.
    /// The dirty 2D rooms are rebuilt, any newly created room is selected, and undo state is saved.
    /// </summary>
    private void CheckDraggedPoint(SimplePoint p) {
        if (p == null) {
            return;
        }

        p.StopDrawMyWalls();
        p.ReCalculateConnectedWalls();
        if (p.WallCollided()) {
            p.thisTransform.position = prevPos;
            p.ReCalculateConnectedWalls();
            shift = Vector3.zero;
            return;
        }
        
        // Both points must be linkable. Without HasPeregorodka, a point within PointScale merges;
        // with it, a shared wall shorter than 0.01 is destroyed. Other cases only mark rooms
        // dirty.
        if (p.commonPoint != null && !p.unlinkable && !p.commonPoint.unlinkable) {
            if (!p.HasPeregorodka) {
                if (!CheckCommonpoint(p)) {
                    p.SetMyRoomsDirty();
                }
            }
            else
            {

                if (p.HasCommonWall(p.commonPoint))
                {
                    if ((p.commonPoint.thisTransform.position - p.thisTransform.position).magnitude <= 0.01f)
                    {
                        var wall=p.GetCommonWall(p.commonPoint);
                        wall.DestroyThis();
                    }
                    else
                    {
                        p.SetMyRoomsDirty();
                    }
                }
                else
                {
                    p.SetMyRoomsDirty();
                }
            }
            currentFlat.currentFloor.UpdateDirty2DRooms();
        }
        else if (!p.HasPeregorodka && p.commonWall != null && !p.unlinkable && !p.commonWall.unlinkable) {
            CheckCommonWall(p);
        } else {
            WallSizesManager.CheckForCombine(p.myFlat);
            // Only the first selected wall receives CLF_ChangeLength; unselected walls before it
            // each mark their rooms dirty.
            for (int i = 0; i < p.walls.Count; i++) {
                p.walls[i].SetMyRoomsDirty();
                p.SetUnderRoomDirty();
                if (p.walls[i].isSelected) {
                    p.walls[i].gameObject.SendMessage("CLF_ChangeLength", p.id, SendMessageOptions.RequireReceiver);
                    break;
                }
            }
            currentFlat.currentFloor.UpdateDirty2DRooms();
        }
        CheckNewRoomSettings(true);
        currentFlat.currentFloor.CheckAddUR();
        shift = Vector3.zero;
    }

    /// <summary>
    /// Multi-drag version that records undo commands. A point with a common point merges only when
    /// snaps are on, it lacks HasPeregorodka, and it also has a linkable common wall; otherwise a
    /// point with a common wall is split into it.
    /// </summary>
    private void CheckPointLite(SimplePoint p, ref List<ICommand> group) {
        if (p == null) {
            return;
        }

        if (p.commonPoint != null){
            if (EditSettings.MoveSnaps && !p.HasPeregorodka && p.commonWall != null && !p.commonWall.unlinkable && p.thisTransform != null) {
                ICommand cmd1 = new ReplacePointWalls(p, p.commonPoint, p.thisTransform.position); 
                group.Add(cmd1);
                PlanManager.ReplacePointWalls(p, p.commonPoint, true);
            }
        }
        else if (!p.HasPeregorodka && p.commonWall != null) {
            CheckCommonWallLite(p, ref group);
        }
    }

    /// <summary>
    /// Requests two new wall ids, passes them to the split, and records a command with the same ids
    /// and position. commonWall is cleared afterwards so the same wall is not split again.
    /// </summary>
    public void CheckCommonWallLite(SimplePoint _p, ref List<ICommand> group) {
        if (_p.unlinkable || _p.HasPeregorodka || _p.commonWall.unlinkable)
        {
            return;
        }
        int wID1 = FUtilities.NewWallId;
        int wID2 = FUtilities.NewWallId;

        ICommand cmd1 = new SplitWallWithPoint(wID1, wID2, _p, _p.commonWall, _p.thisTransform.position); 
        group.Add(cmd1);
        PlanManager.SplitWallByPoint(_p, _p.commonWall, wID1, wID2);
        _p.commonWall = null;
    }

    /// <summary>
    /// Same split with no command recorded; the caller CheckDraggedPoint saves undo state through
    /// CheckAddUR.
    /// </summary>
    public void CheckCommonWall(SimplePoint _p) {
        if (_p.unlinkable || _p.HasPeregorodka || _p.commonWall.unlinkable)
        {
            return;
        }
        int wID1 = FUtilities.NewWallId;
        int wID2 = FUtilities.NewWallId;

        PlanManager.SplitWallByPoint(_p, _p.commonWall, wID1, wID2);
        _p.commonWall = null;
    }

    /// <summary>
    /// Merges the point into its common point when they are at most SimplePoint.PointScale apart,
    /// then rebuilds the floor; returns whether it merged.
    /// </summary>
    private bool CheckCommonpoint(SimplePoint p) {
        if (p.commonPoint == null || p.unlinkable || p.commonPoint.unlinkable)
        {
            return false;
        }
        if (!p.HasPeregorodka) {
            if ((p.commonPoint.thisTransform.position - p.thisTransform.position).magnitude <= SimplePoint.PointScale) {
                PlanManager.ReplacePointWalls(p, p.commonPoint, true);
                currentFlat.currentFloor.ReBuildCommonFloor(false);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finishes a single-wall drag. A linkable wall is reverted with a hint if either end collides
    /// or both ends rest on the same linkable common wall. Otherwise the move, then any merge or
    /// split at each end, is recorded as one undo entry.
    /// </summary>
    private void CheckDraggedWall(UFWallsPlan w) {
        if (!w.unlinkable)
        {
            if (w.pointEnd.WallCollided() || w.pointStart.WallCollided() ||
                (w.pointEnd.commonWall!=null && !w.pointEnd.unlinkable && w.pointStart.commonWall!=null && !w.pointStart.unlinkable 
                && w.pointStart.commonWall==w.pointEnd.commonWall))
            {
                // commonWall is cleared on every point of the floor before the revert, so no stale
                // split targets remain.
                foreach (SimplePoint p in w.myFloor.points)
                {
                    p.commonWall = null;
                }

                // The end point moves first, by the start point's current displacement from
                // prevPos. Moving the start first would make that displacement zero and leave the
                // end in place. Example: a start moved from (0,0,0) to (2,0,1) shifts both points
                // by (−2,0,−1).
                w.pointEnd.thisTransform.position -= w.pointStart.thisTransform.position - prevPos;
                w.pointStart.thisTransform.position -= w.pointStart.thisTransform.position - prevPos;
                w.pointEnd.StopDrawMyWalls();
                w.pointStart.StopDrawMyWalls();
                w.pointEnd.ReCalculateConnectedWalls();
                w.pointStart.ReCalculateConnectedWalls();
                UITHintManager.ShowHintFromTranslation("action is impossible");
                return;
            }
        }

        w.pointEnd.StopDrawMyWalls();
        w.pointStart.StopDrawMyWalls();
        w.pointEnd.ReCalculateConnectedWalls();
        w.pointStart.ReCalculateConnectedWalls();
        List<ICommand> container = new List<ICommand>();

        // The recorded move is the start point's displacement from prevPos.
        if (w.thisTransform.position != prevPos) {
            container.Add(new MoveWall(w, w.pointStart.thisTransform.position - prevPos));
        } else {
            Debug.Log("wall did not move yet");
        }

        bool rebuildFloor = false;

        SimplePoint tempPoint;

        tempPoint = w.pointEnd;

        if (tempPoint.commonPoint != null && !tempPoint.unlinkable && !tempPoint.commonPoint.unlinkable) {
            ReplacePointWalls rpw = new ReplacePointWalls(tempPoint, tempPoint.commonPoint, tempPoint.thisTransform.position);
            container.Add(rpw);
            PlanManager.ReplacePointWalls(tempPoint, tempPoint.commonPoint, true);
            rebuildFloor = true;
        } else if (tempPoint.commonWall != null && !tempPoint.commonWall.unlinkable && !tempPoint.unlinkable) {
            int wID1 = FUtilities.NewWallId;
            int wID2 = FUtilities.NewWallId;
            container.Add(new SplitWallWithPoint(wID1, wID2, tempPoint, tempPoint.commonWall, tempPoint.thisTransform.position));
            PlanManager.SplitWallByPoint(tempPoint, tempPoint.commonWall, wID1, wID2);

            tempPoint.commonWall = null;
            rebuildFloor = true;
        }

        tempPoint = w.pointStart;

        if (tempPoint.commonPoint != null && !tempPoint.unlinkable && !tempPoint.commonPoint.unlinkable) {
            ReplacePointWalls rpw = new ReplacePointWalls(tempPoint, tempPoint.commonPoint, tempPoint.thisTransform.position);
            container.Add(rpw);
            PlanManager.ReplacePointWalls(tempPoint, tempPoint.commonPoint, true);
            rebuildFloor = true;
        } else if (tempPoint.commonWall != null && !tempPoint.unlinkable && !tempPoint.commonWall.unlinkable) {
            int wID1 = FUtilities.NewWallId;
            int wID2 = FUtilities.NewWallId;
            container.Add(new SplitWallWithPoint(wID1, wID2, tempPoint, tempPoint.commonWall, tempPoint.thisTransform.position));
            PlanManager.SplitWallByPoint(tempPoint, tempPoint.commonWall, wID1, wID2);

            tempPoint.commonWall = null;
            rebuildFloor = true;
        }


        // Nothing happens when no command was collected. A merge or split rebuilds the whole
        // floor; otherwise only the room meshes are updated, and wall sizes are combined for the
        // start point's flat, which tempPoint holds at this point.
        if (container.Count > 0) {
            UndoRedo.InsertIntoUndoRedo(new URList(container.ToArray()));
            if (rebuildFloor) {
                currentFlat.currentFloor.ReBuildCommonFloor(false);
            } else {
                currentFlat.currentFloor.Update2DRoomMeshes(w, Vector3.zero);
                WallSizesManager.CheckForCombine(tempPoint.myFlat);
            }
        }
    }

}
