/*
 * Holds the plan state of one wall between two plan points: its start and end points with sideways
 * shifts, its height and width, its curve settings, and the windows and doors cut into it. Solid
 * part GameObjects and their CSG conversions are cached lazily; assigning a part clears its cached
 * CSG, and setting NeedReduild3D to true drops both side caches. Height and width are coupled,
 * since a height at or below zero stores the width in an option and forces width to 0.01, and a
 * later positive height can restore it. Width and height changes mark the wall's rooms dirty and
 * ask the floor to refresh its 2D rooms. Areas, normals and shifted endpoints are all derived from
 * the point transforms plus the shifts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using OLDE;

public partial class UFWallsPlan : WallsPlanObject
{
	public Transform trStartPointShift,trEndPointShift;
	public float leftBottomEdgeOffsetValue;
	public float rightBottomEdgeOffsetValue;
	public const int UnlinkableWallVersion = 2;

	/// <summary>
	/// Created on first read by Windows and Doors; Holes and the area getters read these fields
	/// directly, so they never create the lists.
	/// </summary>
	List<UFWindow> _windows;
	List<UFDoor> _doors;

	public OLDE.CSG csgHoles;

	public bool unlinkable;
	public bool draggingMe;
	[ME_Faze]
	public bool 	drawGlLine;
	public List<Vector3> plinthPointsP1;
	public List<Vector3> plinthCeilPointsP1;
	public List<Vector3> plinthPointsP2;
	public List<Vector3> plinthCeilPointsP2;
	public bool drawedFlag;

	public bool drawCurve;


	public bool 	b1;
	public bool     b2;
	public bool 	b3;
	public bool     b4;
	public bool 	addUROnLengthChange;

	public bool 	buildtoroof;

	public Vector3 shiftPS;
	public Vector3 shiftPE;

	[SerializeField] float lastWidth = 0, lastHeight = 0,saveWidth;

	public float splineCoef = 0.5f;

	float _splineAngle;
	Quaternion qSplineAngle;

	public float length1, length2, length, lengthMin;
	
	List<Vector3> wallContour;

	Transform _thisTransform;

	public Transform endCol, startCol;
	Vector3 _startShift;
	Vector3 _endShift;

	public GameObject solidWallCommonPart, upWallPlane, downWallPlane;

	public Room roomForPart1,roomForPart2;
	/// <summary>
	/// True when the height is zero or negative, or when the wall has a lot that lacks the
	/// BuiltInTop modifier.
	/// </summary>
	public bool WallIsZeroWidth{ get { return height <= 0 || (lot != null && !lot.HasModifier ("BuiltInTop")); } }
	public bool IsLotWall {
		get { return type == WallType.BalkonSimple && lot != null && lot.type == CatalogType.Walls; }
	}

	public Vector3 dialogPos;

	public WallSizeDrawer leftDr;
	public WallSizeDrawer rightDr;

	GameObject[] bPointsColliders;

	Dictionary<string, List<int>> DI_edges;
	Vector3[] DI_verts;

	WallType lastType;
	Lot lastLot;

	bool changeWidthByControls;
	Vector3 newShift;
	bool shiftSnapped;

	Vector3 t2;
	float coef;

	/// <summary>
	/// Always reports visible; assignments are ignored.
	/// </summary>
	public override bool CameraVisibility{ 
		get { return true; }
		set{
		}
	}
	public override bool CutOn360 {
		get {
			return false;
		}
		set {
		}
	}

	public override bool CutOn3D {
		get {
			return false;
		}
		set {
		}
	}

	public override bool isSpecificable {
		get {
			return false;
		}
	}

	/// <summary>
	/// Midpoint of the shifted endpoints raised by half the height; for start (0,0,0), end (4,0,0)
	/// and height 3 this gives (2,1.5,0).
	/// </summary>
	public override Vector3 center3d {
		get {
			return Vector3.Lerp(StartPointWithShift,EndPointWithShift,0.5f)+Vector3.up*height*0.5f;
		}
	}

	Vector3 tempVector3;

	/// <summary>
	/// Derived only from whether a lot is attached, so assigning or clearing lot changes the type.
	/// </summary>
	public WallType type{
		get{ 
			if(lot != null)return WallType.BalkonSimple;
			return WallType.Simple;
		}
	}

	public Vector3 MidPoint{
		get{
			return GetPosition(0.5f);
		}
	}

	public override bool CanMoveIn3D { get { return false; } }

	/// <summary>
	/// Deletion is allowed only while the 2D view is active.
	/// </summary>
	public override bool CanBeDeleteNow {
		get {
			return URGui.in2D;
		}
	}
		
	public override bool Locked {
		get {
			return false;
		}
		set {
		}
	}

	public List<UFWindow> Windows{
		get{
			if(_windows == null){
				_windows=  new List<UFWindow>();
			}
			return _windows;
		}
	}
	public List<UFDoor> Doors{
		get{
			if(_doors == null){
				_doors = new List<UFDoor>();
			}
			return _doors;
		}
	}
	/// <summary>
	/// Builds a new list on every read, windows first and then doors, so changing the returned list
	/// does not change the wall.
	/// </summary>
	public List<UFHole> Holes{
		get{
			List<UFHole> lst = new List<UFHole>();
			if(_windows!=null){
				for(int i = 0; i < _windows.Count; i++){
					lst.Add(_windows[i]);
				}
			}
			if(_doors!=null){
				for(int i = 0; i < _doors.Count; i++){
					lst.Add(_doors[i]);
				}
			}
			return lst;
		}
	}

	/// <summary>
	/// Uses the shifted local endpoints, whereas Direction uses the unshifted world positions of
	/// the points.
	/// </summary>
	public Vector3 ShiftDirection{
		get{return (EndPointWithShift-StartPointWithShift).normalized;}
	}
 
	public bool PointsNotNull{
		get{return (pointEnd!=null&&pointEnd.thisTransform!=null&&pointStart!=null&&pointStart.thisTransform!=null);}
	}

	/// <summary>
	/// Part1 gets the cross of the wall direction with up, and Part2 gets the opposite; for
	/// direction (1,0,0) Part1 is (0,0,1) and Part2 is (0,0,-1). A key containing both names
	/// resolves as Part1 because it is checked first.
	/// </summary>
	public override Vector3 GetNormalByKey (string _key)
	{
		if(string.IsNullOrEmpty(_key))
			return base.GetNormalByKey (_key);
		if(_key.Contains("Part1")){
			return Vector3.Cross(EndPointWithShift - StartPointWithShift,Vector3.up).normalized;
		} else 
			if(_key.Contains("Part2")){
			return Vector3.Cross(StartPointWithShift-EndPointWithShift,Vector3.up).normalized;
		}

		return base.GetNormalByKey (_key);
	}

	/// <summary>
	/// Flips the main normal to chosen direction
	/// </summary>
	/// <param name="_flipNormal"></param>
	public override Vector3 FlipDirection (Vector3 _flipNormal)
	{
		return base.FlipDirection (_flipNormal);
	}

	/// <summary>
	/// Rotates the object AND its dimensions and key aspects around passed point. !NOT IMPLEMENTED
	/// </summary>
	/// <param name="_center"></param>
	/// <param name="_axis"></param>
	/// <param name="_angle"></param>
	public override void RotateThisAround (Vector3 _center, Vector3 _axis, float _angle)
	{
	}

	void SetNeedRebuild3D(bool _val){
		NeedReduild3D = _val;
	}

	/// <summary>
	/// Writes the backing field directly, skipping the NeedReduild3D setter, so the cached side
	/// CSGs are kept and NeedCutHoles is left unchanged.
	/// </summary>
	public void DropNeedRebuild(){
		_needReduild3D = true;
	}

	public bool NeedReduild3D
	{
		get{
			return _needReduild3D;
		}
		// True discards the cached CSG of parts 1 and 2 so they are converted again on the next
		// read; false instead requests a hole cut.
		set{
			if (value){
				currCSGPart1 = null;
				currCSGPart2 = null;
			} else
				NeedCutHoles = true;
			_needReduild3D = value;
		}
	}

	public bool NeedCutHoles { get; set;}

	public bool isRailing{
		get{
			if (lot == null)
				return false;
			return lot.typeOnPlan == PlanObjectType.RailingWall;
		}
	}

	/// <summary>
	/// A curved wall is sampled along its Bezier curve in steps of about sizez, with the segment
	/// count clamped to 1..1000; for length 5 and sizez 2, ceil(2.5) = 3 segments give four points
	/// at t = 0, 1/3, 2/3 and 1. A straight wall yields only its two shifted endpoints, each offset
	/// by addShift.
	/// </summary>
	public List<Vector3> PointsForPerila(float sizez,Vector3 addShift){
		List<Vector3> lst = new List<Vector3>();
		if (curve) {
			float segments = Mathf.Clamp (Mathf.CeilToInt (length / sizez), 1, 1000);
			for (int i = 0; i <= segments; i++)
				lst.Add (BezjeInterp.GetInterPos (this, (float)i / segments) + addShift);		
		}
		else {
			lst.Add (StartPointWithShift + addShift);
			lst.Add (EndPointWithShift + addShift);
		}
		return lst;
	}

	public float splineAngle{
		get{ return _splineAngle;}
		// Caches the yaw rotation that splinePoint applies to the start-to-end vector.
		set{
			_splineAngle = value;
			qSplineAngle = Quaternion.Euler(new Vector3(0,_splineAngle,0));
		}
	}

	public Transform thisTransform{
		get{
			// Unity's overloaded equality makes this true once the object is destroyed, so a
			// destroyed wall returns null instead of a transform.
			if(this==null) return null;
			if(_thisTransform==null){
				_thisTransform = this.transform;
			}
			return _thisTransform;
		}
	}

	public Vector3 Direction{
		get{
			return Vector3.Normalize(pointEnd.thisTransform.position-pointStart.thisTransform.position);
		}
	}


	/// <summary>
	/// Both overloads return the same fixed half turn about up, whatever part or key is passed.
	/// </summary>
	public override Quaternion GetRotationForEdit (GameObject part)
	{
		return Quaternion.AngleAxis (180, Vector3.up);
	}

	public override Quaternion GetRotationForEdit (string _key)
	{
		return Quaternion.AngleAxis (180, Vector3.up);
	}

	public override void MoveToPosition (Vector3 pos)
	{
	}


	Vector3 currSquare;
	Vector3 prevStartShift = Vector3.zero;
	Vector3 prevEndShift = Vector3.zero;

	float currentMouseCoef;

	public override bool isDuplicatable {
		get {
			return false;
		}
	}

	public bool drawShift = false;

	public Vector3 startShift {
		get {
			// While updateShiftsFromLocal is set and width is not being changed by controls, the
			// world shift is recomputed from the stored local shift, so it follows the wall's
			// rotation.
			if (updateShiftsFromLocal && !changeWidthByControls) {
				_startShift = thisTransform.TransformDirection (localStartShift);
			}
			return _startShift;
		}
		set {
			// Only the part of the value along the normal at the start is kept; with normal
			// (0,0,1), setting (2,0,3) stores (0,0,3).
			_startShift = Vector3.Project (value, GetNormal (0f));
		}
	}
	public Vector3 endShift {
		get {
			if (updateShiftsFromLocal && !changeWidthByControls) {
				_endShift = thisTransform.TransformDirection (localEndShift);
			}
			return _endShift;
		}
		set {
			_endShift = Vector3.Project (value, GetNormal (1f));
		}
	}
	/// <summary>
	/// Converts the current world-space shift back into the wall's local space.
	/// </summary>
	public Vector3 GetLOcalStartShift(){
		return thisTransform.InverseTransformDirection (startShift);
	}
	public Vector3 GetLOcalEndShift(){
		return thisTransform.InverseTransformDirection (endShift);
	}

	bool updateShiftsFromLocal;

	List<Vector3> perilaPointsForDraw;

	bool isDefault = false;

	int maskToStart = 0;

	/// <summary>
	/// Picks p1 when it lies more than half the wall length from p1x, otherwise p1x; for length 4 a
	/// gap of 3 returns p1 and a gap of 1 returns p1x. The other three getters follow the same
	/// rule.
	/// </summary>
	public Vector3 P1Valid{
		get{ 
			if((p1-p1x).magnitude > 0.5f*length)
			{ return p1;}return p1x; }
	}
	public Vector3 P2Valid{
		get{ 
			if((p2-p2x).magnitude > 0.5f*length)
			{ return p2;}return p2x; }
	}
	public Vector3 P3Valid{
		get{ 
			if((p3-p3x).magnitude > 0.5f*length)
			{ return p3;}return p3x; }
	}
	public Vector3 P4Valid{
		get{ 

			if((p4-p4x).magnitude > 0.5f*length)
			{ return p4;}return p4x; }
	}




	GameObject _solidWallPart1;
	GameObject _solidWallPart2, _solidWallPartS, _solidWallPartE;
	public GameObject solidWallPart1{
		get{return _solidWallPart1;}
		// Clearing the cached CSG makes the next CurrentCSGPart1 read convert the newly assigned
		// GameObject.
		set{
			_solidWallPart1 = value;
			CurrentCSGPart1 = null;
		}
	}
	public GameObject solidWallPart2{
		get{return _solidWallPart2;}
		set{
			_solidWallPart2 = value;
			CurrentCSGPart2 = null;
		}
	}
	public GameObject solidWallPartS{
		get{ return _solidWallPartS; }
		set {
			_solidWallPartS = value;
			CurrentCSGPartS = null;
		}
	}
	public GameObject solidWallPartE{
		get{ return _solidWallPartE; }
		set {
			_solidWallPartE = value;
			CurrentCSGPartE = null;
		}
	}

	public bool RendererEnabled{
		get{return thisRenderer != null && thisRenderer.enabled;}
		set{
			if (this != null && thisRenderer != null) {
				thisRenderer.enabled = value;
			}
		}
	}

	public Vector3 startPointToRoof, endPointToRoof;

	public Vector3 startMeanPointToRoof,endMeanPointToRoof;

	public List<Vector3> pointsToRoofL,pointsToRoofR;

	public bool collided;

	public BoxCollider additionalBC;

	public float width{
		get{return saveWidth;}
		set{ 
			// Room areas are updated only when the value actually differs from the stored width.
			if(saveWidth!=value){
				UpdateRealAreaForMyRooms();
			}
			saveWidth = value;
		}
	}

	public void UpdateRealAreaForMyRooms(){
		SetMyRoomsDirty();
		if (myFloor != null) {
			myFloor.UpdateDirty2DRooms();
		}
	}

	public void SetMyRoomsDirty(){
		if(roomForPart1!=null)
			roomForPart1.SetDitry();
		if(roomForPart2!=null)
			roomForPart2.SetDitry();
	}

	public Renderer thisRenderer{
		get{
			if(thisRenderLocal == null){
				thisRenderLocal = GetComponent<Renderer>();
			}
			return thisRenderLocal;
		}

	}Renderer thisRenderLocal;

	/// <summary>
	/// The first surface whose container id contains "_p1" and has a positive area wins. Otherwise
	/// the p2–p3 edge times height is used, minus width times height of every door and window: a 5
	/// m edge at height 2.7 gives 13.5, and a 0.9 by 2.1 door leaves 11.61.
	/// </summary>
	public float AreaP1{
		get{
			List<FSSurface> cs = GetColors ();
			float s = 0;
			if (cs != null) {
				for (int i = 0; i < cs.Count; i++) {
					if (cs [i].containerId.Contains ("_p1")) {
						s = cs [i].area;
						if (s > 0)
							return s;
					}
				}			
			}
			s = (p3 - p2).magnitude * height;
			if (_doors != null) {
				for (int i = 0; i < _doors.Count; i++) {
					s -= _doors [i].width * _doors [i].height;
				}
			}
			if (_windows != null) {
				for (int i = 0; i < _windows.Count; i++) {
					s -= _windows [i].width * _windows [i].height;
				}
			}
			return s;
		}
	}
	/// <summary>
	/// Same rule as AreaP1, but it matches "_p2" surfaces and falls back to the p1–p4 edge; every
	/// hole is subtracted from both sides.
	/// </summary>
	public float AreaP2{
		get{
			List<FSSurface> cs = GetColors ();
			float s = 0;
			if (cs != null) {
				for (int i = 0; i < cs.Count; i++) {
					if (cs [i].containerId.Contains ("_p2")) {
						s = cs [i].area;
						if (s > 0)
							return s;
					}
				}			
			}
			s = (p4-p1).magnitude*height;
			if (_doors != null) {
				for (int i = 0; i < _doors.Count; i++) {
					s -= _doors [i].width * _doors [i].height;
				}
			}
			if (_windows != null) {
				for (int i = 0; i < _windows.Count; i++) {
					s -= _windows [i].width * _windows [i].height;
				}
			}
			return s;
		}
	}

	/// <summary>
	/// These plinth options read as true until they are explicitly set.
	/// </summary>
	public bool AddPlinthForPart1{
		get{
		 return GetOption("b_addPinthForPart1",true);
		}
		set{
			SetOption("b_addPinthForPart1",value);
		}
	}
	public bool AddPlinthForPart2{
		get{
			return GetOption("b_addPinthForPart2",true);
		}
		set{
			SetOption("b_addPinthForPart2",value);
		}
	}

	public bool AddPlinthCailForPart1{
		get{
			return GetOption("b_addPinthCeilForPart1",true);
		}
		set{
			SetOption("b_addPinthCeilForPart1",value);
		}
	}

	public bool AddPlinthCeilForPart2{
		get{
			return GetOption("b_addPinthCeilForPart2",true);
		}
		set{
			SetOption("b_addPinthCeilForPart2",value);
		}
	}

	public float height
	{
		get{
			return saveHeight;
		}
		set{
			// A positive height set after a height of exactly zero, while width is still 0.01,
			// restores the width saved in the option, or the global default width when none was
			// saved, and removes the option.
			if(saveHeight == 0 && value > 0 && width == 0.01f){
				float _savedWidth = UGlobalParameters.defaultWallWidth;
				if(HasOption("f_savedWidth")){
					_savedWidth = (float)GetOption("f_savedWidth",_savedWidth);
					DeleteOption("f_savedWidth");
				}
				width = _savedWidth;
			}
			// Rooms are refreshed only when the height crosses between positive and non-positive.
			if(saveHeight > 0 && value <= 0 || (saveHeight <= 0 && value > 0)){
				UpdateRealAreaForMyRooms();
			}
			saveHeight = value;
			// Example: at height 2.7 and width 0.2, setting 0 saves 0.2 and forces width to 0.01;
			// setting 2.7 again restores 0.2. An existing saved width is never overwritten.
			if(saveHeight <= 0){
				if(!HasOption("f_savedWidth")){
					SetOption("f_savedWidth",width);
				}
				width = 0.01f;
			}
		}
	}

	public bool IsZeroHeightWall {
		get {
			return height <= 0;
		}
	}

	public bool BuiltInTop{
		get{ return this.lot != null && this.lot.HasModifier ("BuiltInTop");}
	}

	/// <summary>
	/// Plinths need a positive height and either no lot, or a lot wall carrying the BuiltInTop
	/// modifier.
	/// </summary>
	public bool CanAddPlinths{
		get{
			return !IsZeroHeightWall && (!IsLotWall || (IsLotWall && BuiltInTop));
		}
	}
	
	/// <summary>
	/// Returns the distance from the projected inner corner to the point at fraction koef along the
	/// wall. From the start it projects p1, and from the end it projects p3, signed by direction.
	/// Example: length 4, koef 0.25, isRight, with p1 projecting 0.1 past the start toward the end
	/// gives 1 − 0.1 = 0.9.
	/// </summary>
	public float LengthFromKoefToPPoint(float koef, bool isRight){
		float l2 = 0;
		if (isRight) {
			Vector3 dir = Vector3.Normalize (pointEnd.thisTransform.localPosition - pointStart.thisTransform.localPosition);
			Vector3 proj = Vector3.Project (p1 - pointStart.thisTransform.localPosition, dir);
			l2 = Vector3.Magnitude (proj) *Mathf.Sign(Vector3.Dot(proj.normalized,dir));
		} else {
			Vector3 dir = Vector3.Normalize (pointStart.thisTransform.localPosition - pointEnd.thisTransform.localPosition);
			Vector3 proj = Vector3.Project (p3 - pointEnd.thisTransform.localPosition, dir);
			l2 = Vector3.Magnitude (proj) * Mathf.Sign(Vector3.Dot(proj.normalized,dir));;
		}
		return (length*(isRight?koef:1-koef)-l2);
	}

	/// <summary>
	/// Returns the zero vector when a point or its transform is missing, so callers receive the
	/// origin rather than an exception.
	/// </summary>
	public Vector3 StartPointWithShift{
		get{
			if (pointStart == null || pointStart.thisTransform == null)
				return Vector3.zero;
			return pointStart.thisTransform.localPosition + this.startShift;
		}
	}
	public Vector3 EndPointWithShift{
		get{
			if (pointEnd == null || pointEnd.thisTransform == null)
				return Vector3.zero;
			return pointEnd.thisTransform.localPosition + this.endShift;
		}
	}

	OLDE.CSG currCSGPart1;
	OLDE.CSG currCSGPart2;

	OLDE.CSG currCSGPartS;
	OLDE.CSG currCSGPartE;

	public OLDE.CSG CurrentCSGPart1{
		get{
			// Converts the GameObject only on the first read after a reset, and yields null while
			// no part is assigned.
			if (currCSGPart1 == null && solidWallPart1 != null) {
				currCSGPart1 = solidWallPart1.GO2CSG ();
			}
			return currCSGPart1;
		}
		set{
			currCSGPart1 = value;
		}
	}

	public OLDE.CSG CurrentCSGPart2{
		get{ 
			if (currCSGPart2 == null && solidWallPart2 != null) {
				currCSGPart2 = solidWallPart2.GO2CSG ();
			}
			return currCSGPart2;
		}
		set{ 
			currCSGPart2 = value;
		}
	}

	public OLDE.CSG CurrentCSGPartS{
		get{ 
			if (currCSGPartS == null && solidWallPartS != null) {
				currCSGPartS = solidWallPartS.GO2CSG ();
			}
			return currCSGPartS;
		}
		set{ 
			currCSGPartS = value;
		}
	}

	public OLDE.CSG CurrentCSGPartE{
		get{ 
			if (currCSGPartE == null && solidWallPartE != null) {
				currCSGPartE = solidWallPartE.GO2CSG ();
			}
			return currCSGPartE;
		}
		set{ 
			currCSGPartE = value;
		}
	}

	/// <summary>
	/// Warning! EXPERIMENTAL!
	/// </summary>
	/// <param name="destroyGO"></param>
	/// <param name="extendValue"></param>
	/// <returns></returns>
	public Mesh FullWallMesh(bool destroyGO = false, float extendValue = 0.01f){
		// The contour is walked in reverse with x negated to form the 2D profile, then extruded
		// from extendValue below the wall's position to extendValue above its height.
		List<Vector3> cont = WallContour;
		if (cont == null)
			return null;
		List<Vector2> p2ds = new List<Vector2> ();
		for (int i = cont.Count - 1; i >= 0; i--)
			p2ds.Add (new Vector2 (-cont [i].x, cont [i].z));
		List<Vector3> verts = new List<Vector3>{thisTransform.position - Vector3.up * extendValue, 
			thisTransform.position + Vector3.up * (height + extendValue)
		};
		List<List<Vector3>> segment3ds = null;
		return GUtilities.BuildContourElementByPoints (verts, p2ds,thisTransform.forward , false,null,ref segment3ds,false,true);
	}

	/// <summary>
	/// Warning! EXPERIMENTAL!
	/// </summary>
	/// <param name="destroyGO">If set to <c>true</c> do not create and bind container to wall (if for some reasons you need only source CSG data).</param>
	/// <param name="extendValue"></param>
	/// <param name="shiftVal"></param>
	/// <returns></returns>
	public OLDE.CSG FullWallCSG(bool destroyGO = false, float extendValue = 0.01f,float shiftVal = 0){
		List<Vector3> cont = WallContour;
		if (cont == null)
			return null;
		// A non-zero shiftVal offsets the contour by −shiftVal before extrusion; near-zero values
		// within 1e-6 use the contour unchanged.
		if (!Extensions.Approximately (shiftVal, 0f, 0.000001f))
			cont = new List<Vector3> (GUtilities.GetInnerPoints (cont.ToArray (), Vector3.up,true, -shiftVal, 0f));

		List<Vector2> p2ds = new List<Vector2> ();
		for (int i = cont.Count -1; i >= 0; i--)
			FUtilities.AddIfNotContains (p2ds, new Vector2 (-cont [i].x, cont [i].z),0.001f);
		p2ds = GUtilities.RemoveStraightSectios (p2ds);
		List<Vector3> verts = new List<Vector3>{thisTransform.position - Vector3.up * extendValue, 
			thisTransform.position + Vector3.up * (height + extendValue)
		};
		List<List<Vector3>> segment3ds = null;
		
		var m = GUtilities.BuildContourElementByPoints (verts, p2ds,thisTransform.forward , false,null,ref segment3ds,false,false);
		
		// A failed build is logged and returns null before any conversion or GameObject is
		// created.
		if (m == null) {
			Debug.Log ("CSG mesh for " + name + " is null.");
			return null;
		}
		var res = m.Mesh2CSG ();
		// Unless destroyGO is set, a "WallFullCSG" GameObject showing the mesh is left in the
		// scene in addition to the returned CSG.
		if(!destroyGO){
			GameObject target = new GameObject ("WallFullCSG");
			target.AddComponent<MeshFilter>().sharedMesh = m;
			target.AddComponent<MeshRenderer>().material = MaterialsManager.GenerateMaterialFromProps();
		}
		return res;
	}

	/// <summary>
	/// Matches rooms by id; a room on neither side returns null, and r itself must not be null.
	/// </summary>
	public Room GetOtherRoom(Room r){
		if (roomForPart1 != null && r.id == roomForPart1.id)
			return roomForPart2;
		if (roomForPart2 != null && r.id == roomForPart2.id)
			return roomForPart1;
		return null;
	}

	/// <summary>
	/// The part is first climbed to its root: part 1 maps to roomForPart1 and part 2 to
	/// roomForPart2. Any other part falls back to roomForPart1, then roomForPart2.
	/// </summary>
	public override Room GetRoomForPart(GameObject part){
		GameObject goRoot = GetRootWallPart (part);
		if (goRoot == null)
			return null;
		if (goRoot == solidWallPart1)
			return roomForPart1;
		if (goRoot == solidWallPart2)
			return roomForPart2;
		if (roomForPart1 != null)
			return roomForPart1;
		return roomForPart2;
	}

	/// <summary>
	/// Stops at the first object, the part itself included, that has a MaterialSetter, or at the
	/// top of the hierarchy.
	/// </summary>
	private GameObject GetRootWallPart(GameObject part){
		if (part == null)
			return part;
		if (CUtility.HasComponent<MaterialSetter> (part))
			return part;
		if (part.transform.parent == null)
			return part;
		return GetRootWallPart (part.transform.parent.gameObject);
	}

	/// <summary>
	/// Sent with Unity's default options, so a part without a SetupMatConfigFromLot receiver logs
	/// an error, unlike the DontRequireReceiver calls in OnDestroy.
	/// </summary>
	public override void SetupMatConfigFromLot2D (SetterInfo _mat)
	{
		if (this.solidWallPart1 != null) {
			this.solidWallPart1.SendMessage ("SetupMatConfigFromLot", _mat);
		}
		if (this.solidWallPart2 != null) {
			this.solidWallPart2.SendMessage ("SetupMatConfigFromLot", _mat);
		}
		if (this.solidWallCommonPart != null) {
			this.solidWallCommonPart.SendMessage ("SetupMatConfigFromLot", _mat);
		}
	}

	public static UFWallsPlan GetById(int id){
		// Linear scan over every active loaded wall, returning the first with a matching id.
		UFWallsPlan[] all = FindObjectsOfType (typeof(UFWallsPlan)) as UFWallsPlan[];
		for (int i = 0; i < all.Length; i++) {
			if (all [i].id == id) {
				return all [i];
			}
		}
		return null;
	}

	bool curveSave;

	public bool curve{
		get{return curveSave;}
		set{
			curveSave = value;
			// Switching to straight clears both border lists, and switching back to curved does
			// not rebuild them.
			if (!curveSave) {
				leftBorder.Clear ();
				rightBorder.Clear ();
			}
		}
	}



	public Vector3 splinePoint
	{
		get{
			if(pointEnd == null || pointStart == null)
				return Vector3.zero;
			// Rotates the start-to-end vector by splineAngle about up and scales it by splineCoef
			// from the start point.
			return pointStart.thisTransform.localPosition + qSplineAngle*(pointEnd.thisTransform.localPosition - pointStart.thisTransform.localPosition)*splineCoef;
		}
		set{
			// Inverts the getter: the coefficient is the distance ratio and the angle is signed by
			// the cross product's y. For start (0,0,0), end (4,0,0) and value (2,0,2): coef ≈
			// 0.707, angle 45 with cross y = −8, so −45, which maps back to (2,0,2).
			splineCoef = (value - pointStart.thisTransform.localPosition).magnitude / (pointEnd.thisTransform.localPosition - pointStart.thisTransform.localPosition).magnitude;
			splineAngle = Vector3.Angle (pointEnd.thisTransform.localPosition - pointStart.thisTransform.localPosition, value - pointStart.thisTransform.localPosition);
			splineAngle *= Mathf.Sign(Vector3.Cross (pointEnd.thisTransform.localPosition - pointStart.thisTransform.localPosition, value - pointStart.thisTransform.localPosition).y);
		}
	}
	
	void Awake ()
	{
		gameObject.layer = LayerMask.NameToLayer ("2DWalls");
		// No lot is attached yet at this point, so a fresh wall gets the global wall height, which
		// also goes through the height setter.
		if (type == WallType.Simple) {
			height = UGlobalParameters.wallHeight;
		}
		msSelected = false;
		maskToStart = FUtilities.GetMaskForLayers (new int[] { LayerMask.NameToLayer ("WallObjects"), LayerMask.NameToLayer ("WallLimit"), LayerMask.NameToLayer ("2DWalls") });
	}

	
	void OnDisable ()
	{
	}
	
	/// <summary>
	/// Detaches the wall from every room that lists it, asks the floor to drop each part's
	/// "_out_wall" colour, then destroys the parts and clears their cached CSG.
	/// </summary>
	void OnDestroy ()
	{
		PlanObjectGUI.CloseSettingsFor(this);
		if (myRoom != null)
			myRoom.RemoveFromInWalls (this);
		if(roomForPart1 != null)
			roomForPart1.RemoveFromInWalls (this);
		if(roomForPart2 != null)
			roomForPart2.RemoveFromInWalls (this);
		GameObject goFloor = myFloor != null?myFloor.goCOW:null;
		if (solidWallPart1 != null) {
			

			if(goFloor != null)
				goFloor.SendMessage ("RemoveColor", solidWallPart1.name + "_out_wall", SendMessageOptions.DontRequireReceiver);
			Destroy (solidWallPart1);currCSGPart1 = null;
		}
		
		if (solidWallPart2 != null) {
			
			if(goFloor != null)
				goFloor.SendMessage ("RemoveColor", solidWallPart2.name + "_out_wall", SendMessageOptions.DontRequireReceiver);
			Destroy (solidWallPart2);currCSGPart2 = null;
		}
		if (solidWallPartE != null) {
			

			if(goFloor != null)
				goFloor.SendMessage ("RemoveColor", solidWallPartE.name + "_out_wall", SendMessageOptions.DontRequireReceiver);
			Destroy (solidWallPartE);currCSGPartE = null;
		}
		if (solidWallPartS != null) {
		    

			if(goFloor != null)
				goFloor.SendMessage ("RemoveColor", solidWallPartS.name + "_out_wall", SendMessageOptions.DontRequireReceiver);
			Destroy (solidWallPartS);currCSGPartS = null;
		}
	}



	
	
	
	/// <summary>
	/// A wall of length 0.01 or less is collapsed: walls on the end point are moved to the start
	/// point, and the end point's wall list is cleared before the point itself is destroyed.
	/// </summary>
	private void CheckNullWalls(){
		if (length <= 0.01f) {
			Debug.LogWarning (name + "'s length is 0, deleting.");
			// The end point is held locally so it can still be cleared and destroyed after
			// ReplacePointWalls runs.
			SimplePoint p = pointEnd;
			PlanManager.ReplacePointWalls (pointEnd, pointStart, true);
			p.walls.Clear();
			Destroy (p.gameObject);
		}
	}
	
}
