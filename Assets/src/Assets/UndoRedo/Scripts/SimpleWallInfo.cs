using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What is needed to build a plan wall again: its id, points, size, shifts, lot and surfaces.
/// Also the size and kind of wall PlanManager draws next (LastEditedWall).
/// </summary>
[System.Serializable]
public class SimpleWallInfo
{
    public int id;
    public int floorId = -1;
    public int startPointId;
    public int endPointId;
    public Vector3 startPos;
    public Vector3 endPos;
    public float width;
    public float height;
    public WallType type;
    public Lot myLot;
    public Vector3 sShift;
    public Vector3 eShift;
    public List<FSSurface> myMats;

    /// <summary>
    /// This constructor sets no id or points. floorId stays -1, so MyFloor falls back to the
    /// current floor.
    /// </summary>
    public SimpleWallInfo(float _width, float _height, WallType _type, Lot _lot = null, Vector3 _sShift = default(Vector3), Vector3 _eShift = default(Vector3))
    {
        width = _width;
        height = _height;
        type = _type;
        myLot = _lot;
        sShift = _sShift;
        eShift = _eShift;
    }

    public SimpleWallInfo(UFWallsPlan wall)
    {
        id = wall.id;
        floorId = wall.myFloor != null ? wall.myFloor.id : -1;
        // A missing point leaves its id at 0 and its position at zero.
        if (wall.pointStart != null)
        {
            startPointId = wall.pointStart.id;
            startPos = wall.pointStart.thisTransform.position;
        }
        if (wall.pointEnd != null)
        {
            endPointId = wall.pointEnd.id;
            endPos = wall.pointEnd.thisTransform.position;
        }
        width = wall.width;
        height = wall.height;
        type = wall.type;
        myLot = wall.lot;
        sShift = wall.startShift;
        eShift = wall.endShift;
        // The list is copied, so later adding or removing surfaces on the wall does not touch this
        // record. The surfaces themselves are shared.
        myMats = wall.myMats != null ? new List<FSSurface>(wall.myMats) : null;
    }

    /// <summary>
    /// A missing key gives 0 (floor -1). An empty lot id gives no lot.
    /// </summary>
    public SimpleWallInfo(Hashtable h)
    {
        id = CUtility.TryGetInt(h, "id", 0);
        floorId = CUtility.TryGetInt(h, "floorId", -1);
        startPointId = CUtility.TryGetInt(h, "startPointId", 0);
        endPointId = CUtility.TryGetInt(h, "endPointId", 0);
        startPos = ReadVector(h, "startPos");
        endPos = ReadVector(h, "endPos");
        width = CUtility.TryGetFloat(h, "width", 0f);
        height = CUtility.TryGetFloat(h, "height", 0f);
        type = (WallType)CUtility.TryGetInt(h, "type", 0);
        string lotId = CUtility.TryGetString(h, "lotId", string.Empty);
        myLot = string.IsNullOrEmpty(lotId) ? null : CatalogObjectStatic.GetLotById(lotId);
        sShift = ReadVector(h, "sShift");
        eShift = ReadVector(h, "eShift");
    }

    /// <summary>
    /// A vector may be stored as an {x,y,z} table or as a list of at least three numbers: [1, 2.5,
    /// 0] gives (1, 2.5, 0). Anything else gives zero.
    /// </summary>
    static Vector3 ReadVector(Hashtable h, string key)
    {
        object v = CUtility.TryGetValue(h, key, null);
        if (v is Hashtable xyz)
            return new Vector3(CUtility.TryGetFloat(xyz, "x"), CUtility.TryGetFloat(xyz, "y"), CUtility.TryGetFloat(xyz, "z"));
        ArrayList a = v as ArrayList;
        if (a == null || a.Count < 3)
            return Vector3.zero;
        return new Vector3(System.Convert.ToSingle(a[0]), System.Convert.ToSingle(a[1]), System.Convert.ToSingle(a[2]));
    }

    Floor MyFloor
    {
        get
        {
            Flat flat = ProjectsManager.CurrentFlat;
            if (flat == null)
                return null;
            // A floor id of -1 falls back to the current floor of the current flat.
            return floorId >= 0 ? flat.GetFloor(floorId) : flat.currentFloor;
        }
    }

    /// <summary>
    /// Builds the wall on its floor again (PlanManager.CreateWall adds it to the floor), between its points
    /// (made again where they are gone).
    /// A wall with this id that still stands is given back as it is.
    /// </summary>
    public UFWallsPlan CreateThisWall(bool recalculate = true)
    {
        Floor floor = MyFloor;
        if (floor == null)
            return null;
        // A redo run twice, or a wall that is still there, gives back the wall unchanged and
        // creates no copy.
        UFWallsPlan existing = floor.GetWall(id);
        if (existing != null)
            return existing;

        UFWallsPlan wall = PlanManager.CreateWall(id, floor);
        // A point with the same id is reused, so the wall joins its neighbours again. A missing
        // point is made at the kept position with its old id.
        SimplePoint ps = floor.GetPoint(startPointId);
        if (ps == null)
            ps = PlanManager.CreateNewPoint(floor, startPos, startPointId);
        SimplePoint pe = floor.GetPoint(endPointId);
        if (pe == null)
            pe = PlanManager.CreateNewPoint(floor, endPos, endPointId);
        wall.pointStart = ps;
        wall.pointEnd = pe;
        // Both points must list the wall before recalculation, so their joints take it into
        // account.
        ps.AddWall(wall);
        pe.AddWall(wall);
        wall.width = width;
        wall.height = height;
        wall.lot = myLot;
        wall.startShift = sShift;
        wall.endShift = eShift;
        if (myMats != null)
            wall.myMats = new List<FSSurface>(myMats);
        // With recalculate set, every wall at both points is reshaped. Otherwise only this wall's
        // vertices are computed, and its neighbours keep their old joints.
        if (recalculate)
        {
            ps.RecalculateAllWalls();
            pe.RecalculateAllWalls();
        }
        else
            wall.CalculateVerts();
        return wall;
    }

    public override bool Equals(object obj)
    {
        // Two records are equal when id and floor match. The hash uses the id only, which still
        // agrees with Equals.
        return obj is SimpleWallInfo other && other.id == id && other.floorId == floorId;
    }

    public override int GetHashCode()
    {
        return id;
    }
}
