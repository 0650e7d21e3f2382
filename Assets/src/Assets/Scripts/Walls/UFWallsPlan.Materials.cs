/*
 * Keeps one wall's mesh parts, room links and editing state consistent with its two end points.
 * The wall's materials, room membership and geometric queries are read from its mesh parts and
 * from the positions of pointStart and pointEnd. Editing operations change length, width, shift,
 * height, lot, splitting and the unlinkable flag by moving or reconfiguring those end points, then
 * ask each point to recalculate its connected walls and the floor to rebuild. Several edits run a
 * collision check one frame later and restore the previous positions if either end point collides.
 * Editor gizmos draw the edges, contours and corner points that these calculations produce.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;


public partial class UFWallsPlan : WallsPlanObject {

    #region components
    /// <summary>
    /// End points of the wall; their transform positions drive position, normal, direction and
    /// length calculations throughout this class.
    /// </summary>
    public SimplePoint pointStart;
    public SimplePoint pointEnd;
    #endregion

    /// <summary>
    /// Searches the wall's mesh objects in a fixed order (instance, common part, part 1, part 2,
    /// start part, end part), and the first container found for the id wins.
    /// </summary>
    protected override MaterialContainer GetMaterialContainerByMeshMatId(string id) {
        MaterialContainer MCcontainer = GetMaterialContainerByMeshMatIdOnGo(id, instanceGO);
        if (MCcontainer != null)
            return MCcontainer;
        MCcontainer = GetMaterialContainerByMeshMatIdOnGo(id, solidWallCommonPart);
        if (MCcontainer != null)
            return MCcontainer;
        MCcontainer = GetMaterialContainerByMeshMatIdOnGo(id, solidWallCommonPart);
        if (MCcontainer != null)
            return MCcontainer;
        MCcontainer = GetMaterialContainerByMeshMatIdOnGo(id, solidWallPart1);
        if (MCcontainer != null)
            return MCcontainer;
        MCcontainer = GetMaterialContainerByMeshMatIdOnGo(id, solidWallPart2);
        if (MCcontainer != null)
            return MCcontainer;
        MCcontainer = GetMaterialContainerByMeshMatIdOnGo(id, solidWallPartS);
        if (MCcontainer != null)
            return MCcontainer;
        MCcontainer = GetMaterialContainerByMeshMatIdOnGo(id, solidWallPartE);
        if (MCcontainer != null)
            return MCcontainer;

        // Reached only when none of the searched objects holds a container for the id.
        return null;
    }
	#region Wall-Room function
	/// <summary>
	/// Marks the part static, resolves its room if none was passed, tags it with a Reference22D
	/// pointing back to this 2D object, and then either registers it with a room on the same floor
	/// or reparents it under the floor's goCOW.
	/// </summary>
	private void ApplyWallToRoom(GameObject wallPart,Room rf, float width, List<Vector3> plinths, List<Vector3> plinthsCeill)
	{
        wallPart.isStatic = true;
		if (rf == null)
		{
            // The probe point sits half the wall width in front of the part, and the vertical
            // range is the part's local height times 1.1, clamped to 0.1..1000: local y 2 gives
            // 2.2, local y 0 gives 0.1.
            rf = Room.GetRoomUnderPoint(wallPart.transform.position + wallPart.transform.forward * width * 0.5f, Mathf.Clamp(wallPart.transform.localPosition.y * 1.1f, 0.1f, 1000f));
            // A room found on another floor is ignored, so the part falls through to the goCOW
            // branch below.
            if (rf != null && rf.myFloor.id == myFloor.id)
            {

                if (wallPart == solidWallPart1)
                {
                    roomForPart1 = rf;
                }
                else if(wallPart == solidWallPart2)
                {
                    roomForPart2 = rf;
                }
            }
		}
        // Lets code that hits the 3D part find the owning 2D wall object.
        wallPart.AddComponent<Reference22D>().object2D = gameObject;
        if (rf != null && rf.myFloor.id == myFloor.id)
        {
            rf.AddWall(wallPart, this);
        }
        else
        {
            GameObject go = myFloor.goCOW;
            if (go != null)
            {
                wallPart.transform.parent = go.transform;
            }
        }
	}

    /// <summary>
    /// Collects MaterialSetters from the children of part 1, part 2, end part, start part, upper
    /// plane and common part in that order, skipping null objects; the array is empty when none
    /// exist.
    /// </summary>
    public override MaterialSetter[] GetMaterialSetters()
    {
        List<MaterialSetter> l = new List<MaterialSetter>();
        if (_solidWallPart1 != null) l.AddRange(_solidWallPart1.GetComponentsInChildren<MaterialSetter>());
        if (_solidWallPart2 != null) l.AddRange(_solidWallPart2.GetComponentsInChildren<MaterialSetter>());
        if (_solidWallPartE != null) l.AddRange(_solidWallPartE.GetComponentsInChildren<MaterialSetter>());
        if (_solidWallPartS != null) l.AddRange(_solidWallPartS.GetComponentsInChildren<MaterialSetter>());
        if (upWallPlane != null) l.AddRange(upWallPlane.GetComponentsInChildren<MaterialSetter>());
        if (solidWallCommonPart != null) l.AddRange(solidWallCommonPart.GetComponentsInChildren<MaterialSetter>());
        return l.ToArray();
    }


    /// <summary>
    /// Coroutine that reslices part 1 and then part 2 with the cut lines stored URL-escaped in the
    /// options s_slicePart1 and s_slicePart2; each slice must report completion through its
    /// callback before the next starts.
    /// </summary>
    public IEnumerator ReSliceAfterCutHoles()
    {
        if(_solidWallPart1 != null) {
            bool end = false;
            Slice(_solidWallPart1, ShapesUI.GetCutLines(WWW.UnEscapeURL(GetOption("s_slicePart1", "")), _solidWallPart1), null, delegate { end = true; }, !curve);
            // Yields once per frame until the Slice completion delegate sets end.
            while (!end) {
                yield return null;
            }
        }
        if (_solidWallPart2 != null) {
            bool end = false;
            Slice(_solidWallPart2, ShapesUI.GetCutLines(WWW.UnEscapeURL(GetOption("s_slicePart2", "")), _solidWallPart2), null, delegate { end = true; }, !curve);
            while (!end) {
                yield return null;
            }
        }
    }

	#endregion Wall-Room function
	#region materialsArea
	
    public void UpdateMatsArea()
    {
      
    }
	#endregion materialsArea
	#region move width,height,length
	/// <summary>
	/// Linear search by id; returns null when the list is null or no window matches.
	/// </summary>
	public UFWindow GetWindow(int _id)
	{
		if (_windows == null)
			return null;
		if (_windows.Count > 0)
		{
			for (int i = 0; i < _windows.Count; i++)
			{
				if (_windows[i].id == _id)
					return _windows[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Same lookup as GetWindow, applied to doors.
	/// </summary>
	public UFDoor GetDoor(int _id)
	{
        if (_doors == null)
            return null;
        if (_doors.Count > 0)
		{
			for (int i = 0; i < _doors.Count; i++)
			{
				if (_doors[i].id == _id)
					return _doors[i];
			}
		}
		return null;
	}

    /// <summary>
    /// Point at fraction _coef along the wall: curved walls use the Bezier interpolation, straight
    /// walls interpolate from start to end, and Vector3.forward is returned when an end point is
    /// missing.
    /// </summary>
    public Vector3 GetPosition(float _coef)
    {
        if (curveSave)
        {
            return BezjeInterp.GetInterPos(this, _coef);
        }
        if (pointEnd == null || pointStart == null)
        {
            return Vector3.forward;
        }
        // Example: start (0,0,0), end (4,0,0), _coef 0.5 gives length 2 and the result (2,0,0);
        // _coef is not clamped, so values outside 0..1 extrapolate past the ends.
        float length = (pointEnd.thisTransform.position - pointStart.thisTransform.position).magnitude * _coef ;
        return pointStart.thisTransform.position + (pointEnd.thisTransform.position - pointStart.thisTransform.position).normalized * length;
    }

    /// <summary>
    /// Picks the midpoint of the mesh: the middle border pair for curved walls, otherwise the
    /// midpoint of the shifted ends, and the local position as a last fallback.
    /// </summary>
    public Vector3 GetCenterMeshPoint()
    {
        if (curveSave && leftBorder != null && rightBorder != null && leftBorder.Count > 0 && rightBorder.Count > 0)
        {
            // With 5 border points, index is floor(2.5) = 2, the middle entry; the left and right
            // borders are indexed together.
            int index = Mathf.FloorToInt(leftBorder.Count * 0.5f);
            return (leftBorder[index] + rightBorder[index]) * 0.5f;
        }
        if (pointEnd != null && pointStart != null && pointEnd.thisTransform != null && pointStart.thisTransform != null)
        {
            return (StartPointWithShift + EndPointWithShift) * 0.5f;
        }
        else
        {
            return thisTransform.localPosition;
        }
    }

    /// <summary>
    /// Returns furniture in forRoom that is near the given wall part, or near this wall as a whole
    /// when no part is given; the list is empty when the room or its furniture list is null.
    /// </summary>
    public List<FurnitureControl> GetNearFurnirures(Room forRoom, GameObject wallPart = null)
    {
        List<FurnitureControl> rv = new List<FurnitureControl>();
        Debug.Log("GetNearFurnirures -> Start");
        if (forRoom == null)
            return rv;
        List<FurnitureControl> liFur = forRoom.GetFurnitures();
        Debug.Log(string.Format("GetNearFurnirures -> near {0}", liFur?.Count));
        if (liFur == null) return rv;

        foreach(FurnitureControl fc in liFur)
        {
            if (wallPart != null)
            {
                if (fc.GetNearWallParts().Contains(wallPart))
                    rv.Add(fc);
            }
            else if (fc.NearWalls.Contains(this))
            {
                rv.Add(fc);
            }
        }
        Debug.Log(string.Format("GetNearFurnirures -> return {0}", rv.Count));
        return rv;
    }
   
    /// <summary>
    /// Unit vector from start to end point; assigning to it has no effect, and both points must be
    /// set.
    /// </summary>
    private Vector3 direction
    {
        get { return (pointEnd.thisTransform.position - pointStart.thisTransform.position).normalized; }
        set { }
    }

    /// <summary>
    /// Horizontal normal as the cross product of the wall tangent with up; curved walls estimate
    /// the tangent from samples 0.005 before and after _coef.
    /// </summary>
    public Vector3 GetNormal(float _coef)
    {
        if (curveSave)
        {
            return Vector3.Cross(BezjeInterp.GetInterPos(this, _coef + 0.005f) - BezjeInterp.GetInterPos(this, _coef - 0.005f), Vector3.up).normalized;
        }
        if (pointEnd == null || pointStart == null)
        {
            return Vector3.forward;
        }
        // Example: start (0,0,0), end (1,0,0) gives Cross((1,0,0),(0,1,0)) = (0,0,1).
        return Vector3.Cross(pointEnd.thisTransform.position - pointStart.thisTransform.position, Vector3.up).normalized;
    }


    /// <summary>
    /// Turns a world position into a fraction along the wall and returns the normal there; the
    /// fraction uses straight distances to the end points, not a projection onto the wall line.
    /// </summary>
    public Vector3 GetNormal(Vector3 _pos)
    {
        // The position is at least one wall length from the end, so it lies beyond an end; the
        // nearer end point decides between 0 and 1.
        if ((_pos - pointEnd.thisTransform.position).magnitude >= (pointStart.thisTransform.position - pointEnd.thisTransform.position).magnitude)
        {
			if ((_pos - pointEnd.thisTransform.position).magnitude > (_pos - pointStart.thisTransform.position).magnitude)
			{
				return GetNormal(0.0f);
			}
			else
			{
				return GetNormal(1.0f);
			}
        }
        else
        {
            if ((_pos - pointStart.thisTransform.position).magnitude >= (pointStart.thisTransform.position - pointEnd.thisTransform.position).magnitude)
            {
                return GetNormal(1.0f);
            }
            else
            {
                // Example: wall length 4 and position 1 from start gives fraction 0.25.
                return GetNormal((pointStart.thisTransform.position - _pos).magnitude / (pointStart.thisTransform.position - pointEnd.thisTransform.position).magnitude);
            }
        }
    }

    /// <summary>
    /// Cross(normal, up): for the straight wall (0,0,0)→(1,0,0) the normal is (0,0,1), and the
    /// result is (-1,0,0), pointing from end toward start.
    /// </summary>
    public Vector3 GetDirection(Vector3 _pos)
    {
        return Vector3.Cross(GetNormal(_pos), Vector3.up);
    }

    /// <summary>
    /// Unit vector between the shifted start and the shifted end; assigning to it has no effect.
    /// </summary>
    public Vector3 shiftRight
    {
        get { return (pointEnd.thisTransform.position + endShift - (pointStart.thisTransform.position + startShift)).normalized; }
        set { }
    }
    #endregion move width,height,length
    #region edges and gizmos 2d
    /// <summary>
    /// Editor gizmos: DI_edges as magenta lines on part 1, roof outlines, a yellow start–end line
    /// while a 3D rebuild is pending, and green lines from the corner points whose b flags are set.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (DI_edges != null && DI_verts != null && _solidWallPart1 != null)
        {
            Gizmos.color = Color.magenta;
            foreach (var item in DI_edges)
            {
                // Each edge list holds pairs of vertex indices, so it is read two entries at a
                // time.
                for (int i = 0; i < item.Value.Count; i += 2)
                {
                    Vector3 p1 = _solidWallPart1.transform.TransformPoint(DI_verts[item.Value[i]]);
                    Vector3 p2 = _solidWallPart1.transform.TransformPoint(DI_verts[item.Value[i + 1]]);
                    Gizmos.DrawLine(p1, p2);
                }
            }
        }
        if(pointsToRoofL != null && pointsToRoofL.Count > 1)
            {
            Gizmos.color = new Color(0.5f, 0.5f, 0.8f);
            // The loop stops at Count - 1, so the wrap-around index never triggers and no closing
            // segment is drawn; the last point gets its own larger sphere.
            for (int i = 0; i < pointsToRoofL.Count - 1; i++)
            {
                Vector3 v1 = pointsToRoofL[i];
                Vector3 v2 = pointsToRoofL[TriangulatorD.GetCircleIndex(i + 1, pointsToRoofL.Count)];
                Gizmos.DrawSphere(v1, 0.005f);
                Gizmos.DrawLine(v1, v2);
            }
            Gizmos.DrawSphere(pointsToRoofL[pointsToRoofL.Count - 1], 0.02f);


        }

        if (pointsToRoofR != null && pointsToRoofR.Count > 1)
        {
            Gizmos.color = new Color(0.5f, 0.5f, 0.8f);
            for (int i = 0; i < pointsToRoofR.Count - 1; i++)
            {
                Vector3 v1 = pointsToRoofR[i];
                Vector3 v2 = pointsToRoofR[TriangulatorD.GetCircleIndex(i + 1, pointsToRoofR.Count)];
                Gizmos.DrawSphere(v1, 0.02f);
                Gizmos.DrawLine(v1, v2);
            }
            Gizmos.DrawSphere(pointsToRoofR[pointsToRoofR.Count - 1], 0.02f);


        }


        // The remaining gizmos need both end point transforms.
        if (pointEnd == null || pointStart == null || pointEnd.thisTransform == null || pointStart.thisTransform == null)
            return;
		
        if (NeedReduild3D)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(pointEnd.thisTransform.position, pointStart.thisTransform.position);
        }
        Gizmos.color = Color.green;
		
		
        if (b1) Gizmos.DrawLine(p1, pointStart.thisTransform.localPosition);
        if (b2) Gizmos.DrawLine(p2, pointStart.thisTransform.localPosition);
        if (b3) Gizmos.DrawLine(p3, pointEnd.thisTransform.localPosition);
        if (b4) Gizmos.DrawLine(p4, pointEnd.thisTransform.localPosition);


    }

    /// <summary>
    /// When selected, draws the shifted ends, the corner points p1..p4 and p1x..p4x, the end shifts
    /// converted from local to world directions, the wall contour, the plinth pairs, and the center
    /// point with its normal at fraction 0.5.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere(StartPointWithShift, 0.02f);
        Gizmos.DrawSphere(EndPointWithShift, 0.02f);
        Gizmos.color = Color.gray;
        Gizmos.DrawSphere(p1, 0.01f);
        Gizmos.DrawSphere(p2, 0.01f);
        Gizmos.DrawSphere(p3, 0.01f);
        Gizmos.DrawSphere(p4, 0.01f);
        
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(p1x, 0.005f);
        Gizmos.DrawSphere(p2x, 0.005f);
        Gizmos.DrawSphere(p3x, 0.005f);
        Gizmos.DrawSphere(p4x, 0.005f);
        
        Gizmos.color = Color.white;
        Gizmos.DrawLine(pointStart.thisTransform.position, pointStart.thisTransform.position + thisTransform.TransformDirection(localStartShift));
        Gizmos.DrawLine(pointEnd.thisTransform.position, pointEnd.thisTransform.position + thisTransform.TransformDirection(localEndShift));
        
        if (wallContour != null)
        {
            Gizmos.color = Color.blue;
            // Lowers the contour by 0.05 so it stays visible under the other gizmos.
            Vector3 zShift = -Vector3.up * 0.05f;
            for (int i = 0; i < wallContour.Count; i++)
            {
                Vector3 v1 = wallContour[i] + zShift;
                Vector3 v2 = wallContour[TriangulatorD.GetCircleIndex(i + 1, wallContour.Count)] + zShift;
                Gizmos.DrawSphere(v1, 0.02f);
                Gizmos.DrawLine(v1, v2);
            }
        }

        if (plinthPointsP1 != null)
        {
            Gizmos.color = Color.cyan;
            DrawPairs(plinthPointsP1);
        }
        if (plinthPointsP2 != null)
        {
            Gizmos.color = Color.cyan;
            DrawPairs(plinthPointsP2);
        }
        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere(GetCenterMeshPoint(), 0.005f);
        Gizmos.DrawRay(GetCenterMeshPoint(), GetNormal(0.5f));
    }

    /// <summary>
    /// Draws consecutive point pairs as segments, each raised by index times 0.003 so that
    /// overlapping pairs separate: the pair at index 4 is lifted 0.012; the list needs an even
    /// count.
    /// </summary>
    public static void DrawPairs(List<Vector3> pairs)
    {
        for (int i = 0; i < pairs.Count; i += 2)
        {
            Vector3 v1 = pairs[i] + i * 0.003f * Vector3.up;
            Vector3 v2 = pairs[i + 1] + i * 0.003f * Vector3.up;
            Gizmos.DrawSphere(v1, 0.01f);
            Gizmos.DrawSphere(v2, 0.01f);
            Gizmos.DrawLine(v1, v2);
        }
    }


    #endregion


    #region settings and specifications
    private void ShowEditDialog()
    {
        MultiselectManager.Selected = this;
    }

    private void ShowSettingsBaloon()
    {
        MultiselectManager.Selected = this;
    }

    /// <summary>
    /// Does nothing for view-only flats or when an end point is missing; otherwise snapshots width,
    /// height, lot and type into the last* fields before opening the settings UI.
    /// </summary>
    private void CreateEditBaloon()
    {

        if (myFloor.myFlat.ViewOnly) return;
        if (pointEnd == null || pointStart == null) return;
        
        lastWidth = width;
        lastHeight = height;
        lastLot = lot;
        addUROnLengthChange = false;
        lastType = type;
        // An already multiselected wall is kept selected while its settings are open.
        if (MultiselectManager.SelectedContains(gameObject))
        {
            MultiselectManager.dontUnselect = true;
        }
        PlanObjectGUI.ShowSettingsFor(this);
    }
        

	/// <summary>
	/// Clears drawedFlag on every wall at both end points, re-allows unselection, and stores this
	/// wall's width, height and local shifts as the template for the next wall.
	/// </summary>
	public void OnCloseSettings()
	{
        if (pointEnd != null)
		for (int i = 0; i < pointEnd.walls.Count; i++)
		{
			pointEnd.walls[i].drawedFlag = false;
		}
		if (pointStart != null)
		for (int i = 0; i < pointStart.walls.Count; i++)
		{
			pointStart.walls[i].drawedFlag = false;
		}
        MultiselectManager.dontUnselect = false;

		PlanManager.LastEditedWall = new SimpleWallInfo(width, height, WallType.Simple, null, GetLOcalStartShift(), GetLOcalEndShift());

    }

	public void ChangeLength(KeyValuePair<float, int> shift)
    {
        ChangeLength(shift.Key, shift.Value);
    }
    //length type = 0 - start, 1 - center, 2 - end;
    public void ChangeLength(float _coef, int lType)
    {
        float _deltaEnd = 0;
        float _deltaStart = 0;
        // The named point stays fixed: type 0 adds all of _coef to the end, type 2 adds it to the
        // start, and type 1 gives half to each, so 0.4 becomes 0.2 per end; any other type changes
        // nothing.
        switch (lType)
        {
            case 0:
                _deltaEnd = _coef;
                break;
            case 1:
                _deltaStart = _deltaEnd = _coef * 0.5f;
                break;
            case 2:
                _deltaStart = _coef;
                break;
            default:
                break;
        }
        ChangeLength(_deltaStart, _deltaEnd);
    }
    /// <summary>
    /// Moves start back and end forward along Direction by the given deltas, so positive values
    /// lengthen the wall; the move is applied only when both new positions pass SpaceLimiter.
    /// </summary>
    public void ChangeLength(float deltaStart, float deltaEnd, bool rebuildFloor = true)
    {
        Vector3 _direction = Direction;
        Vector3 _s = pointStart.thisTransform.position - _direction * deltaStart;
        Vector3 _e = pointEnd.thisTransform.position + _direction * deltaEnd;
        

		if (!SpaceLimiter.OutOfLimit(_e, false) && !SpaceLimiter.OutOfLimit(_s, false))
		{
			pointStart.thisTransform.position = _s;
			pointEnd.thisTransform.position = _e;
        
			pointEnd.ReCalculateConnectedWalls(false);
			pointStart.ReCalculateConnectedWalls(false);
			if (rebuildFloor)
			{
				// The collision check runs a frame later; on a collision it undoes the move with
				// the same deltas and Direction captured before it.
				CommonHelper.WaitForFrame(delegate
				{

					if (pointEnd.WallCollided() || pointStart.WallCollided() || pointEnd.HasCollided() || pointStart.HasCollided())
					{
						UITHintManager.ShowHintFromTranslation("action is impossible");
						pointStart.thisTransform.position += _direction * deltaStart;
						pointEnd.thisTransform.position -= _direction * deltaEnd;
						pointEnd.ReCalculateConnectedWalls(false);
						pointStart.ReCalculateConnectedWalls(false);
						CallOnObjectChange();
					}
				});
			}
		}
        // The floor is rebuilt whenever rebuildFloor is set, even if the limiter rejected the
        // move.
        if (rebuildFloor)
        {
            myFloor.ReBuildCommonFloor(false);
        }
    }

    public void ChangeLength1(float delta, int lType)
    {
        // Measures and adjusts the length between p2x and p3x instead of between the end points.
        ChangeLength(delta, lType, () => p2x, () => p3x);
    }

    public void ChangeLength2(float delta, int lType)
    {
        // Measures and adjusts the length between p1x and p4x.
        ChangeLength(delta, lType, () => p1x, () => p4x);
    }

    /// <summary>
    /// Sets the length between two derived points by repeatedly moving the end points until the
    /// derived points reach their targets, saving the original positions for rollback.
    /// </summary>
    void ChangeLength(float delta, int lType, Func<Vector3> PS, Func<Vector3> PE)
    {
        if (PS == null || PE == null)
            return;

        Vector3 saveStart = pointStart.thisTransform.position;
        Vector3 saveEnd = pointEnd.thisTransform.position;

        Vector3 pe = PE();
        Vector3 ps = PS();
        Vector3 dir = Direction;
        // Example: derived length 3, delta 0.5, type 0 gives pe = ps + dir * 3.5, with ps
        // unchanged.
        float lenght = (pe - ps).magnitude + delta;

        switch (lType)
        {
            case 0: pe = ps + dir * lenght; break;
            case 1: 
                Vector3 center = (ps + pe) * 0.5f;
                ps = center - dir * lenght * 0.5f;
                pe = center + dir * lenght * 0.5f; 
                break;
            case 2: ps = pe - dir * lenght; break;
        }

        // Because the derived points are recomputed from the moved end points, convergence takes
        // repeated passes; the loop stops after 50 or once both offsets are within 0.0001.
        int maxCount = 50;
        for(int i = 0; i < maxCount; ++i)
        {
            // eDelta is positive when the target end lies beyond the current PE along dir; sDelta
            // is positive when the target start lies behind PS, which matches ChangeLength moving
            // start by -Direction * deltaStart.
            float eDelta = (PE() - pe).magnitude * Mathf.Sign(Vector3.Dot(dir, pe - PE()));
            float sDelta = (PS() - ps).magnitude * -Mathf.Sign(Vector3.Dot(dir, ps - PS()));
            if (Mathf.Abs(eDelta) <= 0.0001f && Mathf.Abs(sDelta) <= 0.0001f)
                break;

            ChangeLength(sDelta, eDelta, false);

            // Only lengthening is checked inside the loop; shortening relies on the deferred check
            // below.
            if (delta > 0.0f)
            {
                if (pointEnd.WallCollided() || pointStart.WallCollided() || pointEnd.HasCollided() || pointStart.HasCollided())
                {
                    UITHintManager.ShowHintFromTranslation("action is impossible");
                    pointStart.thisTransform.position = saveStart;
                    pointEnd.thisTransform.position = saveEnd;
                    pointEnd.ReCalculateConnectedWalls(false);
                    pointStart.ReCalculateConnectedWalls(false);
                    CallOnObjectChange();
                    myFloor.ReBuildCommonFloor(false);
                    return;
                }
            }
        }

        myFloor.ReBuildCommonFloor(false);
        CommonHelper.WaitForFrame(delegate
        {
            // Unlinkable walls skip the deferred collision rollback.
            if (!unlinkable)
            {
                if (pointEnd.WallCollided() || pointStart.WallCollided() || pointEnd.HasCollided() || pointStart.HasCollided())
                {
                    UITHintManager.ShowHintFromTranslation("action is impossible");
                    pointStart.thisTransform.position = saveStart;
                    pointEnd.thisTransform.position = saveEnd;
                    pointEnd.ReCalculateConnectedWalls(false);
                    pointStart.ReCalculateConnectedWalls(false);
                    CallOnObjectChange();
                    myFloor.ReBuildCommonFloor(false);
                }
            }
        });
    }

    public void SetupShift(float delta, bool _recalc = true)
    {
        SetupShift(delta, width, _recalc);
    }
    /// <summary>
    /// Adds delta along forward to both end shifts and clamps each shift vector to half of _width:
    /// with width 0.2, a shift of 0.08 plus 0.05 becomes 0.1.
    /// </summary>
    public void SetupShift(float delta, float _width, bool _recalc = true)
    {
        endShift = Vector3.ClampMagnitude(endShift + delta * thisTransform.forward, _width * 0.5f);
        startShift = Vector3.ClampMagnitude(startShift + delta * thisTransform.forward, _width * 0.5f);
        if (_recalc)
        {
            pointStart.ReCalculateConnectedWalls(false);
            pointEnd.ReCalculateConnectedWalls(false);
            UpdateRealAreaForMyRooms();
        }
    }

    /// <summary>
    /// Coroutine that, unless the wall is unlinkable, shows a hint and waits for a click, then
    /// splits the wall at the clicked point; showSize is set only during the wait.
    /// </summary>
    public IEnumerator OnSplitWall()
    {
        if (unlinkable)
        {
            UITHintManager.ShowHintFromTranslation("action is impossible");
            yield break;
        }
        UITHintManager.ShowHintFromTranslation("191_click_to_split_wall");
        showSize = true;
        yield return StartCoroutine(WaitForNewClick(
             () =>
                {
                    RaycastHit outHit;
                    // Only a hit on the 2D walls layer that lands on this wall's own collider
                    // splits it.
                    if (Physics.Raycast(FUtilities.MouseRay, out outHit, 1000f, FUtilities.GetMaskForLayers(LayerMask.NameToLayer("2DWalls"))))
                    {
                        if (outHit.collider.transform != thisTransform)
                            return;
                        // Created before the point and split so that it records the floor's prior
                        // state for undo.
                        URFloorConstructChange urFloorConstructChange = new URFloorConstructChange(myFloor);
                        SimplePoint sp = PlanManager.CreateNewPoint(myFloor, PointOnThis(outHit.point));//create point
                        int newWallId1 = FUtilities.NewWallId;//new id for connected
                        int newWallId2 = FUtilities.NewWallId;
                        PlanManager.SplitWallByPoint(sp, this, newWallId1, newWallId2);//split
                        CalculateVerts();
                        urFloorConstructChange.UpdateNewState();
                        UndoRedo.InsertIntoUndoRedo(urFloorConstructChange);
                    }
                }
            ));
        showSize = false;

    }


    IEnumerator WaitForNewClick(Action _afterClick)
    {

            yield return StartCoroutine(WaitForNewClick(null, _afterClick));
    }

    /// <summary>
    /// Yields one frame first, so a mouse-down in the starting frame is not counted; _beforeClick
    /// runs every frame until a left click.
    /// </summary>
    IEnumerator WaitForNewClick(Action _beforeClick, Action _afterClick)
    {
        yield return null;
        bool cancel = false;
        while(true)
        {
            if (InputVCR.handler.GetMouseButtonDown(0))
            {
                break;
            }

            // Escape only marks cancel; the wait still ends on the next click, and the after-click
            // action is then skipped.
            if (InputVCR.handler.GetKeyUp(KeyCode.Escape))
                cancel = true;
            if (_beforeClick != null)
                _beforeClick();
            yield return null;
        };
        if (_afterClick != null)
            if (!cancel)
                _afterClick();;
    }

    #region Props

    /// <summary>
    /// Flags the 3D mesh for rebuild because building up to the roof changes its shape.
    /// </summary>
    public void SetBuildToRoof(bool _buildtoroof)
    {
        buildtoroof = _buildtoroof;
        NeedReduild3D = true;
    }
    public void SetDontCut(bool _cut)
    {
        DontCut = _cut;
    }

    /// <summary>
    /// Allowed only when each end point has at most one wall; the flag is then copied to both
    /// points, otherwise it is forced false and a hint is shown if true was asked for.
    /// </summary>
    public void SetUnlinkable(bool _b)
    {
        unlinkable = _b;
        if (pointEnd.walls.Count <= 1 && pointStart.walls.Count <= 1)
        {
            pointEnd.unlinkable = pointStart.unlinkable = unlinkable;
        }
        else
        {
            unlinkable = false;
            if (_b)
                UITHintManager.ShowHint("This wall can't be as peregorodka!");
        }
        // Version is set to 2 only when the flag is still true after the check above.
        if (unlinkable == true)
        {
            this.Version = 2;
        }
    }

    #endregion

    /// <summary>
    /// Shifts the wall by half the width change times _sign, clamped to the new half width: width
    /// 0.1 to 0.3 with sign 1 gives a shift of 0.1, limited to 0.15; saveWidth is kept at least
    /// 0.01.
    /// </summary>
    public void SetupWidthAndShift(float _w, float _sign)
    {
        float delta = _w - width;
        SetupShift(delta * 0.5f * (_sign), _w, false);

        saveWidth = Math.Max(0.01f, _w);
        pointStart.CalculateWallsPPoints();//recalculate all - not good
        pointEnd.CalculateWallsPPoints();
    }


    /// <summary>
    /// True starts live drawing of the walls at both end points; false stops it and recalculates
    /// those walls and the room areas.
    /// </summary>
    public void OnStartChangeWidth(bool _start)
    {//start changing, true - start, false - end
        changeWidthByControls = _start;
        if (_start == false)
        {
            pointStart.StopDrawMyWalls();
            pointEnd.StopDrawMyWalls();
            pointStart.RecalculateAllWalls(false);
            pointEnd.RecalculateAllWalls(false);
            UpdateRealAreaForMyRooms();
        }
        else
        {
            pointStart.DrawMyWalls();
            pointEnd.DrawMyWalls();
        }
    }

    public void SetupWidth(float _w)
    {
        SetWidthMan(_w);
    }

    /// <summary>
    /// Width is kept at least 0.01 before the connected walls and room areas are recalculated.
    /// </summary>
    public void SetWidthMan(float _w)
    {
        _w = Math.Max(0.01f, _w);
        width = _w;

        pointStart.RecalculateAllWalls(false);
        pointEnd.RecalculateAllWalls(false);
        UpdateRealAreaForMyRooms();
    }

    public void SetupHeight(float _h)
    {
        SetHeightMan(_h);
    }

    public void SetupHeight(Vector3 vH)
    {
        SetupHeight(vH.y);
    }

    public void SetHeightMan(float _height)
    {
        // Height is clamped to between 0 and the global wall height.
        height = Mathf.Clamp(_height, 0.0f, UGlobalParameters.wallHeight);
        pointStart.RecalculateAllWalls(false);
        pointEnd.RecalculateAllWalls(false);
        UpdateRealAreaForMyRooms();
    }

    #region wallLot

    public void OnSetWallLot(Lot _l)
    {
        this.SetWallLot(_l);
    }

    /// <summary>
    /// Records the wall for undo, then applies the lot: no lot resets height to the floor height
    /// (2.8 without a floor) and width to 0.1; a lot caps height at its size y, removes all doors
    /// and windows, and sets width 0.1 for balcony glass or 0.05 otherwise.
    /// </summary>
    private void SetWallLot(Lot _lot)
    {
        URChangePOPObj urChnagePopObj = new URChangePOPObj(this);
        float myHeight = myFloor != null ? myFloor.Height : 2.8f;   
        if (_lot == null)
        {
            height = myHeight;
            width = 0.1f;
        }
        else
        {
            height = Mathf.Min(myHeight, _lot.size.y);
			for (int i = 0; i < Doors.Count; i++)
				Destroy(Doors[i].gameObject);
			for (int i = 0; i < Windows.Count; i++)
				Destroy(Windows[i].gameObject);
			Windows.Clear();
            Doors.Clear();
            if (_lot.typeOnPlan == PlanObjectType.BalkonGlass) width = 0.1f; else width = 0.05f;
        }
        lastHeight = height;
        this.lot = _lot;
        ChooseColor();
        if (pointStart != null) pointStart.RecalculateAllWalls(false);
        if (pointEnd != null) pointEnd.RecalculateAllWalls(false);

		// The new state is captured after the lot, height and width changes, and then stored with
		// a construct recalculation as one undo entry.
		urChnagePopObj.UpdateNewState();
		UpdateRealAreaForMyRooms();
        RecalculateConstruct recalculateConstruct = null;
        recalculateConstruct = new RecalculateConstruct(new List<UFWallsPlan>() { this });
        UndoRedo.InsertIntoUndoRedo(new URList(new ICommand[] { urChnagePopObj, recalculateConstruct }));
    }

    private void FreeWallLot()
    {
        this.SetWallLot(null);
    }
    #endregion wallLot
    #endregion settings and specifications


}
