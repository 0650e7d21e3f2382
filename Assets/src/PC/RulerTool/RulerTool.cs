/*
 * Measures distances between points the user picks in the scene and keeps each measurement as a
 * polyline on the current floor. The component is enabled only in Ruler mouse mode, and enabling
 * it starts the DoIE coroutine. DoIE runs a hover, click, move and click loop and builds one
 * polyline segment per confirmed point. In 2D it snaps the cursor through SnapsManager; in 3D it
 * uses this class's static physics snapping, which places sphere colliders at candidate points and
 * capsule colliders along candidate lines on the SnapPoint layer, raycasts against them and aligns
 * to points placed earlier. Static state (handler, startPoint, currPoint, snap lists, masks,
 * snapType) links the static snapping API to the running instance, so CreateSnapPoints must run
 * before GetSnapPoint can hit anything, and ClearSnapPoints ends the collider-sizing coroutine and
 * destroys the colliders.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Behaviour of a tool's. Measure the distance
/// </summary>
public class RulerTool : MonoBehaviour 
{
    #region Prepare
    /// <summary>
    /// Root of the ruler UI. OnEnable shows it and OnDisable hides it.
    /// </summary>
    public GameObject rulerGroup;
    /// <summary>
    /// Cursor icons. ChangeIcon shows exactly one of them for snapType 0, 1 or 2 respectively.
    /// </summary>
    public GameObject square, circle, target;
    /// <summary>
    /// Screen-space markers for the segment's start and for the cursor. They are positioned from
    /// WorldToScreenPoint with z forced to 0.
    /// </summary>
    public RectTransform startTransform,
                         currentTransform;
    public TextMeshProUGUI rulerText;
    public Image currImage, startImage;
    /// <summary>
    /// Screen-space line that DrawRuler stretches and rotates between the two markers.
    /// </summary>
    public UILine line;
    public bool counting;

    /// <summary>
    /// Hit returned by the 3D GetSnapPoint. It is used to attach a picked point to the object under
    /// the cursor.
    /// </summary>
    private RaycastHit currentHit,
                       startHit;

    /// <summary>
    /// View mode captured when a session starts. DoBreak cancels if the view switches, and this
    /// value picks which snap cleanup runs, 2D or 3D.
    /// </summary>
    private bool startIn2D = true;

    /// <summary>
    /// Static so that the static GetSnapPoint can use startPoint's position as a reference when
    /// snapping along capsule lines.
    /// </summary>
    private static FSPolyLinePoint startPoint,
                                   currPoint;
    /// <summary>
    /// Screen position of the last right-button press. DoBreak compares it with the release
    /// position to tell a right click from a right drag.
    /// </summary>
    Vector3 saveRightMouseDownPos = Vector3.zero;
    /// <summary>
    /// Target on-screen size, in pixels, of the snap colliders. ControlSizeOfSnaps converts it into
    /// a world radius each frame.
    /// </summary>
    float sizeOnScreen = 30f;

    /// <summary>
    /// Instance set in Awake. The static Start and Stop, and CreateSnapPointsColliders, reach the
    /// component through it.
    /// </summary>
    private static RulerTool handler;

    /// <summary>
    /// Disabling triggers OnDisable, which hides the UI and switches the mouse mode back. It does
    /// nothing when there is no instance or the instance is already disabled.
    /// </summary>
    public static void Stop()
    {
        if (handler == null || !handler.enabled)
            return;
        handler.enabled = false;
    }
    /// <summary>
    /// Enabling triggers OnEnable, which starts a new DoIE coroutine. The guard keeps an already
    /// enabled instance from starting a second one.
    /// </summary>
    public static void Start()
    {
        if (handler == null || handler.enabled)
            return;

        handler.enabled = true;
    }

    /// <summary>
    /// Registers the instance and starts disabled. The mode-change subscription then turns the
    /// component on for Ruler mode and off for every other mode.
    /// </summary>
    void Awake()
    {
        handler = this;

        enabled = false;

        MouseModeManager.AddDelegate(OnModeChange);
    }

    /// <summary>
    /// Any mode other than Ruler disables the component, which ends DoIE's loops because they test
    /// enabled.
    /// </summary>
    void OnModeChange(MouseMode modeNew, MouseMode modeOld)
    {
        enabled = modeNew == MouseMode.Ruler;
    }

    /// <summary>
    /// Unsubscribes so the manager holds no delegate to a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        MouseModeManager.RemoveDelegate(OnModeChange);
    }

    /// <summary>
    /// Begins a session on the current flat's current floor.
    /// </summary>
    void OnEnable()
    {
        rulerGroup.SetActive(true);

        StartCoroutine(DoIE(ProjectsManager.CurrentFlat.currentFloor));
    }
    /// <summary>
    /// Debug-only values for the gizmo methods. DI_r mirrors the current snap radius and DI_spCast
    /// is drawn by OnDrawGizmos.
    /// </summary>
    Vector3 DI_spLine1 = Vector3.zero;
    Vector3 DI_spLine2 = Vector3.zero;
    Vector3 DI_spCast = Vector3.zero;
    float DI_r = 0.02f;

    /// <summary>
    /// Disabling a MonoBehaviour does not stop its coroutines, so DoIE keeps running and exits
    /// through its own enabled checks. This method only hides the UI and tools and restores
    /// SelectAndMove mode.
    /// </summary>
    void OnDisable()
    {
        if (rulerGroup != null)
            rulerGroup.SetActive(false);
        ActivateTools(false);
        MouseModeManager.SetupMode(MouseMode.SelectAndMove);
    }

    /// <summary>
    /// Returns true to cancel when the view has switched between 2D and 3D since the session began,
    /// on Escape, or on a right click whose release is under 10 pixels from the press. For example,
    /// a press at (100,100) and release at (106,108) is exactly 10 apart, which does not count as a
    /// click.
    /// </summary>
    bool DoBreak()
    {
        if (startIn2D != URGui.in2D) { return true; }
        // The press position is recorded only on the frame the right button goes down.
        if (InputVCR.handler.GetMouseButtonDown(1))
            saveRightMouseDownPos = InputVCR.handler.mousePosition;
        if (InputVCR.handler.GetMouseButtonUp(1) &&
            Vector3.Magnitude(saveRightMouseDownPos - InputVCR.handler.mousePosition) < 10f)
        {
            return true;
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.Escape))
            return true;
        return false;
    }
    /// <summary>
    /// Session coroutine. After setup, each pass of the outer loop measures one polyline. Phase one
    /// hovers the snapped cursor until a left press off the UI. Phase two waits for release and
    /// treats it as a click only if the mouse moved 3 pixels or less. Phase three then repeatedly
    /// commits a start point, follows the cursor drawing the ruler, and appends the next point on
    /// each left press until the user cancels.
    /// </summary>
    System.Collections.IEnumerator DoIE(Floor floor)
    {
        // Setup continues only after the coroutine resumes from BreakDrawing's result.
        yield return DrawingManager.BreakDrawing();
        startIn2D = URGui.in2D;
        currPoint = new FSPolyLinePoint();
        // The line is thicker in 3D than in 2D, and both widths scale with the global UI scale.
        line.LineWidth = URGui.in2D ? 2f * GLobalUI.GlobalUIScale : 5f * GLobalUI.GlobalUIScale;
        // 2D relies on SnapsManager, while 3D builds this class's own snap colliders. The cleanup
        // calls later choose the same branch through startIn2D.
        if (URGui.in2D) SnapsManager.CreateSnaps(floor, null, null);
        else CreateSnapPoints(floor);
        while (enabled)
        {
            yield return null;

            // Mouse position of the press that starts a measurement. It is compared with the
            // release position to separate clicks from drags.
            Vector3 firstClickPos = Vector3.zero;
            while (enabled)
            {
                yield return null;

                // In 2D the snapped point is flattened onto y = 0. Only the 3D path refreshes
                // currentHit.
                currPoint.pos = URGui.in2D ? SnapsManager.GetSnapPoint() : GetSnapPoint(out currentHit, startIn2D);
                if (URGui.in2D) currPoint.pos.y = 0;

                ChangeIcon(snapType);
                // p is a shared scratch vector; DrawRuler reuses it too.
                p = CCamera.current.WorldToScreenPoint(currPoint.pos);
                p.z = 0;
                currentTransform.position = p;

                // Presses over UI elements are ignored so that clicking interface buttons does not
                // start a measurement.
                if (InputVCR.handler.GetMouseButtonDown(0) && !FUtilities.IsPointOnInterface())
                {
                    firstClickPos = InputVCR.handler.mousePosition;
                    break;
                }
                // Cancelling while hovering ends the whole session. The mode change disables the
                // component.
                if (DoBreak())
                {
                    MouseModeManager.SetupMode(MouseMode.SelectAndMove);
                    if (startIn2D) SnapsManager.ClearSnaps();
                    else ClearSnapPoints();
                    yield break;
                }
            }

            // Stores the hit normal and, when something was hit, the point's position in that
            // object's local space plus its POP object and id, or -1 when there is none.
            currPoint.normal = currentHit.normal;
            if (currentHit.transform != null)
            {
                currPoint.localPos = currentHit.transform.InverseTransformPoint(currPoint.pos);
                currPoint.linkedPobj = CUtility.GetPOPObject(currentHit.transform.gameObject);
                currPoint.linkedObjectId = currPoint.linkedPobj != null ? currPoint.linkedPobj.id : -1;
            }

            // sPos stays fixed for the rest of this polyline. Every later drag-threshold check
            // measures from it.
            Vector3 sPos = InputVCR.handler.mousePosition;
            // Holding the button can last several frames, so disabling or cancelling is checked
            // each frame.
            while (InputVCR.handler.GetMouseButton(0))
            {
                yield return null;
                if (!enabled)
                {
                    if (startIn2D) SnapsManager.ClearSnaps();
                    else ClearSnapPoints();
                    yield break;
                }
                if (DoBreak())
                {
                    MouseModeManager.SetupMode(MouseMode.SelectAndMove);
                    if (startIn2D) SnapsManager.ClearSnaps();
                    else ClearSnapPoints();
                    yield break;
                }
            }
            // A release within 3 pixels of the press counts as a click. For example, a press at
            // (200,150) and release at (202,152) are about 2.83 apart. Anything farther was a
            // drag, and the outer loop returns to hovering.
            if (Vector3.Magnitude(firstClickPos - InputVCR.handler.mousePosition) <= 3)
            {
                // plc stays null until the first segment is confirmed. points accumulates every
                // vertex of the polyline being built.
                PolyLineControl plc = null;
                List<FSPolyLinePoint> points = new List<FSPolyLinePoint>();
                while (enabled)
                {
                    // The start point is committed only once the mouse is farther from sPos than
                    // the EventSystem drag threshold.
                    while (enabled)
                    {
                        yield return null;
                        if ((sPos - InputVCR.handler.mousePosition).magnitude >
                            EventSystem.current.pixelDragThreshold)
                            break;

                        // Cancelling here, before the segment is committed, ends the whole
                        // session.
                        if (DoBreak())
                        {
                            enabled = false;
                            ActivateTools(false);
                            MouseModeManager.SetupMode(MouseMode.SelectAndMove);
                            if (startIn2D) SnapsManager.ClearSnaps();
                            else ClearSnapPoints();
                            yield break;
                        }
                    }

                    // Registers the committed point as a global snap point so that later cursor
                    // positions can align with it axis by axis.
                    if (URGui.in2D) SnapsManager.AddGlobalPoint(currPoint.pos);
                    else AddGlobalSnapPoint(currPoint.pos);

                    // startPoint takes over the object just measured to. A new currPoint is
                    // created so that editing the cursor point does not change the stored start.
                    startPoint = currPoint;
                    currPoint = new FSPolyLinePoint();
                    startTransform.position = currentTransform.position;
                    ActivateTools(true);

                    // After the first segment, the start marker is hidden because the new segment
                    // continues from the previous end.
                    if (points.Count > 0) startTransform.gameObject.SetActive(false);

                    bool doBreakPolyLine = false;
                    // Follow loop. The cursor position is updated after the press check, so the
                    // frame with the press keeps the position computed on the previous frame.
                    while (enabled)
                    {

                        yield return null;

                        // A left press fixes the end of the segment and hides the ruler until the
                        // next start is committed.
                        if (InputVCR.handler.GetMouseButtonDown(0))
                        {
                            ActivateTools(false);
                            break;
                        }
                        if (DoBreak())
                        {
                            doBreakPolyLine = true;
                            break;
                        }

                        currPoint.pos = URGui.in2D ? SnapsManager.GetSnapPoint() : GetSnapPoint(out currentHit, startIn2D);
                        ChangeIcon(snapType);
                        DrawRuler();
                        // Keeps the distance label 21 units, scaled by the text's lossy y-scale,
                        // below the mouse.
                        rulerText.transform.parent.position = InputVCR.handler.mousePosition
                            - (Vector3.up * 21f * rulerText.rectTransform.lossyScale.y);
                    }

                    // Links the end point to the object under it, the same way as the start point.
                    currPoint.normal = currentHit.normal;
                    if (currentHit.transform != null)
                    {
                        currPoint.localPos = currentHit.transform.InverseTransformPoint(currPoint.pos);
                        currPoint.linkedPobj = CUtility.GetPOPObject(currentHit.transform.gameObject);
                        currPoint.linkedObjectId = currPoint.linkedPobj != null ? currPoint.linkedPobj.id : -1;
                    }
                    // A cancel keeps a polyline that already has segments and ends only that
                    // polyline. With no segments yet, it ends the session.
                    if (doBreakPolyLine)
                    {
                        if (points.Count != 0)
                            break;
                        enabled = false;
                        ActivateTools(false);
                        MouseModeManager.SetupMode(MouseMode.SelectAndMove);
                        if (startIn2D) SnapsManager.ClearSnaps();
                        else ClearSnapPoints();
                        yield break;
                    }
                    // The first segment stores both ends. Later segments append only the new end,
                    // because each start is the previous end object. For example, clicks A, B, C
                    // give [A,B] and then [A,B,C].
                    if (points.Count == 0)
                    {
                        points.Add(startPoint);
                    }
                    points.Add(currPoint);
                    // The first segment creates the floor polyline with a fixed color and the view
                    // flag, and records the addition for undo. Later segments replace Points
                    // between InitURState and CheckAddUR.
                    if (plc == null)
                    {
                        plc = floor.AddPolyLine(points, ColorHelper.RGBFromHex("E756FA"), URGui.in2D);
                        UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(plc, true));
                    }
                    else
                    {
                        plc.InitURState();
                        plc.Points = points.ToArray();
                        plc.CheckAddUR();
                    }
                }
                // Resets so the next pass of the outer loop starts a fresh, independent polyline.
                plc = null;
                points.Clear();
                ActivateTools(false);
            }
        }
        // Reached when the component is disabled while hovering. It removes the snap data that
        // matches startIn2D.
        if (startIn2D) SnapsManager.ClearSnaps();
        else ClearSnapPoints();
    }

    /// <summary>
    /// Activate\Deactivate some ruler's graphic tools
    /// </summary>
    /// <param name="_active">if set to <c>true</c> [_active].</param>
    private void ActivateTools(bool _active)
    {
        // Each element is null-checked because OnDisable can call this while objects are being
        // torn down.
        if (rulerText != null)
            rulerText.transform.parent.gameObject.SetActive(_active);

        if (startTransform != null)
            startTransform.gameObject.SetActive(_active);

        if (line != null)
        {
            line.gameObject.SetActive(_active);
            // When hiding, the line's scale is zeroed, so it has no size until DrawRuler sets it
            // again.
            if (!_active)
                line.transform.localScale = Vector3.zero;
        }
    }

    /// <summary>
    /// Scratch screen position shared by DoIE and DrawRuler.
    /// </summary>
    Vector3 p;

    /// <summary>
    /// Draws the ruler.
    /// </summary>
    private void DrawRuler()
    {
        // Nothing is drawn until a start point exists.
        if (startPoint == null || currPoint == null)
            return;

        p = CCamera.current.WorldToScreenPoint(startPoint.pos);
        p.z = 0;
        startTransform.position = p;

        // In 2D the end is lifted to the start's height, so the measured distance is horizontal.
        if (URGui.in2D) currPoint.pos.y = startPoint.pos.y;
        p = CCamera.current.WorldToScreenPoint(currPoint.pos);
        p.z = 0;
        currentTransform.position = p;

        // The line sits at the midpoint of the markers. Its x-scale is the marker distance times
        // 0.1, divided by the start marker's lossy x-scale; for example, markers 200 pixels apart
        // with lossy scale 1 give x-scale 20.
        line.transform.position = Vector3.Lerp(startTransform.position,
                                               currentTransform.position,
                                               0.5f);
        line.transform.localScale = new Vector3(Vector3.Distance(startTransform.position,
                                                                     currentTransform.position)
                                                * 0.1f, 1f, 1f) / startTransform.lossyScale.x;
        // The rotation is the unsigned angle between right and start minus current, signed by the
        // cross product's z. For example, start (0,0) and current (0,100) give vector (0,-100),
        // angle 90 and cross z -100, so the angle is -90 degrees.
        line.transform.eulerAngles = Vector3.forward *
            Vector3.Angle(Vector3.right, startTransform.position - currentTransform.position)
            * Mathf.Sign(Vector3.Cross(Vector3.right, startTransform.position - 
                currentTransform.position).z);
        // The label shows the world-space distance between the two points, not the screen
        // distance, followed by the current unit suffix.
        rulerText.text = string.Format("{0}{1}",
                        FUtilities.FloatToString(Vector3.Distance(startPoint.pos, currPoint.pos),
                                                    "f2", true, "#0.###"),
                        MetricSystemManager.NumEnding);
    }

    /// <summary>
    /// Shows the icon for the snap kind: 0 no snap, 1 point or axis snap, 2 line snap.
    /// </summary>
    void ChangeIcon(int _num)
    {
        square.SetActive(_num == 0);
        circle.SetActive(_num == 1);
        target.SetActive(_num == 2);
    }

    #endregion
    #region Snaps

	/// <summary>
	/// World-space tolerance used for axis alignment, for grouping raycast hits by depth, for plane
	/// intersections on lines, and for snapping to mesh vertices.
	/// </summary>
	private const float snapCoef = 0.08f;
    
    /// <summary>
    /// Looked up on first use. A value of 0 means it has not been looked up yet.
    /// </summary>
    static int _layerSnapPoint = 0;
    static int layerSnapPoint
    {
        get
        {
            if (_layerSnapPoint == 0)
                _layerSnapPoint = LayerMask.NameToLayer("SnapPoint");
            return _layerSnapPoint;
        }
    }
    /// <summary>
    /// Both masks are 0 until CreateSnapPoints sets them, and raycasts with mask 0 hit nothing.
    /// maskForSecondCast is the current view's mask without the UI layer.
    /// </summary>
    static int maskSnapPoint = 0;
    static int maskForSecondCast = 0;
    /// <summary>
    /// Kind of the last snap, written by GetSnapPoint and read through ChangeIcon.
    /// </summary>
    static int snapType = 0;
    /// <summary>
    /// RaycastNonAlloc fills at most this many hits, so only 10 colliders along the ray are
    /// considered.
    /// </summary>
    static RaycastHit[] hits = new RaycastHit[10];
    /// <summary>
    /// RaycastNonAlloc does not return hits in distance order, so they are sorted with this
    /// comparer before use.
    /// </summary>
    private static readonly IComparer<RaycastHit> hitDistanceComparer =
        Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance));


    /// <summary>
    /// Starts from the mouse ray's plane position. It aligns to global points axis by axis, then
    /// prefers snap spheres, then snap capsules, and only if nothing snapped so far it falls back
    /// to the nearest triangle vertex of the surface under the mouse. It then draws axis hint lines
    /// and optionally zeroes y. outHitInfo receives the hit that decided the result.
    /// </summary>
    public static Vector3 GetSnapPoint(out RaycastHit outHitInfo, bool snapToZeroByY)
    {
        Vector3 mPos = FUtilities.MouseRayToPlanePos;

        Vector3 res = mPos;
        bool doSnap = false;

        float minMag = 1000;
        Vector3 ePoint = Vector3.zero;

        outHitInfo = new RaycastHit();

        snapType = 0;
        // Holding Control or turning MoveSnaps off returns the raw plane position with snapType 0.
        if (HotKeysManager.ControlDown || !EditSettings.MoveSnaps)
        {
            if (snapToZeroByY) res.y = 0f;
            return res;
        }

        bool snappedZ = false,
             snappedY = false,
             snappedX = false;
        // Per-axis best distances start at 100, above snapCoef, so the first point within
        // tolerance always wins.
        float minZ = 100f,
              minY = 100f,
              minX = 100f;
        Vector3 zPoint = Vector3.zero,
                yPoint = Vector3.zero,
                xPoint = Vector3.zero;

        if (!doSnap && globalSnapPoints != null)
            for (int i = 0; i < globalSnapPoints.Count; i++)
            {
                Vector3 p = globalSnapPoints[i];
                // Distances are measured from res as already adjusted by earlier points, so list
                // order can change the winner. For example, with x = 1.05, a point at x 1.00 moves
                // x to 1.00, and a later point at 1.03 is then 0.03 away and takes over. Y is
                // aligned only in 3D.
                float m = Mathf.Abs(p.y - res.y);

                if (URGui.in3D && m <= snapCoef && m < minY) 
                {
                    res.y = p.y;
                    doSnap = true;
                    snapType = 1;
                    minY = m;
                    snappedY = true;
                    yPoint = p;
                }

                m = Mathf.Abs(p.x - res.x);
                if (m <= snapCoef && m < minX) 
                {
                    res.x = p.x;
                    doSnap = true;
                    snapType = 1;
                    minX = m;
                    snappedX = true;
                    xPoint = p;
                }

                m = Mathf.Abs(p.z - res.z);
                if (m <= snapCoef && m < minZ) 
                {
                    res.z = p.z;
                    doSnap = true;
                    snapType = 1;
                    minZ = m;
                    snappedZ = true;
                    zPoint = p;
                }
            }

        int hitCount = Physics.RaycastNonAlloc(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), hits,
            1000, maskSnapPoint);
        System.Array.Sort(hits, 0, hitCount, hitDistanceComparer);
        if (hitCount > 0)
        {
            outHitInfo = hits[0];
            float dist = outHitInfo.distance;
            // When the nearest hit is not a sphere, later hits are walked as long as each lies
            // within snapCoef of the previous one, and the first sphere found replaces it. For
            // example, a capsule at 5.00, a capsule at 5.05 and a sphere at 5.12 end on the
            // sphere.
            if (hitCount > 1 && !(outHitInfo.collider is SphereCollider))
            {
                for (int i = 1; i < hitCount; i++)
                {
                    RaycastHit newHit = hits[i];
                    if (newHit.distance - dist > snapCoef)
                    {
                        break;
                    }
                    else
                    {
                        if (newHit.collider is SphereCollider)
                        {
                            outHitInfo = newHit;
                            break;
                        }
                        else
                        {
                            dist = newHit.distance;
                        }
                    }

                }

            }
            if (outHitInfo.collider is SphereCollider)
            {
                // All spheres sit on one object at the origin with identity rotation, so a
                // collider's center is its world position. A sphere snap replaces any axis
                // alignment.
                res = (outHitInfo.collider as SphereCollider).center;
                doSnap = true;
                snapType = 1;
            }
            else if (outHitInfo.collider is CapsuleCollider)
            {
                // Capsule axes point along the transform's up. sPoint and ePoint are the ends of
                // the segment, and the ray runs from ePoint toward sPoint.
                CapsuleCollider ccol = outHitInfo.collider as CapsuleCollider;
                Vector3 
                    sPoint = outHitInfo.transform.position + outHitInfo.transform.up * ccol.height * 0.5f;
                ePoint = outHitInfo.transform.position - outHitInfo.transform.up * ccol.height * 0.5f;

                Ray ray = new Ray(ccol.transform.position - ccol.transform.up * ccol.height * 0.5f, ccol.transform.up);


                bool rf = false;

                    // If an axis was aligned, the line is intersected with the plane through res
                    // normal to that axis, checked in the order z, x, y. The intersection is used
                    // only if it lies within snapCoef of res.
                    if (snappedZ)
                    {
                        if (RaycastPlane(res, Vector3.forward, ray, snapCoef, out Vector3 zsect))
                        {
                            res = zsect;
                            rf = true;
                        }
                    }
                    else if (snappedX)
                    {
                        if (RaycastPlane(res, Vector3.right, ray, snapCoef, out Vector3 xsect))
                        {
                            res = xsect;
                            rf = true;
                        }
                    }
                    else if (snappedY && RaycastPlane(res, Vector3.up, ray, snapCoef, out Vector3 ysect))
                    {
                        res = ysect;
                        rf = true;
                    }
                    // Without a usable plane hit, the hit point is projected onto the line's axis.
                    if (!rf)
                    {
                    res = ccol.transform.position + Vector3.Project(outHitInfo.point - 
                        ccol.transform.position, ccol.transform.up);
                }

                // A point from NearIntersectByGlobalAxes, computed from the segment together with
                // startPoint's position (or the origin) and res, replaces res only when it lies
                // within snapCoef of it.
                if (Intersections.NearIntersectByGlobalAxes(sPoint, ePoint,
                    startPoint != null ? startPoint.pos : Vector3.zero, res,
                    out Vector3 secRes, 0.001f, 100))
                {

                    if ((res - secRes).magnitude < snapCoef)
                        res = secRes;
                }


                snapType = 2;
                doSnap = true;
            }
        }
        // The surface fallback runs only if nothing snapped before, including axis alignment. Its
        // result starts at the surface hit point.
        if (!doSnap && Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition),
            out outHitInfo, 1000, maskForSecondCast))
        {
            res = outHitInfo.point;
            MeshCollider mc = outHitInfo.collider as MeshCollider;

            if (mc != null && outHitInfo.triangleIndex >= 0)
            {
                Transform meshT = outHitInfo.transform;
                if (mc.sharedMesh != null)//it could be dynamic
                {

                    Mesh mesh = mc.sharedMesh;
                    Vector3[] vertices = mesh.vertices;
                    int[] triangles = mesh.triangles;
                    // A triangle index outside the mesh's triangle list is logged and the plain
                    // hit point is returned.
                    if (outHitInfo.triangleIndex * 3 >= triangles.Length ||
                        outHitInfo.triangleIndex * 3 + 1 >= triangles.Length ||
                        outHitInfo.triangleIndex * 3 + 2 >= triangles.Length)
                    {
                        POPObject po = CUtility.GetPOPObject(outHitInfo.collider.gameObject);
                        Debug.LogErrorFormat("Invalid triangle index for mesh: {0} lotId: {1}",
                            outHitInfo.collider.name,
                            po != null && po.lot != null ? po.lot.id : "NULL");
                        snapType = doSnap ? 1 : 0;
                        if (snapToZeroByY) res.y = 0f;
                        return res;

                    }
                    // The triangle's vertices are taken to world space through the hit transform.
                    Vector3 p1 = meshT.TransformPoint(vertices[triangles[outHitInfo.triangleIndex * 3]]);
                    Vector3 p2 = meshT.TransformPoint(vertices[triangles[outHitInfo.triangleIndex * 3 + 1]]);
                    Vector3 p3 = meshT.TransformPoint(vertices[triangles[outHitInfo.triangleIndex * 3 + 2]]);

                    float m1 = Vector3.Distance(p1, res),
                          m2 = Vector3.Distance(p2, res),
                          m3 = Vector3.Distance(p3, res);

                    float min = Mathf.Min(m1, Mathf.Min(m2, m3));
                    if (min <= snapCoef && min < minMag) 
                    {
                        minMag = min;

                        // Ties go to p1, then p2, then p3.
                        if (min == m1)
                        {
                            doSnap = true;
                            snapType = 1;
                            res = p1; 
                        }
                        else if (min == m2)
                        {
                            doSnap = true;
                            snapType = 1;
                            res = p2;
                        }
                        else
                        {
                            doSnap = true;
                            snapType = 1;
                            res = p3;
                        }
                    }
                }
            }
        }
        #region gl lines

        // For each aligned axis, a hint line runs through res in the direction of the aligned
        // point, extended 100 times both ways. For example, res (2,0,3) and xPoint (2,0,1) give
        // shift (0,0,200).
        if (snappedX)
        {
            Vector3 shift = (res - xPoint) * 100f;
            if (URGui.in2D) shift.y = 0;
            // The lambda captures the variable res, so the y reset applied after this also applies
            // to the drawn line.
            GLDrawer.AddDrawer(() =>
            {
                GL.Begin(GL.LINES);
                GL.Color(UGlobalParameters.handler.dragHintColor);
                GL.Vertex(res + shift);
                GL.Vertex(res - shift);
                GL.End();
            });
        }
        if (snappedZ)
        {
            Vector3 shift = (res - zPoint) * 100f;
            if (URGui.in2D) shift.y = 0;
            GLDrawer.AddDrawer(() =>
            {
                GL.Begin(GL.LINES);
                GL.Color(UGlobalParameters.handler.dragHintColor);
                GL.Vertex(res + shift);
                GL.Vertex(res - shift);
                GL.End();
            });
        }
        if (snappedY)
        {
            Vector3 shift = (res - yPoint) * 100f;
                GLDrawer.AddDrawer(() =>
            {
                GL.Begin(GL.LINES);
                GL.Color(UGlobalParameters.handler.dragHintColor);
                GL.Vertex(res + shift);
                GL.Vertex(res - shift);
                GL.End();
            });
        }

        #endregion
        // Applied last, so every snap path returns a point on y = 0 when requested.
        if (snapToZeroByY)
        {
            res.y = 0;
        }

        #region RETURN

        return res; 
        #endregion
    }

    /// <summary>
    /// Intersects the ray with the plane through pPos that has normal pNormal. It returns true only
    /// for an intersection within snapCoef of pPos, although res still holds a farther
    /// intersection. With no intersection, res is pPos.
    /// </summary>
    public static bool RaycastPlane(Vector3 pPos, Vector3 pNormal, Ray ray, 
        float snapCoef, out Vector3 res)
    {
        Plane plane = new Plane(pNormal, pPos);
        float hit;
        if (plane.Raycast(ray, out hit))
        {
            res = ray.GetPoint(hit);
            return (pPos - res).magnitude <= snapCoef;
        }
        res = pPos;
        return false;
    }
    /// <summary>
    /// Gets the nearest snap point along the given direction.
    /// </summary>
    public static Vector3 GetSnapPointByDirection(Vector3 mPos, Vector3 direction, Vector3 normal,
        bool snapToZeroByY = true)
    {
        // Casts from mPos both ways along direction against the snap layer. Each sphere hit gives
        // an offset equal to the projection of (center minus mPos) onto normal, so the point moves
        // only along normal. For example, mPos at the origin, normal (1,0,0) and a sphere at
        // (0.3,0,5) give (0.3,0,0). When both sides hit, the smaller offset wins.
        Vector3 res = mPos;
        bool s = false;
        // Holding Control skips all snapping. This method does not check EditSettings.MoveSnaps.
        if (HotKeysManager.ControlDown)
        {
            if (snapToZeroByY) res.y = 0f;
            return res;
        }

        Vector3 resPos = mPos;
        bool leftSnapped = false;
        if (Physics.Raycast(mPos, direction, out RaycastHit hitLeft, 1000f, maskSnapPoint))
        {
            if (hitLeft.collider is SphereCollider)
            {
                resPos = Vector3.Project((hitLeft.collider as SphereCollider).center - mPos, normal);

                leftSnapped = true;
                s = true;
            }
        }
        Vector3 resPos2 = mPos;
        bool rightSnapped = false;
        if (Physics.Raycast(mPos, -direction, out hitLeft, 1000f, maskSnapPoint))
        {
            if (hitLeft.collider is SphereCollider)
            {
                resPos2 = Vector3.Project((hitLeft.collider as SphereCollider).center - mPos, normal);

                rightSnapped = true;
                s = true;
            }
        }
        if (leftSnapped && rightSnapped)
        {
            res = (Vector3.SqrMagnitude(resPos) < Vector3.SqrMagnitude(resPos2) ? resPos : resPos2) + mPos;
        }
        else if (leftSnapped) res = resPos + mPos;
        else if (rightSnapped) res = resPos2 + mPos;

        if (s)
        {
            // The hint line runs along direction, flattened to the horizontal.
            Vector3 shift = direction * 100f;
            shift.y = 0;
            GLDrawer.AddDrawer(() =>
            {
                GL.Begin(GL.LINES);
                GL.Color(UGlobalParameters.handler.dragHintColor);
                GL.Vertex(res + shift);
                GL.Vertex(res - shift);
                GL.End();
            });
        }
        if (snapToZeroByY) res.y = 0f;
        return res;
    }

    #region Snaps collider
    /// <summary>
    /// snapPoints holds candidate points. snapLines holds consecutive endpoint pairs.
    /// globalSnapPoints holds points used only for axis alignment. snapGoses holds every created
    /// object, starting with the sphere holder goSphers.
    /// </summary>
    static List<Vector3> snapPoints = null;
    static List<Vector3> snapLines = null;
    static List<Vector3> globalSnapPoints = null;
    static List<GameObject> snapGoses = null;
    static GameObject goSphers = null;

    /// <summary>
    /// ControlSizeOfSnaps loops while this is true, and ClearSnapPoints sets it false.
    /// </summary>
    static bool controlSizeEnable = false;

    /// <summary>
    /// Sets the masks, resets the lists and gathers snap geometry. It uses WallsPlansManager when
    /// that is enabled; otherwise it gathers from the floor's straight walls (corners, end
    /// midpoints, end edges and holes), from furniture extents and from other figures' points. In
    /// 3D, the wall points are repeated at wall height and vertical edges are added.
    /// </summary>
    public static void CreateSnapPoints(Floor floor, Vector3[] globalPoints = null)
    {
        maskSnapPoint = LayerMask.GetMask("SnapPoint");
        maskForSecondCast = FUtilities.RemoveLayersFromMask(URGui.in3D ? URGui.mask3D : URGui.mask2D, 
            new int[] { LayerMask.NameToLayer("UI") });
        
        snapPoints = new List<Vector3>();
        snapLines = new List<Vector3>();
        globalSnapPoints = new List<Vector3>();

        if (globalPoints != null) globalSnapPoints.AddRange(globalPoints);

        if (WallsPlansManager.Enabled)
        {
            WallsPlansManager.GetSnapPoints(ref snapPoints, ref snapLines);
        }
        else if (floor != null)
        {
            if (floor.walls != null)
                for (int i = 0; i < floor.walls.Count; i++)
                {
                    UFWallsPlan wall = floor.walls[i];
                    // Curved walls contribute no points.
                    if (wall == null || wall.curve) continue;

                    snapPoints.AddIfNotContains(wall.p1x);
                    snapPoints.AddIfNotContains(wall.p2x);
                    snapPoints.AddIfNotContains(wall.p3x);
                    snapPoints.AddIfNotContains(wall.p4x);

                    snapPoints.AddIfNotContains(wall.p1);
                    snapPoints.AddIfNotContains(wall.p2);
                    snapPoints.AddIfNotContains(wall.p3);
                    snapPoints.AddIfNotContains(wall.p4);


                    // Midpoints of the p1 to p4 and p2 to p3 edges. The same pairs are added as
                    // snap lines.
                    snapPoints.AddIfNotContains((wall.p1 + wall.p4) * 0.5f);
                    snapPoints.AddIfNotContains((wall.p2 + wall.p3) * 0.5f);

                    snapLines.Add(wall.p1);
                    snapLines.Add(wall.p4);
                    snapLines.Add(wall.p2);
                    snapLines.Add(wall.p3);



                    if (URGui.in3D)
                    {
                        Vector3 shift = Vector3.up * wall.height;
                        snapPoints.AddIfNotContains(wall.p1x + shift);
                        snapPoints.AddIfNotContains(wall.p2x + shift);
                        snapPoints.AddIfNotContains(wall.p3x + shift);
                        snapPoints.AddIfNotContains(wall.p4x + shift);

                        snapPoints.AddIfNotContains(wall.p1 + shift);
                        snapPoints.AddIfNotContains(wall.p2 + shift);
                        snapPoints.AddIfNotContains(wall.p3 + shift);
                        snapPoints.AddIfNotContains(wall.p4 + shift);

                        snapPoints.AddIfNotContains((wall.p1 + wall.p4) * 0.5f + shift);
                        snapPoints.AddIfNotContains((wall.p2 + wall.p3) * 0.5f + shift);

                        snapLines.Add(wall.p1);
                        snapLines.Add(wall.p1 + shift);
                        snapLines.Add(wall.p2);
                        snapLines.Add(wall.p2 + shift);
                        snapLines.Add(wall.p4);
                        snapLines.Add(wall.p4 + shift);
                        snapLines.Add(wall.p3);
                        snapLines.Add(wall.p3 + shift);
                    }

                    List<UFHole> holesOnWall = wall.Holes;
                    for (int i1 = 0; i1 < holesOnWall.Count; i1++)
                    {
                        UFHole hole = holesOnWall[i1];
                        if (hole == null) continue;
                        // In 2D, each hole adds six points around its local position: four
                        // rectangle corners from half its size and half the wall width, plus the
                        // centers of both faces. In 3D it adds the border mesh's vertices.
                        if (URGui.in2D)
                        {
                            Vector3 pos = hole.thisTransform.localPosition;
                            Vector3 shiftX = hole.thisTransform.right * hole.Size.x * 0.5f;
                            Vector3 shiftZ = hole.thisTransform.forward * hole.myWall.width * 0.5f;
                            snapPoints.AddIfNotContains(pos + shiftX + shiftZ);
                            snapPoints.AddIfNotContains(pos + shiftX - shiftZ);
                            snapPoints.AddIfNotContains(pos - shiftX - shiftZ);
                            snapPoints.AddIfNotContains(pos - shiftX + shiftZ);
                            snapPoints.AddIfNotContains(pos + shiftZ);
                            snapPoints.AddIfNotContains(pos - shiftZ);
                        }
                        else if (hole.holeBorder != null)
                        {
                            MeshFilter mf = hole.holeBorder.GetComponent<MeshFilter>();
                            if (mf != null && mf.sharedMesh != null) snapPoints.AddRange(mf.sharedMesh.vertices);
                        }

                    }
                }
            if (floor.furnitures != null)
                for (int i = 0; i < floor.furnitures.Count; i++)
                {
                    FurnitureControl fc = floor.furnitures[i];
                    if (fc == null) continue;

                    // Only axes with scale above 0.1 add half-extent points, and corners need
                    // both. For example, scale x 0.8 and z 0.05 give two points 0.4 either side
                    // along right, plus the center.
                    if (fc.transform.localScale.x > 0.1f)
                    {
                        snapPoints.AddIfNotContains(fc.transform.position +
                             fc.transform.right * fc.transform.localScale.x * 0.5f);
                        snapPoints.AddIfNotContains(fc.transform.position -
                             fc.transform.right * fc.transform.localScale.x * 0.5f);
                    }

                    if (fc.transform.localScale.z > 0.1f)
                    {
                        snapPoints.AddIfNotContains(fc.transform.position +
                             fc.transform.forward * fc.transform.localScale.z * 0.5f);
                        snapPoints.AddIfNotContains(fc.transform.position -
                             fc.transform.forward * fc.transform.localScale.z * 0.5f);

                    }
                    if (fc.transform.localScale.z > 0.1f && fc.transform.localScale.x > 0.1f)
                    {

                        snapPoints.AddIfNotContains(fc.transform.position +
                             fc.transform.forward * fc.transform.localScale.z * 0.5f +
                             fc.transform.right * fc.transform.localScale.x * 0.5f);

                        snapPoints.AddIfNotContains(fc.transform.position -
                             fc.transform.forward * fc.transform.localScale.z * 0.5f +
                             fc.transform.right * fc.transform.localScale.x * 0.5f);

                        snapPoints.AddIfNotContains(fc.transform.position +
                             fc.transform.forward * fc.transform.localScale.z * 0.5f -
                             fc.transform.right * fc.transform.localScale.x * 0.5f);

                        snapPoints.AddIfNotContains(fc.transform.position -
                             fc.transform.forward * fc.transform.localScale.z * 0.5f -
                             fc.transform.right * fc.transform.localScale.x * 0.5f);
                    }

                    snapPoints.AddIfNotContains(fc.transform.position);
                }
            snapPoints.AddRange(Figure2D.GetOtherFiguresPoints(null, floor));
        }
        CreateSnapPointsColliders();

    }
    /// <summary>
    /// Same setup as the floor overload, but it takes the point, line and global lists directly
    /// from the caller.
    /// </summary>
    public static void CreateSnapPoints(List<Vector3> _snapPoints, List<Vector3> _snapLines = null,
        Vector3[] globalPoints = null)
    {
        maskSnapPoint = LayerMask.GetMask("SnapPoint");
        maskForSecondCast = FUtilities.RemoveLayersFromMask(URGui.in3D ? URGui.mask3D : URGui.mask2D,
            new int[] { LayerMask.NameToLayer("UI") });
        
        snapPoints = new List<Vector3>();
        snapLines = new List<Vector3>();
        globalSnapPoints = new List<Vector3>();

        if (_snapPoints != null) snapPoints.AddRange(_snapPoints);
        if (_snapLines != null) snapLines.AddRange(_snapLines);
        if (globalPoints != null) globalSnapPoints.AddRange(globalPoints);

        CreateSnapPointsColliders();
    }

    /// <summary>
    /// Starts the sizing coroutine through handler, so an instance must exist.
    /// </summary>
    static void CreateSnapPointsColliders()
    {
        CreateSnapPointsColliders(snapPoints, snapLines, out snapGoses, out goSphers);
        CommonHelper.RunCoroutine(handler.ControlSizeOfSnaps());
    }
    /// <summary>
    /// One holder object at the origin carries a SphereCollider per point, with the point as its
    /// center. Each line pair gets its own object at the midpoint, with up along the segment and a
    /// capsule whose height is the segment length. _snapLines must hold whole pairs.
    /// </summary>
    public static void CreateSnapPointsColliders(List<Vector3> _snapPoints, List<Vector3> _snapLines,
            out List<GameObject> _snapGoses, out GameObject _goSphers)
    {
        _snapGoses = new List<GameObject>();
        GameObject goSphers = new GameObject("Snap_spheres");
        _goSphers = goSphers;

        goSphers.transform.position = Vector3.zero;
        goSphers.transform.rotation = Quaternion.identity;

        goSphers.layer = layerSnapPoint;

            
        _snapGoses.Add(goSphers);
        for (int i = 0; i < _snapPoints.Count; i++)
        {
            SphereCollider sc = goSphers.AddComponent<SphereCollider>();
            sc.center = _snapPoints[i];
            sc.radius = 0.048f;
        }

        if (_snapLines != null)
        {
            for (int i = 0; i < _snapLines.Count; i += 2)
            {
                Vector3 p1 = _snapLines[i];
                Vector3 p2 = _snapLines[i + 1];

                GameObject go = new GameObject("SnapLine");
                go.layer = layerSnapPoint;
                go.transform.position = (p1 + p2) * 0.5f;
                go.transform.up = (p2 - p1).normalized;
                CapsuleCollider cc = go.AddComponent<CapsuleCollider>();

                cc.height = (p2 - p1).magnitude;
                cc.radius = 0.04f;
                _snapGoses.Add(go);

            }
        }

    }

    /// <summary>
    /// Creates the list if needed and skips duplicates. CreateSnapPoints replaces the list, which
    /// drops points added earlier.
    /// </summary>
    public static void AddGlobalSnapPoint(Vector3 pos)
    {
        if (globalSnapPoints == null) globalSnapPoints = new List<Vector3>();

        globalSnapPoints.AddIfNotContains(pos);

    }
    /// <summary>
    /// The sizing loop stops on its next iteration. Destroy removes the objects at the end of the
    /// frame.
    /// </summary>
    public static void ClearSnapPoints()
    {
        controlSizeEnable = false;

        snapPoints = null;
        snapLines = null;
        globalSnapPoints = null;


        if (snapGoses != null)
            for (int i = 0; i < snapGoses.Count; i++) Destroy(snapGoses[i]);
    }
    /// <summary>
    /// Collects the colliders once, then each frame sets the radius to sizeOnScreen times
    /// orthographicSize divided by Screen.height. For an orthographic camera this spans about 15
    /// pixels; for example, 30, 5 and 1080 give about 0.139, and spheres get 0.01 extra.
    /// </summary>
    IEnumerator ControlSizeOfSnaps()
    {
        controlSizeEnable = true;
        SphereCollider[] sphs = goSphers.GetComponents<SphereCollider>();
        List<CapsuleCollider> caps = new List<CapsuleCollider>();

        if (snapGoses != null)
        {
            foreach (GameObject go in snapGoses)
            {
                caps.AddIfNotNull(go.GetComponent<CapsuleCollider>());
            }
        }

        while (controlSizeEnable)
        {
            float newRadius = sizeOnScreen * CCamera.main.orthographicSize / Screen.height;
            DI_r = newRadius;
            foreach (SphereCollider sc in sphs)
                if (sc != null)
                    sc.radius = newRadius + 0.01f;
            foreach (CapsuleCollider cc in caps)
                if (cc != null)
                    cc.radius = newRadius;

            yield return null;
        }
    }

    #endregion
    #region Debug

    /// <summary>
    /// Draws the current snap points at the live radius and each snap line pair while the object is
    /// selected.
    /// </summary>
    void OnDrawGizmosSelected()
    {

        if (snapPoints != null)
        {
            Gizmos.color = Color.yellow;
            for (int i = 0; i < snapPoints.Count; i++)
            {
                Gizmos.DrawSphere(snapPoints[i], DI_r);
            }

        }
        if (snapLines != null)
        {
            Gizmos.color = Color.yellow;
            for (int i = 0; i < snapLines.Count; i += 2)
            {
                Gizmos.DrawLine(snapLines[i], snapLines[i + 1]);
            }
        }
    }

    /// <summary>
    /// Maps each color to a flat array of line endpoint pairs drawn by OnDrawGizmos.
    /// </summary>
    public static Dictionary<Color, Vector3[]> DI_lines = null;

    /// <summary>
    /// Draws nothing until DI_lines is set. Each array is read in pairs, followed by a marker at
    /// DI_spCast.
    /// </summary>
    void OnDrawGizmos()
    {
        if (DI_lines != null)
        {
            foreach (var p in DI_lines)
            {
                Gizmos.color = p.Key;
                Vector3[] lns = p.Value;
                for (int i = 0; i < lns.Length; i += 2)
                {
                    Gizmos.DrawLine(lns[i], lns[i + 1]);

                }
            }
            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(DI_spCast, 0.02f);
        }
    }

    #endregion

    #endregion
}
