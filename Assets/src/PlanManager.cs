/*
 * Builds and edits a floor plan of points and walls, and drives interactive wall drawing with the
 * mouse. Static helpers create pooled points and wall GameObjects under per-floor containers,
 * split a wall at a point, merge one point into another, and extend a chain of walls from a
 * dragged point. The StartBuildWalls coroutine runs the build: it prepares snap targets, reads
 * clicks each frame, previews with GL lines and size labels, and rejects placements that cross
 * walls or leave the allowed space. It then creates points and walls and records one undo list per
 * placement. Static state (handler, currentPoint, draggedObject, snapPoints, ignoreColliders, the
 * size input field, the wall override) links these calls, so Awake must set handler before
 * anything reads handler.currentFlat, and CheckForColid reports nothing until CreateSnapPoints has
 * run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlanManager : MonoBehaviour
{
    /// <summary>
    /// Parent for the numeric size input; CreateInputForSize logs an error and returns when it is
    /// unassigned.
    /// </summary>
    public GameObject parentOn3DCanvas;
    /// <summary>
    /// Height given to an unlinkable wall when the last edited height is not below the floor
    /// height.
    /// </summary>
    public static float UnlinkableWallDefaultHeight { get; } = 1.4f;
    /// <summary>
    /// Settings that CreateWall copies into new walls: the global default width, a height of 2.8
    /// and the simple type, until a project change or a setter replaces them.
    /// </summary>
    private static SimpleWallInfo lastEditedWall = new SimpleWallInfo(UGlobalParameters.defaultWallWidth, 2.8f, WallType.Simple);
    public static SimpleWallInfo LastEditedWall
    {
        // An active override wins, so during a balcony build CreateWall reads the balcony settings
        // while the stored last edited wall stays untouched underneath.
        get => overrideEditedWall ?? lastEditedWall;
        // Writes only the stored value; while an override is set, reading still returns the
        // override.
        set => lastEditedWall = value;
    }
    /// <summary>
    /// Null means no override is active, so LastEditedWall falls back to lastEditedWall.
    /// </summary>
    private static SimpleWallInfo overrideEditedWall = null;

    /// <summary>
    /// A non-null lot makes the override a balcony-type wall carrying that lot, which CreateWall
    /// copies into each new wall; a null lot gives a plain simple-type override.
    /// </summary>
    public static void SetOverrideLastEditedWall(float w, float h, Lot l = null)
    {
        overrideEditedWall = new SimpleWallInfo(w, h, l != null ? WallType.BalkonSimple : WallType.Simple, l);
    }

    public static void DropOverrideLastEditedWall() { overrideEditedWall = null; }
    /// <summary>
    /// Reads and writes go through HoverManager; a hovered object of any other type reads as null.
    /// </summary>
    public static UFWallsPlan hoveredWall { get => HoverManager.Hovered as UFWallsPlan; set => HoverManager.Hovered = value; }
    /// <summary>
    /// Free end of the wall being drawn by CreatePoint and ContinuePoints; AddPoint continues the
    /// chain from it and WaitForStopPoints removes its dangling wall.
    /// </summary>
    public static SimplePoint currentPoint;

    private ProjectEventsSubscriber flatEventsSubscriber;
    
    /// <summary>
    /// Stopping by name first means a second call restarts the toggle instead of running two
    /// coroutines that both move groupPosY.
    /// </summary>
    public void BeginAnimateMenu() {
        StopCoroutine("AnimateMenu");
        StartCoroutine("AnimateMenu");
    }

    /// <summary>
    /// Menu offset animated by AnimateMenu between -45 (hidden) and 0 (shown), moving by step each
    /// frame.
    /// </summary>
    private float groupPosY = -45f;
    float step = 8f;

    /// <summary>
    /// Set in Awake; static methods reach currentFlat and parentOn3DCanvas through it, so they need
    /// an awakened instance.
    /// </summary>
    public static PlanManager handler;

    private static bool showAdditionalMenu = false;

    public static SimplePoint hoveredPoint;

    /// <summary>
    /// Describes the object the mouse drags; CreatePoint and ContinuePoints point it at the new
    /// free end.
    /// </summary>
    public static DraggedObject draggedObject;

    /// <summary>
    /// Global drag flag shared with other classes; nothing in this class reads it.
    /// </summary>
    public static bool dragging = false;

    public static bool isActive;

    public static bool saved;

    public static bool saving;

    /// <summary>
    /// Registers this instance as the shared handler and subscribes to project, floor and flat
    /// changes so a running build can react to them.
    /// </summary>
    private void Awake()
    {
        handler = this;
        isActive = true;
        
        // Callbacks are passed in the order project change, floor change, flat change.
        flatEventsSubscriber = new ProjectEventsSubscriber(OnCurrentProjectChange, OnCurrenFloorChange, OnFlatChange);
        flatEventsSubscriber.Subscribe();
    }
    
    private void OnCurrentProjectChange(Project project)
    {
        // A null project leaves currentFlat null and returns before wall settings or the editor
        // GUI are touched.
        currentFlat = project?.Flat;

        if (currentFlat == null || currentFlat.currentFloor == null)
            return;
        
        // New walls start 0.1 wide and as tall as the current floor, so a later unlinkable wall
        // compares its height against this floor.
        LastEditedWall = new SimpleWallInfo(0.1f, currentFlat.currentFloor.Height,  WallType.Simple);

        UGlobalParameters.showingWallGUI = true;
        ProjectInicializator.EnableRedactorGUI();
    }

    private void OnCurrenFloorChange(Floor floor)
    {
        // Any floor switch raises the stop flag; every wait loop in StartBuildWalls checks it each
        // frame and ends the build.
        StopBuildWalls = true;
    }

    private void OnFlatChange()
    {
        // Same stop signal on a flat change, so a build never continues on a flat that was
        // replaced.
        StopBuildWalls = true;
    }

    void CreatePointCursor()
    {
    }

    /// <summary>
    /// Создание новой точки в том месте где мышь
    /// </summary>
    public static SimplePoint CreatePoint(Floor floor)
    {
        // Unlike the two-argument overload, this only places a point at the mouse hit flattened to
        // y = 0; no wall is started.
        return CreateNewPoint(floor, new Vector3(FUtilities.MouseRayToPlanePos.x, 0, FUtilities.MouseRayToPlanePos.z));
    }

    

    /// <summary>
    /// Создание новой точки в заданной позиции и начало новой стены от неё
    /// </summary>
    public static SimplePoint CreatePoint(Floor floor, Vector3 _pos)
    {
        SimplePoint sp;

        // The hovered wall is preferred; otherwise, in Creator mode, a ray cast down from 10 units
        // above the position with length 12 looks for a 2DWalls collider from 10 above to 2 below
        // the point.
        UFWallsPlan wall = hoveredWall;

        if (wall == null && MouseModeManager.currentMode == MouseMode.Creator && 
            Physics.Raycast(new Ray(_pos + Vector3.up * 10, -Vector3.up), out RaycastHit rhit, 12f, 1 << LayerMask.NameToLayer("2DWalls")))
        {
            wall = rhit.transform.GetComponent<UFWallsPlan>();
        }

        // With snapping on and a linkable wall found, the point is placed on that wall and the
        // wall is split there; the same two fresh ids go to the undo command and to the split, so
        // both refer to the same pair of walls.
        if (wall != null && !wall.unlinkable && EditSettings.MoveSnaps)
        {
            sp = CreateNewPoint(wall.myFloor, wall.PointOnThis(_pos));
            int id1 = FUtilities.NewWallId, id2 = FUtilities.NewWallId;
            UndoRedo.InsertIntoUndoRedo(new SplitWallWithPoint(id1, id2, sp, wall, Vector3.zero));
            SplitWallByPoint(sp, wall, id1, id2);
        }
        else
            sp = CreateNewPoint(floor, _pos);

        // The new wall runs from sp to a second point at the mouse; that second point becomes
        // currentPoint and draggedObject, so the mouse moves the wall's free end.
        var wallI = CreateWall(sp.myFloor);
        wallI.pointStart = sp;

        currentPoint = CreateNewPoint(sp.myFloor);
        draggedObject = new DraggedObject(currentPoint.id, DraggedObjectType.UFPoint);
        currentPoint.AddDragger();

        wallI.pointEnd = currentPoint;
        currentPoint.AddDragger();

        // Both endpoints register the wall so each point's wall list matches the wall's pointStart
        // and pointEnd.
        currentPoint.AddWall(wallI);
        sp.AddWall(wallI);

        currentPoint.DrawMyWalls();

        // Returns the fixed start point, not the dragged end.
        return sp;
    }

    /// <summary>
    /// Returns an existing linkable point under pos without adding commands; an unlinkable one is
    /// ignored and a new point made instead. If pos lies on a linkable wall, that wall is split at
    /// the new point and the split command is appended to urs; the split keeps the point where it
    /// is and skips room recalculation.
    /// </summary>
    public static SimplePoint CreatePoint2(Floor floor, Vector3 pos, ref List<ICommand> urs)
    {
        SimplePoint sp = UFWallsSolid.GetPointUnderPoint(pos);
        if(sp != null)
        {
            if (sp.unlinkable)
                sp = null;
            else
                return sp;
        }

        UFWallsPlan wall = UFWallsSolid.GetWallUnderPoint(pos);

        // Same downward ray as CreatePoint: from 10 above pos, length 12, 2DWalls layer only,
        // Creator mode only.
        if (wall == null && MouseModeManager.currentMode == MouseMode.Creator &&
            Physics.Raycast(new Ray(pos + Vector3.up * 10, -Vector3.up), out RaycastHit rhit, 12f, 1 << LayerMask.NameToLayer("2DWalls")))
        {
            wall = rhit.transform.GetComponent<UFWallsPlan>();
        }

        if(wall != null && !wall.unlinkable)
        {
            sp = CreateNewPoint(floor, pos);
            int id1 = FUtilities.NewWallId, id2 = FUtilities.NewWallId;
            urs.Add(new SplitWallWithPoint(id1, id2, sp, wall, Vector3.zero));
            SplitWallByPoint(sp, wall, id1, id2, false, false);
        }
        else
            sp = CreateNewPoint(floor, pos);

        return sp;
    }

    /// <summary>
    /// Convenience overload: two freshly allocated wall ids, rooms recalculated.
    /// </summary>
    public static void SplitWallByPoint(SimplePoint _point, UFWallsPlan _wall)
    {
        SplitWallByPoint(_point, _wall, FUtilities.NewWallId, FUtilities.NewWallId);
    }

    /// <summary>
    /// Fresh ids; the caller chooses whether the destroyed walls recalculate rooms.
    /// </summary>
    public static void SplitWallByPoint(SimplePoint _point, UFWallsPlan _wall, bool recalcRooms)
    {
        SplitWallByPoint(_point, _wall, FUtilities.NewWallId, FUtilities.NewWallId, recalcRooms);
    }

    /// <summary>
    /// Caller-supplied ids with room recalculation, as used when replaying a recorded split.
    /// </summary>
    public static void SplitWallByPoint(SimplePoint _point, UFWallsPlan _wall, int _fid, int _sid)
    {
        SplitWallByPoint(_point, _wall, _fid, _sid, true);
    }

    /// <summary>
    /// Replaces _wall with wall1 (start to point) and wall2 (point to end), moving windows and
    /// doors, materials and curve data to the halves. Walls that already join the point to either
    /// end of _wall are destroyed because they would duplicate the new halves.
    /// </summary>
    public static void SplitWallByPoint(SimplePoint _point, UFWallsPlan _wall, int _fid, int _sid, bool recalcRooms, bool updatePointPos = true)
    {
        // Any missing endpoint or transform makes the split a no-op; nothing is created or
        // destroyed.
        if (_point == null || _point.thisTransform == null || _wall == null || _wall.pointEnd == null || _wall.pointStart == null ||
            _wall.pointEnd.thisTransform == null || _wall.pointStart.thisTransform == null)
            return;

        // Projects the point onto the wall so both halves meet exactly at it; CreatePoint2 passes
        // false because it has already placed the point.
        if (updatePointPos)
        {
            _point.thisTransform.position = _wall.PointOnThis(_point.thisTransform.position);
        }

        // Collected first and destroyed only after openings are moved, so iterating _point.walls
        // is not disturbed by destruction.
        List<UFWallsPlan> wallsTodestroy = new List<UFWallsPlan>();
        for (int i = 0; i < _point.walls.Count; i++) {
            SimplePoint otherP = _point.walls[i].GetOtherPoint(_point);
            if (otherP == null)
                continue;

            if (otherP.id == _wall.pointEnd.id || otherP.id == _wall.pointStart.id)
                wallsTodestroy.Add(_point.walls[i]);
        }

        // Both halves copy width, start and end shifts, lot and height from the original wall
        // before the straight-wall case adjusts the inner shifts.
        UFWallsPlan wall1 = CreateWall(_point.myFloor, _fid);
        wall1.pointStart = _wall.pointStart;
        wall1.pointEnd = _point;
        _wall.pointStart.AddWall(wall1);
        _point.AddWall(wall1);
        wall1.width = _wall.width;
        wall1.startShift = _wall.startShift;
        wall1.endShift = _wall.endShift;

        UFWallsPlan wall2 = CreateWall(_point.myFloor, _sid);
        wall2.pointStart = _point;
        wall2.pointEnd = _wall.pointEnd;
        _wall.pointEnd.AddWall(wall2);
        _point.AddWall(wall2);
        wall2.width = _wall.width;
        wall2.startShift = _wall.startShift;
        wall2.endShift = _wall.endShift;

        wall1.lot = wall2.lot = _wall.lot;
        wall1.height = wall2.height = _wall.height;
        // For a straight wall, wall1's end shift and wall2's start shift become the vector from
        // the point to the nearest position on the original shifted line, so the halves keep the
        // original wall's offset at the join.
        if (!_wall.curve)
        {
            Vector3 minDistToLine = FUtilities.MinDistToLinePosWShift(_wall, _point.thisTransform.position) - _point.thisTransform.position;
            wall1.endShift = minDistToLine;
            wall2.startShift = minDistToLine;
        }

        // For a curve, coef is the point's parameter along the wall; e.g. coef 0.5 puts wall1's
        // control point midway between start and the old control point, and wall2's midway between
        // the old control point and end.
        if (_wall.curve)
        {
            float coef = _wall.CoefOnThisWShift(_point.thisTransform.position);
            Vector3 newPoint = Vector3.Lerp(_wall.pointStart.thisTransform.position, _wall.splinePoint, coef);
            wall1.curve = true;
            wall1.splinePoint = newPoint;
            newPoint = Vector3.Lerp(_wall.splinePoint, _wall.pointEnd.thisTransform.position, coef);
            wall2.curve = true;
            wall2.splinePoint = newPoint;
        }

        // Gives wall1 and wall2 geometry before openings measure their start distance and rebuild
        // vertices on them.
        _point.RecalculateAllWalls(false);

        // A window goes to wall2 when it is farther from the wall start than the split point, else
        // to wall1; e.g. start at 0, split at 2, window at 3 goes to wall2.
        if (_wall.Windows != null)
        {
            for (int k = 0; k < _wall.Windows.Count; k++)
            {
                if ((_wall.pointStart.thisTransform.position - _wall.PointOnThis(_point.thisTransform.position)).magnitude <
                    (_wall.pointStart.thisTransform.position - _wall.PointOnThis(_wall.Windows[k].thisTransform.position)).magnitude)
                {
                    _wall.Windows[k].myWall = wall2;
                    wall2.AddWindow(_wall.Windows[k]);
                }
                else
                {
                    _wall.Windows[k].myWall = wall1;
                    wall1.AddWindow(_wall.Windows[k]);
                }
                _wall.Windows[k].CalculateStartDist();
                _wall.Windows[k].CalculateVerts();
            }

            // Leaves the original wall with no windows before it is destroyed.
            _wall.Windows.Clear();
        }

        // Doors use the same distance rule as windows and are then cleared from the original wall.
        if (_wall.Doors != null)
        {
            for (int k = 0; k < _wall.Doors.Count; k++)
            {
                if ((_wall.pointStart.thisTransform.position - _wall.PointOnThis(_point.thisTransform.position)).magnitude <
                    (_wall.pointStart.thisTransform.position - _wall.PointOnThis(_wall.Doors[k].thisTransform.position)).magnitude)
                {
                    _wall.Doors[k].myWall = wall2;
                    wall2.AddDoor(_wall.Doors[k]);
                }
                else
                {
                    _wall.Doors[k].myWall = wall1;
                    wall1.AddDoor(_wall.Doors[k]);
                }
                _wall.Doors[k].CalculateStartDist();
                _wall.Doors[k].CalculateVerts();
            }

            _wall.Doors.Clear();
        }

        // Duplicate walls are destroyed from the front of the list, each told whether to
        // recalculate rooms.
        while (wallsTodestroy.Count > 0)
        {
            wallsTodestroy[0].DestroyThis(recalcRooms);
            wallsTodestroy.RemoveAt(0);
        }

        // Recalculated again because destroying the duplicates changed the point's set of walls.
        _point.RecalculateAllWalls(false);

        wall1.ChooseColor();
        wall2.ChooseColor();

        _wall.myFloor.ReplaceWallMatsAfterSplit(_wall, wall1, wall2);

        // Detaches the old wall from the outer endpoints before destroying it, so they keep only
        // the new halves.
        wall1.GetOtherPoint(_point).RemoveWall(_wall);
        wall2.GetOtherPoint(_point).RemoveWall(_wall);
        _wall.DestroyThis(recalcRooms);
    }

    /// <summary>
    /// Moves every wall of _oldPoint onto _newPoint and destroys _oldPoint. Early returns for null
    /// points, null wall lists or the same point. With replace true, rooms are switched to the new
    /// point and updated.
    /// </summary>
    public static void ReplacePointWalls(SimplePoint _oldPoint, SimplePoint _newPoint, bool replace = true)
    {
        if (_oldPoint == null || _newPoint == null) return;
        if (_oldPoint.walls == null || _newPoint.walls == null) return;
        if (_oldPoint == _newPoint) return;

        List<UFWallsPlan> wallsTodestroy = new List<UFWallsPlan>();
        // Marks old walls that would duplicate a wall of the new point (same far end) or run
        // between the two points; e.g. old O with O–A and O–N, new N with N–A: both O–A and O–N
        // are marked.
        for (int i = 0; i < _oldPoint.walls.Count; i++)
        {
            for (int j = 0; j < _newPoint.walls.Count; j++)
            {
                if (_newPoint.walls[j].GetOtherPoint(_newPoint) == _oldPoint.walls[i].GetOtherPoint(_oldPoint) ||
                    _oldPoint.walls[i].GetOtherPoint(_oldPoint) == _newPoint)
                    wallsTodestroy.Add(_oldPoint.walls[i]);
            }
        }

        // Every old wall, marked or not, is re-pointed first, then marked ones are destroyed
        // without room recalculation.
        for (int i = 0; i < _oldPoint.walls.Count; i++)
        {
            _newPoint.AddWall(_oldPoint.walls[i]);
            _oldPoint.walls[i].ReplacePoint(_newPoint, _oldPoint);
        }

        for (int i = 0; i < wallsTodestroy.Count; i++)
        {
            if(wallsTodestroy[i] != null)
                wallsTodestroy[i].DestroyThis(false);
        }

        _newPoint.RecalculateAllWalls(false);

        // Clears the new point's common point and wall links.
        _newPoint.commonPoint = null;
        _newPoint.commonWall = null;

        // The floor is read before the old point is destroyed.
        Floor f = _oldPoint.myFloor;
        if (replace) f.ReplacePointInRooms(_oldPoint, _newPoint);
        _oldPoint.walls.Clear();
        // Wall list emptied first; Unity's Destroy takes effect at the end of the frame.
        Destroy(_oldPoint.gameObject);
        if (replace) f.UpdateRoomByPointReplace();
    }

    /// <summary>
    /// Продолжение построение комнаты
    /// </summary>
    public static void ContinuePoints(SimplePoint _fromPoint)
    {
        // A null start point does nothing.
        if (_fromPoint == null)
            return;

        // The point being continued from stops being draggable; only the new end point gets a
        // dragger.
        _fromPoint.RemoveDragger();

        // The new wall starts zero-length: both ends sit at _fromPoint's position until the new
        // point is dragged.
        UFWallsPlan wall = CreateWall(_fromPoint.myFloor);
        _fromPoint.AddWall(wall);

        wall.pointStart = _fromPoint;

        SimplePoint point = CreateNewPoint(_fromPoint.myFloor, _fromPoint.thisTransform.position);
        point.AddWall(wall);
        wall.pointEnd = point;

        // The new end point becomes both currentPoint and the dragged object, so the next mouse
        // movement stretches this wall.
        draggedObject = new DraggedObject(point);
        currentPoint = point;
        point.AddDragger();
    }

    /// <summary>
    /// A width of zero or less keeps the width CreateWall took from LastEditedWall; any positive
    /// width overrides it.
    /// </summary>
    public static UFWallsPlan CreateWallBetweenTwoPoints(SimplePoint p1, SimplePoint p2, float width = -1)
    {
        var res = CreateWall(p1.myFloor);
        p1.AddWall(res);
        p2.AddWall(res);
        res.pointStart = p1;
        res.pointEnd = p2;
        if (width > 0) res.width = width;
        // Only p1's connected walls are recalculated.
        p1.ReCalculateConnectedWalls(false);
        return res;
    }

    /// <summary>
    /// Creates the wall, waits one frame, then casts along it for points on the SimplePoint layer.
    /// For each point hit, the wall WallsByContourBuilder finds within 0.1 of that point is split
    /// there unless it already ends at it. A floor rebuild finishes the coroutine.
    /// </summary>
    public static System.Collections.IEnumerator CreateWallBetweenTwoPointsAndSplitIfNeed(SimplePoint p1, SimplePoint p2, Floor floor, bool rebuildFloor = true, float width = -1)
    {
        CreateWallBetweenTwoPoints(p1, p2, width);
        yield return null;
        Vector3 dist = p2.Position - p1.Position;
        // Ray length equals the segment length, so only points between p1 and p2 are found.
        RaycastHit[] hits = Physics.RaycastAll(new Ray(p1.Position, dist.normalized), dist.magnitude, 1 << LayerMask.NameToLayer("SimplePoint"));
        for(int i = 0; i < hits.Length; i++)
        {
            SimplePoint sp = hits[i].collider.GetComponent<SimplePoint>();
            if (sp == null)
                continue;

            var wall = WallsByContourBuilder.GetWallUnderPointInRadius(sp.Position, 0.1f);

            if (wall == null)
                continue;

            if(!wall.HasPoint(sp))
            {
                // Splits without room recalculation and waits a frame per split; the rooms are
                // rebuilt once at the end.
                SplitWallByPoint(sp, wall, false);
                yield return null;
            }
        }

        yield return floor.ReBuildCommonFloorIE();
    }

    #region WallBuilders

    /// <summary>
    /// Продолжение построение комнаты
    /// </summary>
    private void AddPoint()
    {
        // The current point's dragger object is destroyed before the chain continues from it.
        if (currentPoint.dragger != null)
            Destroy(currentPoint.dragger);

        ContinuePoints(currentPoint);
    }

    
    /// <summary>
    /// Закрытие комнаты
    /// </summary>
    private void StopDrawPoints()
    {
        // Started by name, so only a by-name StopCoroutine can halt it.
        StartCoroutine("WaitForStopPoints");
    }

    /// <summary>
    /// After one frame, a current point with a single wall is the unfinished free end; that wall is
    /// destroyed and its other point recalculated.
    /// </summary>
    private IEnumerator WaitForStopPoints()
    {
        yield return null;
        if (currentPoint != null && currentPoint.walls != null && currentPoint.walls.Count == 1)
        {
            var sp = currentPoint.walls[0].GetOtherPoint(currentPoint);
            currentPoint.walls[0].DestroyThis();
            if (sp != null)
                sp.RecalculateAllWalls(false);
        }
    }

    #endregion

    #region Points

    /// <summary>
    /// Places the point at the mouse projection with y forced to 0.
    /// </summary>
    public static SimplePoint CreateNewPoint(Floor floor)
    {
        return CreateNewPoint(floor, new Vector3(FUtilities.MouseRayToPlanePos.x, 0f, FUtilities.MouseRayToPlanePos.z));
    }
    /// <summary>
    /// Only reorders arguments for the main overload.
    /// </summary>
    public static SimplePoint CreateNewPoint(Floor floor, Vector3 _position)
    {
        return CreateNewPoint(_position, floor);
    }

    /// <summary>
    /// Allocates a new point id and uses the floor height; a null floor yields null.
    /// </summary>
    public static SimplePoint CreateNewPoint(Vector3 _position, Floor floor)
    {
        if (floor == null)
            return null;

        return CreateNewPoint(_position, SimplePoint.AllocateId, floor.Height, floor);
    }

    /// <summary>
    /// A 2D plan position (x, y) maps to local (x, 0, y).
    /// </summary>
    public static SimplePoint CreateNewPoint(Floor floor, Vector2 _position)
    {
        if (floor == null)
            return null;

        return CreateNewPoint(new Vector3(_position.x, 0, _position.y), SimplePoint.AllocateId, floor.Height, floor);
    }

    /// <summary>
    /// Uses the given id instead of allocating one, as needed when restoring a known point.
    /// </summary>
    public static SimplePoint CreateNewPoint(Floor floor, Vector3 _position, int _id)
    {
        if (floor == null)
            return null;

        return CreateNewPoint(_position, _id, floor.Height, floor);
    }

    /// <summary>
    /// Takes a point from the pool, names and ids it, registers it with the floor and parents it
    /// under the floor's point container. The container is created on first use under the floor
    /// root at local zero, so _position is floor-local.
    /// </summary>
    public static SimplePoint CreateNewPoint(Vector3 _position, int _id, float height, Floor floor)
    {
        if (floor == null)
            return null;

        SimplePoint sp = ObjectsPool.GetObject<SimplePoint>(new SimplePointPoolHelper());

        sp.name = string.Format("SimplePoint_{0}", _id);
        sp.id = _id;
        // The point's height always comes from the floor.
        sp.height = floor.Height;
        floor.AddPoint(sp);

        if (floor.points3DObjects == null)
        {
            floor.points3DObjects = new GameObject("2DPoints");
            floor.PlaceObjectUnderRoot(floor.points3DObjects);
            floor.points3DObjects.transform.localPosition = Vector3.zero;
        }

        sp.transform.parent = floor.points3DObjects.transform;
        sp.transform.localPosition = _position;

        return sp;
    }

    /// <summary>
    /// Builds a point from a cylinder primitive: its capsule collider is replaced by a trigger box,
    /// it gets a transparent material in the point color and a gravity-free Rigidbody. It is tagged
    /// UFPoint on the SimplePoint layer, the layer the split raycast in
    /// CreateWallBetweenTwoPointsAndSplitIfNeed looks for.
    /// </summary>
    public static SimplePoint CreateEmprtyPoint()
    {
        GameObject _point = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        CapsuleCollider capsule = _point.GetComponent<CapsuleCollider>();
        if (capsule != null)
            Destroy(capsule);

        var collider = _point.AddComponent<BoxCollider>();
        collider.isTrigger = true;
        _point.GetComponent<Renderer>().material = new Material(UGlobalParameters.SolidColorTransparentMaterial);
        // sharedMaterial here is the material instance created just above, so only this point's
        // color is set.
        _point.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", UGlobalParameters.handler.pointColor);

        _point.GetComponent<Collider>().isTrigger = true;
        _point.name = "SimplePoint_";
        // Unity reports trigger contacts only when a Rigidbody is involved; gravity is off and the
        // mass tiny.
        Rigidbody rigidBody = _point.AddComponent<Rigidbody>();
        rigidBody.useGravity = false;
        rigidBody.mass = 0.0001f;
        _point.tag = "UFPoint";
        _point.layer = LayerMask.NameToLayer("SimplePoint");

        _point.transform.localPosition = Vector3.zero;

        SimplePoint _sp = _point.AddComponent<SimplePoint>();
        // Flat disc: size by 0.01 by size, with id starting at -1.
        _point.transform.localScale = new Vector3(_sp.size, 0.01f, _sp.size);
        _sp.id = -1;
        return _sp;
    }

    

    #endregion
    #region Walls

    /// <summary>
    /// Allocates a fresh id and assigns the default wall lot to both sides, named with suffixes p1
    /// and p2.
    /// </summary>
    public static UFWallsPlan CreateWall(Floor floor)
    {
        var wall = CreateWall(FUtilities.NewWallId, floor);
        wall.SetupMats(new SetterInfo($"wall3d_{wall.id}_p1", DefaultLotsManager.DefaultWallLot));
        wall.SetupMats(new SetterInfo($"wall3d_{wall.id}_p2", DefaultLotsManager.DefaultWallLot));

        return wall;
    }
    /// <summary>
    /// Созадание новой стены
    /// </summary>
    public static UFWallsPlan CreateWall(Floor floor, int _id)
    {
        return CreateWall(_id, floor);
    }

    /// <summary>
    /// Созадание новой стены
    /// </summary>
    public static UFWallsPlan CreateWall(int _id, Floor floor, bool callOnFloorChange = true)
    {
        GameObject wall = new GameObject("Wall_" + _id.ToString());
        wall.AddComponent<MeshRenderer>().material = UGlobalParameters.SolidColorMaterial;
        // Moved one unit down in world space before parenting; assigning transform.parent keeps
        // that world position.
        wall.transform.position -= Vector3.up;

        // Wall and wall-limit containers are created on first use under the floor root at local
        // zero.
        if (floor.walls3DObjects == null)
        {
            floor.walls3DObjects = new GameObject("2DWalls");
            floor.PlaceObjectUnderRoot(floor.walls3DObjects);
            floor.walls3DObjects.transform.localPosition = Vector3.zero;
        }

        if(floor.wallLimits3DObjects == null)
        {
            floor.wallLimits3DObjects = new GameObject("2DWallLimits");
            floor.PlaceObjectUnderRoot(floor.wallLimits3DObjects);
            floor.wallLimits3DObjects.transform.localPosition = Vector3.zero;
        }

        floor.CreateWallSizesRoot();

        wall.transform.parent = floor.walls3DObjects.transform;
        wall.tag = "UFWall";

        UFWallsPlan uf = wall.AddComponent<UFWallsPlan>();
        uf.width = LastEditedWall.width;

        // A requested id already on the floor is replaced by a freshly allocated id plus 1000; the
        // GameObject name keeps the requested id.
        if (floor.HasWall(_id))
        {
            _id = POPObject.AllocateId + 1000;
        }

        uf.id = _id;

        // Only balcony-type settings carry a lot into the wall; all other types leave it null.
        if (LastEditedWall.type == WallType.BalkonSimple)
        {
            uf.lot = LastEditedWall.myLot;
        }
        else
            uf.lot = null;

        // Height is always the floor height here; StartBuildWalls lowers it afterwards for
        // unlinkable walls.
        uf.height = floor.Height;
        uf.ChooseColor();
        floor.AddWall(uf, callOnFloorChange);

        CUtility.TryAddComponent<SettingsOption>(wall);
        CUtility.TryAddComponent<ResizeOption>(wall);


        // Start and end limit triggers on the WallLimit layer, scaled 1 by 0.01 by 0, referenced
        // by startCol and endCol and ignored together with the wall by CollectWallObjects.
        GameObject startColl = new GameObject(wall.name + "colStart");
        var groundColl = startColl.AddComponent<BoxCollider>();
        groundColl.isTrigger = true;
        startColl.layer = LayerMask.NameToLayer("WallLimit");
        startColl.tag = "WallLimit";
        startColl.transform.parent = floor.wallLimits3DObjects.transform;
        startColl.transform.localScale = new Vector3(1f, 0.01f, 0f);

        uf.startCol = startColl.transform;

        GameObject endColl = new GameObject(wall.name + "colEnd");
        groundColl = endColl.AddComponent<BoxCollider>();
        groundColl.isTrigger = true;
        endColl.layer = LayerMask.NameToLayer("WallLimit");
        endColl.tag = "WallLimit";
        endColl.transform.parent = floor.wallLimits3DObjects.transform;
        endColl.transform.localScale = new Vector3(1f, 0.01f, 0f);

        uf.endCol = endColl.transform;
        
        // Vertices are calculated after the limit colliders exist and before materials are set up.
        uf.CalculateVerts();

        // When no default lot exists, materials are left as they are; the Floor-only overload
        // assigns the lot again afterwards.
        if(DefaultLotsManager.DefaultWallLot != null)
        {
            uf.SetupMats(new SetterInfo($"wall3d_{uf.id}_p1", DefaultLotsManager.DefaultWallLot));
            uf.SetupMats(new SetterInfo($"wall3d_{uf.id}_p2", DefaultLotsManager.DefaultWallLot));
        }

        return uf;
    }

    #endregion

    /// <summary>
    /// Toggles the menu; from -45 it takes six steps of 8 (reaching 3) and then clamps to 0, and
    /// from 0 six steps (reaching -48) and clamps to -45.
    /// </summary>
    private IEnumerator AnimateMenu()
    {
        if (!showAdditionalMenu)
        {
            showAdditionalMenu = true;
            while (groupPosY <= 0f)
            {
                groupPosY += step;
                yield return null;
            }
            groupPosY = 0f;
        }
        else
        {
            showAdditionalMenu = false;
            while (groupPosY >= -45f)
            {
                groupPosY -= step;
                yield return null;
            }
            groupPosY = -45f;
        }
    }

    #region

    /// <summary>
    /// Cross-frame stop signal for StartBuildWalls; raised by floor or flat changes and by a new
    /// build request, and cleared when a build ends or starts.
    /// </summary>
    public static bool StopBuildWalls { get; set; } = false;

    /// <summary>
    /// Replaces any earlier snap session with an empty dictionary and ignore list. A non-null
    /// dictionary is what lets CheckForColid run. SnapsManager builds the actual snaps for the
    /// current floor and, if asked, for the floor below.
    /// </summary>
    public static void CreateSnapPoints(int mode, List<UFWallsPlan> ignoreWalls = null, bool addDownFloor = false)
    {
        if (snapPoints != null)
        {
            DestroySnapPoints();
        }

        snapPoints = new Dictionary<Collider, SimplePoint>();
        ignoreColliders = new List<Collider>();

        // Mode 0 gives snap type 0, modes 1 and 2 give 1, mode 3 gives 2.
        int snapType = Math.Min(1, mode);
        if (mode == 3) snapType = 2;

        SnapsManager.CreateSnaps(handler.currentFlat.currentFloor, null, null, snapType, mode != 0);
        if(addDownFloor)
            SnapsManager.CreateSnaps(handler.currentFlat.DownFloor, null, null, snapType, mode != 0);
    }
    
    /// <summary>
    /// Adds collider snaps for one floor. Modes 1 and 2 add corner snaps at each wall end, other
    /// modes add one snap per wall at the point's position. A null floor adds nothing.
    /// </summary>
    private static void CreateSnapPointsForFloor(int mode, Floor floor, List<UFWallsPlan> ignoreWalls = null)
    {
        if (floor == null)
            return;

        if (mode == 2 || mode == 1)
        {
            for (int i = 0; i < floor.points.Count; i++)
            {
                SimplePoint sp = floor.points[i];
                for (int j = 0; j < sp.walls.Count; j++)
                {
                    if (ignoreWalls != null && ignoreWalls.Contains(sp.walls[j]))
                        continue;

                    // At a wall's start the two start corners p1x and p2x are added, at its end
                    // p3x and p4x; a wall with height zero or less gets one snap at its shifted
                    // end point instead.
                    if (sp.walls[j].pointStart.id == sp.id)
                    {
                        if (sp.walls[j].height <= 0) {
                            AddSnap(sp.walls[j].StartPointWithShift, sp);
                            continue;
                        }

                        AddSnap(sp.walls[j].p1x, sp);
                        AddSnap(sp.walls[j].p2x, sp);
                    }
                    else
                    {
                        if (sp.walls[j].height <= 0) {
                            AddSnap(sp.walls[j].EndPointWithShift, sp);
                            continue;
                        }

                        AddSnap(sp.walls[j].p3x, sp);
                        AddSnap(sp.walls[j].p4x, sp);
                    }
                }

                // Unlinkable points are added to the ignore list so new walls may cross them.
                if (sp.unlinkable)
                    AddToIgnoreColliders(sp);
            }
        }
        else
        {
            for (int i = 0; i < floor.points.Count; i++)
            {
                SimplePoint sp = floor.points[i];
                for (int j = 0; j < sp.walls.Count; j++)
                {
                    // One sphere per connected wall, all at the same spot; a point with three
                    // walls gets three spheres.
                    AddSnap(sp.thisTransform.localPosition, sp);
                }
                if (sp.unlinkable)
                    AddToIgnoreColliders(sp);
            }
        }
    }

    /// <summary>
    /// Ignores the point's own collider and every collider under its first wall, only for
    /// unlinkable points that have walls.
    /// </summary>
    private static void AddToIgnoreColliders(SimplePoint point)
    {
        if(point.unlinkable && point.walls != null && point.walls.Count > 0)
        {
            ignoreColliders.Add(point.gameObject.GetComponent<Collider>());
            ignoreColliders.AddRange(point.walls[0].GetComponentsInChildren<Collider>());
        }
    }

    /// <summary>
    /// A 0.1-unit sphere on the SnapPoint layer, keyed by its collider so CheckForColid can find
    /// the point it belongs to; pos is used as a world position.
    /// </summary>
    private static void AddSnap(Vector3 pos, SimplePoint sp)
    {
        GameObject added = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        added.transform.localScale = Vector3.one * 0.1f;
        added.transform.position = pos;
        added.layer = LayerMask.NameToLayer("SnapPoint");
        added.tag = "UFPoint";
        snapPoints.Add(added.GetComponent<Collider>(), sp);        
    }

    /// <summary>
    /// Clears SnapsManager's snaps and destroys this class's spheres; setting the dictionary to
    /// null makes CheckForColid return false until the next CreateSnapPoints.
    /// </summary>
    public static void DestroySnapPoints()
    {
        SnapsManager.ClearSnaps();

        if (snapPoints != null)
        {
            foreach (var item in snapPoints)
            {
                if (item.Key != null)
                    Destroy(item.Key.gameObject);
            }
            snapPoints = null;
        }
    }

    /// <summary>
    /// Called each frame of the build loops to keep every snap sphere at SimplePoint.PointScale
    /// across and 0.1 high.
    /// </summary>
    public static void WatchScale()
    {
        if (snapPoints == null)
            return;

        foreach (var item in snapPoints)
        {

            item.Key.transform.localScale = new Vector3(SimplePoint.PointScale, .1f, SimplePoint.PointScale);
        }
    }

    #endregion

    /// <summary>
    /// Layer mask and layer index cached by CheckForColid on first use; 0 means not yet cached.
    /// </summary>
    private static int mask2dObjects = 0, layerSimplePoint = 0;

    /// <summary>
    /// The single live size input; CreateInputForSize does nothing while it exists.
    /// </summary>
    static UnityEngine.UI.InputField ifForSize = null;

    /// <summary>
    /// Last parsed length from the size input; values within 1e-6 of zero are treated as nothing
    /// entered.
    /// </summary>
    public static float enteredNewSize = 0;

    /// <summary>
    /// Instantiates the CapTextInput prefab under the 3D canvas, sets the unit suffix and caption,
    /// and resets enteredNewSize to 0. Input is filtered by OnValidateInput, and each finished edit
    /// that parses stores its number; a failed parse keeps the previous value.
    /// </summary>
    public static void CreateInputForSize(string cap = "")
    {
        if (handler == null || handler.parentOn3DCanvas == null)
        {
            UnityEngine.Debug.LogError("Input simple create error!");
            return;
        }

        if (ifForSize != null)
            return;

        GameObject prefab = Resources.Load<GameObject>("CapTextInput");
        prefab.GetComponentInChildren<NumTypeChanger>(true).SetNumericText(MetricSystemManager.NumEnding);

        if (prefab == null)
            return;

        GameObject res = GameObject.Instantiate(prefab);

        if (res == null)
            return;

        res.transform.SetParent(handler.parentOn3DCanvas.transform, false);

        ifForSize = res.GetComponentInChildren<UnityEngine.UI.InputField>();

        if (ifForSize == null)
        {
            UnityEngine.Debug.LogError("Input simple create error!");
            GameObject.Destroy(res);
            return;
        }
        SetInputForSizeCaption(cap);

        enteredNewSize = 0;

        ifForSize.Select();

        ifForSize.onValidateInput = handler.OnValidateInput;
        ifForSize.onEndEdit.AddListener((val) =>
        {
            if (FUtilities.TryStringToFloat(ref val, out var result))
            {
                enteredNewSize = result;
                UnityEngine.Debug.Log("set val " + enteredNewSize);
            }
        });
    }

    /// <summary>
    /// Looks up the child named Caption under the input's parent and sets its text.
    /// </summary>
    public static void SetInputForSizeCaption(string cap = "")
    {
        if (ifForSize == null)
            return;

        CUtility.GetObjectByName(ifForSize.transform.parent.gameObject, "Caption").GetComponent<TextMeshProUGUI>().text = cap;
    }

    /// <summary>
    /// Turns a comma into a dot, so typing 2,5 yields 2.5; digits, dot and minus pass, and any
    /// other character returns the null character, which the input field discards.
    /// </summary>
    char OnValidateInput(string text, int charIndex, char addedChar)
    {
        if (addedChar == ',')
            return '.';
        else if (addedChar == '.')
            return '.';
        else if (addedChar == '-')
            return addedChar;
        else
        if (char.IsDigit(addedChar))
            return addedChar;
        else
            return '\0';
    }

    /// <summary>
    /// DestroyImmediate removes the whole prefab instance at once, so ifForSize compares equal to
    /// null straight away and a new input can be created in the same frame.
    /// </summary>
    public static void DestroyInputForSize()
    {
        if (ifForSize != null)
        {
            DestroyImmediate(ifForSize.transform.parent.gameObject);
        }
    }

    /// <summary>
    /// Hides the input for a zero-length segment, otherwise places it beside the segment's midpoint
    /// on the side facing the screen center. The distance is half the width plus (xOffset times the
    /// cosine to x plus yOffset) times zoom, scaled by _coef. E.g. width 0.1, a segment along z,
    /// zoom 0.01: 0.05 + (10 + 6) × 0.01 = 0.21.
    /// </summary>
    public static void UpdateInputForSizePosition(float _coef, Vector3 p1, Vector3 p2, float width = 0.1f)
    {
        if (ifForSize == null)
            return;

        ifForSize.transform.parent.gameObject.SetActive(p1 != p2);

        Vector3 toCamera = (CCamera.current.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, CCamera.current.nearClipPlane)) - Vector3.Lerp(p2, p1, 0.5f)).normalized;
        Vector3 directionToShift = Vector3.Cross(Vector3.Normalize(p2 - p1), Vector3.up).normalized;
        // The perpendicular is flipped when it points away from the camera center, so the label
        // stays on the visible side.
        directionToShift *= Mathf.Sign(Vector3.Dot(directionToShift, toCamera));

        float COSbetween = Mathf.Abs(Vector3.Dot(directionToShift, Vector3.right));

        float shift = width * 0.5f + (xOffset * COSbetween + yOffset) * URGui.ZoomViewValue;
        ifForSize.transform.parent.position = CCamera.current.WorldToScreenPoint(Vector3.Lerp(p2, p1, 0.5f) + directionToShift * (_coef * shift));
    }

    /// <summary>
    /// Offsets in zoom-scaled units; xOffset counts fully when the shift direction is along x.
    /// </summary>
    static float xOffset = 10, yOffset = 6;

    /// <summary>
    /// With updateVal, puts val in the input with all text selected; on Enter with a non-zero
    /// parsed size it calls onEnterValue and clears the text.
    /// </summary>
    public static void InputHandler(string val, bool updateVal, Action<float> onEnterValue)
    {
        if (ifForSize != null)
        {
            if (updateVal)
            {
                ifForSize.SetText(val, true);
                ifForSize.ActivateInputField();
                ifForSize.selectionAnchorPosition = 0;
                ifForSize.selectionFocusPosition = ifForSize.text.Length;
                ifForSize.Select();
                ifForSize.ForceLabelUpdate();
            }

            if (InputVCR.handler.GetKeyDown(KeyCode.KeypadEnter) || InputVCR.handler.GetKeyDown(KeyCode.Return))
            {
                if (!enteredNewSize.Approximately(0, 0.000001f))
                {
                    onEnterValue(enteredNewSize);
                    ifForSize.SetText("", true);
                }
            }
        }
    }

     /// <summary>
     /// Runs one interactive wall build. Mode 1 hands off to WallsByContourBuilder, mode 2 draws a
     /// rectangle, mode 3 a standalone unlinkable wall, and mode 4 runs like mode 0 with balcony
     /// settings. Modes 0 and 2 (and 4) restart themselves after each placement, so drawing
     /// continues until cancelled.
     /// </summary>
     public static IEnumerator StartBuildWalls(Floor floor, int _mode, Action onEndBuild)
    {
        if (URGui.in3D)
            yield break;

        // When another build holds the mouse, its snaps are cleared and the stop flag raised for
        // one frame so its loop sees it and exits.
        if (MouseControl.watchMouse == false)
        {
            DestroySnapPoints();
            PlanManager.StopBuildWalls = true;
            yield return null;
        }

        URGui.handler.OnConstructModeLock(false);

        int mode = _mode;
        // Mode 4 works as mode 0 with the balcony lot in force; any other mode drops a leftover
        // override.
        if (_mode == 4)
        {
            mode = 0;
            if(DefaultLotsManager.DefaultBalconyWallLot != null)
                SetOverrideLastEditedWall(0.1f, handler.currentFlat.currentFloor.Height, DefaultLotsManager.DefaultBalconyWallLot);
        }
        else
            DropOverrideLastEditedWall();

        int mask = LayerMask.GetMask("SnapPoint");

        bool showInputForSize = mode == 1;
        bool createUnlinkableWall = mode == 3;

        bool snapByCenterHoveredWall = mode == 0 || mode == 3, snapByPPoints = mode == 1;

        // Snaps include the floor below, and the UI remembers the original mode, so 4 stays 4.
        CreateSnapPoints(mode, null, true);
        URGui.currentConstructMode = _mode;
        MouseModeManager.SetupMode(MouseMode.Creator);
        
        // Cleared after setup so a stop raised above does not end this new build.
        PlanManager.StopBuildWalls = false;
        MouseControl.watchMouse = false;
        URGui.SetConstructLock(false, true);
        
        yield return null;

        // Contour mode runs entirely in WallsByContourBuilder and then cleans up and returns.
        if (mode == 1)
        {
            yield return WallsByContourBuilder.StartBuildWalls(floor, mask);

            DestroyInputForSize();
            DestroySnapPoints();
            MouseControl.watchMouse = true;
            onEndBuild?.Invoke();
            DropOverrideLastEditedWall();
            yield break;
        }

        Color grey = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        Vector3 p1, p2, p3, p4;
        Vector3 p1o, p2o, p3o, p4o;

        p1 = p2 = p3 = p4 = Vector3.zero;
        p1o = p2o = p3o = p4o = Vector3.zero;
            
            Vector3 dir = Vector3.one;
            Color color = grey;

            Vector3 saveRightMouseDownPos = Vector3.zero;

        SimplePoint snappedSP1 = null;
        SimplePoint snappedSP2 = null;

        SimplePoint spPrev = null;

            #region first point
            // первая точка
        float gipLen = Mathf.Sqrt(2 * LastEditedWall.width * LastEditedWall.width) * 0.5f;
            // First-click loop: each frame shows the snapped position, red when outside the space
            // limit. A right-button release within 10 pixels of its press cancels, while a right
            // drag does not; Esc, switching to 3D, the construct lock or the stop flag also
            // cancel. A left click over the interface cancels, any other left click fixes p1.
            while (true)
            {
                yield return null;

                
                p1 = SnapsManager.GetSnapPoint();
                // Point under the first click, later used by the joining logic for connected
                // segments.
                spPrev = snappedSP1 != null ? snappedSP1 : hoveredPoint;

            if (SpaceLimiter.OutOfLimit(p1))
                    color = UGlobalParameters.handler.wrongColor;
                else
                    color = grey;

                DrawPoint(p1, color);
                bool stop = false;

                if (InputVCR.handler.GetMouseButtonDown(1))
                    saveRightMouseDownPos = InputVCR.handler.mousePosition;

                if (InputVCR.handler.GetMouseButtonUp(1) && Vector3.Magnitude(saveRightMouseDownPos - InputVCR.handler.mousePosition) < 10.0f)
                {
                    stop = true;
                }

                if (InputVCR.handler.GetKeyDown(KeyCode.Escape) || stop || URGui.in3D || URGui.ConstructLockStatus || PlanManager.StopBuildWalls)
                {
                    MouseControl.watchMouse = true;
                    PlanManager.StopBuildWalls = false;
                    onEndBuild?.Invoke();
                    DestroySnapPoints();
                    DropOverrideLastEditedWall();

                    yield break;
                }

                if (InputVCR.handler.GetMouseButtonDown(0))
                {
                    if (FUtilities.IsPointOnInterface())
                    {
                        MouseControl.watchMouse = true;
                        PlanManager.StopBuildWalls = false;
                        onEndBuild?.Invoke();
                        DestroySnapPoints();
                        DropOverrideLastEditedWall();
                       
                        yield break;
                    }
                    SnapsManager.AddGlobalPoint(p1);
                    SnapsManager.AddPointSnap(p1);
                    break;
                }
                WatchScale();
            }

            #endregion

        // Size label for the segment; hidden when typed input replaces it.
        var sizeDrawer = WallSizesManager.CreateWallSizeDrawer(floor, "Size", null, false);

        {
            if (showInputForSize)
            {
                CreateInputForSize();
                sizeDrawer.gameObject.SetActive(false);
            }
        }

        // Вторая точка

        WallSizeDrawer sizeDrawer2 = null;

        // After a placement the floor is rebuilt, and any room with a higher id than this counts
        // as newly closed.
        int curMaxRoomId = handler.currentFlat.GetMaxRoomIdForCurrentFloor();

        float sign = 1.0f;

        float prevDist = 0;

        Room createdRoom = null;


    // One pass per placed segment or rectangle: wait for the second click, validate, create,
    // record undo, then either continue from p2 or stop.
    while (true)
        {
        prevDist = 0;
        enteredNewSize = 0;

        createdRoom = null;
            while (true)
            {
            yield return null;

            // Angle snapping relative to p1 applies while Shift is held, outside mode 1.
            p2 = GetSnapedPosition(out snappedSP2, mask, snapByCenterHoveredWall, snapByPPoints, !(mode == 1) && HotKeysManager.ShiftDown, true, p1);

            Color shiftColor = UGlobalParameters.handler.shiftColor;
                color = grey;

            
                if (mode == 2)
                {
                #region Square construct

                // Axis-aligned rectangle from the two clicks; p1 (0,0,0) and p2 (4,0,3) give p3
                // (4,0,0) and p4 (0,0,3).
                p3 = new Vector3(p2.x, p1.y, p1.z);
                p4 = new Vector3(p1.x, p1.y, p2.z);

                // Each corner moves outward along a 45-degree diagonal by gipLen, so wall centers
                // sit half a width outside the clicked rectangle and its inner faces follow the
                // clicks.
                dir = p1 - p2;
                dir.x = Mathf.Abs(dir.z) * Mathf.Sign(dir.x);
                dir = Vector3.Normalize(dir) * gipLen;

                p1o = p1 + dir;
                p2o = p2 - dir;

                dir = p3 - p4;
                dir.x = Mathf.Abs(dir.z) * Mathf.Sign(dir.x);
                dir = Vector3.Normalize(dir) * gipLen;

                p3o = p3 + dir;
                p4o = p4 - dir;
                
                    // Each rectangle edge is tested with rays extended 1 mm past both ends; a hit
                    // or outer corners outside the limit turn the preview red.
                    if (CheckForColid(p1, p3, shiftM) || CheckForColid(p3, p2, shiftM) ||
                        CheckForColid(p2, p4, shiftM) || CheckForColid(p4, p1, shiftM) || SpaceLimiter.OutOfLimit(p1o) || SpaceLimiter.OutOfLimit(p2o))
                    {
                        color = shiftColor = UGlobalParameters.handler.wrongColor;
                    }

                // The winding sign picks the side for the preview offset; the corners above give a
                // cross product y of -12, so sign -1 and an offset of +half width.
                Vector3 crossRes = Vector3.Cross(p3 - p1, p4 - p1);
                sign = Mathf.Sign(Vector3.Dot(crossRes.normalized, Vector3.up));
                DrawLine(p1, p3, shiftColor, LastEditedWall.width, -LastEditedWall.width * 0.5f * sign);
                    DrawLine(p3, p2, shiftColor, LastEditedWall.width, -LastEditedWall.width * 0.5f * sign);
                    DrawLine(p2, p4, shiftColor, LastEditedWall.width, - LastEditedWall.width * 0.5f * sign);
                    DrawLine(p4, p1, shiftColor, LastEditedWall.width, - LastEditedWall.width * 0.5f * sign);

                if (sizeDrawer2 == null)
                    sizeDrawer2 = WallSizesManager.CreateWallSizeDrawer(floor, "Size2", null, false);

                // The quadrant of p2 relative to p1 decides which horizontal and which vertical
                // edge get the two length labels.
                if (p2.x > p1.x)
                {
                    if (p2.z < p1.z)
                    {
                        UpdateSizeDrawer(sizeDrawer2, p2, p3, LastEditedWall.width);
                        UpdateSizeDrawer(sizeDrawer, p4, p2, LastEditedWall.width);
                    }
                    else
                    {
                        UpdateSizeDrawer(sizeDrawer2, p3, p2, LastEditedWall.width);
                        UpdateSizeDrawer(sizeDrawer, p1, p3, LastEditedWall.width);
                    }
                }
                else
                {
                    if (p2.z < p1.z)
                    {
                        UpdateSizeDrawer(sizeDrawer2, p4, p1, LastEditedWall.width);
                        UpdateSizeDrawer(sizeDrawer, p2, p4, LastEditedWall.width);
                    }
                    else
                    {
                        UpdateSizeDrawer(sizeDrawer2, p1, p4, LastEditedWall.width);
                        UpdateSizeDrawer(sizeDrawer, p3, p1, LastEditedWall.width);
                    }
                }
            #endregion
            } else
                {
                    // Offset preview: both points shifted half a width perpendicular to the
                    // segment, and collision tested on the shifted line.
                    if(mode == 1)
                    {
                        if (sizeDrawer2 != null)
                            DestroyImmediate(sizeDrawer2.gameObject);

                        Vector3 up = Vector3.up;
                        Vector3 rotatedRes = Vector3.Cross(up, p2 - p1);
                        UnityEngine.Vector3 shift = rotatedRes.normalized;
                        p1o = p1 - shift * (LastEditedWall.width * 0.5f);
                        p2o = p2 - shift * (LastEditedWall.width * 0.5f);
                        if (CheckForColid(p1o, p2o) || SpaceLimiter.OutOfLimit(p1o) || SpaceLimiter.OutOfLimit(p2o))
                            color = shiftColor = UGlobalParameters.handler.wrongColor;

                        DrawPoint(p2, color);
                        DrawPoint(p1, color);
                        DrawLine(p1, p2, shiftColor, LastEditedWall.width, - LastEditedWall.width * 0.5f);

                        float dist = Vector3.Magnitude(p2 - p1);
                        var strDist = FUtilities.FloatToString(dist, "0.00");
                        sizeDrawer.CountLengthDrawer(-1f, strDist, p1, p2, LastEditedWall.width);

                        if (showInputForSize)
                        {
                            UpdateInputForSizePosition(1f, p1, p2, LastEditedWall.width);

                        if (ifForSize != null)
                        {
                            // Text is rewritten only when the length changes by more than 1 mm, so
                            // typing is not overwritten while the mouse holds still.
                            if (Mathf.Abs(prevDist - dist) > 0.001f)
                            {
                                prevDist = dist;

                                ifForSize.SetText(strDist, true);
                            ifForSize.ActivateInputField();
                            ifForSize.selectionAnchorPosition = 0;
                            ifForSize.selectionFocusPosition = ifForSize.text.Length;
                            ifForSize.Select();
                            ifForSize.ForceLabelUpdate();
                            }

                        if (InputVCR.handler.GetKeyDown(KeyCode.KeypadEnter) || InputVCR.handler.GetKeyDown(KeyCode.Return))
                        {
                                if (!enteredNewSize.Approximately(0, 0.000001f))
                                {
                                    // The typed length is applied along the current direction; p1
                                    // (0,0,0), p2 (3,0,4) and 2 entered give p2 (1.2,0,1.6).
                                    p2 = p1 + (p2 - p1).normalized * enteredNewSize;
                                    p2o = p2 - shift * (LastEditedWall.width * 0.5f);
                                    Debug.Log("Set new p2 " + p2);
                                    ifForSize.SetText("", true);
                                    break;
                                }
                            }
                    }
                        }
                    }
                    else
                    {
                        // Plain mode: a centered preview, red when the segment crosses something
                        // or either end is outside the limit.
                        if (sizeDrawer2 != null)
                            DestroyImmediate(sizeDrawer2.gameObject);

                        if(CheckForColid(p1, p2) || SpaceLimiter.OutOfLimit(p1) || SpaceLimiter.OutOfLimit(p2))
                            color = shiftColor = UGlobalParameters.handler.wrongColor;

                        DrawPoint(p2, color);
                        DrawPoint(p1, color);
                        DrawLine(p1, p2, shiftColor, LastEditedWall.width, 0);

                        var dist = FUtilities.FloatToString(Vector3.Magnitude(p2 - p1), "0.00");
                        sizeDrawer.CountLengthDrawer(1f, dist, p1, p2, LastEditedWall.width);
                    }
                }

            // Same cancel rules as the first click; all temporary drawers and the input are
            // destroyed and the cancel is reported to analytics.
            bool stop = false;

                if (InputVCR.handler.GetMouseButtonDown(1))
                    saveRightMouseDownPos = InputVCR.handler.mousePosition;

            if (InputVCR.handler.GetMouseButtonUp(1) && Vector3.Magnitude(saveRightMouseDownPos - InputVCR.handler.mousePosition) < 10.0f)
                {
                    stop = true;
                }

                if (stop || InputVCR.handler.GetKeyDown(KeyCode.Escape) || URGui.in3D || URGui.ConstructLockStatus || PlanManager.StopBuildWalls)
                {
                    MouseControl.watchMouse = true;
                    PlanManager.StopBuildWalls = false;

                    DestroyImmediate(sizeDrawer.gameObject);

                if (ifForSize != null)
                    DestroyImmediate(ifForSize.gameObject);

                if (sizeDrawer2 != null)
                        DestroyImmediate(sizeDrawer2.gameObject);

                    onEndBuild?.Invoke();
                    DestroySnapPoints();
                    DropOverrideLastEditedWall();

                AnalitycsSender.AddAction("workplane.cancelcreatewall");

                yield break;
                }

            // A left click off the interface fixes p2 and adds it as a snap for the next segment.
            if (InputVCR.handler.GetMouseButtonDown(0) && FUtilities.IsPointOnInterface() == false)
                {
                AnalitycsSender.AddAction("workplane.createwall");
                SnapsManager.AddGlobalPoint(p2);
                SnapsManager.AddPointSnap(p2);
                    break;
                }
                WatchScale();
            }

            // A zero-length update blanks the label between placements.
            sizeDrawer.CountLengthDrawer(1f, "", p2, p2, LastEditedWall.width);

        bool wrongPlace;
        // Rectangles also reject a diagonal under 0.1 or a p3–p2 side under 0.1; other modes
        // reject segments under 0.01. A rejected placement ends the loop without creating walls,
        // and modes 0 and 2 then restart.
        if (mode == 2)
            wrongPlace = CheckForColid(p1, p3, shiftM) || CheckForColid(p3, p2, shiftM) ||
                CheckForColid(p2, p4, shiftM) || CheckForColid(p4, p1, shiftM) || SpaceLimiter.OutOfLimit(p1o) || SpaceLimiter.OutOfLimit(p2o) || Vector3.Distance(p1, p2) < 0.1f || Vector3.Distance(p3, p2) < 0.1f;
        else if (mode == 1)
            wrongPlace = CheckForColid(p1o, p2o) || SpaceLimiter.OutOfLimit(p1o) || SpaceLimiter.OutOfLimit(p2o) || Vector3.Distance(p1, p2) < 0.01f;
        else
            wrongPlace = CheckForColid(p1, p2) || SpaceLimiter.OutOfLimit(p1) || SpaceLimiter.OutOfLimit(p2) || Vector3.Distance(p1, p2) < 0.01f;

        if (wrongPlace)
            break;

        UFWallsPlan wallF = null;
        List<ICommand> urs = new List<ICommand>();

        // A floor snapshot before and after placing the four walls, given as start/end pairs,
        // becomes the rectangle's undo step.
        if (mode == 2)
        {
            Debug.LogFormat("Create by {0}, {1}, {2}, {3}", p1o.ToString("f3"), p2o.ToString("f3"), p3o.ToString("f3"), p4o.ToString("f3"));
            URFloorConstructChange urFloor = new URFloorConstructChange(handler.currentFlat.currentFloor);
            yield return WallsPresets.PlaceWalls(floor, new Vector3[] { p1o, p3o, p3o, p2o, p2o, p4o, p4o, p1o }, false);
            urFloor.UpdateNewState();
            urs.Add(urFloor);
        }
        else if (mode == 1)
        {
            SimplePoint startPoint = null, endPoint = null;

            // When the previous end point has exactly one wall, it is moved to where that wall's
            // line meets the new offset line; a move of more than 1 unit or outside the limit ends
            // the build.
            if(spPrev != null)
            {
                if(spPrev.walls.Count == 1)
                {
                    Vector3 o = spPrev.walls[0].GetOtherPoint(spPrev).thisTransform.localPosition;
                    Vector3 c = spPrev.thisTransform.localPosition;
                    var resP = UFWallsSolid.LineIntersect(o.x, o.z, c.x, c.z, p1o.x, p1o.z, p2o.x, p2o.z);

                    if (Vector2.Distance(new Vector2(c.x, c.z), resP) > 1 || SpaceLimiter.OutOfLimit(new Vector3(resP.x, spPrev.thisTransform.localPosition.y, resP.y)))
                        break;

                    spPrev.thisTransform.localPosition = new Vector3(resP.x, spPrev.thisTransform.localPosition.y, resP.y);
                    startPoint = spPrev;

                    // The end point comes from the snap result, the hovered point, or a point
                    // under p2. With a single wall it is moved onto the same kind of intersection,
                    // staying in place if that is more than 1 unit away.
                    SimplePoint snapP = snappedSP2 != null ? snappedSP2 : hoveredPoint != null ? hoveredPoint : UFWallsSolid.GetPointUnderPoint(p2);

                    if (snapP != null)
                    {
                        if(snapP.walls.Count == 1)
                        {
                            o = snapP.walls[0].GetOtherPoint(snapP).thisTransform.localPosition;
                            c = snapP.thisTransform.localPosition;
                            resP = UFWallsSolid.LineIntersect(o.x, o.z, c.x, c.z, p1o.x, p1o.z, p2o.x, p2o.z);

                            if (Vector2.Distance(new Vector2(c.x, c.z), resP) > 1)
                                resP = new Vector2(c.x, c.z);

                            snapP.thisTransform.localPosition = new Vector3(resP.x, snapP.thisTransform.localPosition.y, resP.y);
                            endPoint = snapP;
                        }
                    }
                    else
                    {
                        // With no end point to reuse, p2o is moved onto a nearby wall's shifted
                        // line when the crossing lies on that wall.
                        Vector3 cross;
                        if (TryGetCrossWallCenterPoint(p2, p2o, p1o, out cross))
                        {
                            p2o = cross;
                        }
                    }
                }
            }
            else
            {
                // Without a previous point, both offset ends try to meet a nearby wall's line.
                Vector3 cross;
                if (TryGetCrossWallCenterPoint(p1, p1o, p2o, out cross))
                {
                    p1o = cross;
                }

                if (TryGetCrossWallCenterPoint(p2, p2o, p1o, out cross))
                {
                    p2o = cross;
                }
            }

            // Missing ends are made by CreatePoint2, which may split walls and adds those commands
            // to urs.
            if(startPoint == null)
                startPoint = CreatePoint2(floor, p1o, ref urs);
            if (endPoint == null)
                endPoint = CreatePoint2(floor, p2o, ref urs);

            // Skips the wall when the two points are already joined.
            if (!startPoint.HasCommonWall(endPoint))
            {
                wallF = CreateWallBetweenTwoPoints(startPoint, endPoint);

                urs.Add(new AddWall(wallF));
            }

            // The next segment starts where this one ended, and snaps are added for each wall at
            // the start point.
            p1 = p2;

            for (int i = 0; i < startPoint.walls.Count; i++)
            {
                SnapsManager.AddSnapForWall(startPoint.walls[i], 2);
            }

            spPrev = endPoint;
        }
        else
        {
            // Unlinkable walls always get fresh points; other walls reuse or split through
            // CreatePoint2, with one frame between the two points.
            SimplePoint sp1 = createUnlinkableWall ?  CreateNewPoint(floor, p1) : CreatePoint2(floor, p1, ref urs);
            yield return null;
            SimplePoint sp2 = createUnlinkableWall ? CreateNewPoint(floor, p2) : CreatePoint2(floor, p2, ref urs);
            sp1.unlinkable = sp2.unlinkable = createUnlinkableWall;

            if (!sp1.HasCommonWall(sp2))
            {
                if (createUnlinkableWall)
                {
                    wallF = CreateWallBetweenTwoPoints(sp1, sp2);
                    // Keeps the last edited height only when below the floor height, else uses
                    // 1.4; with a 2.8 floor, 2.8 gives 1.4 and 1.0 stays 1.0.
                    wallF.height = LastEditedWall.height < handler.currentFlat.currentFloor.Height ? LastEditedWall.height : UnlinkableWallDefaultHeight;
                    wallF.SetUnlinkable(createUnlinkableWall);
                    urs.Add(new AddWall(wallF));
                }
                else
                {
                    // A floor snapshot wraps the coroutine that creates the wall, splits walls at
                    // crossed points and rebuilds the floor; the snapshot's undo, if any, goes
                    // into urs.
                    handler.currentFlat.currentFloor.InitURState();
                    yield return CreateWallBetweenTwoPointsAndSplitIfNeed(sp1, sp2, handler.currentFlat.currentFloor, true);
                    for (int i = 0; i < sp1.walls.Count; i++)
                    {
                        SnapsManager.AddSnapForWall(sp1.walls[i], 0);
                    }

                    FUtilities.AddIfNotNull(urs, handler.currentFlat.currentFloor.GetUR());
                }
            }
            p1 = p2;
        }

        // Rebuilds the floor and waits a frame so the room list is current before looking for a
        // new room.
        handler.currentFlat.currentFloor.ReBuildCommonFloor(false);
        yield return null;

        createdRoom = null;
        if (handler.currentFlat.currentFloor.rooms != null)
        {
            for (int i = 0; i < handler.currentFlat.currentFloor.rooms.Count; i++)
            {
                if (handler.currentFlat.currentFloor.rooms[i].id > curMaxRoomId)
                {
                    createdRoom = handler.currentFlat.currentFloor.rooms[i];
                    break;
                }
            }
        }

        if (createdRoom != null)
        {
            // The new room is selected a few frames later, and the selection is part of the same
            // undo entry.
            CommonHelper.RunCoroutine(SeletRoomAfterEndDraw(createdRoom), null);
            urs.Add(new URSelectObject(createdRoom));
        }

        // All commands from this placement become one undo step.
        UndoRedo.InsertIntoUndoRedo(new URList(urs, false));

        // The loop ends when modes 0 or 2 closed a room, or always after one unlinkable wall;
        // otherwise drawing continues from p2.
        if (createdRoom != null && (mode == 2 || mode == 0) || createUnlinkableWall)
        {
            break;
        }
        }

        // Cleanup after the loop. Modes 0 and 2 (and 4) start a fresh build with the original mode
        // and callback, so drawing continues; other modes give the mouse back and call onEndBuild.
        DestroyImmediate(sizeDrawer.gameObject);
        DestroyInputForSize();

        if (sizeDrawer2 != null)
            DestroyImmediate(sizeDrawer2.gameObject);

        SnapsManager.ClearSnaps();
        DropOverrideLastEditedWall();

        if (mode == 2 || mode == 0)
        {
            CommonHelper.RunCoroutine(StartBuildWalls(floor, _mode, onEndBuild), null);
        }
        else
        {
            MouseControl.watchMouse = true;
            onEndBuild?.Invoke();
        }
    }

    /// <summary>
    /// Returns the first UFWallsPlan among 2DWalls colliders within one point scale of pos, in
    /// whatever order the overlap returns them; null when none.
    /// </summary>
    static UFWallsPlan GetWallInPointRadius(Vector3 pos)
    {
        UFWallsPlan res = null;
        Collider[] cs = Physics.OverlapSphere(pos, SimplePoint.PointScale, LayerMask.GetMask("2DWalls"));
        if(cs != null && cs.Length != 0)
        {
            for(int i = 0; i < cs.Length; i++)
            {
                res = cs[i].GetComponent<UFWallsPlan>();
                if (res != null)
                    break;
            }
        }

        return res;
    }

    /// <summary>
    /// res starts at the target and becomes the crossing of a nearby wall's shifted line with p1–p2
    /// in the x-z plane, at the wall's start height. True only when that crossing lies on the wall
    /// within 1e-6; false when no wall is near.
    /// </summary>
    public static bool TryGetCrossWallCenterPoint(Vector3 tarpet, Vector3 p1, Vector3 p2, out Vector3 res)
    {
        res = tarpet;
        UFWallsPlan wall = GetWallInPointRadius(tarpet);
        if(wall != null)
        {
            Vector3 wp1 = wall.StartPointWithShift, wp2 = wall.EndPointWithShift;
            Vector2 resp = UFWallsSolid.LineIntersect(wp1.x, wp1.z, wp2.x, wp2.z, p1.x, p1.z, p2.x, p2.z);
            UnityEngine.Debug.Log("Found cross " + resp);
            res = new Vector3(resp.x, wp1.y, resp.y);
            return FUtilities.PointOnLine(wp1, wp2, res, 0.000001f);
        }

        return false;
    }


    /// <summary>
    /// Labels the segment with its length to two decimals.
    /// </summary>
    private static void UpdateSizeDrawer(WallSizeDrawer sd, Vector3 p1, Vector3 p2, float width)
    {
        sd.CountLengthDrawer(1, FUtilities.FloatToString(Vector3.Magnitude(p2 - p1), "0.00"), p1, p2, width);
    }

    /// <summary>
    /// Negative, so each collision ray starts 1 mm behind its end and runs 2 mm longer than the
    /// segment.
    /// </summary>
    static readonly float shiftM = -0.001f;

    /// <summary>
    /// Casts from each end toward the other. Raycasts do not hit colliders they start inside, so a
    /// collider hit in both directions is one the segment fully crosses, not one touching an end. A
    /// crossed snap sphere excuses its point and that point's walls. The first remaining crossed
    /// collider that is not ignored means a collision.
    /// </summary>
    public static bool CheckForColid(Vector3 p1, Vector3 p2, float shift = 0)
    {
        if (snapPoints == null)
            return false;

        // Mask and layer are looked up once and reused.
        if (mask2dObjects == 0)
        {
            mask2dObjects = LayerMask.GetMask("2DWalls", "SnapPoint");
            layerSimplePoint = LayerMask.NameToLayer("SnapPoint");
        }

        List<Collider> toCheck = new List<Collider>();

        List<GameObject> toIgnore = new List<GameObject>();

        Vector3 dir = Vector3.Normalize(p2 - p1);

        RaycastHit[] rhs = Physics.RaycastAll(p1 + dir * shift, dir, Vector3.Magnitude(p2 - p1) -2 * shift, mask2dObjects );  
        RaycastHit[] rhs2 = Physics.RaycastAll(p2- dir * shift, -dir, Vector3.Magnitude(p2 - p1) -2 * shift, mask2dObjects );

        for (int i = 0; i < rhs.Length; i++)
        {
            for (int j = 0; j < rhs2.Length; j++)
            {
                if(rhs[i].collider == rhs2[j].collider)
                {
                    if(rhs[i].collider.gameObject.layer == layerSimplePoint)
                    {
                        if (snapPoints.ContainsKey(rhs[i].collider))
                            CollectSimplePointObjects(snapPoints[rhs[i].collider], ref toIgnore);
                    }
                    else
                        toCheck.Add(rhs[i].collider);
                }
            }
        }

        for (int i = 0; i < toCheck.Count; i++)
        {
            if (!ignoreColliders.Contains(toCheck[i]) && !toIgnore.Contains(toCheck[i].gameObject))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Excuses a wall and both of its limit colliders.
    /// </summary>
    static void CollectWallObjects(UFWallsPlan wall, ref List<GameObject> toIgnore)
    {
        if (wall == null)
            return;

        toIgnore.Add(wall.gameObject);
        toIgnore.Add(wall.startCol.gameObject);
        toIgnore.Add(wall.endCol.gameObject);
    }

    /// <summary>
    /// Excuses a point and every wall attached to it.
    /// </summary>
    static void CollectSimplePointObjects(SimplePoint point, ref List<GameObject> toIgnore)
    {
        if (point == null)
            return;

        toIgnore.Add(point.gameObject);
        if (point.walls != null)
        {
            for (int i = 0; i < point.walls.Count; i++)
            {
                CollectWallObjects(point.walls[i], ref toIgnore);
            }
        }
    }

    /// <summary>
    /// Waits three frames before adding the room to the selection.
    /// </summary>
    public static IEnumerator SeletRoomAfterEndDraw(Room room)
    {
        yield return null;
        yield return null;
        yield return null;
        MultiselectManager.CheckAddSelect(room);
    }

    /// <summary>
    /// Snap radius follows the current point scale.
    /// </summary>
    private static float SnapDistance
    {
        get => SimplePoint.PointScale;
    }

    /// <summary>
    /// Delegates to SnapsManager; angle snapping to prevPos applies only when both snapByAngle and
    /// checkPrevPoint are true. snappedPoint is the snap object's point, or null.
    /// </summary>
    public static Vector3 GetSnapedPosition(out SimplePoint snappedPoint, int mask, bool snapByCenterHoveredWall, bool snapByPPoints
        , bool snapByAngle, bool checkPrevPoint = false, Vector3 prevPos = default(Vector3), List<Vector3> prevPoses = null)
    {
        snappedPoint = null;
        SnapObject so;
        Vector3 pos = SnapsManager.GetSnapPoint(out so, snapByAngle && checkPrevPoint, prevPos);

        if(so != null)
        {
            snappedPoint = so.myPoint;
        }

        return pos;
    }

    /// <summary>
    /// Casts both ways and keeps the nearer hit, the forward one on a tie; on no hit it returns
    /// false with an empty hit.
    /// </summary>
    private static bool BidirectionRaycast(Vector3 pos, Vector3 dir, out RaycastHit hitInfo, float rayCastLength, int mask)
    {
        var first = Physics.Raycast(new Ray(pos, dir), out RaycastHit hit1, rayCastLength, mask);
        var second = Physics.Raycast(new Ray(pos, -dir), out RaycastHit hit2, rayCastLength, mask);

        if (first && second)
        {
            hitInfo = hit1.distance <= hit2.distance ? hit1 : hit2;
            return true;
        }

        if (first)
        {
            hitInfo = hit1;
            return true;
        }

        if (second)
        {
            hitInfo = hit2;
            return true;
        }

        hitInfo = new RaycastHit();
        return false;
    }

    #region Snap calc

    /// <summary>
    /// Вернёт кординаты на которые будем привязваться
    /// </summary>
    /// <param name="currPos">Координаты привязки для хиты</param>
    /// <param name="startNew">принимает значение сторон, которые необходимо будет привязать (новая точка)</param>
    static Vector3 GetSnapForPPoint(SimplePoint sp, Vector3 currPos, bool startNew = false)
    {
        if (sp == null || sp.walls == null || sp.walls.Count < 1)
            return currPos;

        float lastDistance = 10000f;
        Vector3 result = currPos;

        for (int i = 0; i < sp.walls.Count; i++)
        {
            UFWallsPlan wall = sp.walls[i];
              
            Vector3 pPos = wall.p4; //точка противоположная sp
            if (sp.id == wall.pointStart.id) //если sp начало _wall - берём точку начала
                pPos = startNew ? wall.p2 : wall.p1;

            float cDist = (currPos - pPos).sqrMagnitude;
            if(cDist < lastDistance)
            {
                lastDistance = cDist;
                result = pPos;
            }
        }

        return result;
    }

    /// <summary>
    /// The signed angle of p from pother, measured from +x with forward at +90, selects one of
    /// eight 45-degree sectors; p is projected onto that direction through pother. E.g. 30 degrees
    /// projects onto the right-forward diagonal.
    /// </summary>
    private static Vector3 DragByAngle(Vector3 p, Vector3 pother)
    {
        Vector3 dir = (p - pother).normalized;

        Vector3 origin = pother;

        float angle = Vector3.Angle(Vector3.right, dir) * -Mathf.Sign(Vector3.Cross(Vector3.right, dir).y);

        if (angle > -22.5f && angle <= 22.5f)
            return FUtilities.MinDistToLinePos(origin, origin + Vector3.right, p);
        else if (angle > 22.5f && angle <= 67.5f)
            return FUtilities.MinDistToLinePos(origin, origin + Vector3.right + Vector3.forward, p);
        else if (angle > 67.5f && angle <= 112.5f)
            return FUtilities.MinDistToLinePos(origin, origin + Vector3.forward, p);
        else if (angle > 112.5f && angle <= 157.5f)
            return FUtilities.MinDistToLinePos(origin, origin - Vector3.right + Vector3.forward, p);
        else if ((angle > 157.5f && angle <= 180f) || (angle > -180f && angle <= -157.5f))
            return FUtilities.MinDistToLinePos(origin, origin - Vector3.right, p);
        else if (angle > -157.5f && angle <= -112.5f)
            return FUtilities.MinDistToLinePos(origin, origin - Vector3.right - Vector3.forward, p);
        else if (angle > -112.5f && angle <= -67.5f)
            return FUtilities.MinDistToLinePos(origin, origin - Vector3.forward, p);
        else if (angle > -67.5f && angle <= -22.5f)
            return FUtilities.MinDistToLinePos(origin, origin + Vector3.right - Vector3.forward, p);
        else 
            return p;
    }

    /// <summary>
    /// Queues a filled disc of 24 triangles, each 15 degrees wide, with radius half the point
    /// scale.
    /// </summary>
    private static void DrawPoint(Vector3 pos, Color col)
    {
        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.TRIANGLES);
            GL.Color(col);
            float step = 0;
            float angle = 0;
            float angleOffset = 7.5f;
            for (; step < 24 / 1; step++)
            {
                angle = step * angleOffset * 2;
                GL.Vertex(pos);
                GL.Vertex(pos + Quaternion.AngleAxis(angle + angleOffset, Vector3.up) * Vector3.right * SimplePoint.PointScale * 0.5f);
                GL.Vertex(pos + Quaternion.AngleAxis(angle - angleOffset, Vector3.up) * Vector3.right * SimplePoint.PointScale * 0.5f);
            }
            GL.End();
        });
    }

    /// <summary>
    /// Queues a rectangle outline of the given width, moved sideways by shift; width 0.1 with shift
    /// -0.05 puts one edge on the p1–p2 line.
    /// </summary>
    private static void DrawLine(Vector3 p1, Vector3 p2, Color col, float width, float shift)
    {
        Vector3 cross = Vector3.Cross(Vector3.up, (p2 - p1).normalized);

        Vector3 p11 = p1 + cross * (width * 0.5f + shift);
        Vector3 p12 = p1 + cross * (-width * 0.5f + shift);

        Vector3 p21 = p2 + cross * (width * 0.5f + shift);
        Vector3 p22 = p2 + cross * (-width * 0.5f + shift);

        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.LINES);
            GL.Color(col);
            
            GL.Vertex(p11);
            GL.Vertex(p12);

            GL.Vertex(p21);
            GL.Vertex(p22);

            GL.Vertex(p11);
            GL.Vertex(p21);

            GL.Vertex(p12);
            GL.Vertex(p22);

            GL.End();
        });
    }
    #endregion

    #region Variables
    /// <summary>
    /// Set from the current project in OnCurrentProjectChange; null when there is no project.
    /// </summary>
    Flat currentFlat;
    /// <summary>
    /// Maps snap sphere colliders to their points; null means no snap session and disables
    /// CheckForColid.
    /// </summary>
    static Dictionary<Collider, SimplePoint> snapPoints;
    /// <summary>
    /// Colliders CheckForColid never counts, filled for unlinkable points.
    /// </summary>
    static List<Collider> ignoreColliders;
    #endregion
}
