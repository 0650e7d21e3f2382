/*
 * Manages a placed wall plan: a surfaced object whose size comes from serialized bounds, whose
 * outline is drawn as 3D UI lines, and whose drag moves the drawings snapped to it. One frame
 * after Start, CreateLines merges the child meshes tagged as outline edges and keeps the free
 * edges that face the object's forward as line points. The Center and DragCenter setters move the
 * transform, then refresh the line object and the corner UI. StartDrag records each snapped
 * drawing's offset, SimpleDrag reapplies those offsets, and a coroutine builds one undo list when
 * the drag ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// basic object for all wall plans and for simple 2d-plane defenition by bounds
/// </summary>
public class WallPlanControl : SurfacedObject
{
    public Room forRoom;
    public GameObject goWallInstance;
    public GameObject goRoot;
    public List<GameObject> wallParts;
    public List<GameObject> wallInstances;
    public List<WallsPlanObject> walls;
    public WallPlanCorner cornerLeft, cornerRight;
    public CornerUI uiCornerLeft, uiCornerRight;

    /// <summary>
    /// connected furnitures
    /// </summary>
    public List<GameObject> furnitures;

    /// <summary>
    /// first wall for this part. part require only 1 wall..
    /// </summary>
    public WallsPlanObject wall
    {
        get
        {
            // A null or empty list gives null, so callers must handle a plan with no wall.
            if (walls == null || walls.Count <= 0) return null;
            return walls[0];
        }
    }

    /// <summary>
    /// first wall part
    /// </summary>
    public GameObject wallPart
    {
        get
        {
            if (wallParts == null || wallParts.Count <= 0) return null;
            return wallParts[0];
        }
    }

    /// <summary>
    /// The setter discards its value, so the floor always follows forRoom.
    /// </summary>
    public override Floor myFloor { get { return forRoom.myFloor; }set {} }

    /// <summary>
    /// for datamodel Bounds serializer. set Bounds
    /// </summary>
    public Bounds Bounds
    {
        set
        {
            // Y and Z are swapped: a bounds size of (2, 3, 0.1) is stored as (2, 0.1, 3), while
            // the collider gets the unswapped size.
            _size = new Vector3(value.size.x, value.size.z, value.size.y);

            GetComponent<BoxCollider>().size = value.size;
        }
    }

    public override bool IsOutOfLimit
    {
        get
        {
            // not support this
            return false;
        }
    }

    public override Vector3 Size
    {
        get
        {
            // Returns what the Bounds setter stored; it stays zero until Bounds is assigned.
            return _size;
        }
    }

    /// <summary>
    /// Adds the collider center to the local position along the transform's up (collider y) and
    /// right (collider x) axes; collider z is ignored. The setter subtracts the same offset, so
    /// writing back a value read here leaves the position unchanged.
    /// </summary>
    public override Vector3 Center
    {
        get
        {
            // very tricky :(
            return transform.localPosition + GetComponent<BoxCollider>().center.y * transform.up + GetComponent<BoxCollider>().center.x * transform.right;
        }
        set
        {
            transform.localPosition = value - (GetComponent<BoxCollider>().center.y * transform.up + GetComponent<BoxCollider>().center.x * transform.right);
            // Lines and corners are refreshed after every move so they follow the new position.
            UpdateEdgePosition();
            UpdateUiCorners();
        }
    }

    /// <summary>
    /// The raw local position, without the collider offset that Center applies.
    /// </summary>
    public override Vector3 DragCenter
    {
        get
        {
            return transform.localPosition;
        }
        set
        {
            transform.localPosition = value;
            UpdateEdgePosition();
            UpdateUiCorners();
        }
    }

    public void HideUiCorners()
    {
        // Both corners are hidden, shown or updated only when the left one is set.
        if (uiCornerLeft != null)
        {
            uiCornerLeft.Hide();
            uiCornerRight.Hide();
        }
    }

    public void ShowUiCorners()
    {
        if (uiCornerLeft != null)
        {
            uiCornerLeft.Show();
            uiCornerRight.Show();
        }
    }

    public void UpdateEdgePosition()
    {
        if (lines != null)
        {
            lines.transform.localPosition = DragCenter + Vector3.up * 0.01f;
        }
    }

    public void UpdateUiCorners()
    {
        if (uiCornerLeft != null)
        {
            uiCornerLeft.UpdatePosition();
            uiCornerRight.UpdatePosition();
        }
    }

    void OnDestroy()
    {
        if (uiCornerLeft != null)
        {
            // Corner UI objects are separate objects, so they are destroyed here together with the
            // plan.
            Destroy(uiCornerLeft.gameObject);
            Destroy(uiCornerRight.gameObject);
        }

        Destroy(lines);
    }

    public override void UpdateFrameDirection(out Vector3 forward, out Vector3 right)
    {
        if (transform == null)
        {
            forward = Vector3.forward;
            right = Vector3.right;
        }

        forward = transform.up;
        right = transform.right;
    }

    public override bool GetFrame(out Vector3 forward, out Vector3 right, out Vector3 frameSize, out Transform trans)
    {
        // frameSize is half of Size. All out values are filled before the hoverable check, so the
        // result only reports hoverability.
        frameSize = Size * 0.5f;
        forward = transform.up;
        right = transform.right;

        trans = transform;


        if (!isHoverable)
            return false;

        return true;
    }

    void Start()
    {
        CUtility.TryAddComponent<SettingsOption>(gameObject);
        // CreateLines is deferred through CommonHelper.WaitForFrame. Until it runs, lines is null
        // and UpdateEdgePosition skips its work.
        CommonHelper.WaitForFrame(CreateLines);
    }

    private UI3DLines line;
    private Vector3 _size;
    private GameObject lines;
    void CreateLines()
    {
           lines = new GameObject("lines for " + this.name);
        // The lines object lives under the shared lines root rather than under this object. That
        // is why OnDestroy destroys it explicitly and UpdateEdgePosition copies DragCenter into
        // it.
        lines.transform.SetParent(WallsPlansManager.RootLinesObject.transform);
        lines.transform.localPosition = DragCenter;
        CUtility.TryAddComponent<CanvasRenderer>(lines);
        line = CUtility.TryAddComponent<UI3DLines>(lines);
        line.raycastTarget = false;
        line.lookTargt = CCamera.current.transform;
        line.UpdateWidthByScreen = true;
        line.ScreenLineWidth = 2;
        line.color = ColorHelper.RGBFromHex("d1d1d1");
        line.linesByPair = true;
        line.closed = false;

        // Only active child filters are passed on; CreateMesh then keeps just those whose names
        // end with _add_outline_edge.
        var meshes = gameObject.GetComponentsInChildren<MeshFilter>(false);
        CreateMesh(meshes, line);

        UpdateEdgePosition();
    }

    void CreateMesh(MeshFilter[] meshes, UI3DLines _l)
    {
        MeshCreator meshCreator = new MeshCreator();
        meshCreator.StartNew();
        for (int i = 0; i < meshes.Length; i++)
        {
            // Each mesh is added with its localToWorldMatrix, so the merged mesh is in world
            // space.
            if (meshes[i].name.EndsWith("_add_outline_edge")) { meshCreator.AddMesh(meshes[i].sharedMesh, meshes[i].transform.localToWorldMatrix); }
        }
        meshCreator.Weld(1f, 0.001f);
        Mesh mesh = meshCreator.Export();
        MeshContainer mc = new MeshContainer(mesh);
        GUtilities.ClearMeshAfterBool(ref mc);
        mc.ToMesh(mesh, true);

        var vert = mesh.vertices;
        var normals = mesh.normals;
        var fes = GUtilities.GetFreeEdges(mesh);

        var pts = new List<Vector3>();
        foreach (var key in fes.Keys)
        {
            var idxs = fes[key];
            // A free-edge group is kept only when the normal at its first vertex approximately
            // equals the object's forward, which drops the edges of faces pointing elsewhere.
            if (normals[idxs[0]].EqualsAp(transform.forward))
            {
                for (int i = 0; i < idxs.Count; i++)
                {
                    // The merged vertices are in world space, so each one is converted into the
                    // lines object's local space.
                    pts.Add(lines.transform.InverseTransformPoint(vert[idxs[i]]));
                }
            }
        }

        _l.points = pts.ToArray();
    }

    List<POPObject> drawings;
    Dictionary<POPObject, Vector3> drawingsPoses;
    public override void StartDrag()
    {
        InitURState();
        // Offsets are taken relative to the plan's local position. For example, a drawing at
        // (3,0,1) on a plan at (2,0,0) stores (1,0,1); moving the plan to (5,0,0) then puts the
        // drawing at (6,0,1).
        drawings = WallsPlansManager.GetSnappedDrawings(this);
        drawingsPoses = new Dictionary<POPObject, Vector3>();
        if (drawings != null && drawings.Count > 0)
        {
            foreach (var d in drawings)
            {
                drawingsPoses.Add(d, d.DragCenter - transform.localPosition);
                d.BeforeSimpleDrag();
                d.InitURState();
            }
        }
        base.StartDrag();
        // The coroutine waits until InSimpleDrag turns false, then records undo data for the whole
        // drag.
        StartCoroutine(WaitFoeEndDrag());
    }

    public override void SimpleDrag(Vector3 pos)
    {
        // drag action for all
        DragCenter = FUtilities.GetSnappedPos(pos);
        foreach (var kv in drawingsPoses)
        {
            kv.Key.SimpleDrag(transform.localPosition + kv.Value);
        }
    }

    public override void BeforeSimpleDrag()
    {
        base.BeforeSimpleDrag();
        // Drag can also start through BeforeSimpleDrag alone, so the dictionary must exist before
        // SimpleDrag iterates it.
        if (drawingsPoses == null)
        {
            drawingsPoses = new Dictionary<POPObject, Vector3>();
        }
    }

    IEnumerator WaitFoeEndDrag()
    {
        while(InSimpleDrag)
        {
            yield return null;
        }

        var urs = new List<ICommand>();
        foreach (var kv in drawingsPoses)
        {
            kv.Key.AfterSimpleDrag();
            // Each drawing's non-null undo command is collected. Selecting this plan is appended
            // last, and everything is registered as one URList.
            urs.AddIfNotNull(kv.Key.GetUR());
        }

        urs.Add(new URSelectObject(this));
        CheckAddUR(new URList(urs, false));

        MultiselectManager.CheckAddSelect(this, false, true);
    }

    public void ShowFurnitures(bool show)
    {
        foreach (var f in furnitures)
            f.SetActive(show);
    }

    public List<Vector3> GetSnapPoints(ref List<Vector3> snapLines)
    {
        var res = new List<Vector3>();
        var lines = new List<Vector3>();
        // Without wallInstances, snap data comes from goWallInstance alone; otherwise the points
        // of each instance are concatenated.
        if (wallInstances == null)
        {
            return GetSnapPoints(goWallInstance, ref snapLines);
        }

        else
            for (int i = 0; i < wallInstances.Count; i++)
            {
                res.AddRange(GetSnapPoints(wallInstances[i], ref lines));
                snapLines.AddRange(lines);
            }

        return res;
    }

    List<Vector3> GetSnapPoints(GameObject instance, ref List<Vector3> snapLines)
    {
        var subMeshes = instance.GetComponentsInChildren<MeshFilter>();
        var points = new List<Vector3>();

        foreach (var mf in subMeshes)
        {
            // Meshes named tile* contribute no snap points or lines.
            if (mf.name.StartsWith("tile")) continue;

            var mesh = mf.sharedMesh;
            if (mesh == null) continue;
            var vert = mesh.vertices;

            var edge = GUtilities.GetClosedOutEdges(mesh);
            foreach (var idxs in edge)
            {
                var polyPoints = new List<Vector3>();
                foreach (var idx in idxs)
                {
                    var v = mf.transform.TransformPoint(vert[idx]);
                    polyPoints.Add(v);
                }
                polyPoints = GUtilities.RemoveStraightSectios2(polyPoints);
                for (int i = 0; i < polyPoints.Count; i++)
                {
                    var v1 = polyPoints[i];
                    // Each point is paired with the index TriangulatorD.GetCircleIndex returns for
                    // i + 1, so snapLines receives two entries per polygon point.
                    var v2 = polyPoints[TriangulatorD.GetCircleIndex(i + 1, polyPoints.Count)];
                    points.AddIfNotContains(v1);
                    snapLines.Add(v1);
                    snapLines.Add(v2);
                }
                foreach (var v in polyPoints)
                {
                    points.AddIfNotContains(v);
                }
            }
        }

        return points;
    }

    public FSWallPlan SerializeToFS()
    {
        FSWallPlan fs = new FSWallPlan();
        // Only the first wall part's name is written as wallPartId.
        fs.wallPartId = wallPart.name;
        fs.id = id;
        fs.position = transform.localPosition;
        fs.options = options;

        return fs;
    }


    public override string Serialize()
    {
        FSWallPlan fs = SerializeToFS();
        return JSON.JsonEncodeH(fs.GetHWallPlan(), true);
    }

    public override void Deserialize(string data, Action OnDone, List<string> ids = null)
    {
        // Empty data returns without calling OnDone.
        if (string.IsNullOrEmpty(data)) return;

        FSWallPlan fs = new FSWallPlan(JSON.JsonDecodeH(data));

        UpdateFromFS(fs, OnDone);

    }

    public void UpdateFromFS(FSWallPlan fs, Action OnDone = null)
    {
        // Position is set through DragCenter so the lines and corners follow. OnDone runs before
        // CallOnObjectChange.
        DragCenter = fs.position;

        SetupOptions(fs.options);

        // action
        if (OnDone != null)
            OnDone();

        CallOnObjectChange();
    }
}
