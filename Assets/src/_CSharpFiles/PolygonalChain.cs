/*
 * Keeps a polyline drawing on a floor plan in step with its list of points. Every edit funnels
 * into UpdateParams, which pushes the style and points into the rendered line, places and scales
 * the two end markers, rebuilds the pick collider and recomputes length and colour. Moves and
 * drags shift only the transform at first. ResetTransformPosition then folds the horizontal offset
 * into the points and puts the transform back at base height. Serialization snapshots the style
 * and cloned points, and UpdateFromFS restores them and then reapplies sorting and options.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using static CUtility;
using static FUtilities;
using static UnityEngine.Mathf;

public class PolygonalChain : SurfacedObject
{
    /// <summary>
    /// End marker kinds for the first and last point, read by UpdatePointTypes and
    /// RecalcLineEndPoints.
    /// </summary>
    public int p1Type = 0;
    public int p2Type = 0;
    /// <summary>
    /// Drawing order on the floor; UpdateColliderPosBySorting turns it into the collider's height.
    /// </summary>
    public int sortIndex = 0;
    public UILineType LineType { get; set; }

    public UI3DLines uiPolyLine;

    /// <summary>
    /// Marker transforms at the first (a1) and last (a2) point; a2 gets a negated x scale.
    /// </summary>
    public RectTransform a1, a2;
    public List<Graphic> lineGraphics;

    public MeshCollider lineCol;

    public CanvasGroup myCg;

    /// <summary>
    /// One Line per segment, holding a mid-segment handle; rebuilt by CreateLines.
    /// </summary>
    public List<Line> lines;

    private GameObject root2DObject;

    public float lineLength = 0f;

    /// <summary>
    /// Y euler angle from the previous RotateByPlan call, so each call applies only the change
    /// since then.
    /// </summary>
    private Vector3 tempEul;
    /// <summary>
    /// True only while DragIE is running its loop.
    /// </summary>
    public bool dragged;

    /// <summary>
    /// Resolved on first use and cached; all root-space conversions below go through it.
    /// </summary>
    GameObject Root2DObject
    {
        get
        {
            if (root2DObject == null)
            {
                root2DObject = DrawingObject.GetRootDrawingObject(gameObject, myFloor);
            }

            return root2DObject;
        }
    }

    public override Vector3 LocalPosition
    {
        get
        {
            return Root2DObject.transform.TransformPoint(transform.position);
        }
    }

    public List<FSPolyLinePoint> linePoints = null;

    /// <summary>
    /// Box around all points, seeded at the first point as a 0.05 cube so a single point still has
    /// size; with no points it is the default zero box at the origin.
    /// </summary>
    public override Bounds BBounds
    {
        get
        {
            Bounds b = new Bounds();
            for (int i = 0; i < linePoints.Count; i++)
            {
                if (i == 0)
                {
                    b = new Bounds(linePoints[i].pos, Vector3.one * 0.05f);
                }
                else
                {
                    b.Encapsulate(linePoints[i].pos);
                }
            }

            return b;
        }
    }

    /// <summary>
    /// Same box as BBounds but with its centre dropped to y = 0, so Center and DragCenter take
    /// their height from the transform.
    /// </summary>
    public Bounds realBounds
    {
        get
        {
            Bounds b = new Bounds();
            for (int i = 0; i < linePoints.Count; i++)
            {
                if (i == 0)
                {
                    b = new Bounds(linePoints[i].pos, Vector3.one * 0.05f);
                }
                else
                {
                    b.Encapsulate(linePoints[i].pos);
                }
            }
            b.center = new Vector3(b.center.x, 0f, b.center.z);
            return b;
        }
    }

    public override Vector3 Size
    {
        get
        {
            return BBounds.size;
        }
    }

    public override Vector3 Center
    {
        get
        {
            return realBounds.center + transform.localPosition;
        }
    }

    public override Vector3 DragCenter
    {
        get
        {
            return realBounds.center + transform.position;
        }
    }

    public int P1TypeUIIndex
    {
        get
        {
            return p1Type;
        }
    }
    public int P2TypeUIIndex
    {
        get
        {
            return p2Type;
        }
    }
    /// <summary>
    /// Hides through the canvas group's alpha as well as the base flag.
    /// </summary>
    public override bool Hidden
    {
        get
        {
            return base.Hidden;
        }
        set
        {
            base.Hidden = value;
            if (myCg != null)
            {
                myCg.alpha = value ? 0f : 1f;
            }
        }
    }

    public override string SuperTypeAlias
    {
        get
        {
            return "drawings";
        }
    }


    /// <summary>
    /// The length suffix appears only in administrator mode, formatted to two decimals.
    /// </summary>
    public override string Caption
    {
        get
        {
            return LanguageManager.GetTranslateWord("polygonal chain") + (HiddenControlPanel.AdministaratorModeEnabled ? string.Format("\nLength: {0:f2}m", LineLength) : "");
        }
    }

    /// <summary>
    /// Sum of segment lengths; for points (0,0,0), (3,0,0), (3,0,4) it is 3 + 4 = 7. Fewer than two
    /// points gives 0.
    /// </summary>
    public float LineLength
    {
        get
        {
            float result = 0f;
            for (int i = 0; i < linePoints.Count - 1; i++)
            {
                result += (linePoints[i].pos - linePoints[i + 1].pos).magnitude;
            }
            return result;
        }
    }

    /// <summary>
    /// True as soon as any single point lies outside the space limit.
    /// </summary>
    public override bool IsOutOfLimit
    {
        get
        {
            for (int i = 0; i < linePoints.Count; i++)
            {
                if (SpaceLimiter.OutOfLimit(linePoints[i].pos))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public Color LineColor
    {
        get;
        set;
    } = Color.black;

    /// <summary>
    /// One value drives the line width, the marker scale and the marker line widths.
    /// </summary>
    public float LineThinckness
    {
        get;
        set;
    } = 2f;

    public Vector3 P1
    {
        get
        {
            return Root2DObject.transform.TransformPoint(P1W);
        }
    }

    public Vector3 P2
    { 
        get
        {
            return Root2DObject.transform.TransformPoint(P2W);
        }
    }
    public Vector3 P1Local
    {
        get
        {
            return transform.InverseTransformPoint(P1W);
        }
    }
    public Vector3 P2Local
    {
        get
        {
            return transform.InverseTransformPoint(P2W);
        }
    }
    /// <summary>
    /// First point lifted by the transform's local height; with no points it returns the zero
    /// vector.
    /// </summary>
    public Vector3 P1W
    { 
        get
        {
            if (linePoints == null || linePoints.Count < 1)
            {
                return Vector3.zero;
            }
            return linePoints[0].pos + Vector3.up * transform.localPosition.y;
        }
    }

    /// <summary>
    /// Last point lifted the same way; it needs at least two points, so a single-point chain
    /// returns the zero vector.
    /// </summary>
    public Vector3 P2W
    {
        get
        {
            if (linePoints == null || linePoints.Count < 2)
            {
                return Vector3.zero;
            }
            return linePoints[linePoints.Count - 1].pos + Vector3.up * transform.localPosition.y;
        }
    }

    /// <summary>
    /// Points in this transform's local space with y flattened, as the rendered line expects.
    /// </summary>
    private Vector3[] LocalPoints
    {
        get
        {
            if (linePoints == null)
            {
                return new Vector3[0];
            }
            Vector3[] result = new Vector3[linePoints.Count];
            for (int i = 0; i < linePoints.Count; i++)
            {
                result[i] = ToUILocalPoint(linePoints[i].pos);
            }
            return result;
        }
    }

    Vector3 ToUILocalPoint(Vector3 p)
    {
        var v = transform.InverseTransformPoint(p);
        v.y = 0;
        return v;
    }

    public Vector3[] GlobalPoints
    {
        get
        {
            if (linePoints == null)
            {
                return new Vector3[0];
            }
            Vector3[] result = new Vector3[linePoints.Count];
            for (int i = 0; i < linePoints.Count; i++)
            {
                result[i] = linePoints[i].pos;
            }
            return result;
        }
    }

    /// <summary>
    /// Moves the horizontal part of the transform offset into the points, e.g. local position (2,
    /// 0.1, -1) adds (2, 0, -1) to every point, and sets the transform to the floor's base height.
    /// The shape stays where it was dragged. Every drag and simple move ends here.
    /// </summary>
    public void ResetTransformPosition()
    {
        Vector3 delta = transform.localPosition;
        delta.y = 0f;
        transform.localPosition = DrawingManager.BaseHeight(myFloor);
        for (int i = 0; i < linePoints.Count; i++)
        {
            linePoints[i].pos += delta;
        }
        UpdateParams();
    }

    void SetSortingIndex(int val)
    {
        sortIndex = val;
        UpdateColliderPosBySorting();
    }
    /// <summary>
    /// Central refresh. The order matters: UpdatePointTypes sets the marker scales that
    /// RecalcLineEndPoints reads, and UpdateCollider uses Center, which depends on the points just
    /// set.
    /// </summary>
    public void UpdateParams()
    {
        uiPolyLine.lineType = LineType;
        uiPolyLine.color = LineColor;
        // Screen mode takes pixels, world mode takes units: thickness 2 gives 4 or 0.02.
        if (uiPolyLine.UpdateWidthByScreen)
        {
            uiPolyLine.screenLineWidth = LineThinckness * 2f;
        }
        else
        {
            uiPolyLine.lineWidth = LineThinckness * 0.01f;
        }
        uiPolyLine.points = LocalPoints;

        uiPolyLine.closed = false;

        uiPolyLine.Recalc();

        // Markers are aimed only when there are two or more points, since each needs a neighbour
        // to give a direction.
        if (linePoints != null && linePoints.Count > 1)
        {
            a1.localPosition = P1Local;
            a2.localPosition = P2Local;
            Vector3 normal = (linePoints[0].pos - linePoints[1].pos).normalized;
            // Both markers look straight down; a1's up vector is built from the direction pointing
            // out past the first point, and a2 uses the opposite cross because its x scale is
            // mirrored.
            a1.rotation = Quaternion.LookRotation(-Vector3.up, Vector3.Cross(Vector3.up, normal));

            normal = (linePoints[linePoints.Count - 1].pos - linePoints[linePoints.Count - 2].pos).normalized;
            a2.rotation = Quaternion.LookRotation(-Vector3.up, Vector3.Cross(-Vector3.up, normal));
        }

        UpdatePointTypes(a1, p1Type);
        UpdatePointTypes(a2, p2Type);
        UpdateLineColor();
        RecalcLineEndPoints();
        UpdateMyRoom();
        UpdateCollider();
        UpdateLength();
        ChooseColor();
    }

    /// <summary>
    /// Caches the same sum as LineLength in the public field.
    /// </summary>
    void UpdateLength()
    {
        lineLength = 0f;
        for (int i = 0; i < linePoints.Count - 1; i++)
        {
            lineLength += (linePoints[i].pos - linePoints[i + 1].pos).magnitude;
        }
    }

    /// <summary>
    /// For end type 0 the rendered end is pulled back along its segment by 4.5 times the marker's x
    /// scale. With thickness 2 the scale is 0.04, so the shift is 0.18. a2's negative x scale makes
    /// the last point move inward too. Chains with fewer than two points are left as they are.
    /// </summary>
    void RecalcLineEndPoints()
    {
        if (linePoints.Count < 2)
        {
            return;
        }

        if (p1Type == 0)
        {
            Vector3 normal = (linePoints[1].pos - linePoints[0].pos).normalized;

            uiPolyLine.points[0] = ToUILocalPoint(linePoints[0].pos) + normal * a1.localScale.x * 4.5f;
        }

        if (p2Type == 0)
        {
            Vector3 normal = (linePoints[linePoints.Count - 1].pos - linePoints[linePoints.Count - 2].pos).normalized;

            uiPolyLine.points[uiPolyLine.points.Length - 1] = ToUILocalPoint(linePoints[linePoints.Count - 1].pos) + normal * a2.localScale.x * 4.5f;
        }

        uiPolyLine.Recalc();
    }

    void UpdateLineColor()
    {
        if (lineGraphics != null)
        {
            for (int i = 0; i < lineGraphics.Count; i++)
            {
                if (lineGraphics[i] != null)
                {
                    lineGraphics[i].color = LineColor;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the collider's horizontal position and replaces its root-space height with the one
    /// DrawingManager gives for sortIndex on this floor.
    /// </summary>
    public void UpdateColliderPosBySorting()
    {
        Vector3 localPos = Root2DObject.transform.InverseTransformPoint(lineCol.transform.position);
        localPos.y = DrawingManager.GetColliderSortedYPosition(sortIndex, myFloor);
        lineCol.transform.localPosition = transform.InverseTransformPoint(Root2DObject.transform.TransformPoint(localPos));
    }
    /// <summary>
    /// Casts down from one unit above the first point, up to 100 units and only against the floor
    /// layer. A room belonging to a different floor counts as none.
    /// </summary>
    public override void UpdateMyRoom()
    {
        if (linePoints == null || linePoints.Count == 0)
        {
            return;
        }
        if (Physics.Raycast(linePoints[0].pos + Vector3.up, -Vector3.up, out RaycastHit hit, 100f, 1 << LayerMask.NameToLayer("floor")))
        {
            Room r = hit.collider.gameObject.GetPOPObject() as Room;
            if (r != null && r.myFloor != null && r.myFloor.id != myFloor.id)
            {
                r = null;
            }
            myRoom = r;
        }
        else
        {
            myRoom = null;
        }
    }
    /// <summary>
    /// Builds one flat quad per segment around the line at the collider's height. The half-width
    /// scales with UI scale and orthographic size per screen pixel, so the band keeps a
    /// near-constant on-screen width. For example, scale 1, size 5 and height 1000 give 0.05 on
    /// each side.
    /// </summary>
    private void UpdateCollider()
    {
        lineCol.transform.position = Center;
        MeshCreator meshCreator = new MeshCreator();
        meshCreator.StartNew();

        List<Vector3> verts = new List<Vector3>();
        float width = 10f * GLobalUI.GlobalUIScale * CCamera.current.orthographicSize / Screen.height;
        for (int i = 0; i < linePoints.Count - 1; i++)
        {
            verts = new List<Vector3>();

            Vector3 v1 = Root2DObject.transform.InverseTransformPoint(linePoints[i].pos);
            v1.y = lineCol.transform.position.y;
            Vector3 v2 = Root2DObject.transform.InverseTransformPoint(linePoints[i + 1].pos);
            v2.y = lineCol.transform.position.y;

            Vector3 normal = Vector3.Cross(Vector3.up, v2 - v1).normalized;

            verts.Add(v1 + normal * width);
            verts.Add(v2 + normal * width);
            verts.Add(v2 - normal * width);
            verts.Add(v1 - normal * width);

            meshCreator.AddPoly(verts, Vector3.up);
        }
        // With fewer than two points no quad is added, and the previous mesh is kept.
        if (meshCreator.VertexCount > 2)
        {
            lineCol.sharedMesh = meshCreator.Export(Vector3.zero, lineCol.transform);
        }
        UpdateColliderPosBySorting();
    }
    /// <summary>
    /// Type maps to the child to show: 1 lines, 2 circle, 0 and 3 an empty name, and any other
    /// value triangle. Only descendants whose name matches are enabled.
    /// </summary>
    public void UpdatePointTypes(Transform _point, int _type)
    {
        string _name = "";
        switch (_type)
        {
            case 0:
                break;
            case 1:
                {
                    _name = "lines";
                }
                break;
            case 2:
                {
                    _name = "circle";
                    break;
                }
            case 3:
                {
                    _name = "";
                    break;
                }
            default:
                {
                    _name = "triangle";
                    break;
                }
        }

        // Scale grows with thickness: thickness 3 with coef 0.02 gives 0.02 + 0.04 = 0.06.
        Vector3 _s = Vector3.one * (0.02f + coef * (LineThinckness - 1f));
        if (_point == a2)
        {
            _s.x *= -1f;
        }
        _point.transform.localScale = _s;

        Transform[] tr = _point.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < tr.Length; i++)
        {
            if (tr[i] != _point)
            {
                tr[i].gameObject.SetActive(tr[i].name == _name);
                if (_name.Equals("lines"))
                {
                    UILine l = tr[i].gameObject.GetComponent<UILine>();
                    if (l != null)
                    {
                        if (l.UpdateWidthByScreen)
                        {
                            l.screenLineWidth = LineThinckness * 2f;
                        }
                        else
                        {
                            // Divides by the marker scale so the width after scaling matches the
                            // main line, e.g. 0.02 / 0.04 = 0.5.
                            l.LineWidth = uiPolyLine.lineWidth / _s.y;
                        }
                    }
                }
            }
        }

    }

    public float coef = 0.02f;

    /// <summary>
    /// Destroys the old handles first, then makes one per segment. Each Line refers to the chain's
    /// own point objects, so handle edits act on linePoints directly.
    /// </summary>
    public void CreateLines()
    {
        if (lines != null)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i].Destroy();
            }
        }
        lines = new List<Line>();
        for (int i = 0; i < linePoints.Count - 1; i++)
        {
            Line l = new Line(UGlobalParameters.handler.pLineControlDrawer.middleControlPrefab);
            l.p1 = linePoints[i];
            l.p2 = linePoints[i + 1];
            l.polyChain = this;
            lines.Add(l);
        }
    }

    public class Line
    {
        public FSPolyLinePoint p1;
        public FSPolyLinePoint p2;
        public GameObject middlePoint;
        public PolygonalChain polyChain;
        public Line()
        {
        }

        /// <summary>
        /// The handle is cloned next to the prefab under the same parent and enabled.
        /// </summary>
        public Line(GameObject _MiddlePrefab)
        {
            middlePoint = Instantiate(_MiddlePrefab, _MiddlePrefab.transform.parent);
            middlePoint.SetActive(true);
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(middlePoint);
        }

        /// <summary>
        /// Places the handle at the screen position of the segment midpoint offset by the chain's
        /// position, e.g. ends (0,0,0) and (4,0,2) give midpoint (2,0,1).
        /// </summary>
        public void UpdateMiddlePointPos()
        {
            middlePoint.transform.position = CCamera.current.WorldToScreenPoint(MiddlePos + polyChain.LocalPosition);
        }

        public Vector3 MiddlePos
        {
            get
            {
                return Vector3.Lerp(p1.pos, p2.pos, 0.5f);
            }
        }

    }

    /// <summary>
    /// Rotates the points about Center by the yaw change since the last call, then moves to pos.
    /// </summary>
    public override void RotateByPlan(Vector3 pos, Vector3 eul, Vector3 direction, float an)
    {
        RotateThisAround(Center, direction, eul.y - tempEul.y);
        MoveToWorldPosition(pos);

        tempEul = eul;
    }

    private Vector3 simpleDragDelta = Vector3.zero;
    public void MovePointsBy(Vector3 shift)
    {
        for (int i = 0; i < linePoints.Count; i++)
        {
            linePoints[i].pos += shift;
        }
        UpdateParams();
    }


    /// <summary>
    /// Shifts the chain by twice the projection of (pointCenter - Center) onto normal, which puts
    /// its centre at its mirror image across the plane through pointCenter. It then reflects the
    /// points about that new centre. For example, centre x = 1 and pointCenter x = 3 give a shift
    /// of 4, landing at x = 5.
    /// </summary>
    public override void FlipByPlan(Vector3 pointCenter, Vector3 normal, bool skipInGroup = true)
    {
        float angleDelta = Vector3.Angle(transform.forward, normal);
        angleDelta = (90f - angleDelta) * Sign(Vector3.Cross(normal, transform.forward).y);
        ShiftWorldPosition(2f * Vector3.Project(pointCenter - Center, normal));
        MirrorAroundCenterWithDirection(normal);

        UpdateParams();
    }

    /// <summary>
    /// Wrapped in Before/AfterSimpleDrag so the transform move is folded back into the points.
    /// </summary>
    public override void MoveToWorldPosition(Vector3 pos)
    {
        BeforeSimpleDrag();

        Vector3 delta = pos - Center;
        transform.localPosition += transform.InverseTransformPoint(delta);

        AfterSimpleDrag();
    }

    public void MoveToPosition2(Vector3 pos)
    {
        BeforeSimpleDrag();

        Vector3 delta = pos - BBounds.center;
        transform.position += delta;

        AfterSimpleDrag();
    }


    public override void ShiftWorldPosition(Vector3 _shift)
    {
        BeforeSimpleDrag();
        transform.position += _shift;
        AfterSimpleDrag();
    }


    /// <summary>
    /// Rotates the stored points themselves about _center rather than the transform, then
    /// refreshes.
    /// </summary>
    public override void RotateThisAround(Vector3 _center, Vector3 _axis, float _angle)
    {
        for (int i = 0; i < linePoints.Count; i++)
        {
            linePoints[i].pos = Quaternion.AngleAxis(_angle, _axis) * (linePoints[i].pos - _center) + _center;
        }
        UpdateParams();
    }

    public void MirrorAroundCenterWithDirection(Vector3 axis)
    {
        Vector3 center = Center;



        for (int i = 0; i < linePoints.Count; i++)
        {
            linePoints[i].pos = ReflectPointOverAxis(linePoints[i].pos, center, axis);
        }

        UpdateParams();
    }

    /// <summary>
    /// Vector3.Reflect mirrors across the plane whose normal is axis: with axis +x, an offset
    /// (2,0,1) becomes (-2,0,1).
    /// </summary>
    private Vector3 ReflectPointOverAxis(Vector3 point, Vector3 center, Vector3 axis)
    {
        Vector3 reflectedPoint = Vector3.Reflect(point - center, axis.normalized);
        return center + reflectedPoint;
    }

    public override void SetYRotation(float _ange)
    {
    }

    /// <summary>
    /// Keeps the horizontal offset between the transform and the mouse's plane point so the shape
    /// does not jump to the cursor.
    /// </summary>
    public override void StartDrag()
    {
        Vector3 d = transform.position - MouseRayToPlanePos;
        d.y = 0f;
        StartCoroutine(DragIEMan(d));
    }
    /// <summary>
    /// Collects an undo group: the initial state, any selection change, then whatever the drag adds
    /// such as a clone, committed after the drag ends.
    /// </summary>
    IEnumerator DragIEMan(Vector3 d)
    {
        URList urs = new URList();
        InitURState();

        var u = new URList(
            MultiselectManager.CheckAddSelect(this)
        );
        urs.Add(u);
        yield return DragIE(d, false, urs);
        CheckAddUR(urs);
    }
    /// <summary>
    /// Each frame it waits, reads the mouse and follows it. With checkSelected it runs only for a
    /// selected or multi-selected chain.
    /// </summary>
    public IEnumerator DragIE(Vector3 _d, bool checkSelected, URList urs = null)
    {
        if (UGlobalParameters.DisableDragAndDrop)
        {
            yield break;
        }
        if (checkSelected && !isSelected && !msSelected)
        {
            yield break;
        }
        dragged = true;
        bool cloned = false;
        Vector3 savedPos = transform.localPosition;
        Vector3 saveEuler = eulerOf3DObject;
        Vector3 begPlaneMousePos = MouseOrbit.FramedScreenMousePosition;
        while (true)
        {
                yield return null;

                var mousePos = MouseOrbit.FramedScreenMousePosition;

                // Shift constrains the movement along a screen axis measured from the press
                // position.
                if (HotKeysManager.ShiftDown)
                {
                    mousePos = DragHelper.ProjectByScreenAxis(begPlaneMousePos, mousePos, this.Center);
                }

                var newPos = ScreenPointToPlanePos(mousePos) + _d; 
                if (this == null)
            {
                dragged = false;
                yield break;
            }
            // Alt clones at most once per drag, leaving a copy at the starting position; its undo
            // entry joins urs when given, or goes straight into the undo history.
            if (HotKeysManager.AltDown && !cloned)
            {
                yield return OnlyCloneThis(savedPos, saveEuler, (clon) => { 
                    if (urs != null) 
                    { 
                        urs.Add(new URAddPOPObj(clon, true));
                    }
                    else
                    {
                        UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(clon, true)); 
                    } 
                });
                cloned = true;
            }
            if (InputVCR.handler.GetMouseButtonUp(0) && GLobalUI.enableGlobalUI)
            {
                if (IsOutOfLimit)
                {
                    DestroyThis();
                    break;
                }
                else
                {
                    break;
                }
            }
            // Targets outside the space limit are skipped, so the shape stays at the last valid
            // spot.
            if (!SpaceLimiter.OutOfLimit(newPos))
            {
                Drag(newPos);
            }
        }

        // A chain still out of limit when the drag ends is destroyed. After a clone, the moved
        // distance goes to the clipboard.
        if (IsOutOfLimit)
        {
            DestroyThis();
        }
        else if (cloned)
        {
            ClipboardManager.AddToClipBoard(transform.localPosition - savedPos);
        }

        dragged = false;
        // Only the transform moved during the loop; this writes the move into the points.
        ResetTransformPosition();
    }

    public override void BeforeSimpleDrag()
    {
        // Stores the bounds centre in root space; SimpleDrag subtracts it from each target.
        simpleDragDelta = Root2DObject.transform.InverseTransformPoint(BBounds.center);
    }

    public override void SimpleDrag(Vector3 pos)
    {
        Drag(pos - simpleDragDelta);
    }

    public override void AfterSimpleDrag()
    {
         ResetTransformPosition();
    }

    public override void MoveToPosition(Vector3 pos)
    {
        base.MoveToPosition(pos);

        ResetTransformPosition();
    }

    public void MSSetupLineThickness(float _t)
    {
        LineThinckness = _t;
        UpdateParams();
    }

    public void MSSetupLineType(int _type)
    {
        LineType = (UILineType)_type;
        UpdateParams();
    }

    public void MSSetupLeftArrowType(int _type)
    {
        p1Type = _type;
        UpdateParams();
    }

    public void MSSetupRightArrowType(int _type)
    {
        p2Type = _type;
        UpdateParams();
    }

    /// <summary>
    /// Sets the transform from the floor's base height plus the offset, converted into root-local
    /// space; the points are untouched until ResetTransformPosition.
    /// </summary>
    void Drag(Vector3 _d)
    {
        transform.localPosition = Root2DObject.transform.InverseTransformPoint(DrawingManager.BaseHeight(myFloor) + _d);
    }

    public void CheckToDelete(FSPolyLinePoint _point)
    {
        if (_point == null)
        {
            return;
        }
        for (int i = 0; i < linePoints.Count; i++)
        {
            if (_point != linePoints[i])
            {
                if (Extensions.EqualsAp(_point.pos, linePoints[i].pos))
                {
                }
            }
        }
    }

    /// <summary>
    /// Refuses to drop below two points, and ignores points not in this chain. The handles are
    /// rebuilt because the segments changed.
    /// </summary>
    public void DeletePoint(FSPolyLinePoint _point)
    {
        if (linePoints == null || linePoints.Count < 3 || _point == null || !linePoints.Contains(_point))
        {
            return;
        }
        linePoints.Remove(_point);
        UpdateParams();

        CreateLines();
    }


    /// <summary>
    /// Snapshot taken on every Unselect.
    /// </summary>
    public static FSPolygonalChain LastSelectedPolygonalChain { get; private set; } = null;

    /// <summary>
    /// Copies style and end types only; the points are kept.
    /// </summary>
    public void CopyFrom(PolygonalChain _l)
    {
        if (_l == null)
        {
            return;
        }
        LineColor = _l.LineColor;
        LineThinckness = _l.LineThinckness;
        LineType = _l.LineType;
        p1Type = _l.p1Type;
        p2Type = _l.p2Type;
        UpdateParams();
    }


    /// <summary>
    /// Multi-selection colour overrides the line colour while multi-selected.
    /// </summary>
    public override void ChooseColor()
    {
        if (msSelected)
        {
            ChooseColor(UGlobalParameters.handler.multiSelectColor);
        }
        else
        {
            ChooseColor(LineColor);
        }

    }

    public override void ChooseColor(Color col)
    {
        base.ChooseColor(col);
        if (uiPolyLine != null)
        {
            uiPolyLine.color = col;
            uiPolyLine.Recalc();
        }

    }


    /// <summary>
    /// In a view-only flat it stops after base selection. The per-point editor appears only when
    /// this chain is the sole selection.
    /// </summary>
    public override void Select()
    {
        base.Select();

        if (myFloor.myFlat.ViewOnly)
        {
            return;
        }

        PlanObjectGUI.ShowSettingsFor(this);

        if (MultiselectManager.SelectedOnlyContains(this))
        {
            UGlobalParameters.handler.pLineControlDrawer.SetLine(this);
        }
    }

    /// <summary>
    /// Works only in select-and-move mode and not in view-only flats; the single-chain editor is
    /// hidden before joining the multi-selection.
    /// </summary>
    public override void SelectMS()
    {
        if (MouseModeManager.currentMode != MouseMode.SelectAndMove)
        {
            return;
        }
        if (myFloor.myFlat.ViewOnly)
        {
            return;
        }
        UGlobalParameters.handler.pLineControlDrawer.HideControl(this);
        base.SelectMS();
    }

    public override void UnselectMS()
    {
        base.UnselectMS();
    }


    /// <summary>
    /// Removes the segment handles and keeps a serialized snapshot in LastSelectedPolygonalChain.
    /// </summary>
    public override void Unselect()
    {
        base.Unselect();
        UGlobalParameters.handler.pLineControlDrawer.HideControl(this);
        if (lines != null)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i].Destroy();
            }
        }
        LastSelectedPolygonalChain = SerializeToFS();
    }

    /// <summary>
    /// Records an undo entry, with an unselect step if selected, before destroying.
    /// </summary>
    public void DestroyThisMan()
    {
        List<ICommand> urs = new List<ICommand>();
        if (MultiselectManager.Selected == this)
        {
            urs.Add(new URUnSelectObject(this));
        }
        urs.Add(new URRemovePOPObj(this));
        UndoRedo.InsertIntoUndoRedo(new URList(urs));
        DestroyThis();
    }

    public override void DestroyThis()
    {
        base.DestroyThis();
        if (MultiselectManager.Selected == this)
        {
            MultiselectManager.Unselect();
        }
        myFloor.RemovePolygonalChain(this);
    }




    private void CloneThisMan()
    {
        CloneThisManWShift(Vector3.zero);
    }

    private void CloneThisManWShift(Vector3 _shift)
    {
        StartCoroutine(CloneThis(_shift));
    }
    /// <summary>
    /// Copies into a new chain on the current floor with id 0, so UpdateFromFS allocates a fresh
    /// id. After one frame it drags the copy. The mouse terms cancel, leaving the offset from the
    /// collider's bounds centre to the transform.
    /// </summary>
    private IEnumerator CloneThis(Vector3 _shift)
    {
        PolygonalChain _chain = myFloor.myFlat.currentFloor.AddPolygonalChain();
        if (_chain != null)
        {
            FSPolygonalChain _d = SerializeToFS();
            _d.id = 0;
            _chain.UpdateFromFS(_d, null, true);
            yield return null;
            Vector3 camDelta = (_chain.transform.position - MouseRayToPlanePos) - (_chain.lineCol.bounds.center - MouseRayToPlanePos);
            camDelta.y = 0;
            yield return _chain.DragIE(camDelta, false);
        }
    }
    /// <summary>
    /// Waits for UpdateFromFS's completion callback; since it invokes it before returning, the loop
    /// ends on the first check. The callback and urAction receive _chain even when
    /// AddPolygonalChain returned null.
    /// </summary>
    public override IEnumerator OnlyCloneThis(Vector3 pos, Vector3 eul,Action<POPObject> callback, Action<List<ICommand>> urAction = null)
    {
        PolygonalChain _chain = myFloor.myFlat.currentFloor.AddPolygonalChain();
        if (_chain != null)
        {
            bool end = false;
            FSPolygonalChain _d = SerializeToFS();
            _d.id = 0;
            _chain.UpdateFromFS(_d, () =>
            {
                end = true;
            }, false);
            while (!end)
            {
                yield return null;
            }
        }

        callback?.Invoke(_chain);
        urAction?.Invoke(new List<ICommand> { new URAddPOPObj(_chain, true) });
    }

    public override string Serialize()
    {
        return JSON.JsonEncodeH(SerializeToFS().CreateHPolygonalChain());
    }

    /// <summary>
    /// Each point is cloned, so the snapshot does not change when this chain is edited later.
    /// </summary>
    public FSPolygonalChain SerializeToFS()
    {
        FSPolygonalChain _d = new FSPolygonalChain();
        _d.lineType = (int)LineType;
        _d.lineColor = LineColor;
        _d.lineWidth = LineThinckness;
        _d.p1Type = p1Type;
        _d.p2Type = p2Type;
        _d.points = new List<FSPolyLinePoint>();
        _d.options = GetOptions();
        for (int i = 0; i < linePoints.Count; i++)
        {
            _d.points.Add(linePoints[i].Clone());
        }
        _d.id = id;
        _d.sortIndex = sortIndex;

        return _d;
    }

    public override void Deserialize(string data, Action OnDone, List<string> ids = null)
    {
        Deserialize(data, OnDone, false);
    }
    /// <summary>
    /// The string is decoded and passed to UpdateFromFS.
    /// </summary>
    public void Deserialize(string data, Action OnDone, bool createNewPoints = false)
    {
        UpdateFromFS(new FSPolygonalChain(JSON.JsonDecodeH(data)), OnDone, createNewPoints);
    }

    /// <summary>
    /// An id of 0 means allocate a new one. With createNewPoints the copies are appended to the
    /// existing list, which must be non-null; otherwise the given list is taken by reference. After
    /// the geometry refresh it applies options, sortIndex, collider height and floor-wide sorting,
    /// then signals completion and change.
    /// </summary>
    public void UpdateFromFS(FSPolygonalChain _d, System.Action _onDone = null, bool createNewPoints = false)
    {
        id = _d.id != 0 ? _d.id : POPObject.AllocateId;
        LineColor = _d.lineColor;
        LineThinckness = _d.lineWidth;
        LineType = (UILineType)_d.lineType;
        p1Type = _d.p1Type;
        p2Type = _d.p2Type;
        if (createNewPoints)
        {
            for (int i = 0; i < _d.points.Count; i++)
            {
                linePoints.Add(new FSPolyLinePoint(_d.points[i]));
            }
        }
        else
        {
            linePoints = _d.points;
        }
        UpdateParams();
        SetupOptions(_d.options);
        sortIndex = _d.sortIndex;
        UpdateColliderPosBySorting();
        myFloor.ApplyDrawingObjectsSortingIndex();
        _onDone?.Invoke();
        CallOnObjectChange();
    }


    /// <summary>
    /// Gathers candidate points: both ends of each note, every chain's points except p, and the
    /// indent points. With no floor, only indent points and polyChain's points remain.
    /// </summary>
    public static Vector3[] GetOtherChainPoints(PolygonalChain polyChain = null, FSPolyLinePoint p = null, Floor floor = null)
    {
        List<Vector3> points = new List<Vector3>();

        if (floor != null)
        {
            if (floor.noteObjects != null)
            {
                for (int i = 0; i < floor.noteObjects.Count; i++)
                {
                    points.Add(floor.noteObjects[i].p1.pos);
                    points.Add(floor.noteObjects[i].p2.pos);
                }
            }

            if (floor.polygonalChains != null)
            {
                for (int i = 0; i < floor.polygonalChains.Count; i++)
                {
                    PolygonalChain pl = floor.polygonalChains[i];
                    if (pl == null)
                    {
                        continue;
                    }
                    // For the edited chain, its points are read from polyChain rather than the
                    // floor's entry with the same id.
                    if (polyChain != null && p != null && pl.id == polyChain.id)
                    {
                        for (int j = 0; j < polyChain.linePoints.Count; j++)
                        {
                            if (polyChain.linePoints[j] != p)
                            {
                                points.Add(polyChain.linePoints[j].pos);
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < pl.linePoints.Count; j++)
                        {
                            if (pl.linePoints[j] != p)
                            {
                                points.Add(pl.linePoints[j].pos);
                            }
                        }
                    }
                }
            }
        }

        points.AddRange(DrawingManager.GetOtherIndentPoints(floor: floor));

        // polyChain's other points are added here whether or not floor lists it, so they appear
        // again when it does.
        if (polyChain != null && p != null)
        {
            for (int j = 0; j < polyChain.linePoints.Count; j++)
            {
                if (polyChain.linePoints[j] != p)
                {
                    points.Add(polyChain.linePoints[j].pos);
                }
            }
        }
        return points.ToArray();
    }
}
