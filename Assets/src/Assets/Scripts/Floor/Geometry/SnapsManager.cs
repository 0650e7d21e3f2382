/*
 * Keeps one shared SnapsCreator that holds snap targets (points, global points, lines and meshes
 * with colliders on the "SnapPoint" layer) and turns a raw cursor position into a snapped one.
 * Callers first fill it through a CreateSnaps overload or the Add methods, then call GetSnapPoint
 * or GetSnapPointByDirection on each move, and finally ClearSnaps or Reset. A query first aligns
 * single axes to global points within a tolerance. It then sphere-casts from the camera through
 * the position: a hit point wins outright, while a hit line or mesh is intersected with the axis
 * alignments to find the closest result. Every query recomputes the tolerance from the camera's
 * orthographic size and reports its result through currentSnapChange.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
public class SnapsManager{
    /// <summary>
    /// Invoked after a query with the final position and the SnapInfo entries that produced it. The
    /// list is null when snapping is bypassed or the snaps are cleared.
    /// </summary>
    public static System.Action<Vector3, List<SnapInfo>> currentSnapChange = null;
    /// <summary>
    /// Snap tolerance in world units, overwritten on each query so it tracks zoom. GetIntersection
    /// also reads it to decide whether a line intersection is close enough to the cursor to accept.
    /// </summary>
    public static float snapCoef = 0.08f;
    /// <summary>
    /// When true, global points whose IsVisible() is false take no part in axis alignment.
    /// </summary>
    public static bool SnapToVisibleOnly = false;
    private static SnapsCreator snapsCreator_local = null;
    /// <summary>
    /// Layer mask for the sphere casts. It stays 0 until a CreateSnaps or CreateSnapsForPoint call
    /// sets it, and a mask of 0 makes the casts hit nothing.
    /// </summary>
    private static int maskSnapPoint = 0;
    /// <summary>
    /// Lazily creates the creator, so any call works even after Reset has nulled it.
    /// </summary>
    private static SnapsCreator snapsCreator{
        get{
            if (snapsCreator_local==null){
                snapsCreator_local = new SnapsCreator();
            }
            return snapsCreator_local;
        }
    }
   
    /// <summary>
    /// Disposes the creator. The next access builds an empty one, unlike ClearSnaps, which keeps
    /// the instance.
    /// </summary>
    public static void Reset(){
        snapsCreator_local?.Dispose();
        snapsCreator_local = null;
    }
    /// <summary>
    /// Both lists may be null. Global points are added before plain point snaps.
    /// </summary>
    public static void CreateSnaps( List<Vector3> points = null, List<Vector3> globalPoints=null){
        maskSnapPoint = LayerMask.GetMask("SnapPoint");
        if (globalPoints!=null){
            AddGlobalPoints(globalPoints.ToArray());
        }
        if (points!=null){
            for(int i = 0; i<points.Count; i++){
                AddPointSnap(points[i]);
            }
        }
    }
   
    /// <summary>
    /// In walls-plan mode the snaps come only from WallsPlansManager, and floor, ignoredWalls,
    /// linesType and the add flags are not used. Global points are added in both modes, and null is
    /// accepted because AddGlobalPoints checks for it.
    /// </summary>
    public static void CreateSnaps(Floor floor,Vector3[] globalPoints = null, List<UFWallsPlan> ignoredWalls = null, int linesType= 0, 
    bool addWallsPPoints =false, bool addFurniturePoints = false){
        maskSnapPoint = LayerMask.GetMask("SnapPoint");
        if (WallsPlansManager.Enabled){
            List<Vector3> points = new List<Vector3>();
            List<Vector3> lines = new List<Vector3>();
            WallsPlansManager.GetSnapPoints(ref points, ref lines);
            snapsCreator.AddLines(lines);
            snapsCreator.AddPoints(points);
        }else{
            snapsCreator.CreateSnapsForFloor(floor, ignoredWalls, linesType, addWallsPPoints, addFurniturePoints);
        }

        

        AddGlobalPoints(globalPoints);
      
    }

    public static void CreateSnapsForPoint(SimplePoint point, int linesType = 0, bool addWallsPPoints = false){
        maskSnapPoint = LayerMask.GetMask("SnapPoint");
        snapsCreator.CreateSimplePointSnaps(point, linesType, addWallsPPoints);
    }
    /// <summary>
    /// Adds every floor point that is not one of the dragged wall's own points as a global point,
    /// using its local position. The wall then aligns to the other corners but not to its own ends.
    /// This method does not set the layer mask.
    /// </summary>
    public static void CreateSnapsForWallDrag( UFWallsPlan _wall){
        if (_wall==null||_wall.myFloor==null){
            return;
        }
        for(int i = 0; i<_wall.myFloor.points.Count; i++){
            if (!_wall.HasPoint(_wall.myFloor.points[i])){
                AddGlobalPoint(_wall.myFloor.points[i].thisTransform.localPosition);
            }
        }
      
    }

    public static void AddPointSnap(Vector3 position){
        snapsCreator.AddPoint(position);
    }

    public static void AddGlobalPoints(Vector3[] globalPoints){
        if (globalPoints!=null){
            for(int i = 0; i < globalPoints.Length; i++){
                AddGlobalPoint(globalPoints[i]);
            }
        }
    }

    public static void AddGlobalPoint(Vector3 _p){
        snapsCreator.AddGlobalPoint(_p);
    }
   
    public static void AddSnapForWall(UFWallsPlan wall, int linesType = 0){
        snapsCreator.AddWallLines(wall, linesType);
    }

    /// <summary>
    /// Sphere-casts forward and backward along direction and uses only Point snaps. It moves the
    /// position only along normal, picking whichever of the two hits needs the smaller shift.
    /// Holding Control bypasses it without notifying currentSnapChange.
    /// </summary>
    public static Vector3 GetSnapPointByDirection(Vector3 mPos, Vector3 direction, Vector3 normal, bool snapToZeroByY = true){
        Vector3 retPoint = mPos;
        if (HotKeysManager.ControlDown){
            if (snapToZeroByY){
                retPoint.y= 0;
            }
            return retPoint;
        }
        // Half of the tolerance used by GetSnapPoint. For example, orthographic size 5 and screen
        // height 1000 give 35*5/1000*0.5 = 0.0875.
        snapCoef = 35*CCamera.main.orthographicSize/ Screen.height*0.5f;
        List<SnapInfo> snappedObjects = new List<SnapInfo>();

        Vector3 snap_ret1 = mPos;
        bool snap1 = false;
        RaycastHit hit;

        
                             
        if (Physics.SphereCast(mPos, snapCoef, direction, out hit, 1000f, maskSnapPoint)){
            SnapObject so = snapsCreator.GetSnapByCollider(hit.collider);
            if (so != null && so.type == SnapObject.SnapObjectType.Point){
                // Only the offset's component along normal is kept. With normal (1,0,0) and the
                // point at mPos+(2,0,3), the offset becomes (2,0,0), so x shifts by 2 and z stays.
                snap_ret1 = Vector3.Project((so.position - mPos), normal);
                snap1 = true;
                snappedObjects.Add(new SnapInfo{ dist = 0, obj = so, type = 3 });
            }
        }


        Vector3 snap_ret2 = mPos;
        bool snap2 = false;
        if (Physics.SphereCast(mPos, snapCoef, -direction, out hit, 1000f, maskSnapPoint)){
            SnapObject so = snapsCreator.GetSnapByCollider(hit.collider);
            if (so != null && so.type == SnapObject.SnapObjectType.Point){
                snap_ret2 = Vector3.Project((so.position - mPos), normal);
                snap2 = true;
                snappedObjects.Add(new SnapInfo { dist = 0, obj = so, type = 3 });
            }
        }
       
        if (snap1 && snap2){
            // The offsets are compared by squared length, so the smaller shift wins. On a tie the
            // backward hit is used.
            if (Vector3.SqrMagnitude(snap_ret1) < Vector3.SqrMagnitude(snap_ret2)){
                retPoint = snap_ret1 + mPos;
            }else{
                retPoint = snap_ret2 + mPos;
            }
            
        }else if (snap1){
            retPoint = snap_ret1 + mPos;
        }else if (snap2){
            retPoint = snap_ret2 + mPos;
        }
        if (snapToZeroByY){
            retPoint.y = 0;
        }

        currentSnapChange?.Invoke(retPoint, snappedObjects);
        
        return retPoint;
    }
    /// <summary>
    /// Uses the mouse ray's plane position, with no angle snaps, through the overload that takes a
    /// SnapObject out parameter.
    /// </summary>
    public static Vector3 GetSnapPoint(){
        return GetSnapPoint(out _,false);
    }

    public static Vector3 GetSnapPoint(Vector3 pos){
        return GetSnapPoint(pos, out _, out _);
    }

    public static Vector3 GetSnapPoint(Vector3 pos, out bool snapped){
        return GetSnapPoint(pos, out _, out snapped);
    }

    public static Vector3 GetSnapPoint(out SnapObject snappedPoint, bool checkPrevPoint = false, Vector3 prevPos = default(Vector3)){
        return GetSnapPoint(FUtilities.MouseRayToPlanePos,out snappedPoint, out bool snapped, checkPrevPoint, prevPos);
    }

    /// <summary>
    /// Returns whether any snap applied and gives the snapped position through the out parameter.
    /// </summary>
    public static bool PointSnapped(Vector3 pos, out Vector3 snappedPos){
        snappedPos = GetSnapPoint(pos, out _, out bool snapp);
        return snapp;
    }

    /// <summary>
    /// Snaps pos in three stages: per-axis alignment to global points, a camera sphere-cast for
    /// points, lines or meshes, and for lines or meshes an intersection search. snappedPoint is set
    /// only when a Point collider wins.
    /// </summary>
    public static Vector3 GetSnapPoint(Vector3 pos, out SnapObject snappedPoint, out bool snapped, bool checkPrevPoint = false, Vector3 prevPos=new Vector3()){
        snappedPoint = null;
        snapped = false;
        

        // The bypass returns pos unchanged but still notifies, with a null list.
        if (HotKeysManager.ControlDown || !EditSettings.MoveSnaps){
            currentSnapChange?.Invoke(pos, null);
            return pos;
        }

        Vector3 retPoint = pos;
        Vector3 returnPointActual = retPoint;
        // Full tolerance, not halved. For example, orthographic size 10 and screen height 1000
        // give 0.35.
        snapCoef = 35*CCamera.main.orthographicSize/ Screen.height;
        bool snap_z = false;
        bool snap_x = false;
        bool snap_y = false;

        // These start at 100 so that the first candidate within snapCoef always passes the "no
        // worse than the best so far" checks.
        float zdist = 100;
        float xdist = 100;
        float ydist = 100;
        float zActualDist = 100;
        float xActualDist = 100;
        float yActualDist = 100;


        SnapObject snapX = null;
        SnapObject snapY = null;
        SnapObject snapZ = null;

        List<SnapInfo> snappedObjects = new List<SnapInfo>();
        List<SnapInfo> hittedLines = new List<SnapInfo>();

        // Angle lines around prevPos are built once while checkPrevPoint stays set, and are
        // rebuilt only after a call without it clears them. A changed prevPos alone does not
        // rebuild them.
        if (checkPrevPoint){
            if (!snapsCreator.angleSnapsCreated){
                snapsCreator.CreateAngleLinesForPoint(prevPos);
            }
        }else{
            if (snapsCreator.angleSnapsCreated){
                snapsCreator.ClearAngleSnaps();
            }
        }
       

        // Each axis is matched on its own: a candidate must be within snapCoef on that axis, no
        // farther than the current best on that axis, and closer in 3D than the current best.
        // retPoint is modified during the loop, so later tests use coordinates that are already
        // snapped. For example, with snapCoef 0.35 and the cursor at x=2.1, a point at x=2.0 sets
        // xdist to 0.1 and retPoint.x to 2.0.
        if (snapsCreator.globalPoints != null){
            
            for (int i = 0; i < snapsCreator.globalPoints.Count; i++){
                SnapObject so = snapsCreator.globalPoints[i];
                float dist = Mathf.Abs(so.position.y - retPoint.y);
                // Y alignment happens only in 3D mode.
                if (URGui.in3D && dist <= snapCoef && dist <= ydist && Vector3.Distance(so.position, retPoint) < yActualDist){
                    if (so.IsVisible() || !SnapToVisibleOnly){
                        retPoint.y = so.position.y;
                        snap_y = true;
                        snapY = so;
                        ydist = dist;
                        snapped = true;
                    }

                }

                dist = Mathf.Abs(so.position.x - retPoint.x);
                if (dist <= snapCoef && dist <= xdist && Vector3.Distance(so.position, retPoint) < xActualDist){
                    if (so.IsVisible() || !SnapToVisibleOnly){
                        retPoint.x = so.position.x;
                        snap_x = true;
                        snapX = so;
                        xdist = dist;
                        // Measured after retPoint.x has moved, so this is the distance from the
                        // point to the adjusted position.
                        xActualDist = Vector3.Distance(so.position, retPoint);
                        snapped = true;
                    }
                }
                dist = Mathf.Abs(so.position.z - retPoint.z);
                if (dist <= snapCoef && dist <= zdist && Vector3.Distance(so.position, retPoint) < zActualDist){
                    if (so.IsVisible() || !SnapToVisibleOnly){
                        retPoint.z = so.position.z;
                        snap_z = true;
                        snapZ = so;
                        zdist = dist;
                        zActualDist = Vector3.Distance(so.position, retPoint);
                        snapped = true;
                    }
                   
                }
            }
        }

                              
        SnapObject hitPoint = null;

        // Fixed buffer: any hits beyond 10 are dropped.
        var hits = new RaycastHit[10];

        // The ray goes from the camera through the unsnapped position, so axis alignment does not
        // change which collider is hit. The radius is snapCoef and the length 100.
        if (Physics.SphereCastNonAlloc(CCamera.current.ScreenPointToRay(CCamera.current.WorldToScreenPoint(returnPointActual)), snapCoef, hits, 100f, maskSnapPoint) > 0) {
            // The first pass looks only for Point snaps, so a point beats any line or mesh in the
            // same cast.
            for(int i = 0; i < hits.Length; i++) {
                SnapObject n = snapsCreator.GetSnapByCollider(hits[i].collider);
                if (n != null && n.type == SnapObject.SnapObjectType.Point) {
                    hitPoint = n;
                    break;
                }
            }
            if (hitPoint == null) {
                for (int i = 0; i < hits.Length; i++) {
                    SnapObject n = snapsCreator.GetSnapByCollider(hits[i].collider);
                    if (n != null) {
                        if (n.type == SnapObject.SnapObjectType.Line || n.type == SnapObject.SnapObjectType.Mesh) {
                            hitPoint = n;
                            break;
                        }
                    }
                }
            }
        }
            

        // With no collider hit, the axis-aligned retPoint is kept and each alignment is reported
        // as type 0 for x, 1 for z or 2 for y.
        if (hitPoint == null){
            if (snapX != null){
                snappedObjects.Add(new SnapInfo { dist = xdist, obj = snapX, type = 0 });
            }
            if (snapZ != null){
                snappedObjects.Add(new SnapInfo { dist = zdist, obj = snapZ, type = 1 });
            }
            if (snapY != null){
                snappedObjects.Add(new SnapInfo { dist = ydist, obj = snapY, type = 2 });
            }
        }else{
            // A point replaces every axis alignment: the result is its exact position, and it is
            // the only reported entry.
            if (hitPoint.type == SnapObject.SnapObjectType.Point){
                retPoint = hitPoint.position;
                snappedPoint = hitPoint;
                snappedObjects.Clear();
                snappedObjects.Add(new SnapInfo { dist = 0, obj = hitPoint, type = 0 });
                snapped = true;
            } else if (hitPoint.type == SnapObject.SnapObjectType.Line || hitPoint.type == SnapObject.SnapObjectType.Mesh){
                if (snap_x){
                    hittedLines.Add(new SnapInfo { dist = xdist, obj = snapX, type = 0 });
                }
                if (snap_z){
                    hittedLines.Add(new SnapInfo { dist = zdist, obj = snapZ, type = 1 });
                }
                if (snap_y){
                    hittedLines.Add(new SnapInfo { dist = ydist, obj = snapY, type = 2 });
                }

                int snapType;
                var pointOnThis = hitPoint.PointOnThis(returnPointActual, out snapType);
                float actualDist = (pointOnThis - returnPointActual).magnitude;

                hittedLines.Add(new SnapInfo { dist = actualDist, obj = hitPoint, type = 3, snapType = snapType });

                if (hittedLines.Count > 1) {
                    // Puts the single type 3 entry first and orders the rest by ascending axis
                    // distance. GetClosestIntersectionIntersections relies on index 0 being the
                    // line or mesh.
                    hittedLines.Sort((SnapInfo a, SnapInfo b) => {
                        if (a.type == 3) {
                            return -1;
                        } else if (b.type == 3) {
                            return 1;
                        } else {
                            return a.dist.CompareTo(b.dist);
                        }
                    });
                    retPoint = GetClosestIntersectionIntersections(returnPointActual, hittedLines, (List<SnapInfo> list) => { if (list.Count > 0)snappedObjects.AddRange(list); });
                } else if (hittedLines.Count == 1) {
                    SnapInfo lineHitPoint = hittedLines[0];
                    retPoint = lineHitPoint.obj.PointOnThis(returnPointActual, out lineHitPoint.snapType);
                    snappedObjects.Add(lineHitPoint);
                }
                snapped = true;
            }

        }

        currentSnapChange?.Invoke(retPoint, snappedObjects);

        return retPoint;
    }

    /// <summary>
    /// With one entry, it projects onto it. With two, it returns their intersection whether or not
    /// that was accepted. With more, it tries pairs and keeps the accepted intersection nearest
    /// mPos, falling back to projection onto a leading type 3 entry, or to mPos when the first
    /// entry is not type 3.
    /// </summary>
    private static Vector3 GetClosestIntersectionIntersections(Vector3 mPos, List<SnapInfo> snaps,  Action<List<SnapInfo>> _onSnap){
        Vector3 ret = mPos;

        if (snaps.Count == 1){
            var v = snaps[0];
            ret = v.obj.PointOnThis(mPos, out v.snapType);
            _onSnap?.Invoke(new List<SnapInfo>() { v });
            return ret;
        }

        List<SnapInfo> snapInfos = new List<SnapInfo>();

        if (snaps.Count == 2) {
            var retInfo = GetIntersection(mPos, snaps[0], snaps[1], (SnapInfo obj) => { snapInfos.AddIfNotNull(obj); });
            ret = retInfo.newP;
            _onSnap?.Invoke(snapInfos);
            return ret;
        }

        bool snapped = false;
        List<SnapInfo> snappedObjectsFinally = new List<SnapInfo>();

        for(int i = 0; i<snaps.Count-1; i++){
            for (int k = i+1; k<snaps.Count; k++){
                // The buffer is reused for each pair, so a winner's entries are copied before the
                // next Clear.
                snapInfos.Clear();
                var retInfo = GetIntersection(mPos, snaps[i], snaps[k], (SnapInfo obj) => { snapInfos.AddIfNotNull(obj); });
                var newP = retInfo.newP;
                if (retInfo.isSnapped){
                    if (!snapped){
                        ret = newP;
                        snappedObjectsFinally = new List<SnapInfo>(snapInfos);
                        snapped=true;
                    }else{
                        if ((ret - mPos).magnitude>(newP - mPos ).magnitude) {
                            ret = newP;
                            snappedObjectsFinally = new List<SnapInfo>(snapInfos);
                        }
                    }
                }
            }
            // When index 0 is a line or mesh, only pairs that include it are tried. For [line, x,
            // z], that means (line,x) and (line,z), and (x,z) is skipped.
            if (i==0&&snaps[i].type == 3){
                break;
            }
        }


        if (snapped){
            _onSnap?.Invoke(snappedObjectsFinally);
            return ret;
        }
        else{
            if (snaps[0].type==3){
                var v = snaps[0];
                ret = v.obj.PointOnThis(mPos, out v.snapType);
                _onSnap?.Invoke(new List<SnapInfo>() { v });
                return ret;
            }
        }
        return mPos;
    }

    /// <summary>
    /// Combines two snaps. Two type 3 entries give a projection onto s1. A line and an axis
    /// alignment meet where the line crosses the axis line, accepted only within snapCoef of pos,
    /// otherwise the projection onto the line is returned as not snapped. Two axis alignments copy
    /// their coordinates, for example x from one and z from the other, giving a corner.
    /// </summary>
    private static (Vector3 newP, bool isSnapped) GetIntersection(Vector3 pos, SnapInfo s1, SnapInfo s2, Action<SnapInfo> _onSnap){

        if (s1.type == 3) {
            if (s2.type == 3) {
                return (s1.obj.PointOnThis(pos, out s1.snapType), true);
            }else {
                // The axis alignment becomes a line through its position, with a direction taken
                // from GetSecondPoint minus GetFirtsdPoint.
                Vector3 newP1 = s1.obj.PointOnThis(GetFirtsdPoint(s2), GetSecondPoint(s2)-GetFirtsdPoint(s2), out bool isSnapped, out s1.snapType );
                if (isSnapped){
                    var diffP = pos - newP1;

                    // The intersection exists but is too far from the cursor, so only the line is
                    // reported.
                    if (diffP.magnitude > snapCoef) {
                        newP1 = s1.obj.PointOnThis(pos, out s1.snapType);
                        _onSnap?.Invoke(s1);
                        return (newP1, false);
                    } else {
                        _onSnap?.Invoke(s1);
                        _onSnap?.Invoke(s2);
                        return (newP1, true);
                    }
                }else {
                    newP1 = s1.obj.PointOnThis(pos, out s1.snapType);
                    _onSnap?.Invoke(s1);
                    return (newP1, false);
                }
            }
        }else if (s2.type == 3) {
            Vector3 newP1 = s2.obj.PointOnThis(GetFirtsdPoint(s1), GetSecondPoint(s1) - GetFirtsdPoint(s1), out bool isSnapped, out s2.snapType);
            if (isSnapped) {
                var diffP = pos - newP1;

                if (diffP.magnitude > snapCoef) {
                    newP1 = s2.obj.PointOnThis(pos, out s2.snapType);
                    _onSnap?.Invoke(s2);
                    return (newP1, false);
                } else {
                    _onSnap?.Invoke(s1);
                    _onSnap?.Invoke(s2);
                    return (newP1, true);
                }
            } else {
                newP1 = s2.obj.PointOnThis(pos, out s2.snapType);
                _onSnap?.Invoke(s2);
                return (newP1, false);
            }
        }

        Vector3 ret = pos;

        // If both entries align the same axis, s2's coordinate overwrites s1's.
        switch(s1.type){
            case 0:
                ret.x = s1.obj.position.x;
                break;
            case 1:
                ret.z = s1.obj.position.z;
                break;
            case 2:
                ret.y = s1.obj.position.y;
                break;
        }
        
        switch (s2.type) {
            case 0:
                ret.x = s2.obj.position.x;
                break;
            case 1:
                ret.z = s2.obj.position.z;
                break;
            case 2:
                ret.y = s2.obj.position.y;
                break;
        }

        // SnapInfo is a struct, so the callback receives copies that carry any snapType written
        // during this call.
        _onSnap?.Invoke(s1);
        _onSnap?.Invoke(s2);
        return (ret, true);
        
        
    }

    /// <summary>
    /// A type 3 entry gives its first endpoint p1, and an axis alignment gives the position it
    /// aligned to.
    /// </summary>
    private static Vector3 GetFirtsdPoint(SnapInfo snapInfo){
        if (snapInfo.type==3){
            return snapInfo.obj.p1;
        }
        return snapInfo.obj.position;
    }
    /// <summary>
    /// An x alignment (type 0) runs along forward and a z alignment (type 1) along right, so the
    /// coordinate that was aligned stays fixed. A y alignment (type 2) adds up, and a type 3 entry
    /// gives p2.
    /// </summary>
    private static Vector3 GetSecondPoint(SnapInfo snapInfo){
        if (snapInfo.type == 0){
            return snapInfo.obj.position+Vector3.forward;
        }
        if (snapInfo.type == 1) {
            return snapInfo.obj.position + Vector3.right;
        }
        if (snapInfo.type == 2) {
            return snapInfo.obj.position + Vector3.up;
        }
        if (snapInfo.type == 3) {
            return snapInfo.obj.p2;
        }
        return snapInfo.obj.position ;
    }
    /// <summary>
    /// Guards WatchSnapSize against a second concurrent loop. ClearSnaps resets it, which ends a
    /// running loop on its next frame.
    /// </summary>
    static bool controlSnapSize = false;
    /// <summary>
    /// Each frame, sets capsule radii to half the tolerance and sphere radii to the full tolerance,
    /// and sets snapCoef to the halved value.
    /// </summary>
    private static IEnumerator WatchSnapSize(){
        if (controlSnapSize)
            yield break;
        controlSnapSize = true;
        while (controlSnapSize){
            float _snapCoef = 35 * CCamera.main.orthographicSize / Screen.height;
            for(int i = 0; i<snapsCreator.capsules.Count; i++){
                snapsCreator.capsules[i].radius = _snapCoef*0.5f;
            }
            for (int i = 0; i < snapsCreator.spheres.Count; i++) {
                snapsCreator.spheres[i].radius = _snapCoef;
            }
            snapCoef = _snapCoef * 0.5f;
            yield return null;
        }
    }

    /// <summary>
    /// Stops the size watcher, empties the creator while keeping it, and notifies listeners with
    /// Vector3.zero and a null list.
    /// </summary>
    public static void ClearSnaps(){
        controlSnapSize = false;
            snapsCreator.ClearSnaps();
        currentSnapChange?.Invoke(Vector3.zero, null);
        
    }

    /// <summary>
    /// In SnapInfo, type is 0 for an x alignment, 1 for z, 2 for y and 3 for a hit point, line or
    /// mesh. dist is the axis distance or the distance to the projection, and snapType is what
    /// PointOnThis reported.
    /// </summary>
    public struct SnapInfo {
        public SnapObject obj;
        public float dist;
        public int type;
        public int snapType;
    }

    /// <summary>
    /// Restores the static defaults when the runtime loads and assigns a new creator without
    /// disposing any previous one.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void initialize(){
        currentSnapChange = null;
        snapsCreator_local = new SnapsCreator();
        snapCoef = 0.08f;
        maskSnapPoint = 0;
    }

}
