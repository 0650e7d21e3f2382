/*
 * Builds and tears down the snap targets a placement tool can lock onto: point, line and
 * vertical-edge snaps for a floor's points, walls and furniture, plus two diagonal guide lines
 * through a chosen point. Collider-backed snaps are created through SnapObject against one shared
 * parent, PointSnapsObject, and recorded in snapObjects; their colliders are also collected in
 * spheres or capsules. Global points are built separately with InitGlobal and only go into
 * globalPoints. GetSnapByCollider maps a hit collider back to its snap. ClearSnaps and Dispose
 * destroy what was built and reset every list, so the Create and Add methods must run after
 * construction or after a clear.
 */
using System.Collections.Generic;
using UnityEngine;

public class SnapsCreator : System.IDisposable

{
    public List<SnapObject> snapObjects;
    public List<SnapObject> globalPoints;
    public List<SphereCollider> spheres;
    public List<CapsuleCollider> capsules;

    /// <summary>
    /// Set by CreateAngleLinesForPoint and reset by ClearAngleSnaps, so a new pair of guide lines
    /// first destroys the old pair.
    /// </summary>
    public bool angleSnapsCreated = false;

    private List<SnapObject> angleSnaps;

    public GameObject PointSnapsObject;
    
    /// <summary>
    /// Half-extents of the two guide lines. A point at the origin gets lines from (-50,0,-50) to
    /// (50,0,50) and from (-50,0,50) to (50,0,-50), each about 141 units long.
    /// </summary>
    readonly Vector3 diagonalOffset45 = new Vector3(50, 0, 50);
    readonly Vector3 diagonalOffsetMinus45 = new Vector3(50, 0, -50);
    public SnapsCreator()
    {
        CreateSnapsObject();
    }

    /// <summary>
    /// Replaces any existing parent object and starts all four lists empty. The parent is put on
    /// the SnapPoint layer with the UFPoint tag, and snap colliders are created against it.
    /// </summary>
    void CreateSnapsObject()
    {
        if (PointSnapsObject != null)
        {
            Object.Destroy(PointSnapsObject);
        }
        PointSnapsObject = new GameObject("Point Snaps Object");
        PointSnapsObject.transform.position = Vector3.zero;
        PointSnapsObject.layer = LayerMask.NameToLayer("SnapPoint");
        PointSnapsObject.tag = "UFPoint";
        snapObjects = new List<SnapObject>();
        globalPoints = new List<SnapObject>();
        spheres = new List<SphereCollider>();
        capsules = new List<CapsuleCollider>();
    }

    public void Dispose()
    {
        if (PointSnapsObject != null)
        {
            Object.Destroy(PointSnapsObject);
        }
        ClearSnaps();
    }


    /// <summary>
    /// Point snaps lose only their collider component, while line and mesh snaps lose the
    /// collider's whole GameObject. The angle snaps are cleared first, and new empty lists replace
    /// the old ones afterwards, so callers never see null lists.
    /// </summary>
    public void ClearSnaps()
    {   
        ClearAngleSnaps();
        if (snapObjects != null)
        {
            for (int i = 0; i < snapObjects.Count; i++)
            {
                if (snapObjects[i].type == SnapObject.SnapObjectType.Point)
                {
                    if (snapObjects[i].myCollider != null)
                    {
                        Object.DestroyImmediate(snapObjects[i].myCollider);
                    }
                }
                else if (snapObjects[i].type == SnapObject.SnapObjectType.Line || snapObjects[i].type == SnapObject.SnapObjectType.Mesh)
                {
                    if (snapObjects[i].myCollider != null)
                    {
                        Object.DestroyImmediate(snapObjects[i].myCollider.gameObject);
                    }
                }
            }
        }
        snapObjects = new List<SnapObject>();
        globalPoints = new List<SnapObject>();
        spheres = new List<SphereCollider>();
        capsules = new List<CapsuleCollider>();
    }

    /// <summary>
    /// Scans the regular snaps before the angle guide lines and returns the first match. It returns
    /// null for a null collider or when nothing matches.
    /// </summary>
    public SnapObject GetSnapByCollider(Collider col)
    {
        if (col == null) return null;
        if (snapObjects != null)
        {
            for (int i = 0; i < snapObjects.Count; i++)
            {
                if (snapObjects[i].myCollider == col) return snapObjects[i];
            }
        }
        if (angleSnaps != null)
        {
            for (int i = 0; i < angleSnaps.Count; i++)
            {
                if (angleSnaps[i].myCollider == col) return angleSnaps[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Gathers snaps from the given point's floor but skips that point itself and any wall for
    /// which HasWall reports true, so the point has no snap targets on its own position or its own
    /// walls. It does nothing if the point or its floor is null.
    /// </summary>
    public void CreateSimplePointSnaps(SimplePoint _point, int linesType = 0, bool addWallsPPoints = false )
    {
        if (_point == null || _point.myFloor == null) return;
        Floor myFloor = _point.myFloor;
        for (int i = 0; i < myFloor.points.Count; i++)
        {
            if (myFloor.points[i] != _point)
            {
                snapObjects.Add(CreatePoint(myFloor.points[i]));
                globalPoints.Add(CreateGlobalPoint(myFloor.points[i]));
            }
        }
        for (int i = 0; i < myFloor.walls.Count; i++)
        {
            if (!_point.HasWall(myFloor.walls[i]))
            {
                snapObjects.AddRange(CreateObjectsForWall(myFloor.walls[i], linesType));
                if (addWallsPPoints)
                    AddWallPPoints(myFloor.walls[i]);
            }
        }
    }

    public void CreateSnapsForFloor(Floor floor, List<UFWallsPlan> ignoredWalls = null, int linesType = 0, bool addWallsPPoints = false, bool addFurniture = false)
    {
        if (floor == null) return;
        
            // Point snaps are only made when linesType is 0. For other line types the floor
            // contributes only wall lines and optional extras.
            if (linesType == 0)
            { 
                for (int i = 0; i < floor.points.Count; i++)
                {
                    snapObjects.Add(CreatePoint(floor.points[i]));
                    globalPoints.Add(CreateGlobalPoint(floor.points[i]));
                }                
            }
        for (int i = 0; i < floor.walls.Count; i++)
        {
            if (ignoredWalls == null || !ignoredWalls.Contains(floor.walls[i]))
            {
                snapObjects.AddRange(CreateObjectsForWall(floor.walls[i], linesType));
                if (addWallsPPoints)
                    AddWallPPoints(floor.walls[i]);
            }
        }
        // Furniture is only considered when asked for, and each piece adds its own points through
        // AddPoint.
        if (addFurniture && floor.furnitures != null)
        {
            for (int i = 0; i < floor.furnitures.Count; i++)
            {
                CreateFurniturePoints(floor.furnitures[i]);
            }
        }
    }

    /// <summary>
    /// Treats the local scale as the piece's size along its right and forward axes and snaps to
    /// edge midpoints, corners and the centre. An axis of 0.1 or less is skipped. Example: scale
    /// x=2, z=0.05 gives position ±1·right plus the centre, which is 3 points. When both axes are
    /// larger the result is 9 points.
    /// </summary>
    public void CreateFurniturePoints(FurnitureControl furn)
    {
        if (furn == null) return;
        if (furn.transform.localScale.x > 0.1f)
        {
            AddPoint(furn.transform.position + furn.transform.right * furn.transform.localScale.x * 0.5f);
            AddPoint(furn.transform.position - furn.transform.right * furn.transform.localScale.x * 0.5f);
        }
        if (furn.transform.localScale.z > 0.1f)
        {
            AddPoint(furn.transform.position + furn.transform.forward * furn.transform.localScale.z * 0.5f);
            AddPoint(furn.transform.position - furn.transform.forward * furn.transform.localScale.z * 0.5f);
        }
        if (furn.transform.localScale.z > 0.1f && furn.transform.localScale.x > 0.1f)
        {
            AddPoint(furn.transform.position + furn.transform.forward * furn.transform.localScale.z * 0.5f + furn.transform.right * furn.transform.localScale.x * 0.5f);
            AddPoint(furn.transform.position - furn.transform.forward * furn.transform.localScale.z * 0.5f + furn.transform.right * furn.transform.localScale.x * 0.5f);
            AddPoint(furn.transform.position + furn.transform.forward * furn.transform.localScale.z * 0.5f - furn.transform.right * furn.transform.localScale.x * 0.5f);
            AddPoint(furn.transform.position - furn.transform.forward * furn.transform.localScale.z * 0.5f - furn.transform.right * furn.transform.localScale.x * 0.5f);
        }

        AddPoint(furn.transform.position);
    }

    public void CreateGlobalPoints(List<Vector3> _pts)
    {
        for (int i = 0; i < _pts.Count; i++)
        {
            globalPoints.Add(CreateGlobalPoint(_pts[i]));
        }
    }

    public void AddGlobalPoint(Vector3 _p)
    {
        globalPoints.Add(CreateGlobalPoint(_p));
    }

    public void AddPoints(List<Vector3> pts)
    {
        if (pts == null)
            return;

        for (int i = 0; i < pts.Count; i++)
        {
            snapObjects.Add(CreatePoint(pts[i]));
        }
    }

    public void AddPoint(Vector3 point)
    {
        snapObjects.Add(CreatePoint(point));
    }

    /// <summary>
    /// Reads the list as consecutive start/end pairs, so it needs an even count.
    /// </summary>
    public void AddLines(List<Vector3> lines)
    {
        for (int i = 0; i < lines.Count; i+=2)
        {
            snapObjects.Add(CreateSnapLine(lines[i], lines[i + 1]));
        }
    }

    public void AddWallLines(UFWallsPlan _w, int lineTypes = 0)
    {
        snapObjects.AddRange(CreateObjectsForWall(_w, lineTypes));
    }

    

    /// <summary>
    /// Each of the wall's four p*x corners becomes both a global point and a collider point snap.
    /// </summary>
    public void AddWallPPoints(UFWallsPlan _w)
    {
        globalPoints.Add(CreateGlobalPoint(_w.p1x));
        globalPoints.Add(CreateGlobalPoint(_w.p2x));
        globalPoints.Add(CreateGlobalPoint(_w.p3x));
        globalPoints.Add(CreateGlobalPoint(_w.p4x));

        snapObjects.Add(CreatePoint(_w.p1x));
        snapObjects.Add(CreatePoint(_w.p2x));
        snapObjects.Add(CreatePoint(_w.p3x));
        snapObjects.Add(CreatePoint(_w.p4x));
    }


    public void CreateAngleLinesForPoint(Vector3 point)
    {   
        if (angleSnapsCreated)
            ClearAngleSnaps();
        angleSnaps = new List<SnapObject>() { CreateSnapLine(point - diagonalOffset45, point + diagonalOffset45), CreateSnapLine(point - diagonalOffsetMinus45, point + diagonalOffsetMinus45) };
        angleSnapsCreated = true;
    }

    public void ClearAngleSnaps()
    {
        if (angleSnaps != null)
        {
            for (int i = 0; i < angleSnaps.Count; i++)
            {
               if (angleSnaps[i].myCollider != null)
                    Object.DestroyImmediate(angleSnaps[i].myCollider.gameObject);
            }
        }
        angleSnapsCreated = false;
    }

    /// <summary>
    /// Always returns the wall's base line. In 3D mode it adds one vertical line per corner, rising
    /// from the corner by the wall height, for 5 lines in total.
    /// </summary>
    private List<SnapObject> CreateObjectsForWall(UFWallsPlan _w, int linesType = 0)
    {
        List<SnapObject> walls = new List<SnapObject>() { CreateSnapLine(_w, linesType) };
        if (URGui.in3D)
        {
            Vector3 h = Vector3.up * _w.height;
            walls.Add(CreateSnapLine(_w.p1, _w.p1 + h));
            walls.Add(CreateSnapLine(_w.p2, _w.p2 + h));
            walls.Add(CreateSnapLine(_w.p4, _w.p4 + h));
            walls.Add(CreateSnapLine(_w.p3, _w.p3 + h));
        }
        return walls;
    }

    private SnapObject CreateSnapLine(UFWallsPlan _w, int type)
    {
        // The "as" cast stores null in capsules if the created collider is not a CapsuleCollider.
        SnapObject snap = new SnapObject().InitLine(_w, PointSnapsObject, type);
        capsules.Add(snap.myCollider as CapsuleCollider);
        return snap;
    }

    private SnapObject CreateSnapLine(Vector3 p1, Vector3 p2)
    {
        SnapObject snap = new SnapObject();
        snap.InitLine(PointSnapsObject, p1, p2);
        capsules.Add(snap.myCollider as CapsuleCollider);
        return snap;
    }

    private SnapObject CreatePoint(Vector3 _p)
    {
        SnapObject snapp = new SnapObject();
        snapp.InitPoint(PointSnapsObject, _p);
        spheres.Add(snapp.myCollider as SphereCollider);
        return snapp;
    }

    private SnapObject CreatePoint(SimplePoint _p)
    {
        SnapObject snapo = new SnapObject(_p, PointSnapsObject);
        snapo.type = SnapObject.SnapObjectType.Point;
        spheres.Add(snapo.myCollider as SphereCollider);
        return snapo;
    }

    /// <summary>
    /// Global points go into no collider list, so ClearSnaps does not destroy anything for them.
    /// </summary>
    SnapObject CreateGlobalPoint(SimplePoint _p)
    {
        SnapObject snapp = new SnapObject();
        snapp.InitGlobal(_p);
        return snapp;
    }

    SnapObject CreateGlobalPoint(Vector3 _p)
    {
        SnapObject snapp = new SnapObject();
        snapp.InitGlobal(_p);
        return snapp;
    }
}
