/*
 * Manages a plan wall's setup and 3D build. On Start it creates optional size drawers and two
 * child marker transforms for the start and end shifts. It reads type, height and width from an
 * imported plan wall, links endpoints, windows, doors and surface records, and finds roof heights
 * above the wall with upward raycasts. Build3D is the main path: it checks NeedReduild3D, fills
 * the roof point lists, destroys the old common part and hole geometry, sets plinth offsets, calls
 * UFWallsSolid.BuildWallD and then runs ConfigureWallPart for each built part. The corners p1–p4,
 * the border lists, pointsToRoofL/R and the part GameObjects are state shared across these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

public partial class UFWallsPlan : WallsPlanObject
{
    private bool _needReduild3D = true;

    public bool drawGLContour = true;
    public bool drawGLOnPlanExport = true;

    /// <summary>
    /// Side polylines of a curved wall. CalcAddPointsToRoof walks leftBorder from its last point
    /// back to its first and rightBorder from first to last.
    /// </summary>
    public List<Vector3> leftBorder = new List<Vector3>();
    public List<Vector3> rightBorder = new List<Vector3>();

    public string length1Str = "";
    public string length2Str = "";

    public string namePart1 = string.Empty;
    public string namePart2 = string.Empty;

    float saveHeight = 2.8f;

    /// <summary>
    /// Corner points of a straight wall. CalcAddPointsToRoof traces the roof from p3 to p2 for the
    /// left side and from p1 to p4 for the right side, and EnableBPointColliders places snap
    /// spheres at all four.
    /// </summary>
    public Vector3 p1 = Vector3.zero;
    public Vector3 p2 = Vector3.zero;
    public Vector3 p3 = Vector3.zero;
    public Vector3 p4 = Vector3.zero;
    public Vector3 p1x = Vector3.zero;
    public Vector3 p2x = Vector3.zero;
    public Vector3 p3x = Vector3.zero;
    public Vector3 p4x = Vector3.zero;
    Vector3 rn1 = Vector3.one;
    Vector3 rn2 = Vector3.one;
    Vector3 rn3 = Vector3.one;
    Vector3 rn4 = Vector3.one;

    /// <summary>
    /// Surface records, one per containerId, kept up to date by UpdateMyMats.
    /// </summary>
    public List<FSSurface> myMats = new List<FSSurface>();

    Vector3 beginShift = Vector3.zero;
    Vector3 diff = Vector3.zero;
    Vector3 glDrawVup = Vector3.zero;
    Vector3 localStartShift = Vector3.zero;
    Vector3 localEndShift = Vector3.zero;
    bool showSizeTemp = true;

    /// <summary>
    /// Size drawers are created only when there is a floor, a client config exists and
    /// show2DWallsSizes is on, so leftDr and rightDr can stay unset. The two shift markers are
    /// parented to the wall and placed at startShift and endShift in local space.
    /// </summary>
    private void Start()
    {
        if (myFloor != null && UGlobalParameters.clientConfig != null && UGlobalParameters.clientConfig.show2DWallsSizes)
        {
            leftDr = WallSizesManager.CreateWallSizeDrawer(myFloor, id.ToString() + "_leftDr", this, true);
            rightDr = WallSizesManager.CreateWallSizeDrawer(myFloor, id.ToString() + "_rightDr", this, true);
        }
        parts = new List<GameObject>();
        gameObject.AddComponent<SettingsOption>();
        CountLengthsAndUpdateSizeVisible(true);
        // These markers are the handles that UpdateShiftsByTransforms reads back, so Start must
        // run before that method is called.
        trStartPointShift = new GameObject("StartPointShift").transform;
        trStartPointShift.parent = transform;
        trStartPointShift.localPosition = startShift;
        trEndPointShift = new GameObject("EndPointShift").transform;
        trEndPointShift.parent = transform;
        trEndPointShift.localPosition = endShift;
    }

    /// <summary>
    /// Moves the markers to the world positions StartPointWithShift and EndPointWithShift. The null
    /// checks cover calls made before Start has created the markers.
    /// </summary>
    private void UpdateShiftTransformPositions()
    {
        if (trStartPointShift != null)
        {
            trStartPointShift.position = StartPointWithShift;
        }
        if (trEndPointShift != null)
        {
            trEndPointShift.position = EndPointWithShift;
        }
    }

    /// <summary>
    /// Works the other way from UpdateShiftTransformPositions: each shift becomes the marker's
    /// world position minus its endpoint's world position. For example, a start marker at (1,0,2)
    /// over a start point at (1,0,0) gives startShift (0,0,2). The global flag is set, and left
    /// set, before CalculateVerts rebuilds the vertices.
    /// </summary>
    public void UpdateShiftsByTransforms()
    {
        UGlobalParameters.disableLimitForWallShifts = true;
        startShift = trStartPointShift.position - pointStart.thisTransform.position;
        endShift = trEndPointShift.position - pointEnd.thisTransform.position;
        CalculateVerts();
    }

    /// <summary>
    /// A null wall leaves this object unchanged. For the four listed types the height is not
    /// copied; instead, one catalog lot is requested by id, and SetWallLot runs only if the
    /// response holds at least one lot. In that case only the first lot is used. For every type the
    /// width is clamped to [0.02, 1.0], so 0 becomes 0.02, 1.5 becomes 1.0, and 0.2 is kept.
    /// </summary>
    public void SetupFromVisio(VisioPlanConfig.Wall _w)
    {
        if (_w == null)
        {
            return;
        }
        if (_w.type == VisioPlanConfig.Wall.TypeWall.Balcony
            || _w.type == VisioPlanConfig.Wall.TypeWall.Porch
            || _w.type == VisioPlanConfig.Wall.TypeWall.Perila3
            || _w.type == VisioPlanConfig.Wall.TypeWall.Perila4)
        {
            List<string> ids = new List<string>();
            if (_w.type == VisioPlanConfig.Wall.TypeWall.Balcony)
            {
                ids.Add("48"); // балкон прямой
            }
            else if (_w.type == VisioPlanConfig.Wall.TypeWall.Porch)
            {
                ids.Add("51"); // крыльцо
            }
            else if (_w.type == VisioPlanConfig.Wall.TypeWall.Perila3)
            {
                ids.Add("51");
            }
            else if (_w.type == VisioPlanConfig.Wall.TypeWall.Perila4)
            {
                ids.Add("9557");
            }
            // The lot is applied from the coroutine's callback, so it may arrive after this method
            // has already returned.
            CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(ids,
                (sRes) =>
                {
                    if (sRes != null && sRes.lots != null && sRes.lots.Count > 0)
                    {
                        SetWallLot(sRes.lots[0]);
                    }
                }));
        }
        else
        {
            height = _w.height;
        }
        width = Mathf.Clamp(_w.width, 0.02f, 1.0f);
    }

    /// <summary>
    /// Installs a command-line handler that sets the wall length to the typed value. If pId is the
    /// end point, the end point moves along the start-to-end direction; otherwise the start point
    /// moves along the reverse direction. For example, with start (0,0,0), end (3,0,4) and a typed
    /// value of 10, the end point goes to (6,0,8). If the two points coincide, normalized gives the
    /// zero vector, and the moved point lands on the other point whatever value is typed.
    /// </summary>
    private void CLF_ChangeLength(int pId)
    {
        Debug.Log("Add WALL COMMANLINE LENGTH SETUP " + pId.ToString());
        if (pointEnd.id == pId)
        {
            CommandLine.LastCommandFunction = new CommandLine.CommandLineDelegate((float val) =>
            {
                Debug.Log("Set len for end" + val.ToString());
                // Unity's overloaded equality makes a destroyed wall compare equal to null. In
                // that case the handler removes itself so later input does not reach this object.
                if (this == null)
                {
                    CommandLine.LastCommandFunction = null;
                    return;
                }
                if (pointEnd == null || pointStart == null)
                {
                    return;
                }
                // After the move, the point's walls, the length labels and the whole floor are
                // recomputed in that order, so the floor rebuild sees the updated walls.
                pointEnd.transform.position = pointStart.transform.position + (pointEnd.transform.position - pointStart.transform.position).normalized * val;
                pointEnd.RecalculateAllWalls(false);
                CountLengthsAndUpdateSizeVisible(true);
                myFloor.ReBuildCommonFloor(false);
            });
        }
        else
        {
            CommandLine.LastCommandFunction = new CommandLine.CommandLineDelegate((float val) =>
            {
                Debug.Log("Set len for start" + val.ToString());
                if (this == null)
                {
                    CommandLine.LastCommandFunction = null;
                    return;
                }
                if (pointEnd == null || pointStart == null)
                {
                    return;
                }
                pointStart.transform.position = pointEnd.transform.position + (pointStart.transform.position - pointEnd.transform.position).normalized * val;
                pointStart.RecalculateAllWalls(false);
                CountLengthsAndUpdateSizeVisible(true);
                myFloor.ReBuildCommonFloor(false);
            });
        }
        // Prefills the command line with the current length so the user can edit it.
        CommandLine.SetOutValue = (pointEnd.transform.position - pointStart.transform.position).magnitude.ToString();
    }

    public UFWallsPlan()
    {
        _windows = new List<UFWindow>();
        _doors = new List<UFDoor>();
    }

    /// <summary>
    /// Returns true for the wall itself, or when the other wall holds this wall's start or end
    /// point by reference.
    /// </summary>
    public bool HasCommonPoint(UFWallsPlan _wall)
    {
        if (_wall == this)
        {
            return true;
        }
        if (_wall.HasPoint(pointStart) || _wall.HasPoint(pointEnd))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Compares by reference only. A null _point matches while either endpoint is still unset.
    /// </summary>
    public bool HasPoint(SimplePoint _point)
    {
        if (pointEnd == _point || pointStart == _point)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only the first matching slot is replaced, start before end. If _oldPoint is neither
    /// endpoint, nothing changes.
    /// </summary>
    public void ReplacePoint(SimplePoint _point, SimplePoint _oldPoint)
    {
        if (pointStart == _oldPoint)
        {
            pointStart = _point;
            return;
        }
        if (pointEnd == _oldPoint)
        {
            pointEnd = _point;
            return;
        }
    }

    /// <summary>
    /// Fills start first and then end. Once both are set, further calls are ignored.
    /// </summary>
    public void AddPoint(SimplePoint _point)
    {
        if (pointStart == null)
        {
            pointStart = _point;
            return;
        }
        if (pointEnd == null)
        {
            pointEnd = _point;
            return;
        }
    }

    /// <summary>
    /// Duplicates are detected by id, not by reference, so a different object with an id already
    /// listed is ignored. NeedReduild3D is raised only when a window is actually added.
    /// </summary>
    public void AddWindow(UFWindow _window)
    {
        if (_window == null)
        {
            return;
        }
        if (_windows == null)
        {
            _windows = new List<UFWindow>();
        }
        for (int i = 0; i < _windows.Count; i++)
        {
            if (_windows[i].id == _window.id)
            {
                return;
            }
        }
        _windows.Add(_window);
        NeedReduild3D = true;
    }

    public void AddDoor(UFDoor _door)
    {
        if (_door == null)
        {
            return;
        }
        if (_doors == null)
        {
            _doors = new List<UFDoor>();
        }
        for (int i = 0; i < _doors.Count; i++)
        {
            if (_doors[i].id == _door.id)
            {
                return;
            }
        }
        _doors.Add(_door);
        NeedReduild3D = true;
    }

    /// <summary>
    /// Anything that is not a UFWindow is passed to AddDoor through an "as" cast. A hole that is
    /// neither type arrives there as null and is dropped.
    /// </summary>
    public void AddHole(UFHole hole)
    {
        if (hole == null)
        {
            return;
        }
        if (hole as UFWindow != null)
        {
            AddWindow((UFWindow)hole);
        }
        else
        {
            AddDoor(hole as UFDoor);
        }
    }

    /// <summary>
    /// Enabling creates four sphere colliders of radius 0.05 on the SnapPoint layer, tagged
    /// WallBPoint, at the current p1–p4. They are not parented to the wall, so their positions are
    /// fixed at creation. Calling again with true while they exist does nothing; to follow new
    /// corner values, disable and then enable. Disabling destroys all four and clears the array.
    /// </summary>
    public void EnableBPointColliders(bool en)
    {
        if (en && bPointsColliders == null)
        {
            bPointsColliders = new GameObject[4];
            GameObject go = new GameObject(string.Format("bpc_{0}_p1", name));
            go.transform.position = p1;
            go.layer = LayerMask.NameToLayer("SnapPoint");
            go.tag = "WallBPoint";
            SphereCollider sp = go.AddComponent<SphereCollider>();
            sp.radius = 0.05f;
            bPointsColliders[0] = go;

            go = new GameObject(string.Format("bpc_{0}_p2", name));
            go.transform.position = p2;
            go.layer = LayerMask.NameToLayer("SnapPoint");
            go.tag = "WallBPoint";
            sp = go.AddComponent<SphereCollider>();
            sp.radius = 0.05f;
            bPointsColliders[1] = go;

            go = new GameObject(string.Format("bpc_{0}_p3", name));
            go.transform.position = p3;
            go.layer = LayerMask.NameToLayer("SnapPoint");
            go.tag = "WallBPoint";
            sp = go.AddComponent<SphereCollider>();
            sp.radius = 0.05f;
            bPointsColliders[2] = go;

            go = new GameObject(string.Format("bpc_{0}_p4", name));
            go.transform.position = p4;
            go.layer = LayerMask.NameToLayer("SnapPoint");
            go.tag = "WallBPoint";
            sp = go.AddComponent<SphereCollider>();
            sp.radius = 0.05f;
            bPointsColliders[3] = go;
        }
        else if (!en && bPointsColliders != null)
        {
            for (int i = 0; i < bPointsColliders.Length; i++)
            {
                Destroy(bPointsColliders[i]);
            }
            bPointsColliders = null;
        }
    }

    /// <summary>
    /// Records are keyed by containerId. When a record matches and the incoming lot is null, only
    /// matMod is copied into the existing record and its lot is kept. Otherwise the whole record is
    /// replaced. When no record matches, the new one is appended.
    /// </summary>
    public void UpdateMyMats(FSSurface _info)
    {
        if (myMats == null)
        {
            myMats = new List<FSSurface>();
            myMats.Add(_info);
        }
        else
        {
            for (int i = 0; i < myMats.Count; i++)
            {
                if (myMats[i].containerId == _info.containerId)
                {
                    if (_info.lot == null)
                    {
                        myMats[i].matMod = _info.matMod;
                    }
                    else
                    {
                        myMats[i] = _info;
                    }
                    return;
                }
            }
            myMats.Add(_info);
        }
    }

    /// <summary>
    /// Unlinkable walls keep their own cap material. All others get the shared up-walls material on
    /// the cap plane.
    /// </summary>
    private void UpdateUpWallPlaneColor()
    {
        if (upWallPlane != null && !unlinkable)
        {
            MaterialBrokerStatic.SetSharedMaterialContainer(upWallPlane.GetComponent<Renderer>(), MaterialsManager.matUpWalls);
        }
    }

    /// <summary>
    /// Both lists are reset to null first, so they hold points only while buildtoroof is set. The
    /// four endpoint roof positions are always refreshed: by raycast when building to the roof, and
    /// otherwise at wall height straight above each point.
    /// </summary>
    void CalcAddPointsToRoof()
    {
        pointsToRoofL = null;
        pointsToRoofR = null;
        if (buildtoroof)
        {
            if (curve)
            {
                if (leftBorder != null && rightBorder != null)
                {
                    pointsToRoofL = new List<Vector3>();
                    // The left border is walked backwards, one segment at a time. Each segment's
                    // last traced point is dropped, because the next segment starts at the same
                    // border point. Only the final segment, i == 1, keeps its end.
                    for (int i = leftBorder.Count - 1; i > 0; i--)
                    {
                        List<Vector3> pl = CalcPointsToRoof(leftBorder[i], leftBorder[i - 1]);
                        if (pl.Count > 0)
                        {
                            for (int j = 0; j < pl.Count - (i == 1 ? 0 : 1); j++)
                            {
                                pointsToRoofL.Add(pl[j]);
                            }
                        }
                    }
                    pointsToRoofR = new List<Vector3>();
                    // The right border is walked forwards with the same joining rule. For a
                    // 3-point border, segment 0 drops its last point and segment 1 (i == Count -
                    // 2) keeps all of its points.
                    for (int i = 0; i < rightBorder.Count - 1; i++)
                    {
                        List<Vector3> pl = CalcPointsToRoof(rightBorder[i], rightBorder[i + 1]);
                        if (pl.Count > 0)
                        {
                            for (int j = 0; j < pl.Count - (i == rightBorder.Count - 2 ? 0 : 1); j++)
                            {
                                pointsToRoofR.Add(pl[j]);
                            }
                        }
                    }
                }
            }
            else
            {
                pointsToRoofL = CalcPointsToRoof(p3, p2);
                pointsToRoofR = CalcPointsToRoof(p1, p4);
            }
            Vector3 n;
            // When no roof is hit, CastToRoof still writes wall height above the point, so these
            // outputs always receive a value.
            CastToRoof(pointStart.thisTransform.localPosition, out startPointToRoof, out n);
            CastToRoof(pointEnd.thisTransform.localPosition, out endPointToRoof, out n);
            CastToRoof(pointStart.MeanPositionWithShift, out startMeanPointToRoof, out n);
            CastToRoof(pointEnd.MeanPositionWithShift, out endMeanPointToRoof, out n);
        }
        else
        {
            startPointToRoof = pointStart.thisTransform.localPosition + Vector3.up * height;
            endPointToRoof = pointEnd.thisTransform.localPosition + Vector3.up * height;
            startMeanPointToRoof = pointStart.MeanPositionWithShift + Vector3.up * height;
            endMeanPointToRoof = pointEnd.MeanPositionWithShift + Vector3.up * height;
        }
    }

    /// <summary>
    /// Overload for callers that need only the hit point and normal; the collider and triangle
    /// index are discarded.
    /// </summary>
    bool CastToRoof(Vector3 p, out Vector3 pc, out Vector3 nc)
    {
        Collider col = null;
        int idx = 0;
        return CastToRoof(p, out pc, out nc, out col, out idx);
    }

    /// <summary>
    /// Casts straight up for up to 100 units on the 3DMoveObjects and Default layers. A hit counts
    /// only if it is tagged 3dRoof or its object's lot has the LimitTheWall modifier. RaycastAll
    /// returns hits in no set order, so the loop keeps the nearest qualifying one. With no
    /// qualifying hit, the method returns false and leaves the defaults: a point at wall height
    /// above p, a downward normal, a null collider and index -1.
    /// </summary>
    bool CastToRoof(Vector3 p, out Vector3 pc, out Vector3 nc, out Collider col, out int idx)
    {
        RaycastHit[] hs = Physics.RaycastAll(new Ray(p, Vector3.up), 100.0f, FUtilities.GetMaskForLayers(new string[] { "3DMoveObjects", "Default" }));
        nc = -Vector3.up;
        pc = p + Vector3.up * height;
        col = null;
        idx = -1;
        bool res = false;
        if (hs.Length > 0)
        {
            // The starting value exceeds the 100-unit cast range, so the first qualifying hit is
            // always accepted.
            float minDist = 10000.0f;
            for (int i = 0; i < hs.Length; i++)
            {
                RaycastHit h = hs[i];
                POPObject hpop = CUtility.GetPOPObject(h.collider.gameObject);
                if ((h.collider.gameObject.CompareTag("3dRoof") || (hpop != null && hpop.lot != null && hpop.lot.HasModifier("LimitTheWall")))
                    && h.distance < minDist)
                {
                    nc = h.normal;
                    pc = h.point;
                    idx = h.triangleIndex;
                    col = h.collider;
                    res = true;
                    minDist = h.distance;
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Marches from bP toward eP in 1-unit steps, casting upward at each stop. A change of triangle
    /// index or collider between two casts means a roof edge lies between them. The step is then
    /// halved and the march restarts from the last unchanged position, narrowing in like a
    /// bisection. Once the step is 0.001 or less (after ten halvings from 1), the hits on both
    /// sides of the edge are recorded and the step goes back to 1. For a 2.5-unit segment the first
    /// casts fall at 0, 1 and 2, then at eP.
    /// </summary>
    List<Vector3> CalcPointsToRoof(Vector3 bP, Vector3 eP)
    {
        List<Vector3> res = new List<Vector3>();
        bool end = false;
        bool rayCastWithoutIntersection = false;
        Vector3 dir = (eP - bP).normalized;
        Vector3 pCast = bP;
        float step = 1.0f;
        Vector3 prevPCast = Vector3.zero;
        Vector3 prevPoint = Vector3.zero;
        Vector3 firstPoint = Vector3.zero;
        int prevIdx = 0;
        Collider prevCollider = null;
        while (true)
        {
            Vector3 n = -Vector3.up;
            Vector3 result = Vector3.zero;
            int hitIdx = -1;
            Collider col = null;
            bool endInLoop = CastToRoof(pCast, out result, out n, out col, out hitIdx);

            // On the first pass prevIdx is 0 and prevCollider is null. No cast returns index 0
            // with a null collider, because a miss gives -1, so the first cast always enters this
            // branch and records firstPoint.
            if (prevIdx != hitIdx || prevCollider != col)
            {
                if (!Extensions.EqualsAp(prevPoint, Vector3.zero, 0.001f))
                {
                    if (step > 0.001f)
                    {
                        step = step * 0.5f;
                        // Skipping the updates below keeps prevPoint, prevIdx and prevCollider
                        // tied to prevPCast while the bracket shrinks.
                        pCast = prevPCast + dir * step;
                        if (end)
                        {
                            // An edge found on the final clamped cast cancels the end, so the edge
                            // is refined before eP is reached again.
                            end = false;
                        }
                        continue; // повторный проброс необходим
                    }
                    else
                    {
                        // The two edge points are written in order of distance from firstPoint, so
                        // the output runs along the path. Reversing them requires a real roof hit
                        // (hitIdx >= 0).
                        if (Vector3.SqrMagnitude(firstPoint - prevPoint) > Vector3.SqrMagnitude(firstPoint - result) && hitIdx >= 0)
                        {
                            res.AddIfNotContains(result);
                            res.AddIfNotContains(prevPoint);
                        }
                        else
                        {
                            res.AddIfNotContains(prevPoint);
                            res.AddIfNotContains(result);
                        }
                        step = 1.0f;
                    }
                }
                else
                {
                    firstPoint = result;
                    res.AddIfNotContains(result);
                }
            }

            prevPoint = result;
            rayCastWithoutIntersection = true;
            prevCollider = col;
            prevIdx = hitIdx;

            if (end)
            {
                if (rayCastWithoutIntersection)
                {
                    res.AddIfNotContains(prevPoint);
                }
                break;
            }

            prevPCast = pCast;
            pCast = pCast + dir * step;
            // Overshooting eP clamps the next cast to eP and marks it as the last one. A
            // zero-length segment ends right after its first cast.
            if ((pCast - bP).magnitude >= (eP - bP).magnitude)
            {
                pCast = eP;
                end = true;
            }
        }
        return res;
    }

    /// <summary>
    /// Runs the same edge-finding march as CalcPointsToRoof, one cast per frame. A 0.1-scale sphere
    /// is moved to each hit and the added points are logged. The zero test for prevPoint is exact,
    /// and edge points are ordered without the hitIdx check. The partial result list is published
    /// in pointsToRoofL as it grows, and the sphere is destroyed when the march ends.
    /// </summary>
    public IEnumerator SimCalcPointsToRoof(Vector3 bP, Vector3 eP)
    {

        List<Vector3> res = new List<Vector3>();
        bool end = false;
        bool rayCastWithoutIntersection = false;
        Vector3 dir = (eP - bP).normalized;
        Vector3 pCast = bP;
        float step = 1.0f;
        Vector3 prevPCast = Vector3.zero;
        Vector3 prevPoint = Vector3.zero;
        Vector3 firstPoint = Vector3.zero;
        int prevIdx = 0;
        int castCount = 0;
        Collider prevCollider = null;

        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        go.transform.localScale = Vector3.one * 0.1f;

        while (true)
        {
            yield return null;
            Vector3 n = -Vector3.up;
            Vector3 result = Vector3.zero;
            int hitIdx = -1;
            Collider col = null;
            bool endInLoop = CastToRoof(pCast, out result, out n, out col, out hitIdx);

            // display testpoint
            go.transform.position = result;
            ++castCount;

            if (prevIdx != hitIdx || prevCollider != col)
            {
                if (!prevPoint.Equals(Vector3.zero))
                {
                    if (step > 0.001f)
                    {
                        step = step * 0.5f;
                        pCast = prevPCast + dir * step;
                        if (end)
                        {
                            end = false;
                        }
                        continue; // повторный проброс необходим
                    }
                    else
                    {
                        if (Vector3.SqrMagnitude(firstPoint - prevPoint) > Vector3.SqrMagnitude(firstPoint - result))
                        {
                            res.AddIfNotContains(result);
                            res.AddIfNotContains(prevPoint);
                        }
                        else
                        {
                            res.AddIfNotContains(prevPoint);
                            res.AddIfNotContains(result);
                        }
                        step = 1.0f;
                        Debug.Log("Add prev point: " + res[res.Count - 2].ToString("f3"));
                        Debug.Log("Add p point: " + res[res.Count - 1].ToString("f3"));
                    }
                }
                else
                {
                    firstPoint = result;
                    res.AddIfNotContains(result);
                    Debug.Log("Add first point: " + result.ToString("f3"));
                }
            }

            prevPoint = result;
            rayCastWithoutIntersection = true;
            prevCollider = col;
            prevIdx = hitIdx;

            if (end)
            {
                if (rayCastWithoutIntersection)
                {
                    res.AddIfNotContains(prevPoint);
                    Debug.Log("Add end point: " + result.ToString("f3"));
                }
                break;
            }

            prevPCast = pCast;
            pCast = pCast + dir * step;
            if ((pCast - bP).magnitude >= (eP - bP).magnitude)
            {
                pCast = eP;
                end = true;
            }
            // This is the same list object that res keeps filling, so pointsToRoofL also shows the
            // points added on the final pass.
            pointsToRoofL = res;
        }
        Debug.LogFormat("casts {0} count", castCount);
        DestroyImmediate(go);
    }

    /// <summary>
    /// Gives, for example, "s_slicePart2" for the second wall part.
    /// </summary>
    public override string GetKeyOptionForPart(GameObject part)
    {
        return "s_slicePart" + GetSufixIndexForPart(part);
    }

    public override string GetSufixForPart(GameObject part)
    {
        return "p" + GetSufixIndexForPart(part);
    }

    /// <summary>
    /// Maps each part to its suffix: part2 gives "2", the start part "s", the end part "e" and the
    /// cap plane "u". Part1, and any object that is none of these, gives "1". Each test runs in
    /// turn, so if one object fills two fields the later match wins.
    /// </summary>
    public string GetSufixIndexForPart(GameObject part)
    {
        string idx = "1";
        if (part == _solidWallPart2)
        {
            idx = "2";
        }
        if (part == _solidWallPartS)
        {
            idx = "s";
        }
        if (part == _solidWallPartE)
        {
            idx = "e";
        }
        if (part == upWallPlane)
        {
            idx = "u";
        }
        return idx;
    }

    /// <summary>
    /// Part1 and part2 use their own rooms. The start and end parts and the cap prefer roomForPart2
    /// and fall back to roomForPart1. A part with no room gets an id tied to the floor instead.
    /// </summary>
    public override string GetPartSubId(GameObject go, int mrsLength, string partName = null)
    {
        Room room = null;
        if (go == _solidWallPart1)
        {
            room = roomForPart1;
        }
        else if (go == _solidWallPart2)
        {
            room = roomForPart2;
        }
        else if (go == _solidWallPartS)
        {
            room = roomForPart2 != null ? roomForPart2 : roomForPart1;
        }
        else if (go == _solidWallPartE)
        {
            room = roomForPart2 != null ? roomForPart2 : roomForPart1;
        }
        else if (go == upWallPlane)
        {
            room = roomForPart2 != null ? roomForPart2 : roomForPart1;
        }

        // For names starting with "part_", the lazy regex keeps everything before the first "_p"
        // and adds an underscore. For example, "part_3_p1" gives the prefix "part_3_", and the id
        // becomes "part_3_walls_room_<room id>". If the name has no "_p", the match is empty and
        // the prefix is a single underscore.
        var idPrefix = partName != null && partName.StartsWith("part_") ? new Regex(@"^.*?(?=_p)").Match(partName).Value + "_" : "";

        if (room == null)
        {
            return string.Format("{0}walls_out_{1}", idPrefix, myFloor.id);
        }
        return string.Format("{0}walls_room_{1}", idPrefix, room.id);
    }

    /// <summary>
    /// Covers exactly the five parts that GetSufixIndexForPart names.
    /// </summary>
    public override bool CheckForSlice(GameObject part)
    {
        return part == _solidWallPart1
            || part == _solidWallPart2
            || part == _solidWallPartE
            || part == _solidWallPartS
            || part == upWallPlane;
    }

    /// <summary>
    /// Acts on the object last clicked in the material GUI and does nothing if there is none. For
    /// any of the five sliceable parts, each configuration on its MaterialSetter gets the default
    /// wall lot in _matsOfFurniture under that configuration's id, and then the part's pattern and
    /// slicing are reset. The common part is instead cleared and rebuilt from the wall's lot sets
    /// and materials. Any other object is left unchanged.
    /// </summary>
    protected override async Task ResetMaterialsToDefault()
    {
        if (MaterialSetterGUI.ClickedGO == null)
        {
            return;
        }

        GameObject go = MaterialSetterGUI.ClickedGO.gameObject;
        if (go == solidWallPart1)
        {
            var mSetter = MaterialSetterGUI.ClickedGO.GetComponent<MaterialSetter>();
            if (mSetter != null && mSetter.confs != null)
            {
                for (var iConf = 0; iConf < mSetter.confs.Count; iConf++)
                {
                    var setter = new SetterInfo(mSetter.confs[iConf].id, DefaultLotsManager.DefaultWallLot);
                    var newManual = new MatModContainer(setter.lot, setter.mod);
                    _matsOfFurniture[mSetter.confs[iConf].id] = newManual;
                }
            }
            await CommonHelper.RunAndAwaitCoroutine(ResetPatternAndSliceIE(MaterialSetterGUI.ClickedGO.gameObject));
        }
        else if (go == solidWallPart2)
        {
            var mSetter = MaterialSetterGUI.ClickedGO.GetComponent<MaterialSetter>();
            if (mSetter != null && mSetter.confs != null)
            {
                for (var iConf = 0; iConf < mSetter.confs.Count; iConf++)
                {
                    var setter = new SetterInfo(mSetter.confs[iConf].id, DefaultLotsManager.DefaultWallLot);
                    var newManual = new MatModContainer(setter.lot, setter.mod);
                    _matsOfFurniture[mSetter.confs[iConf].id] = newManual;
                }
            }
            await CommonHelper.RunAndAwaitCoroutine(ResetPatternAndSliceIE(MaterialSetterGUI.ClickedGO.gameObject));
        }
        else if (go == solidWallPartS)
        {
            var mSetter = MaterialSetterGUI.ClickedGO.GetComponent<MaterialSetter>();
            if (mSetter != null && mSetter.confs != null)
            {
                for (var iConf = 0; iConf < mSetter.confs.Count; iConf++)
                {
                    var setter = new SetterInfo(mSetter.confs[iConf].id, DefaultLotsManager.DefaultWallLot);
                    var newManual = new MatModContainer(setter.lot, setter.mod);
                    _matsOfFurniture[mSetter.confs[iConf].id] = newManual;
                }
            }
            await CommonHelper.RunAndAwaitCoroutine(ResetPatternAndSliceIE(MaterialSetterGUI.ClickedGO.gameObject));
        }
        else if (go == solidWallPartE)
        {
            var mSetter = MaterialSetterGUI.ClickedGO.GetComponent<MaterialSetter>();
            if (mSetter != null && mSetter.confs != null)
            {
                for (var iConf = 0; iConf < mSetter.confs.Count; iConf++)
                {
                    var setter = new SetterInfo(mSetter.confs[iConf].id, DefaultLotsManager.DefaultWallLot);
                    var newManual = new MatModContainer(setter.lot, setter.mod);
                    _matsOfFurniture[mSetter.confs[iConf].id] = newManual;
                }
            }
            await CommonHelper.RunAndAwaitCoroutine(ResetPatternAndSliceIE(MaterialSetterGUI.ClickedGO.gameObject));
        }
        else if (go == upWallPlane)
        {
            var mSetter = MaterialSetterGUI.ClickedGO.GetComponent<MaterialSetter>();
            if (mSetter != null && mSetter.confs != null)
            {
                for (var iConf = 0; iConf < mSetter.confs.Count; iConf++)
                {
                    var setter = new SetterInfo(mSetter.confs[iConf].id, DefaultLotsManager.DefaultWallLot);
                    var newManual = new MatModContainer(setter.lot, setter.mod);
                    _matsOfFurniture[mSetter.confs[iConf].id] = newManual;
                }
            }
            await CommonHelper.RunAndAwaitCoroutine(ResetPatternAndSliceIE(MaterialSetterGUI.ClickedGO.gameObject));
        }
        else if (go == solidWallCommonPart)
        {
            Clear();
            await CommonHelper.RunAndAwaitCoroutine(SetupSets(lot, true));
            await CommonHelper.RunAndAwaitCoroutine(SetupMatsTo(solidWallCommonPart, false));
        }
    }

    /// <summary>
    /// Starts the build without waiting for it. The offset is the negated local position of the
    /// floor's 3D root; for example, a root at (0,3,0) gives an offset of (0,-3,0).
    /// </summary>
    public void ReBuild3D()
    {
        StartCoroutine(Build3D(-myFloor.root3DObject.transform.localPosition));
    }

    /// <summary>
    /// Returns at once while NeedReduild3D is false. MaterialsSetuped stays false from the start of
    /// the build until the final step. The roof point lists are refreshed before BuildWallD runs,
    /// and the previous common part and all hole 3D objects are destroyed first.
    /// </summary>
    public IEnumerator Build3D(Vector3 offset)
    {
        if (!NeedReduild3D)
        {
            yield break;
        }
        MaterialsSetuped = false;
        CalcAddPointsToRoof();
        if (solidWallCommonPart != null)
        {
            DestroyImmediate(solidWallCommonPart);
        }
        List<UFHole> holeObjs = Holes;
        for (int i = 0; i < holeObjs.Count; i++)
        {
            holeObjs[i].Destroy3D();
        }
        // The left bottom edge offset comes from the y component of the plinth's
        // FloorAndWallOffsetSize value, and only when part1 has a plinth with that modifier and
        // the plinth is enabled for that side. When the fallback pair (0.02, 0.05) is used, the
        // offset is 0.05. In every other case the offset is 0.
        if (roomForPart1 != null && roomForPart1.plinthLot != null 
            && roomForPart1.plinthLot.HasModifier("FloorAndWallOffsetSize") && AddPlinthForPart1)
        {
            Vector2 offset2d = Extensions.ParseVector2(roomForPart1.plinthLot.Get2DModifierValue("FloorAndWallOffsetSize", ""), new Vector2(0.02f, 0.05f));
            leftBottomEdgeOffsetValue = offset2d.y;
        }
        else
        {
            leftBottomEdgeOffsetValue = 0.0f;
        }
        if (roomForPart2 != null && roomForPart2.plinthLot != null 
            && roomForPart2.plinthLot.HasModifier("FloorAndWallOffsetSize") && AddPlinthForPart2)
        {
            Vector2 offset2d = Extensions.ParseVector2(roomForPart2.plinthLot.Get2DModifierValue("FloorAndWallOffsetSize", ""), new Vector2(0.02f, 0.05f));
            rightBottomEdgeOffsetValue = offset2d.y;
        }
        else
        {
            rightBottomEdgeOffsetValue = 0.0f;
        }

        yield return StartCoroutine(UFWallsSolid.BuildWallD(this, offset, true));

        MeshMatConfig cfgCap = new MeshMatConfig { canBeColored = true, id = "cap" };
        cfgCap.mr = upWallPlane != null ? upWallPlane.GetComponent<MeshRenderer>() : null;
        cfgCap.matIndx = 0;
        cfgCap.captionKey = "wall.cap";

        // Each part is configured to completion before the next one starts. The start and end
        // parts are configured with roomForPart1.
        if (_solidWallPart1 != null)
        {
            yield return ConfigureWallPart(_solidWallPart1, roomForPart1);
        }

        if (_solidWallPart2 != null)
        {
            yield return ConfigureWallPart(_solidWallPart2, roomForPart2);
        }

        if (_solidWallPartS != null)
        {
            yield return ConfigureWallPart(_solidWallPartS, roomForPart1);
        }

        if (_solidWallPartE != null)
        {
            yield return ConfigureWallPart(_solidWallPartE, roomForPart1);
        }

        // The cap plane is configured only for unlinkable walls lower than the floor. It is
        // renamed with the "_pu" suffix and gets a Reference22D pointing back to this wall.
        if (unlinkable && height < myFloor.Height)
        {
            if (upWallPlane != null)
            {
                upWallPlane.name = string.Format("wall3d_{0}_pu", id);
                Reference22D r22 = upWallPlane.AddComponent<Reference22D>();
                r22.pobj = this;
                yield return ConfigureWallPart(upWallPlane, roomForPart1);
            }
        }

        if (solidWallCommonPart != null)
        {
            yield return StartCoroutine(SetupMatsTo(solidWallCommonPart, false));
            myFloor.Place3DObjectUnderThis(solidWallCommonPart, false);
        }

        // Material ids are collected only after every part has had its materials applied.
        // MaterialsSetuped becomes true last.
        CollectMatsIds();
        ClearMatsOfObject();
        MaterialsSetuped = true;
    }

    /// <summary>
    /// Slices the part first, because CollectMaterialSetter uses the renderer array that SlicePart
    /// fills in. The pattern is rebuilt only for straight walls. The part is moved under the room's
    /// instance when one exists and otherwise keeps its current parent. Materials are applied last.
    /// </summary>
    IEnumerator ConfigureWallPart(GameObject part, Room roomForPart)
    {
        if (part != null)
        {
            MeshRenderer[] mrsParts = null;
            SlicePart(part, ref mrsParts);
            if (!curve)
            {
                yield return StartCoroutine(RebuildPatternForWallPart(part));
            }

            CollectMaterialSetter(part, mrsParts);

            if (roomForPart != null && roomForPart.instanceGO != null)
            {
                part.transform.parent = roomForPart.instanceGO.transform;
            }

            yield return StartCoroutine(SetupMatsTo(part, false));
        }
    }
}
