/*
 * Represents a measured polyline on a floor. In 2D it is drawn as a flat UI3DLines plan line at
 * floor height; in 3D it is a tube mesh swept along the points. The Points setter is the main
 * entry: it copies the points, refreshes the line or the mesh, recomputes the length label and
 * recreates the draggable point markers. Dragging a marker snaps it and edits the point list live,
 * then calls CheckAddUR once the drag ends. Serialization round-trips through FSPolyLine, and
 * UpdateFromFS sets the mode before the points so that the matching representation is built.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(UI3DLines))]
[ExecuteInEditMode]
public class PolyLineControl : SurfacedObject
{
    public TextMeshProUGUI text;
    public Transform textAnchor;
    public GameObject inEditorSizeText;
    public TextMeshProUGUI onPlanText;
    public GameObject goPoint;
    public GameObject goPoint3D; // 3D point
    public CanvasGroup myCg;

    public bool is2D = true;
    public float lineWidth = 1;
    public float pointSize = 3;
    public float labelSize = 3;
    private float onPlanKoef = 1;

    /// <summary>
    /// The control's own list of points. It stays null until Points is first set, and while it is
    /// null Positions returns null and UpdateText, UpdatePoints and UpdateSpline return early.
    /// </summary>
    private List<FSPolyLinePoint> linePoints = null;
    private Vector3 textPos = Vector3.zero;
    /// <summary>
    /// The circular cross-section shared by every 3D tube: 36 points at 10 degree steps with radius
    /// 0.006. The first Awake of any instance builds it.
    /// </summary>
    private static List<Vector2> contour = null;

    public override bool CanBeSelect
    {
        get { return false; }
    }

    public override bool isHoverable
    {
        get { return false; }
    }

    public override bool isSpecificable
    {
        get
        {
            return false;
        }
    }

    private UI3DLines uiPolyLine;
    /// <summary>
    /// Marker transforms that match linePoints by index. The list stays null until DestroyPoints
    /// first runs and creates it, so OnPointStartDrag and LateUpdate skip markers until then.
    /// </summary>
    private List<Transform> points = null;

    public FSPolyLinePoint[] Points
    {
        get
        {
            return linePoints == null ? null : linePoints.ToArray();
        }
        set
        {
            // The caller's points are copied into a new list. In 2D each rendered point takes the
            // floor height as its Y, or 2.8 when there is no floor. In 3D the tube mesh is rebuilt
            // instead.
            linePoints = new List<FSPolyLinePoint>(value);
            if (is2D)
            {
                Vector3[] points = new Vector3[linePoints.Count];
                for (int i = 0; i < linePoints.Count; i++)
                {
                    points[i] = linePoints[i].pos;
                    if (is2D)
                        points[i].y = myFloor == null ? 2.8f : myFloor.Height;
                }
                uiPolyLine.points = points;
                uiPolyLine.SetAllDirty();
            }
            else
            {
                UpdateSpline();
            }
            UpdateText();
        }
    }

    public Vector3[] Positions
    {
        get
        {
            if (linePoints == null)
                return null;
            Vector3[] points = new Vector3[linePoints.Count];
            for (int i = 0; i < linePoints.Count; i++)
            {
                points[i] = linePoints[i].pos;
            }
            return points;
        }
    }

    public Color LineColor
    {
        get { return uiPolyLine.color; }
        set { uiPolyLine.color = value; }
    }

    public static float GetLineWidth(bool for2D)
    {
        // The 2D width follows the global UI scale; the 3D width is a fixed 0.02.
        return for2D ? 1f * GLobalUI.GlobalUIScale : 0.02f;
    }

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
                myCg.alpha = value ? 0 : 1;
            }
        }
    }

    bool Is3D { get { return !is2D; } }
    /// <summary>
    /// The height added to 2D markers. It matches the Y that the Points setter gives the rendered
    /// line points.
    /// </summary>
    Vector3 Vup { get { return Vector3.up * (myFloor == null ? 2.8f : myFloor.Height); } }

    private void Awake()
    {
        uiPolyLine = GetComponent<UI3DLines>();
        if (contour == null)
        {
            contour = new List<Vector2>();
            int s = 10;
            for (int i = 0; i < 360; i += s)
            {
                contour.Add(new Vector2(Mathf.Cos(i * Mathf.Deg2Rad) * .006f, Mathf.Sin(i * Mathf.Deg2Rad) * .006f));
            }
        }
    }

    private void LateUpdate()
    {
        if (Is3D)
        {
            textAnchor.LookAtCam(CCamera.main);
            // In 3D the label faces the camera at the last point, pushed 0.01 along its forward
            // axis and 0.25 up.
            textAnchor.localPosition = textPos + textAnchor.transform.forward * 0.01f + textAnchor.up * 0.25f;
        }
        else
        {
            textAnchor.LookAtCam(CCamera.main);
            // Multiplying by orthographicSize / Screen.height keeps the label, markers and line
            // width the same size on screen while zooming. For example, labelSize 3, both scales
            // 1, orthographic size 10 and a screen height of 1000 give a scale of 0.03.
            textAnchor.localScale = Vector3.one * labelSize * onPlanKoef * GLobalUI.GlobalUIScale * CCamera.current.orthographicSize / Screen.height;
            // The label is lifted above its anchor by 20 times its own scale, so the gap shrinks
            // and grows with the label.
            textAnchor.localPosition = textPos + textAnchor.up * textAnchor.localScale.x * 20f;
            // updating pointers
            if (points != null)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    points[i].LookAtCam(CCamera.main);
                    points[i].localScale = Vector3.one * pointSize * onPlanKoef * GLobalUI.GlobalUIScale * CCamera.current.orthographicSize / Screen.height;
                }
            }
            uiPolyLine.LineWidth = 0.4f * GLobalUI.GlobalUIScale * GLobalUI.SizeLineWidth * CCamera.current.orthographicSize / Screen.height;
        }
    }

    public void UpdateText(bool updatePoints = true)
    {
        if (linePoints == null)
            return;
        float meters = 0;
        // The length is the sum of consecutive segment lengths, and 0 for zero or one point.
        // Points (0,0,0), (3,0,0) and (3,0,4) give 3 + 4 = 7.
        for (int i = 0; i < linePoints.Count - 1; i++)
        {
            meters += (linePoints[i + 1].pos - linePoints[i].pos).magnitude;
        }
        text.text = FUtilities.FloatToString(meters, "0.##", true, "#0.###");
        // The label anchors at the last point. UpdateMyRoom casts its ray from this same position.
        textPos = linePoints.Count > 0 ? linePoints[linePoints.Count - 1].pos : Vector3.zero;
        UpdateMyRoom();
        if (updatePoints)
            UpdatePoints();
    }

    private void UpdatePoints()
    {
        // Markers are rebuilt from scratch on each call. DestroyPoints also creates the list on
        // first use, so points is never null after this line.
        DestroyPoints();
        if (linePoints == null)
            return;
        for (int i = 0; i < linePoints.Count; i++)
        {
            GameObject go = null;
            if (is2D)
            {
                // 2D markers use goPoint lifted by Vup; 3D markers use goPoint3D at the raw
                // positions. Both are parented under goPoint's parent and added in order, so
                // marker i always matches point i.
                go = Instantiate(goPoint, linePoints[i].pos + Vup, Quaternion.identity, goPoint.transform.parent);
            }
            else
            {
                go = Instantiate(goPoint3D, linePoints[i].pos, Quaternion.identity, goPoint.transform.parent);
            }
            go.name = string.Format("Point_{0}", i + 1);
            go.SetActive(true);
            points.Add(go.transform);
        }
    }

    private void DestroyPoints()
    {
        if (points == null)
        {
            points = new List<Transform>();
            return;
        }
        for (int i = 0; i < points.Count; i++)
        {
            Destroy(points[i].gameObject);
        }
        points.Clear();
    }

    System.Collections.IEnumerator DragPointIE(int idxPoint)
    {
        // Snap targets are built from the positions as they stand before the drag and cleared
        // after it.
        SnapsManager.CreateSnaps(myFloor, Positions, null, 1, true, true);

        // Orbit state is saved so that it can be restored after the drag, since 3D orbiting is
        // paused while the point moves.
        bool mouseOrbitActive = MouseOrbit.Active;
        if (URGui.in3D)
            MouseOrbit.Active = false; // turn off orbit in 3d mode
        // Undo state is captured before any point changes. CheckAddUR at the end completes the
        // pair.
        InitURState();
        Transform trPoint = points[idxPoint];
        // The dragged marker is hidden during the drag and restored to its earlier active state
        // afterwards.
        bool pointWasActive = trPoint.gameObject.activeSelf;
        yield return null;
        trPoint.gameObject.SetActive(false);
        // The drag lasts while the left mouse button is held; each frame, the point moves to the
        // current snap position.
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            var npos = SnapsManager.GetSnapPoint();
            trPoint.position = npos + (is2D ? Vup : Vector3.zero);
            linePoints[idxPoint].pos = npos;
            if (is2D)
            {
                uiPolyLine.points[idxPoint] = npos;
            }
            // Only the text is refreshed here. UpdatePoints would destroy every marker, including
            // trPoint, in the middle of the drag.
            UpdateText(false);
        }
        trPoint.gameObject.SetActive(pointWasActive);
        // In 3D view the tube mesh is rebuilt once when the drag ends, not on every frame.
        if (URGui.in3D)
        {
            MouseOrbit.Active = mouseOrbitActive;
            UpdateSpline();
        }
        SnapsManager.ClearSnaps();
        CheckAddUR(null);
    }

    private void MovePoints(Vector3 offset)
    {
        if (points == null || points.Count == 0)
        {
            Debug.LogError("Points array is empty or null");
            return;
        }
        // Markers and data points move by the same offset, and null markers are skipped.
        // UpdateText(false) keeps the moved markers instead of recreating them.
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i] != null)
            {
                points[i].position += offset;
                linePoints[i].pos += offset;
                if (is2D)
                {
                    uiPolyLine.points[i] = points[i].position;
                }
            }
        }
        UpdateText(false);
        if (URGui.in3D)
            UpdateSpline();
    }

    public override void DestroyThis()
    {
        // Base cleanup runs first, then the line is removed from its floor and its GameObject is
        // destroyed. myFloor must not be null.
        base.DestroyThis();
        myFloor.RemovePolyLine(this);
        GameObject.Destroy(this.gameObject);
    }

    public void DestroyThisMan()
    {
        // The undo entry is inserted while the object is still whole, before DestroyThis tears it
        // down.
        UndoRedo.InsertIntoUndoRedo(new URRemovePOPObj(this));
        DestroyThis();
    }

    public void OnDeleteButton()
    {
        DestroyThisMan();
    }

    public override void StartDrag()
    {
    }

    public void OnPointStartDrag(GameObject go)
    {
        // A drag starts only in SelectAndMove mode and only when go is one of this line's markers.
        // Otherwise the method returns without side effects.
        if (points == null || MouseModeManager.currentMode != MouseMode.SelectAndMove)
        {
            return;
        }
        Debug.LogFormat("OnPointStartDrag {0}", go);
        MouseControl.skipOneClick = true;
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].gameObject == go)
            {
                this.StartCoroutine(DragPointIE(i));
                return;
            }
        }
    }

    private void UpdateNumericText()
    {
        UpdateText(false);
    }

    public void UpdateSpline()
    {
        if (linePoints == null)
            return;
        // On the first call this GameObject becomes the mesh holder: it gets a MeshFilter and a
        // MeshRenderer whose material uses the line color at that moment.
        if (instanceGO == null)
        {
            instanceGO = this.gameObject;
            instanceGO.AddComponent<MeshFilter>();
            instanceGO.AddComponent<MeshRenderer>().material = MaterialsManager.GenerateMaterialFromProps(LineColor);
        }

        // The shared contour is swept along the positions. The previous mesh is destroyed before
        // it is replaced, so rebuilds do not pile up meshes.
        Mesh m = GUtilities.BuildContourElementByPointsN(new List<Vector3>(Positions), contour, false);
        MeshFilter mf = instanceGO.GetComponent<MeshFilter>();
        if (mf != null)
        {
            Destroy(mf.sharedMesh);
            mf.sharedMesh = m;
        }
    }

    public override void UpdateMyRoom()
    {
        if (this.transform == null)
            return;
        RaycastHit hit;
        // The ray starts 1 unit above the label point and goes down up to 100 units on the floor
        // layer. A room found on a different floor is discarded, which leaves myRoom null.
        if (Physics.Raycast(textPos + Vector3.up, -Vector3.up, out hit, 100, 1 << LayerMask.NameToLayer("floor")))
        {
            var room = CUtility.GetPOPObject(hit.collider.gameObject) as Room;
            if (room != null && room.myFloor != null && room.myFloor.id != myFloor.id)
            {
                room = null;
            }
            myRoom = room;
        }
        else
        {
            myRoom = null;
        }
    }

    public override string Serialize()
    {
        return JSON.JsonEncodeH(SerializeToFS().GetHPolyLine(), true);
    }

    public FSPolyLine SerializeToFS()
    {
        // points gets its own copy of the current points, or null when none were ever set.
        return new FSPolyLine
        {
            id = this.id,
            options = GetOptions(),
            includeToPlan = this.includeToPlan,
            is2D = this.is2D,
            points = linePoints == null ? null : new List<FSPolyLinePoint>(Points)
        };
    }

    public override void Deserialize(string data, System.Action onDone, List<string> ids = null)
    {
        if (ids == null)
            ids = new List<string>();
        FSPolyLine fsac = new FSPolyLine(JSON.JsonDecodeH(data), ref ids);
        UpdateFromFS(fsac, onDone);
    }

    public void UpdateFromFS(FSPolyLine fsac, System.Action onDone = null)
    {
        // A zero id counts as unassigned, so a fresh id is allocated.
        id = fsac.id != 0 ? fsac.id : AllocateId;
        includeToPlan = fsac.includeToPlan;
        is2D = fsac.is2D;
        SetupOptions(fsac.options);
        // is2D and lineWidth are set before Points so that the setter builds the matching 2D line
        // or 3D mesh.
        lineWidth = GetLineWidth(is2D);
        if (fsac.points != null)
            Points = fsac.points.ToArray();

        // Parenting for polyline
        var parentPolyline = myFloor.GetParentForPolyLine(is2D);
        if (parentPolyline != this.transform.parent)
        {
            this.transform.SetParent(parentPolyline);
            this.transform.localPosition = Vector3.zero;
        }
        
        // onDone runs before CallOnObjectChange.
        if (onDone != null)
            onDone();
        CallOnObjectChange();
    }
}
