/*
 * Keeps one room of a floor plan: a closed loop of plan points, the walls between consecutive
 * points, and the meshes built from that outline. CreateRoom or UpdateFromFS set the points,
 * derive the walls, centre and point masks, and then Update2DMesh builds the flat plan mesh, cuts
 * inner walls and smaller rooms out of it and measures the area. Build3D replaces the 3D instance
 * and calls BuildGOs, which makes the floor, ceiling, optional cap and lower ceiling under it.
 * Plinth segments are gathered from the walls by UpdatePlinthPoints and turned into combined
 * meshes whose material slots are registered on the floor and ceiling MaterialSetters. The
 * needRebuild3D and Dirty flags, the option store and the material dictionary are shared state
 * that these paths read and update.
 */
using UnityEngine;
using System.Collections;
using OLDE;
using System.Collections.Generic;
using System;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.UI;
using Newtonsoft.Json;

/// <summary>
/// Rooms report fixed capabilities through the overrides below: they can be added to favourites,
/// but cannot be moved in 3D, duplicated or deleted through the normal delete path.
/// </summary>
[Serializable]
public class Room : WallsPlanObject
{
    /// <summary>
    /// Returns the area field, which only UpdateAreas sets, from the 2D mesh; it reads 0 until the
    /// plan mesh has been built and measured.
    /// </summary>
    public float realArea {
        get {
            return area;
        }
    }

    public override bool CanMoveIn3D {
        get {
            return false;
        }
    }

    public override bool CanAddToFavorite {
        get  {
            return true;
        }
    }

    public override bool isDuplicatable {
        get {
            return false;
        }
    }

    public override bool CanBeDeleteNow {
        get {
            return false;
        }
    }

    /// <summary>
    /// Ordered outline of plan points; the order decides which walls GetWalls pairs up, the winding
    /// tested by Floor.CheckDirection and the text of roomPointsMask.
    /// </summary>
    public List<SimplePoint> points;
    /// <summary>
    /// Order-independent identity of the outline: an MD5 digest of the sorted point ids, so the
    /// same set of points gives the same mask whatever point the loop starts at.
    /// </summary>
    public string roomSMask = string.Empty;
    /// <summary>
    /// Point ids joined by '_' in outline order, e.g. "3_7_5"; unlike roomSMask it changes when the
    /// loop is rotated or reversed.
    /// </summary>
    public string roomPointsMask = string.Empty;
    /// <summary>
    /// Boundary walls: entry i joins points[i] and points[i + 1], and the last entry joins
    /// points[0] and the last point (see GetWalls).
    /// </summary>
    public List<UFWallsPlan> walls;
    /// <summary>
    /// Walls standing inside the room that are not boundary walls; filled by AddWallIn, which only
    /// accepts walls of the same floor.
    /// </summary>
    public List<UFWallsPlan> wallsIn;
    public string roomName = "Room";
    /// <summary>
    /// Text alias of the room type; it is used when typeId is 0 or below, and UpdateFromFS parses
    /// it into typeId when it is numeric.
    /// </summary>
    public string sType = "living room";
    public int typeId;
    public float area = 0;
    /// <summary>
    /// A room is always its own room; assignments are ignored so nothing can repoint it.
    /// </summary>
    public override Room myRoom
    {
        get { return this; }
        set { }
    }

    /// <summary>
    /// When the base selection resolves to the whole 3D instance, the floor child is returned
    /// instead, so selecting the room in 3D targets its floor part.
    /// </summary>
    public override GameObject SelectedParfOfGameObjIn3D {
        get {
            GameObject res = base.SelectedParfOfGameObjIn3D;
            if (res == instanceGO)
                res = floorGO;
            return res;
        }
        set {
            base.SelectedParfOfGameObjIn3D = value;
        }
    }

    /// <summary>
    /// floorGO, ceilGOF and downCeilGO are children of instanceGO that BuildGOs destroys and
    /// recreates on every 3D build.
    /// </summary>
    public GameObject floorGO;
    public GameObject ceilGOF;
    public GameObject downCeilGO;
    /// <summary>
    /// Type label created lazily by UpdateTypeLabel under the floor's drawing parent; its
    /// visibility follows showTypeLabel and the component's enabled state.
    /// </summary>
    public GameObject typeLabelGO;

    /// <summary>
    /// Local-space centre set by UpdateCenterRoom; the room transform is moved onto it, and 2D and
    /// 3D meshes are exported relative to it.
    /// </summary>
    public Vector3 centerOfRoom;    
    public UFWallsPlan _startWall;
    /// <summary>
    /// Size of the 2D mesh bounds, refreshed by UpdateAreas; GenerateReflectionProbe uses its x and
    /// z as the probe box size.
    /// </summary>
    public Vector3 boundsSizeRoom;
    public Lot plinthLot;
    public Lot plinthCeilLot;
    public Cubemap reflectionCubemap;
    public ReflectionProbe reflectionProbe;

    public GameObject plinthsCombine;
    public GameObject plinthsCeilCombine;
    /// <summary>
    /// Flat lists where each consecutive pair of points is one plinth segment; UpdatePlinthPoints
    /// fills them and CombinePlinths / CombineCeilPlinths pass them to BuildPlinths.
    /// </summary>
    public List<Vector3> plinthsPoints;
    public List<Vector3> plinthsCeilPoints;
    /// <summary>
    /// Lengths and corner or stop counts are reset to 0 before each plinth build and then filled by
    /// BuildPlinths through ref parameters.
    /// </summary>
    public float plinthLength;
    public float plinthCeilLength;
    public int inPlinthCornersCount;
    public int outPlinthCornersCount;
    public int stopPlinthCount;
    public int inPlinthCeilCornersCount;
    public int outPlinthCeilCornersCount;
    public int stopPlinthCeilCount;
    public List<GameObject> wallsGO;
    public List<GameObject> plinths;
    public List<GameObject> plinthsCeil;
    public GameObject roomCap;
    /// <summary>
    /// Shared by all rooms: when true the 3D floor is built as a CSG2D union of the outline with
    /// the hole polygons, and AddPartOfFloor and CreateAdditionalPolysForHoles do nothing.
    /// </summary>
    public static bool buildByPolys;
    /// <summary>
    /// Union accumulator for the poly-based floor; BuildGOs resets it to null before each build.
    /// </summary>
    private CSG2D csg2dFloor;
    private GameObject ceilCapGO;
    /// <summary>
    /// Cached prism used by PlinthCutCSG; SetupLot clears it so a new plinth lot rebuilds it with
    /// its own offset.
    /// </summary>
    private CSG plinthCutCSG;

    /// <summary>
    /// Starts true; SetDitry raises it and DropDirty clears it, and nothing in Room reads it.
    /// </summary>
    public bool Dirty { get; private set; } = true;
    private bool needRebuild3D_local = true;
    /// <summary>
    /// Latching getter: once any boundary wall reports NeedReduild3D, the local flag is set to true
    /// and stays true until something assigns false, even after the wall flag clears.
    /// </summary>
    public bool needRebuild3D {
        get {
            if (needRebuild3D_local)
                return true;
            if (walls == null)
                return false;
            for (int i = 0; i < walls.Count; i++) {
                if (walls[i].NeedReduild3D) {
                    needRebuild3D_local = true;
                    break;
                }
            }
            return needRebuild3D_local;
        }
        // Setting true also deletes the stored plinth length options, because the plinth meshes
        // they were measured on will be rebuilt.
        set {
            needRebuild3D_local = value;
            if (value) {
                DeleteOption("f_plinthLength");
                DeleteOption("f_plinthCeilLength");
            }
        }
    }
    public bool showCeiling = true;
    public bool closeCeil = false;
    public bool showDownCeil = false;
    public bool showFloor = true;

    public void SetDitry() {
        Dirty = true;
    }

    public void DropDirty() {
        Dirty = false;
    }


    /// <summary>
    /// The key is ignored: every part of a room reports the room transform's up axis as its normal.
    /// </summary>
    public override Vector3 GetNormalByKey(string _key) {
        return transform.up;
    }


    /// <summary>
    /// Returns a horizontal perpendicular to the given normal; e.g. a normal of (1,0,0) gives
    /// Cross((1,0,0),(0,1,0)) = (0,0,1).
    /// </summary>
    public override Vector3 FlipDirection(Vector3 _flipNormal) {
        return Vector3.Cross(_flipNormal, Vector3.up);
    }


    public override Vector3 center3d { get { return centerOfRoom; } }


    /// <summary>
    /// Works on a copy so the points list keeps its order; the copy is reversed when the winding
    /// test is positive, the opposite of realRightPoints, so the contour is taken on the other side
    /// of the walls. It returns an empty list when the helper returns null, and FullOutCSG uses it
    /// as the room's outer contour.
    /// </summary>
    public List<Vector3> realLeftOutPoints {
        get {
            List<Vector3> res = new List<Vector3>();
            List<SimplePoint> ps = new List<SimplePoint>();
            ps.AddRange(points);
            int direction = Floor.CheckDirection(ps);
            if (direction > 0)
                ps.Reverse();
            Vector3[] pointsRigrt = CalcAreaFromPoint.GetRealRightPointsOfCloseArea(ps, true);
            if (pointsRigrt != null)
                res.AddRange(pointsRigrt);
            return res;
        }
    }


    /// <summary>
    /// Thickness used by BuildCeilCap when extruding the ceiling cap upward.
    /// </summary>
    public static float ExtrudeValue { get { return 0.4f; } }
    public static float ExtrudeValueDown { get { return 0.1f; } }
    
    /// <summary>
    /// Backed by the "s_showTypeLabel" option stored as "1" or "0"; a room without the option
    /// reports false.
    /// </summary>
    public bool showTypeLabel {
        get {
            if (HasOption("s_showTypeLabel"))
                return GetOption("s_showTypeLabel", "0").Equals("1");
            return false;
        }
        set {
            if (value)
                SetOption("s_showTypeLabel", "1");
            else
                SetOption("s_showTypeLabel", "0");
        }
    }

    /// <summary>
    /// e.g. an sType of "living room" gives "key_roomtypes_living room".
    /// </summary>
    public string STypeKey{get{return string.Format("key_roomtypes_{0}", sType);}}
    /// <summary>
    /// Prefers the caption of the room type configured for typeId and falls back to the sType-based
    /// key when no settings exist for that id.
    /// </summary>
    public string translateKeySType{get{
            RoomTypeSettings rs = UGlobalParameters.GetRoomTypeSettings(typeId);
            if (rs != null)
                return rs.Caption;
            return STypeKey;
        }}

    public string TtranslateSType { get { return LanguageManager.GetTranslateWord(translateKeySType); } }

    /// <summary>
    /// Only the presence of this option matters; UpdateCenterRoom then averages the points instead
    /// of taking the bounding-box centre.
    /// </summary>
    public const string OPT_UseOldRoomCenterUpdateAlgorithm = "b_UseOldRoomCenterUpdateAlgorithm";

    /// <summary>
    /// Inner contour rebuilt by UpdateRealRightPoints during UpdateAreas; it is null until the
    /// first UpdateAreas call.
    /// </summary>
    private List<Vector3> _realRightPoints;
    public List<Vector3> realRightPoints {
        get { return _realRightPoints; }
    }

    /// <summary>
    /// Drops vertices where the outline runs straight on. For each vertex the unit directions in
    /// and out are compared: (0,0)-&gt;(1,0)-&gt;(2,0) gives a dot of 1 and the middle point is
    /// dropped, while a right-angle corner gives 0 and is kept. The comparison is exact, so nearly
    /// straight points whose dot is just under 1 are kept.
    /// </summary>
    public List<Vector3> realRightsWTLine {
        get {
            var res = new List<Vector3>();
            if (_realRightPoints == null)
                return res;
            for (int i = 0; i < _realRightPoints.Count; i++) {
                var v1 = _realRightPoints[TriangulatorD.GetCircleIndex(i - 1, _realRightPoints.Count)];
                var v2 = _realRightPoints[i];
                var v3 = _realRightPoints[TriangulatorD.GetCircleIndex(i + 1, _realRightPoints.Count)];
                float dot = Mathf.Abs(Vector3.Dot(Vector3.Normalize(v2 - v1), Vector3.Normalize(v3 - v2)));
                if (dot < 1)
                    res.Add(v2);
            }
            return res;
        }
    }

    /// <summary>
    /// Divides by the square of the metric coefficient because area scales with length squared,
    /// then prints no decimals for imperial plans and two otherwise; e.g. 12.25 with a coefficient
    /// of 1 prints "12.25" in metric and "12" in imperial.
    /// </summary>
    public string realStringArea {
        get {
            float realv = realArea / (MetricSystemManager.MetricCoef * MetricSystemManager.MetricCoef);
            return (realv).ToString(myFloor.myFlat.MetricSystem == (int)EnumMetricSystem.Imperial ? "f0" : "f2");
        }
    }

    public string temp_string_1;

    /// <summary>
    /// Builds text of the form "RoomId: 5 SWallId: 7  3(3, 4, 9" from the room id, the start wall
    /// id, the point count and the point ids.
    /// </summary>
    public string ToDebugString()
    {
        var sb = new StringBuilder("RoomId: " + id.ToString());
        sb.AppendFormat(" SWallId: {0} ", _startWall.id);
        sb.AppendFormat(" {0}(", points.Count);
        for (int t = 0; t < points.Count; t++)
            sb.Append((t == 0 ? "" : ", ") + points[t].id);
        return sb.ToString();
    }

    /// <summary>
    /// Forwards the setter to the floor and ceiling objects only; the lower ceiling does not
    /// receive it here.
    /// </summary>
    public override void SetupMatConfigFromLot2D(SetterInfo si) {
        if (floorGO != null)
            floorGO.SendMessage("SetupMatConfigFromLot", si);
        if (ceilGOF != null)
            ceilGOF.SendMessage("SetupMatConfigFromLot", si);
    }

    /// <summary>
    /// An id of 0 makes the full overload allocate a fresh id, and no start wall is recorded.
    /// </summary>
    public static Room CreateRoom(Floor floor, List<SimplePoint> _points) {
        return CreateRoom(_points, null, 0, floor);
    }

    /// <summary>
    /// Order matters: points must be set before GetWalls, UpdateCenterRoom and the masks, which all
    /// read them. The mesh, collider and area are not built here, so Update2DMesh must run before
    /// the room can be measured or found by GetRoomUnderPoint.
    /// </summary>
    public static Room CreateRoom(List<SimplePoint> _points, UFWallsPlan startWall, int id, Floor floor) {
        GameObject go = new GameObject("room");
        Room res = go.AddComponent<Room>();
        res.myFloor = floor;
        res.points = _points;
        res.walls = res.GetWalls();
        res.UpdateCenterRoom();
        res.roomSMask = GetSMaskByPoints(_points);
        res.roomPointsMask = GetPointsMask(_points);
        res.RecalcArea();
        res._startWall = startWall;
        // A non-zero id is kept as given, which lets a rebuilt room reuse a stored id.
        res.id = (id == 0) ? POPObject.AllocateId : id;
        res.gameObject.name = "2D_room_" + res.id;
        
        res.sType = "living room";
        res.typeId = UGlobalParameters.DefaultRoomTypeId;

        // The "floor" layer is the one GetRoomUnderPoint raycasts against.
        go.layer = LayerMask.NameToLayer("floor");
        res.myFloor.PlaceRoomUnder2DRoot(go);		
		return res;
	}
	
	/// <summary>
	/// Casts downward from one unit above the point, against the "floor" layer only, and returns
	/// the object that owns the first hit collider if that object is a Room; otherwise it returns
	/// null.
	/// </summary>
	public static Room GetRoomUnderPoint (Vector3 point, float distance = 1000)
	{
		RaycastHit hit;		
		LayerMask mask = (1 << LayerMask.NameToLayer("floor"));
		if (Physics.Raycast(new Ray(new Vector3(point.x, point.y + 1, point.z), -Vector3.up), out hit, distance, mask))
		{									
			return CUtility.GetPOPObject(hit.collider.gameObject) as Room;
		}
		return null;
	}

    /// <summary>
    /// Keeps the label text in step with the interface language; OnDestroy removes the handler.
    /// </summary>
    void Start() {
        LanguageManager.OnLanguageChange += UpdateTypeLabel;
	}

    private void OnDisable() {
        if (typeLabelGO != null)
            typeLabelGO.SetActive(false);
    }

    private void OnEnable() {
        if (typeLabelGO != null)
            typeLabelGO.SetActive(true);
    }

    /// <summary>
    /// Unsubscribes and destroys the label and the 3D instance, which are not children of this
    /// object and would otherwise outlive it.
    /// </summary>
    void OnDestroy() {
        Clear();
        LanguageManager.OnLanguageChange -= UpdateTypeLabel;
        Destroy(typeLabelGO);
        if (instanceGO != null) {
            Destroy(instanceGO);
        }
    }

    /// <summary>
    /// Removes the room from its floor's list before destroying the GameObject, whose OnDestroy
    /// then clears the label and the 3D instance.
    /// </summary>
    public override void DestroyThis()
    {
        base.DestroyThis();
        myFloor.RemoveRoom(this);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Only the label is affected: hiding always switches it off, and showing restores it to the
    /// showTypeLabel option rather than forcing it on.
    /// </summary>
    public void Hide2DFloor(bool _val) {        
        if (_val) {            
            if (typeLabelGO != null)
                typeLabelGO.SetActive(false);
        }
        else {                        
            if (typeLabelGO != null)
                typeLabelGO.SetActive(showTypeLabel);
        }
    }

    public override void Select() {
        base.Select();
    }

    public override void Unselect() {
        base.Unselect();
    }

    public void CloseEditBaloon() {
    }

    /// <summary>
    /// Finds the outline point nearest the bounding box's min-x/min-z corner, then blends it with
    /// its neighbours to get a point inside that corner. For the square (0,0),(4,0),(4,4),(0,4):
    /// the corner is (0,0) at index 0, the midpoint of next (4,0) and (0,0) is (2,0), and the
    /// midpoint of previous (0,4) and (2,0) gives (1,2). Positions are world positions.
    /// </summary>
    public Vector3 GetTopLeftEdge () {
        Vector3 edge = points[0].thisTransform.position;
        for (int i = 0; i < points.Count; i++)
        {
            edge.x = Mathf.Min(edge.x, points[i].thisTransform.position.x);
            edge.z = Mathf.Min(edge.z, points[i].thisTransform.position.z);
        }
        int ind = 0;
        for (int i = 0; i < points.Count; i++)
        {
            if (Vector3.Distance(edge, points[ind].thisTransform.position) > Vector3.Distance(edge, points[i].thisTransform.position))
                ind = i;
        }
        return Vector3.Lerp(points[TriangulatorD.GetCircleIndex(ind - 1, points.Count)].thisTransform.position, Vector3.Lerp(points[TriangulatorD.GetCircleIndex(ind + 1, points.Count)].thisTransform.position, points[ind].thisTransform.position, 0.5f), 0.5f);
    }

    /// <summary>
    /// Tries the area-weighted centroid of the 2D mesh first; when the downward ray from that point
    /// does not hit this room, as with an L-shaped room whose centroid falls outside it, it falls
    /// back to the centroid of the largest triangle. Without a usable mesh it falls back to
    /// GetTopLeftEdge, and y stays 0 in the mesh-based cases.
    /// </summary>
    public Vector3 GetCenterOfRoom() {
        Vector3 res = default(Vector3);
        Vector2 pRes;
        if (TryGetCenterOfRoom(out pRes))
        {
            res.x = pRes.x;
            res.z = pRes.y;
            if (GetRoomUnderPoint(res) != this)
            {
                pRes = TryGetCenterOfRoomSimple(pRes);
                res.x = pRes.x;
                res.z = pRes.y;
            }                          
        }
        else
            res = GetTopLeftEdge();
        return res;
    }

    /// <summary>
    /// Weights each triangle centroid by its absolute area in world XZ, e.g. area 2 at (1,1) and
    /// area 1 at (4,1) gives x = (2*1 + 1*4) / 3 = 2, so (2,1). It returns false when the object is
    /// destroyed, has no mesh or triangles, or the total area is 0.
    /// </summary>
    public bool TryGetCenterOfRoom(out Vector2 res)
    {
        res = default(Vector2);
        if (this == null)
            return false;
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf == null)
            return false;
        if (mf.sharedMesh == null)
            return false;
        var tris = mf.sharedMesh.triangles;
        var verts = mf.sharedMesh.vertices;
        if (tris.Length == 0)
            return false;
        var parts = new List<KeyValuePair<Vector2, float>>();
        Vector3 v1, v2, v3;
        Vector2 v;
        for (int i = 0; i < tris.Length; i += 3)
        {
            v1 = transform.TransformPoint(verts[tris[i]]);
            v2 = transform.TransformPoint(verts[tris[i + 1]]);
            v3 = transform.TransformPoint(verts[tris[i + 2]]);
            v.x = (v1.x + v2.x + v3.x) / 3f;
            v.y = (v1.z + v2.z + v3.z) / 3f;
            // Half the 2D cross product of two edges, the signed triangle area; e.g.
            // (0,0),(2,0),(0,2) gives (0)(-2) - (2)(-2) = 4, halved to 2. The sign depends on
            // winding, so the absolute value is stored.
            float   sqr =
                    (
                    (v1.x - v3.x) * (v2.z - v3.z)
                    - (v2.x - v3.x) * (v1.z - v3.z)
                    ) * 0.5f;
            parts.Add(new KeyValuePair<Vector2, float>(v, Mathf.Abs(sqr)));
        }
        float sum = 0;
       
        for (int i = 0; i < parts.Count; i++)
        {
            res.x += (parts[i].Key.x * parts[i].Value);
            res.y += (parts[i].Key.y * parts[i].Value);
            sum += parts[i].Value;
        }
        if (sum == 0)
            return false;
        res.x /= sum;
        res.y /= sum;
        return true;
    }

    /// <summary>
    /// Returns the centroid of the largest triangle; a strict comparison keeps the first of equal
    /// triangles, and the input point comes back unchanged when there is no mesh or no triangle
    /// with positive area.
    /// </summary>
    public Vector2 TryGetCenterOfRoomSimple(Vector2 _c) {
        Vector2 res = _c;
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        if (mf == null) return res;
        if (mf.sharedMesh == null) return res;        
        int[] tris = mf.sharedMesh.triangles;
        Vector3[] verts = mf.sharedMesh.vertices;
        var parts = new List<KeyValuePair<Vector2, float>>();
        Vector3 v1, v2, v3;
        Vector2 v;
        float bestSqr;
        for (int i = 0; i < tris.Length; i += 3)
        {
            v = new Vector2();
            v1 = transform.TransformPoint(verts[tris[i]]);
            v2 = transform.TransformPoint(verts[tris[i + 1]]);
            v3 = transform.TransformPoint(verts[tris[i + 2]]);
            v.x = (v1.x + v2.x + v3.x) / 3f;
            v.y = (v1.z + v2.z + v3.z) / 3f;
            float   sqr =
                    (
                    (v1.x - v3.x) * (v2.z - v3.z)
                    - (v2.x - v3.x) * (v1.z - v3.z)
                    ) * 0.5f;
            parts.Add(new KeyValuePair<Vector2, float>(v, Mathf.Abs(sqr)));
        }
        bestSqr = 0;
        for (int i = 0; i < parts.Count; i++)
        {
            if (bestSqr < parts[i].Value) {
                res.x = parts[i].Key.x;
                res.y = parts[i].Key.y;
                bestSqr = parts[i].Value;
            }
        }
        return res;
	}
	
	public void ShowEditBaloon () 
	{
        CloseEditBaloon ();
        // The settings panel reads the floor height from this string field, so it is filled before
        // the panel opens.
        temp_string_1 = myFloor.Height.ToString();        
        PlanObjectGUI.ShowSettingsFor(this);
	}
	
	/// <summary>
	/// Rebuilds the outline after walls change. For each run of three points joined by walls it
	/// traces a closed area with FindCloseArea, starting from the wall between the second and third
	/// points. The first trace with result 0, positive winding and more than two points is
	/// accepted, but only when the 3D floor and ceiling exist; it then replaces points, walls,
	/// masks, centre and 2D mesh. It returns 0 when the room was updated, 1 when it was removed and
	/// destroyed, and 2 when it was left unchanged.
	/// </summary>
	public int UpdateRoomByWall ()
	{
        List<int> pathes = null;
        List<SimplePoint> points = null;
        UFWallsPlan startWall = null;
        int cnt = this.points.Count;
        for (int j = 0; j < cnt; j++)
        {
            points = new List<SimplePoint>();
            pathes = new List<int>();
            var p1 = TriangulatorD.GetCircleIndex(j + 1, cnt);
            var p2 = TriangulatorD.GetCircleIndex(j + 2, cnt);
            bool condition = (this.points[j].HasCommonWall(this.points[p1]) && this.points[p1].HasCommonWall(this.points[p2]));
            if (condition)
            {
            startWall = this.points[p1].GetCommonWall(this.points[p2]);
            points.Add(this.points[j]);
            points.Add(this.points[p1]);            
            int result = FUtilities.FindCloseArea(startWall, points, pathes, true);
            // A negative winding means the trace went around the wrong side, so it restarts from
            // the opposite end: the seed becomes [other end of the start wall, points[1]] and the
            // start wall becomes the wall between points[0] and points[1].
            if (Floor.CheckDirection(points) < 0)
            {
                SimplePoint p3 = points[1];
                SimplePoint p4 = startWall.GetOtherPoint(p3);

                startWall = points[0].GetCommonWall(p3);

                points = new List<SimplePoint>();
                points.Add(p4);
                points.Add(p3);
                pathes = new List<int>();
                result = FUtilities.FindCloseArea(startWall, points, pathes, true);
            }
            // Two or fewer points cannot enclose an area, so this run is skipped.
            if (points.Count <= 2)
                continue;
            var dir = Floor.CheckDirection(points);
            if (result == 0 && dir > 0 && ceilGOF != null && floorGO != null)
            {
                this.points = points;
                walls = GetWalls();
                UpdateCenterRoom();
                roomSMask = Room.GetSMaskByPoints(this.points);
                roomPointsMask = Room.GetPointsMask(this.points);
                _startWall = startWall;
                UpdateCenterRoom();
                Update2DMesh(Vector3.zero);
                RecalcArea();
                return 0;
            }
            }
            pathes.Dispose();
        }
        // Only the list from the last run is tested here, so removal depends on whether that final
        // trace found more than two points.
        if (points == null || points.Count <= 2)
        {
            myFloor.rooms.Remove(this);
            UnityEngine.Object.Destroy(instanceGO);
            UnityEngine.Object.Destroy(this.gameObject);
            points.Dispose();
            return 1;
        }
        points.Dispose();
        return 2;
    }

    /// <summary>
    /// Precondition: points is not empty. The old algorithm averages the points and the default
    /// takes the bounding-box centre; for (0,0),(6,0),(0,3) the average is (2,1) while the box
    /// centre is (3,1.5).
    /// </summary>
    public void UpdateCenterRoom() {
        if (HasOption(OPT_UseOldRoomCenterUpdateAlgorithm))
        {
            centerOfRoom = Vector3.zero;
            for (int i = 0; i < points.Count; i++)
                centerOfRoom += points[i].thisTransform.localPosition;
            centerOfRoom /= points.Count;
        }
        else        
        {
            Bounds bnd = new Bounds(points[0].thisTransform.localPosition, Vector3.zero);
            for (int i = 1; i < points.Count; i++)
                bnd.Encapsulate(points[i].thisTransform.localPosition);
            centerOfRoom = bnd.center;
        }
        // точка пола должна следовать за центром комнаты
        transform.localPosition = centerOfRoom;
	}

    #region plinths

    /// <summary>
    /// Wraps the full overload with no callback and with an undo record.
    /// </summary>
    public void SetupLot(Lot _lot) {
        SetupLot(_lot, null, true);
    }

    /// <summary>
    /// Records the previous lot for undo (kind 0 is the floor plinth) and drops the cached plinth
    /// cut. In 3D the lot's sets are loaded first, then the plinth is rebuilt, then the callback
    /// and the change notification run; outside 3D they run at once. A lot with the
    /// FloorAndWallOffsetSize modifier changes floor and wall offsets, so when the old or the new
    /// lot has it, every boundary and inner wall is marked for a 3D rebuild.
    /// </summary>
    public void SetupLot(Lot _lot, Action onPlinthRebuilded, bool addUR = true) {
        Lot oldLot = plinthLot;
        plinthLot = _lot;
        if (addUR)
            UndoRedo.InsertIntoUndoRedo(new URChangeRoomPlinth(this, 0, oldLot));
        plinthCutCSG = null;
        if (URGui.in3D) {
            if (_lot != null && _lot.sets != null) {
                CommonHelper.RunCoroutine(SetupSets(_lot, true), () => {
                    CommonHelper.RunCoroutine(RebuildPlinth(), () => {
                        onPlinthRebuilded?.Invoke();
                        CallOnObjectChange();
                    });
                });
            }
            else {
                CommonHelper.RunCoroutine(RebuildPlinth(), () => {
                    onPlinthRebuilded?.Invoke();
                    CallOnObjectChange();
                });
            }
            if ((_lot != null && _lot.HasModifier("FloorAndWallOffsetSize")) || (oldLot != null && oldLot.HasModifier("FloorAndWallOffsetSize")))
                UITHintManager.ShowHintFromTranslation("plinth correctly need rebuild");
        }
        else {
            onPlinthRebuilded?.Invoke();
            CallOnObjectChange();
        }
        needRebuild3D = true;
        if ((oldLot != null && oldLot.HasModifier("FloorAndWallOffsetSize")) || (_lot != null && _lot.HasModifier("FloorAndWallOffsetSize"))) {
            if (walls != null)
                foreach (var wall in walls)
                    wall.NeedReduild3D = true;
            if (wallsIn != null)
                foreach (var wall in wallsIn)
                    wall.NeedReduild3D = true;
        }
    }

    public void SetupPlinthCeilLot(Lot _lot) {
        SetupPlinthCeilLot(_lot, null, true);
    }

    /// <summary>
    /// Undo kind 1 marks the ceiling plinth; the callback runs when the coroutine finishes, after
    /// CallOnObjectChange.
    /// </summary>
    public void SetupPlinthCeilLot(Lot _lot, Action onPlinthRebuilded, bool addUR = true) {
        Lot oldLot = plinthCeilLot;
        plinthCeilLot = _lot;
        if (addUR)
            UndoRedo.InsertIntoUndoRedo(new URChangeRoomPlinth(this, 1, oldLot));
        CommonHelper.RunCoroutine(SetupPlinthCeilLotIE(_lot), onPlinthRebuilded);
        needRebuild3D = true;
    }

    /// <summary>
    /// Sets are loaded in both views, but the ceiling plinth mesh is rebuilt only in 3D.
    /// </summary>
    private IEnumerator SetupPlinthCeilLotIE(Lot _lot) {
        if (_lot != null && _lot.sets != null)
            yield return SetupSetsForCeilPlinth(_lot, true);
        if (URGui.in3D)
            yield return RebuildPlinthCeil();
        CallOnObjectChange();
    }

    /// <summary>
    /// Starts from the outline perimeter and subtracts hole widths. Holes within 0.05 of the floor
    /// cut the floor plinth, and holes whose top is within 0.05 of the floor height cut the ceiling
    /// plinth. For a 4x3 room (perimeter 14) with a 0.9-wide door at floor level that is 2.1 high
    /// under a 2.7 ceiling, the floor plinth is 13.1 and the ceiling plinth stays 14.
    /// </summary>
    public void CountPlinthLength2D() {
        float length = 0;
        for (int i = 0; i < points.Count; i++)
            length += Vector3.Magnitude(points[i].Position - points[TriangulatorD.GetCircleIndex(i + 1, points.Count)].Position);
        plinthLength = plinthCeilLength = length;
        List<UFHole> holes = GetHoles();
        for (int i = 0; i < holes.Count; i++) {
            if (Extensions.Approximately(holes[i].over_floor, 0f, 0.05f))
                plinthLength -= holes[i].width;
            if (Extensions.Approximately(holes[i].over_floor + holes[i].Size.y, myFloor.Height, 0.05f))
                plinthCeilLength -= holes[i].width;
        }
    }

    /// <summary>
    /// Assembles segment pairs in three passes: the wall faces of boundary walls that look into
    /// this room, the joins at each outline point, and the faces and end joins of inner walls.
    /// Walls with no height are skipped, and ceiling segments are taken only from walls whose
    /// height equals the floor height.
    /// </summary>
    public void UpdatePlinthPoints() {
        if (plinthsPoints == null)
            plinthsPoints = new List<Vector3>();
        else
            plinthsPoints.Clear();
        if (plinthsCeilPoints == null)
            plinthsCeilPoints = new List<Vector3>();
        else
            plinthsCeilPoints.Clear();

        for (int i = 0; i < walls.Count; i++) {
            UFWallsPlan wall = walls[i];
            if (wall.height <= 0)
                continue;
            // A wall with this room on both sides is an inner wall; its faces are added in the
            // wallsIn pass so they are not added twice.
            if (wall.roomForPart1 == this && wall.roomForPart2 == this)
                continue;
            if (wall.roomForPart1 == this) {
                if (wall.plinthPointsP1 != null && wall.plinthPointsP1.Count > 0 && wall.AddPlinthForPart1)
                    plinthsPoints.AddRange(wall.plinthPointsP1);
                if (wall.plinthCeilPointsP1 != null && wall.plinthCeilPointsP1.Count > 0 && Extensions.Approximately(wall.height, wall.myFloor.Height, 1e-06f) && wall.AddPlinthCailForPart1)
                    plinthsCeilPoints.AddRange(wall.plinthCeilPointsP1);
            }
            if (wall.roomForPart2 == this) {
                if (wall.plinthPointsP2 != null && wall.plinthPointsP2.Count > 0 && wall.AddPlinthForPart2)
                    plinthsPoints.AddRange(wall.plinthPointsP2);
                if (wall.plinthCeilPointsP2 != null && wall.plinthCeilPointsP2.Count > 0 && Extensions.Approximately(wall.height, wall.myFloor.Height, 1e-06f) && wall.AddPlinthCeilForPart2)
                    plinthsCeilPoints.AddRange(wall.plinthCeilPointsP2);
            }
        }

        // Points already handled, so an inner wall's end point that is also an outline point, or
        // is shared by two inner walls, gets its join segments only once.
        var usedPointIds = new List<int>();
        for (int i = 0; i < points.Count; i++) {
            usedPointIds.Add(points[i].id);
            plinthsPoints.AddRange(GetPlinthPointsBetween2Walls(points[i], false));
            plinthsCeilPoints.AddRange(GetPlinthPointsBetween2Walls(points[i], true));
        }

        if (wallsIn != null) {
            for (int i = 0; i < wallsIn.Count; i++) {
                UFWallsPlan wall = wallsIn[i];
                if (wall.height <= 0)
                    continue;
                if (wall.roomForPart1 == this && wall.roomForPart2 == this) {
                    if (wall.plinthPointsP1 != null && wall.plinthPointsP1.Count > 0 && wall.AddPlinthForPart1)
                        plinthsPoints.AddRange(wall.plinthPointsP1);
                    if (wall.plinthPointsP2 != null && wall.plinthPointsP2.Count > 0 && wall.AddPlinthForPart2)
                        plinthsPoints.AddRange(wall.plinthPointsP2);
                    if (wall.plinthCeilPointsP1 != null && wall.plinthCeilPointsP1.Count > 0 && Extensions.Approximately(wall.height, wall.myFloor.Height, 1e-06f) && wall.AddPlinthCailForPart1)
                        plinthsCeilPoints.AddRange(wall.plinthCeilPointsP1);
                    if (wall.plinthCeilPointsP2 != null && wall.plinthCeilPointsP2.Count > 0 && Extensions.Approximately(wall.height, wall.myFloor.Height, 1e-06f) && wall.AddPlinthCeilForPart2)
                        plinthsCeilPoints.AddRange(wall.plinthCeilPointsP2);
                }
                if (!usedPointIds.Contains(wall.pointStart.id)) {
                    usedPointIds.Add(wall.pointStart.id);
                    plinthsPoints.AddRange(GetPlinthPointsBetween2Walls(wall.pointStart, false));
                    plinthsCeilPoints.AddRange(GetPlinthPointsBetween2Walls(wall.pointStart, true));
                }
                if (!usedPointIds.Contains(wall.pointEnd.id)) {
                    usedPointIds.Add(wall.pointEnd.id);
                    plinthsPoints.AddRange(GetPlinthPointsBetween2Walls(wall.pointEnd, false));
                    plinthsCeilPoints.AddRange(GetPlinthPointsBetween2Walls(wall.pointEnd, true));
                }
            }
        }
    }

    /// <summary>
    /// Adds short plinth segments where walls meet at one plan point. It needs at least two walls
    /// at the point; for each neighbouring pair in angle order whose shift directions are parallel
    /// (|dot| of 0.99 or more), it pairs corner points on the same side of the same point. A lone
    /// wall left after sorting gets a segment from its face corner to its shifted endpoint on each
    /// side that faces this room.
    /// </summary>
    private List<Vector3> GetPlinthPointsBetween2Walls(SimplePoint simplePoint, bool forCeil = false) {
        var res = new List<Vector3>();
        if (simplePoint == null || simplePoint.walls == null || simplePoint.walls.Count < 2)
            return res;
        List<UFWallsPlan> sorted = simplePoint.SortWallsByAngle(simplePoint.walls[0], forCeil);
        if (sorted == null || sorted.Count <= 0)
            return res;
        Vector3 shift = forCeil ? Vector3.up * simplePoint.myFloor.Height : Vector3.zero;
        if (sorted.Count > 1) {
            // With two walls, the wrap-around pair (1,0) is the same as (0,1), so only one pass
            // runs; with three walls the pairs are (0,1), (1,2) and (2,0).
            int cnt = sorted.Count == 2 ? 1 : sorted.Count;
            for (int i = 0; i < cnt; i++) {
                UFWallsPlan w1 = sorted[i];
                UFWallsPlan w2 = sorted[TriangulatorD.GetCircleIndex(i + 1, sorted.Count)];
                if (w1.height == 0 || w2.height == 0)
                    continue;
                if (Mathf.Abs(Vector3.Dot(w1.ShiftDirection, w2.ShiftDirection)) < 0.99f)
                    continue;
                var wallPoints = new List<WallPoint>();
                // Each wall offers four corners: 1 and 2 at its start, 3 and 4 at its end, with 2
                // and 3 on the roomForPart1 side and 1 and 4 on the roomForPart2 side; dir points
                // from the shifted endpoint to the corner.
                wallPoints.Add(new WallPoint() { active = w1.b1, point = w1.p1x, dir = (w1.p1x - w1.StartPointWithShift).normalized, wall = w1, spId = w1.pointStart.id, room = w1.roomForPart2 });
                wallPoints.Add(new WallPoint() { active = w1.b2, point = w1.p2x, dir = (w1.p2x - w1.StartPointWithShift).normalized, wall = w1, spId = w1.pointStart.id, room = w1.roomForPart1 });
                wallPoints.Add(new WallPoint() { active = w1.b3, point = w1.p3x, dir = (w1.p3x - w1.EndPointWithShift).normalized, wall = w1, spId = w1.pointEnd.id, room = w1.roomForPart1 });
                wallPoints.Add(new WallPoint() { active = w1.b4, point = w1.p4x, dir = (w1.p4x - w1.EndPointWithShift).normalized, wall = w1, spId = w1.pointEnd.id, room = w1.roomForPart2 });
                wallPoints.Add(new WallPoint() { active = w2.b1, point = w2.p1x, dir = (w2.p1x - w2.StartPointWithShift).normalized, wall = w2, spId = w2.pointStart.id, room = w2.roomForPart2 });
                wallPoints.Add(new WallPoint() { active = w2.b2, point = w2.p2x, dir = (w2.p2x - w2.StartPointWithShift).normalized, wall = w2, spId = w2.pointStart.id, room = w2.roomForPart1 });
                wallPoints.Add(new WallPoint() { active = w2.b3, point = w2.p3x, dir = (w2.p3x - w2.EndPointWithShift).normalized, wall = w2, spId = w2.pointEnd.id, room = w2.roomForPart1 });
                wallPoints.Add(new WallPoint() { active = w2.b4, point = w2.p4x, dir = (w2.p4x - w2.EndPointWithShift).normalized, wall = w2, spId = w2.pointEnd.id, room = w2.roomForPart2 });
                for (int j = 0; j < wallPoints.Count - 1; j++) {
                    WallPoint first = wallPoints[j];
                    // Two corners are joined only if both are active, unused and face this room,
                    // lie at the same plan point, point the same way, and are not the same
                    // position; each corner can be used once.
                    if (!first.active || first.used || first.room != this)
                        continue;
                    for (int k = j + 1; k < wallPoints.Count; k++) {
                        WallPoint second = wallPoints[k];
                        if (!second.active || second.used || second.room != this)
                            continue;
                        if (first.spId != second.spId)
                            continue;
                        if (Vector3.Dot(first.dir, second.dir) < 0.99f)
                            continue;
                        if (Extensions.EqualsAp(first.point, second.point, 1e-06f))
                            continue;
                        // Ceiling segments are lifted by the floor height and stored in the
                        // reverse order of floor segments.
                        if (forCeil) {
                            res.Add(second.point + shift);
                            res.Add(first.point + shift);
                        }
                        else {
                            res.Add(first.point);
                            res.Add(second.point);
                        }
                        first.used = second.used = true;
                        break;
                    }
                }
            }
        }
        else {
            UFWallsPlan wall = sorted[0];
            if (wall.CanAddPlinths) {
                if (wall.roomForPart1 == this) {
                    if (simplePoint.IsStart(wall)) {
                        if (wall.b2) {
                            res.Add(wall.p2 + shift);
                            res.Add(wall.StartPointWithShift + shift);
                        }
                    }
                    else if (wall.b3) {
                        if (forCeil) {
                            res.Add(wall.EndPointWithShift + shift);
                            res.Add(wall.p3 + shift);
                        }
                        else {
                            res.Add(wall.p3 + shift);
                            res.Add(wall.EndPointWithShift + shift);
                        }
                    }
                }
                if (wall.roomForPart2 == this) {
                    if (simplePoint.IsStart(wall)) {
                        if (wall.b1) {
                            res.Add(wall.p1 + shift);
                            res.Add(wall.StartPointWithShift + shift);
                        }
                    }
                    else if (wall.b4) {
                        res.Add(wall.p4 + shift);
                        res.Add(wall.EndPointWithShift + shift);
                    }
                }
            }
        }
        return res;
    }

    #endregion

    /// <summary>
    /// Shared root created on first use under the start wall's grandparent and reused for every
    /// room after that.
    /// </summary>
    private static GameObject roomsRoot;

    private static void PlaceUnderRoot(GameObject go)
    {
        if (roomsRoot == null)
        {
            roomsRoot = new GameObject("2DRooms");
            roomsRoot.transform.parent = go.GetComponent<Room>()._startWall.transform.parent.parent;
            roomsRoot.transform.localPosition = Vector3.zero;
        }
        go.transform.parent = roomsRoot.transform;
    }

    /// <summary>
    /// Uses MeshFilter.mesh and Renderer.material, which give this room its own instances, and
    /// assigns them to a new floor-layer object linked back to the 2D room through Reference22D.
    /// </summary>
    public GameObject GetFloorMeshForPlan() {
		Vector3 offset = Vector3.zero;
        GameObject go = new GameObject("floor");        
        go.layer = LayerMask.NameToLayer("floor");
        go.transform.position = this.transform.position;
        go.AddComponent<MeshFilter>().sharedMesh = this.gameObject.GetComponent<MeshFilter>().mesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = this.gameObject.GetComponent<MeshRenderer>().material;        
        go.AddComponent<Reference22D>().object2D = this.gameObject;
        return go;
    }

    /// <summary>
    /// Slices the floor first so that material setup runs on the sliced pieces.
    /// </summary>
    public IEnumerator ApplySliceToFloor() {
        yield return ApplySlice(floorGO);
        yield return SetupMatsTo(floorGO, false);
    }

    /// <summary>
    /// Copies options and surface colours from another room; each lot is looked up again in the
    /// catalog by id, and surfaces without a lot add none to the list.
    /// </summary>
    public void GetMatsOfOldRoom(Room _r) {
        SetupOptions(_r.GetOptions());
        List<FSSurface> surfaces = _r.GetColors();
        var lots = new List<Lot>();
        if (surfaces != null)
            for (int i = 0; i < surfaces.Count; i++)
                if (surfaces[i].lot != null)
                    lots.Add(CatalogObjectStatic.GetLotById(surfaces[i].lot.id));
        SetupColors(_r.GetColors(), false, string.Empty, lots);
    }

    /// <summary>
    /// Copies plinth lots, options, room type and visibility flags, but not points, walls or
    /// surface materials.
    /// </summary>
    public void GetParamsOfRoom(Room r) {
        plinthLot = r.plinthLot;
        plinthCeilLot = r.plinthCeilLot;
        SetupOptions(r.GetOptions());
        sType = r.sType;
        typeId = r.typeId;
        closeCeil = r.closeCeil;
        showCeiling = r.showCeiling;
        showDownCeil = r.showDownCeil;
        showFloor = r.showFloor;
    }

    
    #region slicing

    /// <summary>
    /// Gathers setters from the floor, ceiling and lower ceiling hierarchies; parts that are not
    /// built add nothing.
    /// </summary>
    public override MaterialSetter[] GetMaterialSetters()
    {
        var res = new List<MaterialSetter>();
        if (floorGO != null)
            res.AddRange(floorGO.GetComponentsInChildren<MaterialSetter>());
        if (ceilGOF != null)
            res.AddRange(ceilGOF.GetComponentsInChildren<MaterialSetter>());
        if (downCeilGO != null)
            res.AddRange(downCeilGO.GetComponentsInChildren<MaterialSetter>());
        return res.ToArray();
    }
    #endregion

    #region floor
    /// <summary>
    /// Appends one polygon of at least four points to the existing 3D floor mesh. UVs are the world
    /// XZ coordinates, and the collider is refreshed with the new mesh.
    /// </summary>
    public void AddPartOfFloor(List<Vector3> poly, string partMatId) {  
        if (buildByPolys || floorGO == null || poly == null || poly.Count < 4)
            return;
        if (buildByPolys)
            if (!UFWallsSolid.IsRightPointsDirection(poly))
                poly.Reverse();
        MeshFilter mf = floorGO.GetComponent<MeshFilter>();
        if (mf == null)
            return;

        Vector2[] uv = new Vector2[poly.Count];
        for (int i = 0; i < poly.Count; i++)
            uv[i] = new Vector2(poly[i].x, poly[i].z);

        var mc = new MeshCreator();
        mc.StartNew();
        if (buildByPolys)
        {
            var elem = new CSG2D(CSG2DUtils.ListV3ToV2ByY(poly));
            csg2dFloor = csg2dFloor.union(elem);
            List<Vector2> q;
            if (csg2dFloor.TryGetUnionPolygon(out q))
            {
                
                var pts = CSG2DUtils.ListV2ToV3ByY(q);
                uv = new Vector2[pts.Count];
                for (int i = 0; i < pts.Count; i++)
                    uv[i] = new Vector2(pts[i].x, pts[i].z);
                mc.AddPolyD(pts, Vector3.up, Vector3.right, uv);
            }            
        }
        else
        {          
            // The old mesh is re-added through the floor's local-to-world matrix, so the export
            // keeps the existing geometry together with the new polygon.
            mc.AddPolyD(poly, Vector3.up, Vector3.right, uv);            
            mc.AddMesh(mf.sharedMesh, floorGO.transform.localToWorldMatrix);
        }
        mf.sharedMesh = mc.Export(Vector3.zero, floorGO.transform);
        MeshCollider mcol = floorGO.GetComponent<MeshCollider>();
        if (mcol != null)
            mcol.sharedMesh = mf.sharedMesh;
    }

    /// <summary>
    /// Only the floor and main ceiling can be sliced; the lower ceiling and plinths cannot.
    /// </summary>
    public override bool CheckForSlice(GameObject part) {
        if (part == floorGO || part == ceilGOF)
            return true;
        return false;
    }

    public override Vector3 SliceNormal(GameObject part) {
        return part.transform.up;
    }

    public override Vector3 SliceUp(GameObject part) {
        return part.transform.forward;
    }

    /// <summary>
    /// The floor faces up and any other part is treated as a ceiling facing down.
    /// </summary>
    public override Quaternion GetRotationForEdit(GameObject part) {
        if (part == floorGO)
            return Quaternion.FromToRotation(Vector3.forward, Vector3.up);
        else
            return Quaternion.FromToRotation(Vector3.forward, -Vector3.up);
    }


    /// <summary>
    /// Any key containing "floor" gets the floor rotation; every other key gets the ceiling
    /// rotation.
    /// </summary>
    public override Quaternion GetRotationForEdit(string key) {
        if (key.Contains("floor"))
            return Quaternion.FromToRotation(Vector3.forward, Vector3.up);
        else
           return Quaternion.FromToRotation(Vector3.forward, -Vector3.up);
    }


    public override MaterialType DefaultMaterialForSlisedPart(GameObject part) {
        if (part == floorGO)
            return MaterialType.FloorBeton;
        else
            return MaterialType.CeilBeton;
    }

    /// <summary>
    /// Slices only the floor and only while it is active; the ceiling is sliced in BuildGOs.
    /// </summary>
    public IEnumerator ReSlice() {
        if (floorGO != null && floorGO.activeSelf) {
            yield return ApplySlice(floorGO);
        }
    }

    public IEnumerator ApplySlice(GameObject part) {
        MeshRenderer[] mrsParts = null;
        yield return SliceAndRebuild(part);
        if (mrsParts != null)
        {
            CollectMaterialSetter(part, mrsParts);
        }            
        else            
            CollectMaterialSetter(part);        
    }
    #endregion

    #region mats
    /// <summary>
    /// First fetches and applies the first lot of every plinth set that has no material yet, for
    /// the floor and ceiling plinths. It then makes sure a "floor" entry exists and, for each
    /// stored material, preloads its lot and broadcasts it to the floor and ceiling.
    /// MaterialsSetuped is false while this runs and true when it ends.
    /// </summary>
    public IEnumerator SetupMatsIE() {
        if (plinthLot != null && plinthLot.sets != null) {
            for (int i = 0; i < plinthLot.sets.Count; i++) {
                if (HasMatWithId(plinthLot.sets[i].id))
                    continue;
                yield return CatalogObjectStatic.GetLotsByIds(plinthLot.sets[i].lotids, (sres) => {
                    if (sres != null && sres.lots != null && sres.lots.Count > 0)
                        SetupMats(new SetterInfo(plinthLot.sets[i].id, sres.lots[0]));
                });
            }
        }
        if (plinthCeilLot != null && plinthCeilLot.sets != null) {
            for (int i = 0; i < plinthCeilLot.sets.Count; i++) {
                if (HasMatWithId(plinthCeilLot.sets[i].id))
                    continue;
                yield return CatalogObjectStatic.GetLotsByIds(plinthCeilLot.sets[i].lotids, (sres) => {
                    if (sres != null && sres.lots != null && sres.lots.Count > 0)
                        SetupMats(new SetterInfo(plinthCeilLot.sets[i].id, sres.lots[0]));
                });
            }
        }
        MaterialsSetuped = false;
        if (_matsOfFurniture == null)
            _matsOfFurniture = new System.Collections.Generic.Dictionary<string, MatModContainer>();
        if (!_matsOfFurniture.ContainsKey("floor"))
            _matsOfFurniture.Add("floor", new MatModContainer());
        if (_matsOfFurniture != null)
        {
            var keys = new List<string>();
            // The keys are copied and rechecked because the loop yields while lots preload, and
            // the dictionary can change between frames.
            keys.AddRange(_matsOfFurniture.Keys);
            foreach (var id in keys)
            {
                if (!_matsOfFurniture.ContainsKey(id))
                    continue;
                MatModContainer mmc = _matsOfFurniture[id];
                if (mmc == null)
                    continue;
                if (mmc.lot != null)
                    yield return mmc.lot.Preload(false);
                SetterInfo si = new SetterInfo(id, mmc.lot);
                si.mod = mmc.mod;
                if (floorGO != null)
                    floorGO.BroadcastMessage("OnlySetupMatConfigFromLot", si, SendMessageOptions.DontRequireReceiver);
                if (ceilGOF != null)                
                    ceilGOF.BroadcastMessage("OnlySetupMatConfigFromLot", si, SendMessageOptions.DontRequireReceiver);
            }
        }
        MaterialsSetuped = true;
    }

    /// <summary>
    /// Rebuilds both plinth meshes; the material coroutine starts only when wall objects have been
    /// registered through AddWall.
    /// </summary>
    public void CombineMeshes() {
        CombinePlinths();
        CombineCeilPlinths();
        if (wallsGO == null)
            return;
        plinths = new List<GameObject>();

        StartCoroutine(SetupMatsIE());        
    }

    /// <summary>
    /// Both lists ignore duplicates, so repeated calls for the same wall are harmless.
    /// </summary>
    public void AddWall(GameObject wall, UFWallsPlan pWall) {
        if(wallsGO == null)
            wallsGO = new List<GameObject>();
        if(walls == null)
            walls = new List<UFWallsPlan>();
        if(!wallsGO.Contains(wall))
            wallsGO.Add(wall);
        if(!walls.Contains(pWall))
            walls.Add(pWall);
    }

    /// <summary>
    /// Rejects null walls, walls of another floor and walls that are already boundary walls;
    /// returns whether the wall was newly added.
    /// </summary>
    public bool AddWallIn(UFWallsPlan pWall) {
        if (pWall == null)
            return false;
        if (pWall.myFloor.id != myFloor.id)
            return false;
        if (walls != null && walls.Contains(pWall))
            return false;
        if (wallsIn == null)
            wallsIn = new List<UFWallsPlan>();
        return wallsIn.AddIfNotContains(pWall);
    }

    public void RemoveFromInWalls(UFWallsPlan pWall)
    {
        if (pWall == null)
            return;
        if (wallsIn == null)
            return;
        if (!wallsIn.Contains(pWall))
            return;
        wallsIn.Remove(pWall);
    }

    #endregion

	#region PlanRelated

	/// <summary>
	/// Preparing halves the label scale and doubles the font size, so it looks the same with a
	/// sharper font; undoing reverses this, e.g. scale 0.01 and size 20 become 0.005 and 40, then
	/// 0.01 and 20. Nothing happens while the label is hidden.
	/// </summary>
	void PrepareForPlan(bool _prepare) {
		if 	(typeLabelGO == null || !typeLabelGO.activeSelf)
            return;
		UnityEngine.UI.Text t = typeLabelGO.GetComponent<UnityEngine.UI.Text>();	
		if (t == null)
            return;

        if (_prepare) {
            typeLabelGO.transform.localScale *= 0.5f;
            t.fontSize *= 2;
        }
        else {
            typeLabelGO.transform.localScale *= 2;
            t.fontSize = (int)(t.fontSize * 0.5f);
        }
	}

    /// <summary>
    /// Does nothing without the global handler or its label prefab; otherwise it creates the label
    /// once at 1% of the prefab scale, then refreshes its visibility, translated text and position
    /// at GetCenterOfRoom.
    /// </summary>
    public void UpdateTypeLabel () {
        if (UGlobalParameters.handler == null || UGlobalParameters.handler.typeLabelPrefab == null)
            return;

        if (typeLabelGO == null) {
            typeLabelGO = GameObject.Instantiate(UGlobalParameters.handler.typeLabelPrefab);
            typeLabelGO.transform.SetParent(myFloor.GetParentForDrawingObjects().transform, false);
            typeLabelGO.transform.localScale *= 0.01f;          
			typeLabelGO.SetActive(showTypeLabel);
        }
		typeLabelGO.SetActive(showTypeLabel);		
		typeLabelGO.SendMessage("SetText_GES", LanguageManager.GetTranslateWord(translateKeySType) , SendMessageOptions.DontRequireReceiver);
		typeLabelGO.transform.position = GetCenterOfRoom();
	}
	#endregion

    #region points

    /// <summary>
    /// When the outline winds negatively the points are reversed for the calculation and reversed
    /// back, so the caller's order is the same afterwards.
    /// </summary>
    private void UpdateRealRightPoints() {
        _realRightPoints = new List<Vector3>();
        Vector3[] pointsRigrt = CalcAreaFromPoint.GetRealRightPointsOfCloseArea(points, true);
        if (pointsRigrt != null)
            _realRightPoints.AddRange(pointsRigrt);
        int direction = Floor.CheckDirection(points);
        if (direction < 0) {            
            _realRightPoints = new List<Vector3>();
            points.Reverse();
            pointsRigrt = CalcAreaFromPoint.GetRealRightPointsOfCloseArea(points, true);
            if (pointsRigrt != null)
                _realRightPoints.AddRange(pointsRigrt);
            points.Reverse();            
        }       
    }

    /// <summary>
    /// Returns the inner contour with the offset added to each point, or an empty array when the
    /// helper gives none; the points list is temporarily reversed for negative windings and
    /// restored.
    /// </summary>
    private Vector3[] GetRightsPoints(Vector3 offset, bool forCeil = false) {                       
        Vector3[] pts = null;
        int direction = Floor.CheckDirection(points);
        if (direction < 0) {
            points.Reverse();
            pts = CalcAreaFromPoint.GetRealRightPointsOfCloseArea(points, true, forCeil);            
            points.Reverse();
        }
        else
            pts = CalcAreaFromPoint.GetRealRightPointsOfCloseArea(points, true, forCeil);                
        if (pts == null)
            pts = new Vector3[0];
        // для каждой точки добавляем смещение
        for (int x = 0; x < pts.Length; x++)
            pts[x] += offset;
        return pts;
    }
    #endregion

    #region mesh

    public Mesh triangleMesh;

    /// <summary>
    /// Rebuilds the flat plan mesh 0.1 below the offset so that it lies under other plan drawings.
    /// The previous mesh is destroyed before replacement because meshes made in code are not freed
    /// on their own. The collider is needed for GetRoomUnderPoint. Missing floor, ceiling and
    /// lower-ceiling materials get defaults, inner walls and smaller rooms are cut out, and
    /// UpdateAreas runs last so the area comes from the cut mesh.
    /// </summary>
    public void Update2DMesh(Vector3 offset, bool cutAllWalls = true) {        
        if (points == null || points.Count <= 0)
            return;
        Vector3 zero = offset - Vector3.up * 0.1f;
        UpdateCenterRoom();
        var list = new List<Vector3>();
        list.AddRange(GetRightsPoints(zero));

        MeshCreator mc = new MeshCreator();
        mc.StartNew();
        mc.AddPolyD(list, Vector3.up, Vector3.right);

        MeshFilter m = gameObject.GetComponent<MeshFilter>();
        if (m == null)
            m = gameObject.AddComponent<MeshFilter>();
        else
            Destroy(m.sharedMesh);       
        m.sharedMesh = mc.Export(centerOfRoom + offset);
        MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
        if (mr == null)
            mr = gameObject.AddComponent<MeshRenderer>();
        MeshCollider mcol = gameObject.GetComponent<MeshCollider>();
        if (mcol == null)
            mcol = gameObject.AddComponent<MeshCollider>();
        mcol.sharedMesh = m.sharedMesh;
        mr.enabled = showFloor;

        UFWallsSolid.SetupPlanarMapingXZ(gameObject, mr.bounds.size.z, mr.bounds.size.x, false);

        
        Apply2dColor();
        if (!HasMatWithId("floor"))
            SetupMats(new SetterInfo("floor", DefaultLotsManager.DefaultFloorLot));
        if (!HasMatWithId("ceil"))
            SetupMats(new SetterInfo("ceil", DefaultLotsManager.DefaultCeilLot));
        if (!HasMatWithId("downcl"))
            SetupMats(new SetterInfo("downcl", DefaultLotsManager.DefaultCeilLot));
        if (cutAllWalls)
            CutAllInWallsFrom(gameObject, wallsIn, false, 0.2f);
        UpdateAreas();
    }


    /// <summary>
    /// Refreshes the contour and label first; area and bounds keep their old values when there is
    /// no mesh yet.
    /// </summary>
    public void UpdateAreas() {
        UpdateRealRightPoints();
        UpdateTypeLabel();
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        if (mf == null || mf.sharedMesh == null)
            return;
        area = FUtilities.CalcAreaOfMesh(mf.sharedMesh);
        if (mf.sharedMesh != null)
            boundsSizeRoom = mf.sharedMesh.bounds.size;
    }

    /// <summary>
    /// Creates a solid-colour material when none exists. Rooms with a closed ceiling take the wall
    /// colour; otherwise the scheme's colour is looked up by sType when typeId is 0 or below, or by
    /// typeId as text. Without a scheme the colour is left as it is.
    /// </summary>
    public void Apply2dColor() {
        var mr = GetComponent<MeshRenderer>();
        if (mr == null)
            return;
        var mat = mr.sharedMaterial;
        if (mat == null) {
            mat = new Material(MaterialsManager.ShSolidColor);
            mr.sharedMaterial = mat;
        }
            
        if (closeCeil) {
            mat.color = UGlobalParameters.handler.wallColor;
            return;
        }
        if (PlanSettingsGUI.lastAppliedScheme != null) {
            if (typeId <= 0)
                mat.color = PlanSettingsGUI.lastAppliedScheme.GetFloorColor(sType);
            else
                mat.color = PlanSettingsGUI.lastAppliedScheme.GetFloorColor(typeId.ToString());
        }
    }

    public Mesh GetFloorMesh(Vector3 offset) {
        MeshCreator mc = new MeshCreator();
        mc.StartNew();
        GetFloorMesh(mc, offset);
        // The result is also kept in triangleMesh, replacing the previous reference.
        triangleMesh = mc.Export(offset);
        return triangleMesh;
    }

    /// <summary>
    /// Adds nothing when outline points repeat or the measured area is not positive, which protects
    /// the triangulation from degenerate input.
    /// </summary>
    public void GetFloorMesh(MeshCreator mc, Vector3 offset) {
        List<Vector3> pts = FindPts(offset);
        if (!CheckPoints(pts))
            return;
        if (!CheckArea())
            return;
        mc.AddPolyD(pts, Vector3.up, Vector3.right);
    }

    /// <summary>
    /// Compares every pair exactly; any two equal points reject the whole outline.
    /// </summary>
    private bool CheckPoints(List<Vector3> pts) {
        for (int i = 0; i < pts.Count - 1; i++)
            for (int j = i + 1; j < pts.Count; j++)
                if (pts[i] == pts[j])
                    return false;
        return true;
    }

    private bool CheckArea() {
        return area > 0;
    }

    #endregion

    #region 3d

    /// <summary>
    /// Only the first occurrence is handled. When the new point is already in the outline the old
    /// one is removed, merging the two and shortening the loop; otherwise it is replaced in place.
    /// The masks are recomputed, but walls are not.
    /// </summary>
    public void ReplacePoint(SimplePoint _old, SimplePoint _new) {

        for (int i = 0; i < points.Count; i++)
            if (points[i] == _old) {
                if (points.Contains(_new)) {
                    Debug.Log(this + " removing " + _old + ", contains " + _new);
                    points.Remove(_old);
                    break;
                }
                points[i] = null;
                Debug.Log(this + " replacing " + _old + " to " + _new);                
                points[i] = _new;
                break;
            }

        roomSMask = GetSMaskByPoints(points);
        roomPointsMask = GetPointsMask(points);
    }
	
	/// <summary>
	/// Skips inactive rooms, and rooms that need no rebuild and already have an instance. All walls
	/// are marked for rebuild too, so they follow the new room geometry. The frame yielded after
	/// Destroy lets the old instance go before the new one, named after the room id, is made at
	/// centerOfRoom.
	/// </summary>
	public IEnumerator Build3D(Vector3 offset) {        
        if (!gameObject.activeSelf)
            yield break;
        if (!needRebuild3D && instanceGO != null)
            yield break;
        if (walls != null)
            for (int i = 0; i < walls.Count; i++)
                walls[i].NeedReduild3D = true;
        if (wallsIn != null)
            for (int i = 0; i < wallsIn.Count; i++)
                wallsIn[i].NeedReduild3D = true;
        Destroy(instanceGO);
        yield return null;
        instanceGO = new GameObject("room_" + id);
        myFloor.Place3DObjectUnderThis(instanceGO, false);
        instanceGO.layer = LayerMask.NameToLayer("floor");
        instanceGO.transform.position = centerOfRoom;
        instanceGO.AddComponent<Reference22D>().object2D = gameObject;
        instanceGO.AddComponentIfNotExists<POPObjectPart>().myPObject = this;
        
        yield return BuildGOs(offset);
        MaterialsSetuped = true;
	}

    /// <summary>
    /// Returns floor shift
    /// </summary>    
    public bool PlinthFloorShift(out float shift) {
        // The modifier value is parsed as a Vector2, with (0.02, 0.05) as the parse fallback, and
        // x is the floor inset; the method returns false with shift 0 when there is no lot or no
        // modifier.
        if (plinthLot != null && plinthLot.HasModifier("FloorAndWallOffsetSize")) {
            var pv2 = plinthLot.Get2DModifierValue("FloorAndWallOffsetSize", "").ParseVector2(new Vector2(0.02f, 0.05f));
            shift = pv2.x;
            return true;
        }
        shift = 0;
        return  false;
    }

    /// <summary>
    /// Each hole prepares its room parts first, then the polygon it returns for this room is kept
    /// if it is not null.
    /// </summary>
    private List<List<Vector3>> CollectHolesPolys() {
        List<UFHole> holes = GetHoles();
        List<List<Vector3>> res = new List<List<Vector3>>();
        foreach (var h in holes)
        {
            h.CollectForRoomParts();
            res.AddIfNotNull(h.GetPolyForRoom(this));
        }
        return res;
    }

    public bool PlinthWallsShift(out float shift) {
        // Same modifier as PlinthFloorShift, but y is the wall offset.
        if (plinthLot != null && plinthLot.HasModifier("FloorAndWallOffsetSize")) {
            var pv2 = plinthLot.Get2DModifierValue("FloorAndWallOffsetSize", "").ParseVector2(new Vector2(0.02f, 0.05f));
            shift = pv2.y;
            return true;
        }
        shift = 0;
        return false;
    }

    /// <summary>
    /// Builds the 3D parts in order: optional cap, floor, optional lower ceiling, and ceiling. The
    /// ceiling is then sliced and its materials set. The floor is cut last, with the plinth inset,
    /// and is sliced again only when _applyMats is true.
    /// </summary>
    public IEnumerator BuildGOs(Vector3 offset, bool _applyMats = false) {
        List<Vector3> pts = new List<Vector3>();
        MeshCreator mc;
        MeshFilter mf;
        MeshRenderer mr;

        #region cap
        if (closeCeil)
        {
            // The cap sits at the lowest wall, so e.g. a floor height of 2.7 with walls of 2.7 and
            // 2.4 gives 2.4; null walls are ignored.
            float hCap2 = myFloor.Height;
            if (walls != null)
                foreach (var wall in walls)
                    hCap2 = Mathf.Min(hCap2, wall != null ? wall.height : hCap2);
            pts.Clear();
            pts.AddRange(GetRightsPoints(offset + hCap2 * Vector3.up, true));
            mc = new MeshCreator();
            mc.StartNew();
            mc.AddPolyD(pts, Vector3.up, Vector3.right);
            roomCap = new GameObject("Cap");
            roomCap.transform.parent = instanceGO.transform;
            roomCap.transform.localPosition = Vector3.up * myFloor.Height;
            roomCap.AddComponent<MeshFilter>().sharedMesh = mc.Export(centerOfRoom + offset + Vector3.up * myFloor.Height);
            roomCap.AddComponent<MeshRenderer>().SetSharedMaterialContainer(MaterialsManager.matUpWalls);
            // Height checking limits the cut to inner walls that reach the full floor height.
            CutAllInWallsFrom(roomCap, wallsIn, true, 0.01f);
        }
        #endregion

        #region floor
        csg2dFloor = null;
        if (showFloor) {
            Destroy(floorGO);
            yield return null;
            floorGO = new GameObject("floor");
            floorGO.layer = LayerMask.NameToLayer("floor");
            floorGO.transform.parent = instanceGO.transform;
            floorGO.transform.localPosition = Vector3.zero;
            instanceGO.AddComponentIfNotExists<POPObjectPart>().myPObject = this;
            pts.Clear();
            // shiftUp raises the floor, and a plinth offset modifier insets the outline so the
            // floor meets the plinth.
            pts.AddRange(GetRightsPoints(offset + Vector3.up * shiftUp));
            float shiftVal;
            if (PlinthFloorShift(out shiftVal))
                pts = new List<Vector3>(GUtilities.GetInnerPoints(pts.ToArray(), Vector3.up, true, shiftVal));
            csg2dFloor = new CSG2D(CSG2DUtils.ListV3ToV2ByY(pts));
            mc = new MeshCreator();
            mc.StartNew();
            // In poly mode the hole polygons are turned to the right winding and unioned into the
            // floor; if the union gives no single polygon, the floor mesh has no faces.
            if (buildByPolys)
            {
                foreach (var elem in CollectHolesPolys())
                {
                    if (!UFWallsSolid.IsRightPointsDirection(elem))
                        elem.Reverse();
                    csg2dFloor = csg2dFloor.union(new CSG2D(CSG2DUtils.ListV3ToV2ByY(elem)));
                }
                var q = new List<Vector2>();
                if (csg2dFloor.TryGetUnionPolygon(out q))
                {
                    var pzts = CSG2DUtils.ListV2ToV3ByY(q);
                    var uv = new Vector2[pzts.Count];
                    for (int i = 0; i < pzts.Count; i++)
                        uv[i] = new Vector2(pzts[i].x, pzts[i].z);
                    mc.AddPolyD(pzts, Vector3.up, Vector3.right, uv);
                }                
            }
            else
                mc.AddPolyD(pts, Vector3.up, Vector3.right);
            mf = floorGO.AddComponent<MeshFilter>();
            mf.sharedMesh = mc.Export(centerOfRoom + offset);
            mr = floorGO.AddComponent<MeshRenderer>();          
            floorGO.AddComponent<MeshCollider>().sharedMesh = mf.sharedMesh;
            mr.enabled = showFloor;
            // Planar mapping is only needed in plain mode; the poly path already set UVs from
            // world XZ.
            if (!buildByPolys)
                UFWallsSolid.SetupPlanarMapingXZ(floorGO, mr.bounds.size.z, mr.bounds.size.x, true);
            mr.SetSharedMaterialContainer(MaterialsManager.GenerateMaterialFromProps(MaterialType.FloorBeton));            
            floorGO.AddComponent<Reference22D>().object2D = gameObject;
            CollectMaterialSetter(floorGO);
        }
        #endregion

        #region down ceil
        // The lower ceiling faces down, sits 0.1 under the floor, and is cut only by rooms found
        // through the floor scan, since no wall list is passed.
        if (showDownCeil) {
            Destroy(downCeilGO);
            yield return null;
            downCeilGO = new GameObject("downcl");            
            downCeilGO.tag = "UFCeiling";
            downCeilGO.layer = LayerMask.NameToLayer("ceil");
            downCeilGO.transform.parent = instanceGO.transform;
            pts.Clear();
            pts.AddRange(GetRightsPoints(offset + Vector3.up * shiftUp));
            mc = new MeshCreator();
            mc.StartNew();
            mc.AddPolyD(pts, -Vector3.up, Vector3.right);
            downCeilGO.transform.localPosition = Vector3.zero;
            mf = downCeilGO.AddComponent<MeshFilter>();
            mf.sharedMesh = mc.Export(centerOfRoom + offset);
            mr = downCeilGO.AddComponent<MeshRenderer>();
            mr.SetSharedMaterialContainer(MaterialsManager.GenerateMaterialFromProps(MaterialType.CeilBeton));
            downCeilGO.transform.localPosition = -Vector3.up * 0.1f;
            downCeilGO.AddComponentIfNotExists<POPObjectPart>().myPObject = this;
            CutAllInWallsFrom(downCeilGO, null, false, 0.2f, false, true, true);
            UFWallsSolid.SetupPlanarMapingXZ(downCeilGO, mr.bounds.size.z, mr.bounds.size.x, false);            
        }
        #endregion

        #region ceil
        // The main ceiling is always rebuilt; its collider follows showCeiling, and the object is
        // active only when the ceiling is shown and not closed.
        Destroy (ceilGOF);
		yield return null;
		ceilGOF = new GameObject("ceil");
		ceilGOF.tag = "UFCeiling";
        ceilGOF.layer = LayerMask.NameToLayer("ceil");
        ceilGOF.transform.parent = instanceGO.transform;
        ceilGOF.transform.localPosition = Vector3.up * myFloor.Height;
        pts.Clear();
        pts.AddRange(GetRightsPoints(offset + Vector3.up * myFloor.Height, true));
        mc = new MeshCreator();
        mc.StartNew();
        mc.AddPolyD(pts, -Vector3.up, Vector3.right);
        mf = ceilGOF.AddComponent<MeshFilter>();
        mf.sharedMesh = mc.Export(centerOfRoom + offset + Vector3.up * myFloor.Height);
        mr = ceilGOF.AddComponent<MeshRenderer>();
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
        MeshCollider ccol = CUtility.TryAddComponent<MeshCollider>(ceilGOF);
        ccol.sharedMesh = mf.sharedMesh;
        ccol.enabled = showCeiling;
        UFWallsSolid.SetupPlanarMapingXZ(ceilGOF, mr.bounds.size.z, mr.bounds.size.x, false);        
        ceilGOF.AddComponent<ShowHintClickMe>();
        mr.SetSharedMaterialContainer(MaterialsManager.GenerateMaterialFromProps(MaterialType.CeilBeton));
        ceilGOF.AddComponent<Reference22D>().object2D = gameObject;
        ceilGOF.AddComponentIfNotExists<POPObjectPart>().myPObject = this;

        ceilGOF.SetActive(!closeCeil && showCeiling);
        CutAllInWallsFrom(ceilGOF, wallsIn, true);

        #endregion
      
        // The ceiling is sliced and given materials before the floor cut, which uses 0.01
        // extension and the plinth inset.
        yield return StartCoroutine(ApplySlice(ceilGOF));
        yield return SetupMatsTo(ceilGOF, false);
        if (showFloor && floorGO != null)
        {
            CutAllInWallsFrom(floorGO, wallsIn, false, 0.01f, true, true, true);
            if (_applyMats)
                yield return ApplySliceToFloor();
        }
    }    

    /// <summary>
    /// Applies the visibility flags to existing parts without rebuilding any geometry.
    /// </summary>
    public void Update3DGOsActivity() {
        if (ceilGOF != null)
            ceilGOF.SetActive(!closeCeil && showCeiling);
        if (floorGO != null)
            floorGO.GetComponent<MeshRenderer>().enabled = showFloor;
    }
    /// <summary>
    /// In plain mode each hole adds its own polygon to the floor; in poly mode BuildGOs unions the
    /// holes instead.
    /// </summary>
    public void CreateAdditionalPolysForHoles() {
        if (buildByPolys)
            return;
        List<UFHole> holes = GetHoles();
        for (int i = 0; i < holes.Count; i++)
            holes[i].AddPolygonForRoom(this);
    }

    /// <summary>
    /// Extrudes the ceiling mesh 0.4 upward into a cap placed under the floor; returns null when
    /// there is no ceiling.
    /// </summary>
    public GameObject BuildCeilCap() {
        if (ceilGOF == null)
            return null;
        MeshFilter ceilMf = ceilGOF.GetComponent<MeshFilter>();
        if (ceilMf != null) {
            ceilCapGO = MeshExtrusion.CreateCap(string.Format("Room_{0}_ceil_cap" + (StandClient.TaskAction == "uploadtour" ? "" : "_vraysliced"), id), ceilMf, Vector3.up * ExtrudeValue, MaterialsManager.matCaps);
            myFloor.Place3DObjectUnderThis(ceilCapGO, false);
        }
        return ceilCapGO;
    }

    private List<List<Vector3>> GetAllCutHoles(List<UFWallsPlan> _walls, Vector3 shift, bool checkHeight = false) {
        if (_walls == null)
            return null;
        var res = new List<List<Vector3>>();        
        var roomsOut = new List<Room>();       
        var notRoomWells = new List<UFWallsPlan>();
        for (int i = 0; i < _walls.Count; i++)
        {
            var r = GetOtherRoom(_walls[i]);
            if (r == null)
                FUtilities.AddIfNotContains(notRoomWells, _walls[i]);
            if (r != null && r.area < area)
                roomsOut.AddIfNotContains(r);
        }       
        for (int i = 0; i < notRoomWells.Count; i++)
        {
            if (notRoomWells[i] == null)
                continue;
            if (checkHeight && !Extensions.Approximately(notRoomWells[i].height, myFloor.Height, 1e-06f))
                continue;
            if (notRoomWells[i].height <= 0.00001f)
                continue;
            if (notRoomWells[i].IsLotWall)
                continue;
            var npts = notRoomWells[i].WallContour;
            for (int j = 0; j < npts.Count; j++)
                npts[j] += shift;
            res.Add(npts);
        }
        for (int i = 0; i < roomsOut.Count; i++)
        {
            if (roomsOut[i] == null)                            
                continue;
            var pts = roomsOut[i].realLeftOutPoints;
            if (pts == null)
                continue;
            pts = GUtilities.RemoveStraightSectios(pts);                                                            
            for (int j = 0; j < pts.Count; j++)
                pts[j] += shift;
            res.Add(pts);
        }
        return res;
    }

    /// <summary>
    /// Cut connection to out room        
    /// </summary>
    public void CutAllInWallsFrom() {
        CutAllInWallsFrom(gameObject, wallsIn, false, 0.2f);
    }

    private void CutAllInWallsFrom(GameObject go, List<UFWallsPlan> _walls, bool checkHeight = false, float extendValue = 0.01f, bool cutAloneWalls = true, bool cutInRooms = true, bool shiftByPlinth = false) {
        CutAllInWallsFromMT1(go, _walls, checkHeight, extendValue, cutAloneWalls, cutInRooms, shiftByPlinth);
    }

    private void CutAllInWallsFromMT(GameObject go, List<UFWallsPlan> _walls, bool checkHeight = false, float extendValue = 0.01f, bool cutAloneWalls = true, bool cutInRooms = true, bool shiftByPlinth = false) {
        float t0 = Time.realtimeSinceStartup;
        if (go == null)
            return;        
        var roomsOut = new List<Room>();
        var alloneWalls = new List<UFWallsPlan>();
        if (_walls != null)
            for (int i = 0; i < _walls.Count; i++)
            {
                var r = GetOtherRoom(_walls[i]);
                if (r == null)
                    FUtilities.AddIfNotContains(alloneWalls, _walls[i]);
                if (r != null && r.area < area)
                    roomsOut.AddIfNotContains(r);
            }
        foreach (var elem in myFloor.rooms)
        {
            if (elem == null)
                continue;
            if (elem.id == id)
                continue;
            if (elem.area > area)
                continue;
            var insideElem = myFloor.GetRoomsBySphereCast(elem.GetCenterOfRoom(), myFloor.id, 0.01f); // не только эту комнату как внешнюю устанавливаем, но и все остальное с this.center
            if (insideElem != null && insideElem.Contains(this))
                foreach (var inEl in insideElem)
                    if (inEl != null && inEl.id != id)
                        roomsOut.AddIfNotContains(inEl);
        }

        CSG csGO = go.GO2CSG();
        float shiftVal = 0;
        if (shiftByPlinth)
            PlinthFloorShift(out shiftVal);
        bool somethingCutted = false;
        CSG csgWalls = null;
        if (cutAloneWalls)
            for (int i = 0; i < alloneWalls.Count; i++)
            {
                if (alloneWalls[i] == null)
                    continue;
                if (checkHeight && !Extensions.Approximately(alloneWalls[i].height, myFloor.Height, 1e-06f))
                    continue;
                if (alloneWalls[i].height <= 0.00001f)
                    continue;
                if (alloneWalls[i].IsLotWall == true)
                    continue;
                if (!alloneWalls[i].includeToPlan)
                    continue;
                CSG wallCSG = alloneWalls[i].FullWallCSG(true, extendValue, shiftVal);
                if (wallCSG != null)
                {
                    if (csgWalls == null)
                        csgWalls = wallCSG;
                    else
                        csgWalls.AddCSG(wallCSG);
                    somethingCutted = true;
                }
            }      
        if (csgWalls != null)
            csGO = csGO.SubtractMySelfOnly(csgWalls);
        // resize to out rooms contour
        if (cutInRooms)
            for (int i = 0; i < roomsOut.Count; i++)
            {
                if (roomsOut[i] == null)
                    continue;
                CSG roomCSG = roomsOut[i].FullOutCSG(true, extendValue, myFloor.Height, shiftVal);
                if (roomCSG != null)
                {
                    csGO = csGO.SubtractMySelfOnly(roomCSG);
                    somethingCutted = true;
                }
            }       
        if (somethingCutted)
        {
            MeshContainer mc = csGO.CSG2MeshContainer(go);
            if (!mc.IsEmprty)
            {
                GUtilities.ClearMeshAfterBool(ref mc);
                MeshCreator.Weld(ref mc, 0.001f);
                go.GetComponent<MeshFilter>().SetMesh(mc.ExportToMesh());
            }
        }
        Debug.Log(string.Format("Cut walls&rooms from {0} took: {1} sec", base.gameObject.name, Time.realtimeSinceStartup - t0));
    }

    /// <summary>
    /// Inner walls with no room on either side become cut walls, and walls shared with a strictly
    /// smaller room add that room. Every other room of equal or smaller area is also tested: if the
    /// rooms found around its centre include this one, all of them except this one are added. The
    /// eligible wall and room prisms are unioned and subtracted in one step, and the mesh is
    /// replaced only when the result is not empty, after cleanup and welding at 0.001.
    /// </summary>
    private void CutAllInWallsFromMT1(GameObject go, List<UFWallsPlan> _walls, bool checkHeight = false, float extendValue = 0.01f, bool cutAloneWalls = true, bool cutInRooms = true, bool shiftByPlinth = false) {
        float t0 = Time.realtimeSinceStartup;
        if (go == null)
            return;
        var roomsOut = new List<Room>();
        var alloneWalls = new List<UFWallsPlan>();
        if (_walls != null)
            for (int i = 0; i < _walls.Count; i++)
            {
                var r = GetOtherRoom(_walls[i]);
                if (r == null)
                    FUtilities.AddIfNotContains(alloneWalls, _walls[i]);
                if (r != null && r.area < area)
                    roomsOut.AddIfNotContains(r);
            }
        foreach (var elem in myFloor.rooms)
        {
            if (elem == null)
                continue;
            if (elem.id == id)
                continue;
            if (elem.area > area)
                continue;
            var insideElem = myFloor.GetRoomsBySphereCast(elem.GetCenterOfRoom(), myFloor.id, 0.01f); // не только эту комнату как внешнюю устанавливаем, но и все остальное с this.center
            if (insideElem != null && insideElem.Contains(this))
                foreach (var inEl in insideElem)
                    if (inEl != null && inEl.id != id)
                        roomsOut.AddIfNotContains(inEl);
        }

        // shiftVal stays 0 unless shiftByPlinth is set and the plinth lot has an offset modifier.
        CSG csGO = go.GO2CSG();
        float shiftVal = 0;
        if (shiftByPlinth)
            PlinthFloorShift(out shiftVal);
        bool somethingCutted = false;
        CSG csgWalls = null;

        // Grows one union, so the target mesh is cut once rather than once per wall or room.
        void AddToCSGWalls(CSG csg1) {
            if (csgWalls == null)
                csgWalls = csg1;
            else
                csgWalls = csgWalls.Union(csg1);
        }

        if (cutAloneWalls)
            for (int i = 0; i < alloneWalls.Count; i++)
            {
                if (alloneWalls[i] == null)
                    continue;
                if (checkHeight && !Extensions.Approximately(alloneWalls[i].height, myFloor.Height, 1e-06f))
                    continue;
                if (alloneWalls[i].height <= 0.00001f)
                    continue;
                if (alloneWalls[i].IsLotWall == true)
                    continue;
                if (!alloneWalls[i].includeToPlan)
                    continue;
                CSG wallCSG = alloneWalls[i].FullWallCSG(true, extendValue, shiftVal);
                if (wallCSG != null)
                {
                    somethingCutted = true;
                    AddToCSGWalls(wallCSG);
                }
            }
        // resize to out rooms contour
        if (cutInRooms)
            for (int i = 0; i < roomsOut.Count; i++)
            {
                if (roomsOut[i] == null)
                    continue;
                CSG roomCSG = roomsOut[i].FullOutCSG(true, extendValue, myFloor.Height, shiftVal);
                if (roomCSG != null)
                {                    
                    somethingCutted = true;
                    AddToCSGWalls(roomCSG);
                    
                }
            }
        if (somethingCutted && csgWalls != null) {
            csGO = csGO.SubtractMySelfOnly(csgWalls);
            MeshContainer mc = csGO.CSG2MeshContainer(go);
            if (!mc.IsEmprty)
            {
                GUtilities.ClearMeshAfterBool(ref mc);
                MeshCreator.Weld(ref mc, 0.001f);
                go.GetComponent<MeshFilter>().SetMesh(mc.ExportToMesh());
            }
        }
    }

    #endregion

    #region utilities
    /// <summary>
    /// Part1 is checked first; null means that neither side holds a different room.
    /// </summary>
    private Room GetOtherRoom(UFWallsPlan wall) {
        if (wall == null)
            return null;
        if (wall.roomForPart1 != null && wall.roomForPart1.id != id)
            return wall.roomForPart1;
        if (wall.roomForPart2 != null && wall.roomForPart2.id != id)
            return wall.roomForPart2;
        return null;
    }

    /// <summary>
    /// A prism as tall as the plinth wall offset, following the room's outer contour; it is built
    /// once and cached until SetupLot clears it or the lot loses its offset modifier.
    /// </summary>
    public CSG PlinthCutCSG {
        get {
            float shift;
            if (PlinthWallsShift(out shift)) {
                if (plinthCutCSG == null)
                    plinthCutCSG = FullOutCSG(true, 0f, shift, 0f);
            }
            else
                plinthCutCSG = null;
            return plinthCutCSG;
        }
    }

    /// <summary>
    /// Turns the outer contour into a vertical prism for CSG: x is negated for the contour builder,
    /// and the path runs from extendValue below the plan root to extrudeValue + extendValue above
    /// it; e.g. 0.01 and 2.7 give -0.01 to 2.71. A non-zero shiftVal insets the contour first; with
    /// destroyGO false the mesh is also left in the scene on a new object.
    /// </summary>
    public CSG FullOutCSG(bool destroyGO = true, float extendValue = 0.01f, float extrudeValue = 0.01f, float shiftVal = 0f) {
        List<Vector3> pts = realLeftOutPoints;
        if (pts == null)
            return null;
        pts = GUtilities.RemoveStraightSectios(pts);
        if (!Extensions.Approximately(shiftVal, 0f, 1e-06f))
            pts = new List<Vector3>(GUtilities.GetInnerPoints(pts.ToArray(), Vector3.up, true, shiftVal));
        var contour = new List<Vector2>();
        for (int i = 0; i < pts.Count; i++)
            contour.Add(new Vector2(-pts[i].x, pts[i].z));
        var path = new List<Vector3>();
        path.Add(myFloor.root2DObject.transform.position - Vector3.up * extendValue);
        path.Add(myFloor.root2DObject.transform.position + Vector3.up * (extrudeValue + extendValue));
        List<List<Vector3>> outlines = null;
        Mesh mesh = GUtilities.BuildContourElementByPoints(path, contour, transform.forward, false, null, ref outlines, false, false);
        if (mesh == null)
            return null;
        CSG res = mesh.Mesh2CSG();
        if (!destroyGO) {
            GameObject go = new GameObject("RoomFullOutCSG");
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().material = (Material)MaterialsManager.GenerateMaterialFromProps();
        }
        return res;
    }

    /// <summary>
    /// Adds a cap offset along the normal and side quads between the original and offset outlines;
    /// inv reverses the quad winding to flip the side faces. Position-only vertex matching is on
    /// only while the sides are added.
    /// </summary>
    public void AddExtrude(MeshCreator mc, List<Vector3> pts, float exValue, Vector3 normal, bool inv) {
        var extruded = new List<Vector3>();
        var cap = new List<Vector3>();
        Vector3 shift = normal * exValue;
        for (int i = 0; i < pts.Count; i++) {
            extruded.Add(pts[i] + shift);
            cap.Add(pts[i] + shift);
        }
        mc.AddPolyD(cap, normal, Vector3.right);
        mc.checkOnlyPosition = true;
        for (int i = 0; i < pts.Count; i++) {
            int next = TriangulatorD.GetCircleIndex(i + 1, pts.Count);
            if (inv)
                mc.AddSquare(pts[i], pts[next], extruded[next], extruded[i], Vector3.Cross(pts[next] - pts[i], extruded[next] - pts[next]).normalized);
            else
                mc.AddSquare(pts[i], extruded[i], extruded[next], pts[next], Vector3.Cross(pts[next] - pts[i], extruded[next] - pts[next]).normalized);
        }
        mc.checkOnlyPosition = false;
    }

    #region DebugInfo
    Vector3 DI_ab_p1, DI_ab_p2, DI_ab_p3, DI_ab_v;
    List<int> DI_ab_mesh_tris;
    Vector3[] DI_ab_verts;

    private Vector3[] DI_pts;

    private void OnDrawGizmos() {
        if (DI_ab_mesh_tris != null) {
            Gizmos.color = Color.yellow;
            DrawMesh(DI_ab_mesh_tris, DI_ab_verts);
            Gizmos.color = Color.magenta;            
            DrawTri(DI_ab_p1, DI_ab_p2, DI_ab_p3);
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(DI_ab_v, 0.008f);
        }
    }

    private void DrawTri(Vector3 p1, Vector3 p2, Vector3 p3) {
        Gizmos.DrawLine(p1, p2);
        Gizmos.DrawLine(p1, p3);
        Gizmos.DrawLine(p3, p2);
    }

    private void DrawMesh(List<int> tris, Vector3[] verts) {
        for (int i = 0; i < tris.Count; i += 3)
            DrawTri(transform.TransformPoint(verts[tris[i]]), transform.TransformPoint(verts[tris[i + 1]]), transform.TransformPoint(verts[tris[i + 2]]));
    }
    #endregion

    private System.Collections.IEnumerator ClearMeshAfterBool1( int[] inTris, Vector3[] inVerts) {
        DI_ab_verts = inVerts;
        var outTris = new List<int>(inTris);
        DI_ab_mesh_tris = outTris;
        var inTrisCount = inTris.Length;
        for (int i = 0; i < outTris.Count; i+=3)
        {
            var idxV1 = outTris[i];
            var idxV2 = outTris[i + 1];
            var idxV3 = outTris[i + 2];
            var p1 = inVerts[idxV1];
            var p2 = inVerts[idxV2];
            var p3 = inVerts[idxV3];
            DI_ab_p1 = transform.TransformPoint(p1);
            DI_ab_p2 = transform.TransformPoint(p2);
            DI_ab_p3 = transform.TransformPoint(p3);
            yield return null;
            for (int j = 0; j < inVerts.Length; j++)
            {
                if (j == idxV1 || j == idxV2 || j == idxV3)
                    continue;
                var v = inVerts[j];                
                bool on1 = FUtilities.PointOnLine(p1, p2, v);
                bool on2 = FUtilities.PointOnLine(p2, p3, v);
                bool on3 = FUtilities.PointOnLine(p3, p1, v);                                
                if (on1)
                {
                    outTris[i + 1] = j;
                    p2 = v;
                    DI_ab_v = transform.TransformPoint(v);
                    outTris.Add(j);
                    outTris.Add(idxV2);
                    outTris.Add(idxV3);
                }
                else if (on2)
                {
                    outTris[i + 2] = j;
                    p3 = v;
                    DI_ab_v = transform.TransformPoint(v);
                    outTris.Add(j);
                    outTris.Add(idxV3);
                    outTris.Add(idxV1);
                }
                else if (on3)
                {
                    outTris[i] = j;
                    p1 = v;
                    DI_ab_v = transform.TransformPoint(v);
                    outTris.Add(j);
                    outTris.Add(idxV1);
                    outTris.Add(idxV2);
                }                
            }
            if (outTris.Count > 2 * inTrisCount)
            {
                Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!!! Some wrong!");
                break;
            }
        }
        yield break;
    }
    #endregion

    #region 3dplan
    /// <summary>
    /// Renders the cubemap from half wall height above the room centre.
    /// </summary>
    public void UpdateCubeMap() {
        reflectionCubemap = CCamera.RenderToCubmapFrom(centerOfRoom + Vector3.up * UGlobalParameters.wallHeight * 0.5f);
    }
    #endregion

    #region 3dfreeview

    #region ReflectionProbes
    /// <summary>
    /// Rooms with a closed ceiling get no probe.
    /// </summary>
    public void UpdateReflectionProbes() {
        if (!closeCeil) {
            GenerateReflectionProbe();
            RenderReflectionProbe();
        }        
    }

    /// <summary>
    /// Created once and parented to the room; it also sets the scene's ambient light. The box spans
    /// the 2D mesh bounds at wall height, and scripted refresh means only RenderReflectionProbe
    /// updates it.
    /// </summary>
    private void GenerateReflectionProbe() {        
        if (!reflectionProbe) {
            RenderSettings.ambientLight = new Color(1.14f, 1.14f, 1.14f, 1f);
            GameObject newObj = new GameObject("ReflProbe_roomID_" + id);
            reflectionProbe = newObj.AddComponent<ReflectionProbe>();

            Vector3 boundsCenter = GetBoundsCenter() + Vector3.up * UGlobalParameters.wallHeight * 0.5f;

            newObj.transform.position = boundsCenter;
            reflectionProbe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
            reflectionProbe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting; 
            reflectionProbe.boxProjection = true;
            reflectionProbe.resolution = 256;
            reflectionProbe.nearClipPlane = 0.01f;

            Vector3 reflectionsSize = new Vector3(boundsSizeRoom.x * 1.0f, UGlobalParameters.wallHeight, boundsSizeRoom.z * 1.0f);
            reflectionProbe.size = reflectionsSize;
            newObj.transform.SetParent(gameObject.transform);
        }
    }

    void RenderReflectionProbe() {
        if (reflectionProbe) {
            reflectionProbe.RenderProbe();
        }
    }
    #endregion

    /// <summary>
    /// Adds this room to the list first so the recursion cannot count it again.
    /// </summary>
    public float GetAllArea(ref List<Room> _sections) {
        _sections.AddIfNotContains(this);
        return GetAreaWithoutZeroWalls(_sections);
    }

    /// <summary>
    /// The bounds start at centerOfRoom, so the centre is always inside them.
    /// </summary>
    public Vector3 GetBoundsCenter()
    {        
        Bounds bnd = new Bounds(centerOfRoom, Vector3.zero);
        for (int i = 0; i < points.Count; i++)
            bnd.Encapsulate(points[i].thisTransform.localPosition);
        return bnd.center;
    }

    /// <summary>
    /// Adds the areas of rooms joined through zero-height walls, recursively, using the list to
    /// count each room once. If room A (10) and B (6) share such a wall, A gives 10 + 6 = 16, and
    /// B's recursion skips A because A is already in the list.
    /// </summary>
    public float GetAreaWithoutZeroWalls(List<Room> _rooms) {
        float res = realArea;

        for (int i = 0; i < walls.Count; i++) {
            if (walls[i].height == 0) {
                if (walls[i].roomForPart1 == this) {
                    if (walls[i].roomForPart2 == null)
                        continue;
                    if (!_rooms.Contains(walls[i].roomForPart2)) {
                        _rooms.AddIfNotContains(walls[i].roomForPart2);
                        res += walls[i].roomForPart2.GetAreaWithoutZeroWalls(_rooms);
                    }
                }
                else {
                    if (walls[i].roomForPart1 == null)
                        continue;
                    if (!_rooms.Contains(walls[i].roomForPart1)) {
                        _rooms.AddIfNotContains(walls[i].roomForPart1);
                        res += walls[i].roomForPart1.GetAreaWithoutZeroWalls(_rooms);
                    }
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Builds a mesh from the outline when none is given. A missing floor object is created with a
    /// collider and the given material; an existing one is moved and gets the new mesh.
    /// </summary>
    public GameObject CreateOnlyFloor(GameObject floor, string name, Material mat, Vector3 offset, Mesh ms) {
        List<Vector3> pts = FindPts(offset);
        if (ms == null) {
            MeshCreator mc = new MeshCreator();
            mc.StartNew();
            mc.AddPolyD(pts, Vector3.up, Vector3.right);
            ms = mc.Export(centerOfRoom + offset);
        }
        GameObject newFloor = floor;
        if (newFloor == null) {
            newFloor = new GameObject(name);
            newFloor.transform.position = centerOfRoom + offset;

            newFloor.AddComponent<MeshFilter>().sharedMesh = ms;
            newFloor.AddComponent<MeshCollider>().sharedMesh = newFloor.GetComponent<MeshFilter>().sharedMesh;
            newFloor.AddComponent<MeshRenderer>().sharedMaterial = mat;
        }
        else {
            Mesh oldMatMesh = newFloor.GetComponent<MeshFilter>().sharedMesh;
            newFloor.transform.position = centerOfRoom + offset;
            Destroy(newFloor.GetComponent<MeshFilter>().sharedMesh);
            newFloor.GetComponent<MeshFilter>().sharedMesh = ms;
            newFloor.GetComponent<MeshCollider>().sharedMesh = ms;
            Destroy(oldMatMesh);
        }

        return newFloor;

    }

    private List<Vector3> FindPts(Vector3 offset) {
        return FindPts(offset, false);
    }

    /// <summary>
    /// Walks the outline edge by edge; edges with no common wall add nothing. A straight wall adds
    /// its first point. A curved wall adds the midpoints of its right and left borders, in the
    /// direction the room walks it, with the wall endpoints used exactly at the ends; Contains
    /// drops repeated points. addPointHeght lifts points by the point heights, interpolated along
    /// curves.
    /// </summary>
    private List<Vector3> FindPts(Vector3 offset, bool addPointHeght) {
        List<Vector3> tempPts = new List<Vector3>();
        for (int i = 0; i < points.Count; i++) {
            int ind = TriangulatorD.GetCircleIndex(i + 1, points.Count);
            SimplePoint p3 = points[i];
            SimplePoint p4 = points[ind];
            UFWallsPlan curWall = p3.GetCommonWall(p4);
            if (curWall == null)
                continue;

            if (curWall.curve) {
                if (p3.id == curWall.pointStart.id) {
                    for (int j = 0; j < curWall.rightBorder.Count - 1; j++) {
                        Vector3 tempPoint = (curWall.rightBorder[j] + curWall.leftBorder[j]) * 0.5f + offset + (addPointHeght ? Vector3.up * Mathf.Lerp(curWall.pointStart.height, curWall.pointEnd.height, (float)j / (float)curWall.rightBorder.Count) : Vector3.zero);
                        if (j == 0)
                            tempPoint = curWall.pointStart.transform.localPosition + offset + (addPointHeght ? Vector3.up * curWall.pointStart.height : Vector3.zero);
                        if (j == curWall.rightBorder.Count - 1)
                            tempPoint = curWall.pointEnd.transform.localPosition + offset + (addPointHeght ? Vector3.up * curWall.pointEnd.height : Vector3.zero);
                        if (!tempPts.Contains(tempPoint))
                            tempPts.Add(tempPoint);
                    }
                }
                else {
                    for (int j = curWall.rightBorder.Count - 1; j >= 1; j--) {
                        Vector3 tempPoint = (curWall.rightBorder[j] + curWall.leftBorder[j]) * 0.5f + offset + (addPointHeght ? Vector3.up * Mathf.Lerp(curWall.pointStart.height, curWall.pointEnd.height, (float)j / (float)curWall.leftBorder.Count) : Vector3.zero);
                        if (j == 0)
                            tempPoint = curWall.pointStart.transform.localPosition + offset + (addPointHeght ? Vector3.up * curWall.pointStart.height : Vector3.zero);
                        if (j == curWall.rightBorder.Count - 1)
                            tempPoint = curWall.pointEnd.transform.localPosition + offset + (addPointHeght ? Vector3.up * curWall.pointEnd.height : Vector3.zero);
                        if (!tempPts.Contains(tempPoint))
                            tempPts.Add(tempPoint);
                    }
                }
            }
            else {
                tempPts.Add(p3.transform.localPosition + offset + (addPointHeght ? Vector3.up * p3.height : Vector3.zero));
            }
        }
        return tempPts;
    }
    #region Manual Material Setup

    /// <summary>
    /// For the clicked part, each config id that matches a stored material is reset: floor and
    /// ceiling get the default lots, and plinths reload the first lot of each set. The loop breaks
    /// right after each change, so the key enumeration stops there. Pattern and slice are reset,
    /// materials are reapplied to the ceiling and floor, and the panel is refreshed.
    /// </summary>
    protected override async Task ResetMaterialsToDefault() {      
        if (MaterialSetterGUI.ClickedGO == null)
            return;
        var ms = MaterialSetterGUI.ClickedGO.gameObject.GetComponent<MaterialSetter>();
        if (ms == null || ms.confs == null)
            return;
        for (int i = 0; i < ms.confs.Count; i++)
        {
            foreach (var id in _matsOfFurniture.Keys)
            {
                if (ms.confs[i].id.Equals(id))
                {
                    if (id.Equals("floor"))
                    {
                        SetterInfo setInfo = new SetterInfo(id, DefaultLotsManager.DefaultFloorLot);
                        MatModContainer mmc = new MatModContainer(setInfo.lot, setInfo.mod);
                        _matsOfFurniture[id] = mmc;
                        break;
                    }
                    else if (id.Equals("ceil"))
                    {
                        SetterInfo setInfo = new SetterInfo(id, DefaultLotsManager.DefaultCeilLot);
                        MatModContainer mmc = new MatModContainer(setInfo.lot, setInfo.mod);
                        _matsOfFurniture[id] = mmc;
                        break;
                    }
                    else if (id.Equals("plinth"))
                    {
                        await CommonHelper.RunAndAwaitCoroutine(ResetPlinth(plinthLot));
                        break;
                    }
                    else if (id.Equals("plinthCeil"))
                    {
                        await CommonHelper.RunAndAwaitCoroutine(ResetPlinth(plinthCeilLot));
                        break;
                    }
                }
            }
        }
        ResetPatternAndSlice(MaterialSetterGUI.ClickedGO.gameObject);
        await CommonHelper.RunAndAwaitCoroutine(SetupMatsTo(ceilGOF, false));
        await CommonHelper.RunAndAwaitCoroutine(SetupMatsTo(floorGO, false));
        MaterialSetterGUI.ShowMaterialForGO(MaterialSetterGUI.ClickedGO);
    }

    /// <summary>
    /// Preloads the first lot of every set that has one, then stores a default material entry for
    /// each set id, adding or replacing it.
    /// </summary>
    private IEnumerator ResetPlinth(Lot _l) {
        if (_l != null && _l.sets != null) {
            List<string> ids = new List<string>();
            for (int i = 0; i < _l.sets.Count; i++) {
                if (_l.sets[i].lotids.Count > 0)
                    ids.Add(_l.sets[i].lotids[0]);
            }
            yield return StartCoroutine(CatalogObjectStatic.GetLotsByIds(ids, null, null, true));
            for (int i = 0; i < _l.sets.Count; i++) {
                SetterInfo setInfo = new SetterInfo(_l.sets[i], true);
                MatModContainer mmc = new MatModContainer(setInfo.lot, setInfo.mod);
                if (!_matsOfFurniture.ContainsKey(setInfo.id))
                    _matsOfFurniture.Add(setInfo.id, mmc);
                else
                    _matsOfFurniture[setInfo.id] = mmc;
            }
        }
    }
    
    #endregion

    #endregion

    #region GUI editor
    /// <summary>
    /// Vertical offset applied to the 3D floor, the lower ceiling and the floor plinth.
    /// </summary>
    public float shiftUp;
    #endregion

    #region Serialize2


    /// <summary>
    /// Besides the scalar fields, it records point ids in outline order. For each boundary wall not
    /// tied to a solid common part, it stores the first surface id marked "_p1" when this room is
    /// part1, or "_p2" when it is part2. The ids are joined with commas and the trailing comma
    /// removed, e.g. "12_p1,15_p2".
    /// </summary>
    public FSRoom SerializeToFS() {
        FSRoom root = new FSRoom();
        root.sType = sType;
        root.id = id;
        root.name = roomName;
        root.showCeiling = showCeiling;
        root.closeCeil = closeCeil;
        root.showFloor = showFloor;
        root.showDownCeil = showDownCeil;
        root.area = realArea;
        root.options = GetOptions();
        root.wallsPlans = wallsPlans;
        root.colors = GetColors();

        if(plinthLot != null)
            root.plinthLot = new FSLot(plinthLot.id);
        if(plinthCeilLot != null)
            root.plinthCeilLot = new FSLot(plinthCeilLot.id);

        root.pointsIds = new List<int>();
        for (int i = 0; i < points.Count; i++)
            root.pointsIds.Add(points[i].id);

        root.wallSurfaceIds = string.Empty;
        for (int i = 0; i < walls.Count; i++) {
            UFWallsPlan w = walls[i];
            if (w == null)
                continue;
            if (w.solidWallCommonPart != null)
                continue;
            var wSkins = w.GetColors();
            if (wSkins == null || wSkins.Count <= 0)
                continue;
            if (w.roomForPart1 != null && w.roomForPart1.id == id) {
                for (int c = 0; c < wSkins.Count; c++) {
                    if (wSkins[c].containerId.Contains("_p1")) {
                        root.wallSurfaceIds += string.Format("{0},", wSkins[c].containerId);
                        break;
                    }
                }
            }
            else
            if (w.roomForPart2 != null && w.roomForPart2.id == id) {
                for (int c = 0; c < wSkins.Count; c++) {
                    if (wSkins[c].containerId.Contains("_p2")) {
                        root.wallSurfaceIds += string.Format("{0},", wSkins[c].containerId);
                        break;
                    }
                }
            }
        }
        if (!string.IsNullOrEmpty(root.wallSurfaceIds))
            root.wallSurfaceIds = root.wallSurfaceIds.Remove(root.wallSurfaceIds.Length - 1);

        return root;
    }

    public override string Serialize() {       
        return JSON.JsonEncodeH(SerializeToFS().GetHRoom(), true);
    }

    public override void Deserialize(string data, Action onDone, List<string> ids = null) {
        if (ids == null)
            ids = new List<string>();        
        // The same list is passed for both id outputs, so both kinds of ids collect in one list.
        FSRoom rootSerializable = new FSRoom(JSON.JsonDecodeH(data), ref ids, ref ids);
		UpdateFromFS(rootSerializable, onDone);
	}

    /// <summary>
    /// Restores lots by id, flags, options and id, allocating an id when the stored one is 0. A
    /// numeric sType sets typeId directly; otherwise the alias is looked up, with the default type
    /// as fallback, and typeId is kept when no room types are configured. Stored colours are
    /// applied asynchronously, so onDone may run after this returns. Point ids that no longer exist
    /// are dropped, and the outline is replaced only when more than two remain.
    /// </summary>
    public void UpdateFromFS(FSRoom fsRoom, Action onDone) {        
        plinthLot = fsRoom.plinthLot != null ? CatalogObjectStatic.FindLotById(fsRoom.plinthLot.id) : null;
        plinthCeilLot = fsRoom.plinthCeilLot != null ? CatalogObjectStatic.FindLotById(fsRoom.plinthCeilLot.id) : null;
        showCeiling = fsRoom.showCeiling;
        closeCeil = fsRoom.closeCeil;
        showFloor = fsRoom.showFloor;
        showDownCeil = fsRoom.showDownCeil;
        SetupOptions(fsRoom.options);
        wallsPlans = fsRoom.wallsPlans;
        // Writing the new id back into the source object keeps it in step with the room.
        if (fsRoom.id == 0)
            fsRoom.id = POPObject.AllocateId;
        id = fsRoom.id;

        roomName = fsRoom.name;
        sType = fsRoom.sType;
        if (MathsEvaluator.IsNumeric(fsRoom.sType))
            int.TryParse(fsRoom.sType, out typeId);
        else
        if (UGlobalParameters.roomTypes != null && UGlobalParameters.roomTypes.Count > 0) {
            RoomTypeSettings dr = UGlobalParameters.DefaultRoomType;
            typeId = UGlobalParameters.DefaultRoomType == null ? 0 : UGlobalParameters.DefaultRoomType.id;
            for (int i = 0; i < UGlobalParameters.roomTypes.Count; i++)
                if (UGlobalParameters.roomTypes[i].alias.Equals(fsRoom.sType)) {
                    typeId = UGlobalParameters.roomTypes[i].id;
                    break;
                }
        }
            
        if (fsRoom.colors != null && fsRoom.colors.Count > 0) {
            setsSetuped = true;            
            CommonHelper.RunCoroutine(SetupColors(fsRoom.colors, true), () => {
                if (URGui.in3D) {
                    if (floorGO != null && ceilGOF != null) {
                        CommonHelper.RunCoroutines(() => {
                        onDone?.Invoke();
                        CallOnObjectChange();
                    }, ApplySlice(floorGO), ApplySlice(ceilGOF), SetupMatsTo(floorGO, false), SetupMatsTo(ceilGOF, false));
                    }
                    else if (floorGO != null) {
                        CommonHelper.RunCoroutines(()=> {
                            onDone?.Invoke();
                            CallOnObjectChange();
                        }, ApplySlice(floorGO), SetupMatsTo(floorGO, false));
                    }
                    else if (ceilGOF != null) {
                        CommonHelper.RunCoroutines(() => {
                            onDone?.Invoke();
                            CallOnObjectChange();
                        }, ApplySlice(ceilGOF), SetupMatsTo(ceilGOF, false));
                    }                                       
                    else
                        onDone?.Invoke();
                }
                else {
                    onDone?.Invoke();                    
                }
            });
        }
        else
            CommonHelper.RunCoroutine(SetupSets(lot), () => {
                onDone?.Invoke();
                CallOnObjectChange();
            });

        var plist = new List<SimplePoint>();
        for (int i = 0; i < fsRoom.pointsIds.Count; i++)
        {
            SimplePoint sp = myFloor.GetPoint(fsRoom.pointsIds[i]);
            if (sp != null)
                plist.Add(sp);
        }
        // With two or fewer resolved points the previous outline, walls and masks stay in place.
        if (plist.Count > 2)
        {
            points = plist;
            walls = GetWalls();
            if (walls != null && walls.Count > 0)
                _startWall = walls[0];
            UpdateCenterRoom();
            roomSMask = GetSMaskByPoints(points);
            roomPointsMask = Room.GetPointsMask(points);
        }

        Update2DMesh(Vector3.zero);
        Apply2dColor();
        CallOnObjectChange();
    }
    #endregion

    #region update3D
    /// <summary>
    /// After the base update only the floor is sliced again.
    /// </summary>
    public override void Update3D() {
        base.Update3D();
        CommonHelper.RunCoroutine(ReSlice());
    }
    #endregion

    private void OnDrawGizmosSelected() {
        if (DI_pts != null) {
            Vector3 shift = Vector3.up * 0.1f;
            for (int i = 0; i < DI_pts.Length; i++) {
                if (i == 0)
                    Gizmos.color = Color.green;
                else
                    Gizmos.color = Color.magenta;
                Gizmos.DrawLine(DI_pts[i] + shift, DI_pts[TriangulatorD.GetCircleIndex(i + 1, DI_pts.Length)] + shift);
                Gizmos.DrawSphere(DI_pts[i] + shift, 0.01f);
            }
        }
    }

    /// <summary>
    /// Rooms report no frame; the outputs hold whatever the base class set.
    /// </summary>
    public override bool GetFrame(out Vector3 forward, out Vector3 right, out Vector3 frameSize, out Transform trans) {
        base.GetFrame(out forward, out right, out frameSize, out trans);
        return false;
    }

    /// <summary>
    /// With a lot that has PlinthData, it rebuilds the floor plinth from the segment pairs and
    /// places it at shiftUp under the instance. Each material config is registered on the floor's
    /// MaterialSetter: known ids get the new renderer, new ids get captions. Every part gets a
    /// collider and a click hint that points at the floor, and the ids are saved under "plinth".
    /// Without such a lot, the configs saved under that key are removed.
    /// </summary>
    private void CombinePlinths() {
        if (plinthsCombine != null)
            Destroy(plinthsCombine);
        if (floorGO == null)
            return;
        if (plinthLot != null && plinthLot.HasModifier("PlinthData")) {
            if (plinthsPoints == null || plinthsCeilPoints == null || plinthsPoints.Count <= 0 || plinthsCeilPoints.Count <= 0)
                UpdatePlinthPoints();
            plinthLength = 0;
            inPlinthCornersCount = 0;
            outPlinthCornersCount = 0;
            stopPlinthCount = 0;
            // The stored length is 0 at this point; the built length lives only in plinthLength.
            SetOption("f_plinthLength", plinthLength);
            plinthsCombine = UFWallsSolid.BuildPlinths("Plinth" + BakeSufixes.ScaleInLightmap(4), plinthsPoints, plinthLot,
                true, ref plinthLength, ref inPlinthCornersCount, ref outPlinthCornersCount, ref stopPlinthCount, Vector3.up, "plinth");
            if (plinthsCombine == null) {
                Debug.LogWarning("Plinths not combined!");
                return;
            }
            plinthsCombine.GetComponent<Renderer>().SetSharedMaterialContainer(MaterialsManager.GenerateMaterialFromProps(MaterialType.Plinth));
            plinthsCombine.transform.parent = instanceGO.transform;
            plinthsCombine.transform.localPosition = new Vector3(plinthsCombine.transform.localPosition.x, 0 + shiftUp, plinthsCombine.transform.localPosition.z);                 

            var lpm = LoadManager.CollectMeshMatConfigs(plinthsCombine, true);
            MaterialSetter ms = CUtility.TryAddComponent<MaterialSetter>(floorGO);
            var ids = new List<string>();
            foreach (var m in lpm) {
                bool found = false;
                for (int i = 0; i < ms.confs.Count; i++)
                    if (ms.confs[i].id.Equals(m.id))
                    {
                        ms.confs[i].mr = plinthsCombine.GetComponent<Renderer>() as MeshRenderer;
                        if (_matsOfFurniture == null)
                            _matsOfFurniture = new Dictionary<string, MatModContainer>();
                        if (_matsOfFurniture.ContainsKey(m.id))
                            new SetterInfo(m.id, _matsOfFurniture[m.id].lot).mod = _matsOfFurniture[m.id].mod;
                        found = true;
                    }
                if (!found)
                {
                    var sinfo = plinthLot.GetSetById(m.id);
                    m.subId = m.id;
                    m.canBeColored = true;
                    m.typeOfMat = MaterialType.MaterialFloor;
                    m.useWhenCalculatingTotalArea = false;
                    m.caption = sinfo != null ? sinfo.caption : LanguageManager.GetTranslateWord("mat." + m.id);
                    ms.confs.Add(m); 
                }                
                ids.Add(m.id);
                m.mr.gameObject.AddComponent<MeshCollider>();
                m.mr.gameObject.AddComponent<ShowHintClickMe>().forGO = floorGO;
            }
            ms.AddListIdsForSave("plinth", ids);
        }
        else
        {
            MaterialSetter ms = CUtility.TryAddComponent<MaterialSetter>(floorGO);
            var ids = ms.GetSavedListIds("plinth", true);
            if (ids != null)
                foreach (var id in ids)
                {
                    for (int i = 0; i < ms.confs.Count; i++)
                        if (ms.confs[i].id.Equals(id))
                        {
                            ms.confs.RemoveAt(i);
                            break;
                        }
                }
            plinthsCombine = null;
        }
    }

    /// <summary>
    /// Mirrors CombinePlinths for the ceiling: only a lot with PlinthData builds a mesh, and it is
    /// hooked to the ceiling's "plinthCeil" config, which is created with a translated caption when
    /// missing. Without a lot, that config is removed; when nothing was built it warns and returns.
    /// </summary>
    private void CombineCeilPlinths() {
        if (plinthsCeilCombine != null)
            Destroy(plinthsCeilCombine);
        if (ceilGOF == null)
            return;
        if (plinthCeilLot != null)
        {
            if (plinthsPoints == null || plinthsCeilPoints == null || plinthsPoints.Count <= 0 || plinthsCeilPoints.Count <= 0)
                UpdatePlinthPoints();
            if (plinthCeilLot.HasModifier("PlinthData"))
            {
                plinthCeilLength = 0;
                inPlinthCeilCornersCount = 0;
                outPlinthCeilCornersCount = 0;
                stopPlinthCeilCount = 0;
                SetOption("f_plinthCeilLength", plinthCeilLength);
                plinthsCeilCombine = UFWallsSolid.BuildPlinths("PlinthCeil" + BakeSufixes.ScaleInLightmap(4), plinthsCeilPoints, plinthCeilLot,
                    true, ref plinthCeilLength, ref inPlinthCeilCornersCount, ref outPlinthCeilCornersCount, ref stopPlinthCeilCount, -Vector3.up, "plinthCeil");
            }                    
            if (plinthsCeilCombine == null) {
                Debug.LogWarning("Plinths ceil not combined!");
                return;
            }
            plinthsCeilCombine.AddComponent<MeshCollider>();
            plinthsCeilCombine.AddComponent<ShowHintClickMe>().forGO = ceilGOF;
            plinthsCeilCombine.GetComponent<Renderer>().SetSharedMaterialContainer(MaterialsManager.GenerateMaterialFromProps(MaterialType.PlinthCeil));            
            plinthsCeilCombine.transform.parent = instanceGO.transform;
            plinthsCeilCombine.transform.localPosition = new Vector3(plinthsCeilCombine.transform.localPosition.x, 0, plinthsCeilCombine.transform.localPosition.z);            
            var ms = ceilGOF.GetComponent<MaterialSetter>();
            bool found = false;
            for (int i = 0; i < ms.confs.Count; i++)
                if (ms.confs[i].id.Equals("plinthCeil"))
                {
                    ms.confs[i].mr = plinthsCeilCombine.GetComponent<Renderer>() as MeshRenderer;
                    if (ms.confs[i].setupedLot != null)
                        new SetterInfo("plinthCeil", ms.confs[i].setupedLot).mod = _matsOfFurniture["plinthCeil"].mod;
                    found = true;
                }
            if (!found)
            {
                var m = new MeshMatConfig();
                m.id = "plinthCeil";
                m.subId = "plinthCeil";
                m.matIndx = 0;
                m.typeOfMat = MaterialType.MaterialCeil;
                m.useWhenCalculatingTotalArea = false;
                m.mr = plinthsCeilCombine.GetComponent<Renderer>() as MeshRenderer;
                m.caption = LanguageManager.GetTranslateWord("92_colplinth");
                ms.confs.Add(m);
            }
        }
        else
        {
            MaterialSetter ms = ceilGOF.GetComponent<MaterialSetter>();
            for (int i = 0; i < ms.confs.Count; i++)
                if (ms.confs[i].id.Equals("plinthCeil"))
                {
                    ms.confs.RemoveAt(i);
                    break;
                }
            plinthsCeilCombine = null;
        }
    }

    /// <summary>
    /// Empties both segment lists; the next combine then calls UpdatePlinthPoints, because it
    /// rebuilds them when either list is empty.
    /// </summary>
    public void FreePlinthPoints() {
        plinthsPoints = new List<Vector3>();
        plinthsCeilPoints = new List<Vector3>();
    }

    /// <summary>
    /// CombinePlinths builds only when the lot has the PlinthData modifier, so a lot without it
    /// loads its objects first; materials are set up a frame after combining.
    /// </summary>
    public IEnumerator RebuildPlinth() {
        Debug.Log("Start rebuild plinths");        
        if (plinthLot != null && !plinthLot.HasModifier("PlinthData")) {
            yield return StartCoroutine(plinthLot.LoadObjects());
        }
        CombinePlinths();
        yield return null;        
        yield return StartCoroutine(SetupMatsIE());
    }

    public IEnumerator RebuildPlinthCeil() {
        Debug.Log("Start rebuild plinths ceil");
        if (plinthCeilLot != null &&!plinthCeilLot.HasModifier("PlinthData")) {
            yield return plinthCeilLot.LoadObjects();
        }
        CombineCeilPlinths();
        yield return null;
        yield return SetupMatsIE();
    }

    #region reflections mt
    private bool updateCubemapInProgress = false;
    /// <summary>
    /// Renders a fresh cubemap and then assigns it in a coroutine.
    /// </summary>
    public void UpdateReflect(bool force = false) {
        UpdateCubeMap();
        StartCoroutine(UpdateReflectIE());
    }
    public IEnumerator UpdateReflectIE() {
        yield return StartCoroutine(UpdateReflectIE(instanceGO));
	}

    /// <summary>
    /// The in-progress flag prevents overlapping runs. It collects renderers from the 3D instance,
    /// room furniture, holes (plus door roots) and registered walls, dropping destroyed wall
    /// entries in place. Every shared material with a "_Cube" property gets the cubemap, and a
    /// shared material affects every renderer that uses it.
    /// </summary>
    public IEnumerator UpdateReflectIE(GameObject go) {
        if (updateCubemapInProgress)
            yield break;
        updateCubemapInProgress = true;
        yield return null;
        if (reflectionCubemap == null) {
            updateCubemapInProgress = false;
            yield break;
        }
        var rends = new List<MeshRenderer>();
        rends.AddRange(go.GetComponentsInChildren<MeshRenderer>());
        var furns = GetFurnitures();
        if (furns != null)
            for (int i = 0; i < furns.Count; i++)
                if (furns[i] != null && furns[i].instanceGO != null)
                {
                    rends.AddRange(furns[i].instanceGO.GetComponentsInChildren<MeshRenderer>());
                }
        var holes = GetHoles();
        if (holes != null)
            for (int i = 0; i < holes.Count; i++)
                if (holes[i].instanceGO != null)
                {
                    rends.AddRange(holes[i].instanceGO.GetComponentsInChildren<MeshRenderer>());
                    var drc = holes[i].instanceGO.GetComponent<DoorRootChanger>();
                    if (drc != null)
                        rends.AddRange(drc.root.GetComponentsInChildren<MeshRenderer>());
                }
        if (wallsGO != null)
            for (int i = 0; i < wallsGO.Count; i++)
            {
                if (wallsGO[i] == null)
                {
                    wallsGO.RemoveAt(i);
                    i--;
                    continue;
                }
                rends.AddRange(wallsGO[i].GetComponentsInChildren<MeshRenderer>());
            }
        for (int i = 0; i < rends.Count; i++)
            if (rends[i] != null && rends[i].sharedMaterials != null)
                for (int j = 0; j < rends[i].sharedMaterials.Length; j++)
                    if (rends[i].sharedMaterials[j] != null && rends[i].sharedMaterials[j].HasProperty("_Cube"))
                        rends[i].sharedMaterials[j].SetTexture("_Cube", reflectionCubemap);
        updateCubemapInProgress = false;        
    }
    #endregion

    #region dimensions

    /// <summary>
    /// Turns on inner sizes while it works so the wall size drawers are current, and restores the
    /// setting at the end. Each straight, linkable wall with height adds a line on the side facing
    /// this room, and combined sizes are drawn once. Walls with a free end also get a line across
    /// that end. All lines go into one undo entry, and the list is returned.
    /// </summary>
    public List<DimensionLine> GenerateDimensionLinesForWalls( float dimensionLinesIndent = 0.1f) {
        bool prevWallSettings = myFloor.myFlat.DrawInnerSizes;
        myFloor.myFlat.DrawInnerSizes = true;
        URGui.handler.UpdateDrawInnerSizes(false, false);
        WallSizesManager.CheckForCombine(myFloor.myFlat);
        List<ICommand> dimensionLines = new List<ICommand>();
        var tempLines = new List<DimensionLine>();
        var comboList = new List<WallSizesCombine>();
        var allWalls = new List<UFWallsPlan>();
        allWalls.AddRange(walls);
        if (wallsIn != null)
            allWalls.AddRange(wallsIn);
        foreach (UFWallsPlan wall in allWalls)
        {
            if (wall.curve || wall.unlinkable || ZeroHeightWallCheck(wall))
                continue;
            if (wall.roomForPart1 == this) 
            {
                DimensionLine dimensionLine = CreateCombinedDimensionLine(wall.leftDr, wall.GetNormal(0.5f) * -1, dimensionLinesIndent, comboList);
                if (dimensionLine != null)
                {
                    FUtilities.AddIfNotNull(tempLines, dimensionLine);
                    dimensionLines.Add(new URAddPOPObj(dimensionLine, true));
                }                    
            }
            if (wall.roomForPart2 == this)
            {
                DimensionLine dimensionLine = CreateCombinedDimensionLine(wall.rightDr, wall.GetNormal(0.5f) * 1, dimensionLinesIndent, comboList);
                if (dimensionLine != null)
                {
                    FUtilities.AddIfNotNull(tempLines, dimensionLine);
                    dimensionLines.Add(new URAddPOPObj(dimensionLine, true));
                }                    
            }                       
        }
        foreach (var wall in allWalls)
        {
            DimensionLine line = null;
            // A point with only one wall is a free end, so the line spans that end's two corners;
            // the end point is checked before the start.
            if (wall.pointEnd.walls.Count == 1)
                line = DrawingManager.AddDimensionLineByPoints(wall.p3, wall.p4, dimensionLinesIndent, myFloor);
            else
            if (wall.pointStart.walls.Count == 1)
                line = DrawingManager.AddDimensionLineByPoints(wall.p1, wall.p2, dimensionLinesIndent, myFloor);
            if (line != null) {
                dimensionLines.Add(new URAddPOPObj(line, true));
                tempLines.Add(line);
            }
        }
        myFloor.myFlat.DrawInnerSizes = prevWallSettings;
        URGui.handler.UpdateDrawInnerSizes(false, false);
        URGui.ONOFWallSizes();
        URGui.ONOFWallSizes();                        
        UndoRedo.InsertIntoUndoRedo(new URList(dimensionLines, false));
        return tempLines;
    }

    /// <summary>
    /// Exact comparison: only a height of exactly 0 counts.
    /// </summary>
    public bool ZeroHeightWallCheck(UFWallsPlan wall)
    {

        if (wall.height == 0f)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Sides facing outside the room get no line, and a combined size already used gives no second
    /// line.
    /// </summary>
    private DimensionLine CreateCombinedDimensionLine(WallSizeDrawer sizeDrawer, Vector3 direction,float dimensionLinesIndent, List<WallSizesCombine> completedComboList)
    {
        DimensionLine dimensionLine = null;
        if (sizeDrawer.IsOutRoom == false)
        {
            if (sizeDrawer.combo == null)
            {
                dimensionLine = CreateDimensionLine(sizeDrawer.p1, sizeDrawer.p2, direction, dimensionLinesIndent);
            }
            else if (!completedComboList.Contains(sizeDrawer.combo))
            {
                dimensionLine = CreateDimensionLine(sizeDrawer.combo.p1, sizeDrawer.combo.p2, direction, dimensionLinesIndent);
                completedComboList.Add(sizeDrawer.combo);
            }
        }
        return dimensionLine;
    }
    /// <summary>
    /// Orders the endpoints so Cross(p1 - p2, up) agrees with dir; for p1 = (0,0,0) and p2 =
    /// (1,0,0) the cross is (0,0,-1), so a dir of (0,0,-1) keeps p1 first and other dirs swap them.
    /// </summary>
    private DimensionLine CreateDimensionLine(Vector3 p1, Vector3 p2, Vector3 dir,  float dimensionLinesIndent)
    {
        DimensionLine dimensionLine;
        var t = Vector3.Cross(p1 - p2, Vector3.up);
        if (Vector3.Dot(dir, t) > 0)
            dimensionLine = DrawingManager.AddDimensionLineByPoints(p1, p2, dimensionLinesIndent, myFloor);
        else
            dimensionLine = DrawingManager.AddDimensionLineByPoints(p2, p1, dimensionLinesIndent, myFloor);
        return dimensionLine;
    }
    #endregion

    #region other functional

    public bool HasWall(int wallId) {
        if (walls == null)
            return false;
        for (int i = 0; i < walls.Count; i++)
            if (walls[i] != null && walls[i].id == wallId)
            {
                Debug.Log(string.Format("Room {0} has wall {1}", id, wallId));
                return true;
            }
        return false;
    }

    /// <summary>
    /// A wall of any type other than Simple counts, as does a wall with at least one window.
    /// </summary>
    public bool HasWallWithWindows() {
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i].type != WallType.Simple)
                return true;
            if (walls[i].Windows != null && walls[i].Windows.Count > 0)
                return true;

        }
        return false;
    }

    /// <summary>
    /// Pairs consecutive points and closes the loop; four points give walls 0-1, 1-2, 2-3 and 0-3.
    /// </summary>
    public List<UFWallsPlan> GetWalls() {
        List<UFWallsPlan> newWalls = new List<UFWallsPlan>();
        for (int i = 0; i < this.points.Count - 1; i++) {
            newWalls.Add(this.points[i].GetCommonWall(this.points[i + 1]));
        }
        newWalls.Add(this.points[0].GetCommonWall(this.points[this.points.Count - 1]));
        return newWalls;
    }

    /// <summary>
    /// Only boundary walls are searched, and doors shared by walls appear once.
    /// </summary>
    public List<UFDoor> GetDoors()
    {
        List<UFDoor> doors = new List<UFDoor>();
        if (walls == null)
            return doors;
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i] == null)
                continue;
            if (walls[i].Doors != null)
                for (int j = 0; j < walls[i].Doors.Count; j++)
                {
                    if (walls[i].Doors[j] == null)
                        continue;
                    doors.AddIfNotContains(walls[i].Doors[j]);
                }
        }
        return doors;
    }

    public List<UFWindow> GetWindows()
    {
        List<UFWindow> res = new List<UFWindow>();
        if (walls == null)
            return res;
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i] == null)
                continue;
            if (walls[i].Windows != null)
                for (int j = 0; j < walls[i].Windows.Count; j++)
                {
                    if (walls[i].Windows[j] == null)
                        continue;
                    res.AddIfNotContains(walls[i].Windows[j]);
                }
        }
        return res;
    }

    public List<UFHole> GetHoles() {
        List<UFHole> res = new List<UFHole>();
        if (walls == null)
            return res;
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i] == null)
                continue;
            if (walls[i].Holes != null)
                for (int j = 0; j < walls[i].Holes.Count; j++)
                {
                    if (walls[i].Holes[j] == null)
                        continue;
                    res.AddIfNotContains(walls[i].Holes[j]);
                }
        }
        return res;
    }
    
    /// <summary>
    /// Furniture without a room is assigned one first; a piece is included when its room id matches
    /// or when its list of rooms contains this room.
    /// </summary>
    public List<FurnitureControl> GetFurnitures() {
        if (myFloor == null || myFloor.furnitures == null)
            return null;
        var res = new List<FurnitureControl>();
        for (int i = 0; i < myFloor.furnitures.Count; i++)
        {
            if (myFloor.furnitures[i].myRoom == null)
                myFloor.furnitures[i].UpdateMyRoom(); 
            if (myFloor.furnitures[i].myRoom != null && myFloor.furnitures[i].myRoom.id == id)
                res.Add(myFloor.furnitures[i]);
            else
                if (myFloor.furnitures[i].myRooms != null && myFloor.furnitures[i].myRooms.Contains(this))
                    res.Add(myFloor.furnitures[i]);
        }

        return res;
    }

    /// <summary>
    /// Scans every POPObject under the floor's plan root, assigning rooms where they are missing,
    /// and keeps those whose room id matches.
    /// </summary>
    public List<POPObject> GetPOPObjects()
    {
        if (myFloor == null)
            return null;
        POPObject[] pops = myFloor.root2DObject.GetComponentsInChildren<POPObject>();
        var res = new List<POPObject>();
        for (int i = 0; i < pops.Length; i++)
        {
            if (pops[i].myRoom == null)
                pops[i].UpdateMyRoom();
            if (pops[i].myRoom != null && pops[i].myRoom.id == id)
                res.Add(pops[i]);
        }
        return res;
    }

    public bool WallIsMy(UFWallsPlan wall) {
        return walls.Contains(wall);
    }

    /// <summary>
    /// Sets one bit per point id; e.g. ids 1 and 3 give 2 + 8 = 10.
    /// </summary>
    public static long GetMaskByPoints(List<SimplePoint> _points) {
        int _res = 0;
        for (int i = 0; i < _points.Count; i++)
            _res |= 1 << _points[i].id;
        return _res;
    }

    public static string GetSMaskByPoints(List<SimplePoint> _points)
    {
        var ids = new List<int>();
        for (int i = 0; i < _points.Count; i++)
            ids.Add(_points[i].id);
        return GetSMaskByPoints(ids);        
    }

    /// <summary>
    /// Returns points mask as same as roomSMask but save the original point sequense
    /// </summary>    
    public static string GetPointsMask(List<SimplePoint> _points)
    {
        if (_points == null || _points.Count <= 0)
            return string.Empty;
        var ids = new List<int>();
        for (int i = 0; i < _points.Count; i++)
            ids.Add(_points[i].id);                
        return string.Join('_', ids);
    }

    /// <summary>
    /// Changes pointsmask order. point1_point2_...    
    /// </summary>    
    public static string ReversePointsMask(string pointsMask)
    {
        if (string.IsNullOrEmpty(pointsMask))
            return pointsMask;
        var segs = new List<string>(pointsMask.Split('_'));
        segs.Reverse();
        return string.Join('_', segs);
    }

    /// <summary>
    /// Sorts a copy, joins with '_' and hashes with MD5, so 5, 3, 7 and 3, 5, 7 both hash "3_5_7".
    /// </summary>
    public static string GetSMaskByPoints(List<int> _points)    {                
        var keys = new List<int>(_points);
        keys.Sort((x, y) => { return x.CompareTo(y); });
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < keys.Count; i++)
            sb.AppendFormat("{0}{1}", i == 0 ? "" : "_", keys[i]);
        keys.Dispose();
        return CEncrypt.Md5Sum(sb.ToString());        
    }
 
    public bool ContainsPoint(SimplePoint _p) {
        return points.Contains(_p);
	}

    /// <summary>
    /// Recomputes walls from the current points instead of reading the walls field.
    /// </summary>
    public bool ContainsWall(UFWallsPlan wall) {
        return GetWalls().Contains(wall);
    }

    public void RecalcArea() {
    }
    #endregion

    /// <summary>
    /// One wall corner offered for pairing in GetPlinthPointsBetween2Walls: its position, its
    /// direction from the shifted endpoint, the plan point id it belongs to, the room on that side,
    /// and a used flag so each corner forms at most one segment.
    /// </summary>
    private class WallPoint {
        public UFWallsPlan wall;
        public Vector3 point;
        public Vector3 dir;
        public bool active;
        public bool used;
        public int spId;
        public Room room;
    }
}
