/*
 * Answers geometric questions about one wall segment that runs between two endpoint objects:
 * points along its centre line, points along its shifted line, and points on its two side borders.
 * The same class also keeps the wall's length labels current, tears the wall down, and converts it
 * to and from an FSWall record. Straight and curved walls take separate paths, chosen by
 * curveSave. Straight walls use the corner points p1x..p4x or a lerp between the endpoint
 * transforms. Curved walls walk the leftBorder/rightBorder polylines or call BezjeInterp.
 * UpdateFromFS resolves endpoints, windows and doors through myFloor, so myFloor must be set
 * before it is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class UFWallsPlan : WallsPlanObject {
    /// <summary>
    /// Returns the point at fraction _coef along the wall, measured between the endpoints' shifted
    /// positions. For a straight wall this is a plain lerp, so 0.5 gives the midpoint of the two
    /// shifted ends and Vector3.Lerp clamps _coef to 0..1. For a curved wall the Bezier helper does
    /// the evaluation.
    /// </summary>
    public Vector3 PointOnThisWShift(float _coef) {
        if (!curveSave) {
            return Vector3.Lerp(pointStart.GetShiftPos(this), pointEnd.GetShiftPos(this), _coef);
        } else {
            return BezjeInterp.GetInterPosWShift(this, _coef);
        }
    }

    /// <summary>
    /// Same as the shifted variant, but it starts from the endpoints' unshifted world positions.
    /// </summary>
    public Vector3 PointOnThis(float _coef) {
        if (!curveSave) {
            return Vector3.Lerp(pointStart.thisTransform.position, pointEnd.thisTransform.position, _coef);
        } else {
            return BezjeInterp.GetInterPos(this, _coef);
        }
    }

    /// <summary>
    /// Projects a world point onto the wall. A curved wall first turns the point into a curve
    /// coefficient with CoefOnThis and then evaluates the curve at that coefficient.
    /// </summary>
    public Vector3 PointOnThis(Vector3 _point) {
        if (!curveSave) {
            return FUtilities.MinDistToLinePos(this, _point);
        } else {
            return BezjeInterp.GetInterPos(this, CoefOnThis(_point));
        }
    }

    /// <summary>
    /// Casts a line from _p along _normal and returns the first border segment it crosses. Every
    /// left segment is tested before any right segment, so a left hit wins even when a right hit is
    /// nearer. Each segment is passed as a three-point PLine with its midpoint as the middle point.
    /// The result keeps _p's height, and when nothing is hit _p comes back unchanged.
    /// </summary>
    public Vector3 PointOnBorder(Vector3 _p, Vector3 _normal) {
        Vector3 originalP = _p;
        originalP.y = 0;
        Vector3 res1 = Vector3.zero;
        Vector3 res2 = Vector3.zero;
        // The line starts from _p with its height set to zero, so _p's own y plays no part in the
        // intersection test.
        PLine normald = new PLine(originalP, originalP + _normal);
        for (int i = 0; i < leftBorder.Count - 1; i++) {
            PLine _newLine = new PLine(leftBorder[i], Vector3.Lerp(leftBorder[i], leftBorder[i + 1], 0.5f), leftBorder[i + 1], false);
            if (Intersections.LinesIntersect(normald, _newLine, 0, out res1)) {
                res1.y = _p.y;
                return res1;
            }
        }
        for (int i = 0; i < rightBorder.Count - 1; i++) {
            PLine _newLine = new PLine(rightBorder[i], Vector3.Lerp(rightBorder[i], rightBorder[i + 1], 0.5f), rightBorder[i + 1], false);
            if (Intersections.LinesIntersect(normald, _newLine, 0, out res2)) {
                res2.y = _p.y;
                return res2;
            }
        }
        return _p;
    }

    /// <summary>
    /// Like PointOnBorder, but it also reports which side was hit. borderType is 1 for the p4x–p1x
    /// edge (leftBorder on curves) and 2 for the p3x–p2x edge (rightBorder on curves). When neither
    /// side is crossed it returns false, with res = pos and borderType 0. On a curve, each border
    /// contributes only the first segment that intersects.
    /// </summary>
    public bool ClosestPointOnBorder(Vector3 pos, Vector3 normal, out Vector3 res, out int borderType) {
        Vector3 res1 = Vector3.zero;
        Vector3 res2 = Vector3.zero;
        bool bres1 = false;
        bool bres2 = false;
        borderType = 0;
        if (!curveSave) {
            bres1 = Intersections.LinesIntersect(new PLine(pos, pos + normal), new PLine(p4x, p1x), 1000f, out res1);
            bres2 = Intersections.LinesIntersect(new PLine(pos, pos + normal), new PLine(p3x, p2x), 1000f, out res2);
        } else {
            Vector3 originalP = pos;
            originalP.y = 0;
            PLine normald = new PLine(originalP, originalP + normal);
            for (int i = 0; i < leftBorder.Count - 1; i++) {
                PLine _newLine = new PLine(leftBorder[i], leftBorder[i + 1]);
                if (Intersections.LinesIntersect(normald, _newLine, 1000f, out res1)) {
                    bres1 = true;
                    break;
                }
            }
            for (int i = 0; i < rightBorder.Count - 1; i++) {
                PLine _newLine = new PLine(rightBorder[i], rightBorder[i + 1]);
                if (Intersections.LinesIntersect(normald, _newLine, 1000f, out res2)) {
                    bres2 = true;
                    break;
                }
            }
        }
        // When both sides are hit, the one nearer to pos wins, and an exact tie goes to side 2.
        // For example, hits 1.2 and 0.8 away from pos give borderType 2.
        if (bres1) {
            if (bres2) {
                if (Vector3.Distance(pos, res1) < Vector3.Distance(pos, res2)) {
                    borderType = 1;
                    res = res1;
                } else {
                    borderType = 2;
                    res = res2;
                }
            } else {
                borderType = 1;
                res = res1;
            }
            return true;
        }
        if (bres2) {
            borderType = 2;
            res = res2;
            return true;
        }
        res = pos;
        return false;
    }

    /// <summary>
    /// Nearest-point version that takes no direction and always picks one of the two sides. On
    /// straight walls, Vector3.Project onto the infinite lines p1x→p4x and p2x→p3x is not clamped,
    /// so the result can lie past the wall's ends. On curves the closest point on each polyline is
    /// used. Ties go to side 2; a point 1 unit from side 1 and 3 units from side 2 gives borderType
    /// 1.
    /// </summary>
    public Vector3 ClosestPointOnBorder(Vector3 pos, out int borderType) {
        borderType = 0;
        Vector3 res1, res2;
        if (!curveSave) {
            res1 = p1x + Vector3.Project(pos - p1x, p4x - p1x);
            res2 = p2x + Vector3.Project(pos - p2x, p3x - p2x);
        } else {
            res1 = FUtilities.ClosestPointOnLine(leftBorder, pos);
            res2 = FUtilities.ClosestPointOnLine(rightBorder, pos);
        }
        if (Vector3.Distance(pos, res1) < Vector3.Distance(pos, res2)) {
            borderType = 1;
            return res1;
        } else {
            borderType = 2;
            return res2;
        }
    }

    /// <summary>
    /// Chooses the border from the angle between _normal and the wall's forward direction. An angle
    /// above 90 degrees uses rBorder; exactly 90 degrees or less uses lBorder. The private overload
    /// does the actual work.
    /// </summary>
    public List<Vector3> PointsOnBorder(Vector3 _p1, Vector3 _p2, Vector3 _normal, float _startCoef, List<Vector3> rBorder, List<Vector3> lBorder) {
        List<Vector3> _res = new List<Vector3>();
        if (Vector3.Angle(_normal, this.thisTransform.forward) > 90) {
            _res.AddRange(PointsOnBorder(rBorder, _startCoef, _p1, _p2, _normal));
        } else {
            _res.AddRange(PointsOnBorder(lBorder, _startCoef, _p1, _p2, _normal));
        }
        return _res;
    }

    /// <summary>
    /// Returns the stretch of _border between where the lines from _p1 and _p2 along _normal cross
    /// it. The scan records the first segment index that each line hits and stops as soon as both
    /// are known. Output is ordered by increasing border index: it starts at the end lying on the
    /// lower segment, continues through the vertices in between, and finishes at the other end.
    /// </summary>
    private List<Vector3> PointsOnBorder(List<Vector3> _border, float _coef, Vector3 _p1, Vector3 _p2, Vector3 _normal) {
        int ind1 = -1;
        int ind2 = -1;
        List<Vector3> _res = new List<Vector3>();
        Vector3 res1 = _p1;
        Vector3 res2 = _p2;
        PLine lp1 = new PLine(_p1, _p1 + _normal);
        PLine lp2 = new PLine(_p2, _p2 + _normal);
        for (int i = 0; i < _border.Count - 1; i++) {
            PLine _newLine = new PLine(_border[i], Vector3.Lerp(_border[i], _border[i + 1], 0.5f), _border[i + 1], false);
            if (ind1 == -1 && Intersections.LinesIntersect(lp1, _newLine, 0, out res1)) {
                res1.y = _p1.y;
                ind1 = i;
            }
            if (ind2 == -1 && Intersections.LinesIntersect(lp2, _newLine, 0, out res2)) {
                res2.y = _p2.y;
                ind2 = i;
            }
            if (ind1 != -1 && ind2 != -1) {
                break;
            }
        }
        // If only one line hits, the missing end is placed at its input point offset by half the
        // wall width along _normal. Its index is then snapped to the border's last vertex when
        // _coef > 0.5, or to vertex 0 otherwise.
        if (ind1 != -1 || ind2 != -1) {
            Vector3 _sb = Vector3.zero;
            if (ind1 == -1) {
                res1 = _p1 + width * 0.5f * _normal;
                if (_coef > 0.5f) {
                    ind1 = _border.Count - 1;
                } else {
                    ind1 = 0;
                }
            }
            if (ind2 == -1) {
                res2 = _p2 + _normal * width * 0.5f;
                if (_coef > 0.5f) {
                    ind2 = _border.Count - 1;
                } else {
                    ind2 = 0;
                }
            }
            // When both ends fall on the same segment no vertices lie between them, so only the
            // two end points are emitted, res2 first.
            if (ind1 == ind2) {
                _res.Add(res2);
                _res.Add(res1);
            } else if (ind1 > ind2) {
                ind2++;
                _res.Add(res2);
                for (int i = ind2; i <= ind1; i++) {
                    _sb = _border[i];
                    _sb.y = res1.y;
                    Vector3 _endp = res2;
                    _endp.y = res1.y;
                    float _coef1 = (_sb - res1).magnitude / (_endp - res1).magnitude;
                    _sb.y = res1.y + (res2.y - res1.y) * _coef1;
                    _res.Add(_sb);
                }
                _res.Add(res1);
            } else {
                ind1++;
                _res.Add(res1);
                for (int i = ind1; i <= ind2; i++) {
                    _sb = _border[i];
                    _sb.y = res1.y;
                    Vector3 _endp = res2;
                    _endp.y = res1.y;
                    float _coef1 = (_sb - res1).magnitude / (_endp - res1).magnitude;
                    _sb.y = res1.y + (res2.y - res1.y) * _coef1;
                    _res.Add(_sb);
                }
                _res.Add(res2);
            }
        } else {
            _res.Add(_p2 + width * 0.5f * _normal);
            _res.Add(_p1 + width * 0.5f * _normal);
        }
        return _res;
    }

    /// <summary>
    /// Unity's overloaded == null also catches destroyed objects, so a destroyed wall or endpoint
    /// simply returns pos. Otherwise the endpoints' local positions are used.
    /// </summary>
    public Vector3 PointOnThisN(Vector3 pos) {
        if (this == null || pointEnd == null || pointStart == null) {
            return pos;
        }
        Vector3 start = pointStart.thisTransform.localPosition;
        Vector3 end = pointEnd.thisTransform.localPosition;
        return PointOnThisH(pos, start, end);
    }

    /// <summary>
    /// Intersects the wall's centre line with a short probe. The centre line is a PLine through
    /// splinePoint on curves, or through the midpoint on straight walls. The probe runs from pos to
    /// its nearest wall point, extended by one width at each end. If pos already equals that
    /// nearest point, the normalised direction is zero and the probe collapses to a single point.
    /// </summary>
    private Vector3 PointOnThisH(Vector3 pos, Vector3 _p1, Vector3 _p2) {
        Vector3 res = pos;
        Vector3 p0 = curveSave ? splinePoint : (_p1 + _p2) * 0.5f;
        PLine line1 = new PLine(_p1, p0, _p2, curveSave);
        Vector3 pos1 = pos;
        Vector3 pos2 = FUtilities.MinDistToLinePos(this, pos);
        Vector3 _ndid = (pos2 - pos1).normalized;
        pos1 = pos1 - _ndid * width;
        pos2 = pos2 + _ndid * width;
        Vector3 p0_ = (pos1 + pos2) * 0.5f;
        PLine line2 = new PLine(pos1, p0_, pos2, false);
        Intersections.LinesIntersect(line1, line2, 1f, out res);
        return res;
    }

    /// <summary>
    /// Same probe intersection as PointOnThisN, but measured against the shifted start and end
    /// points.
    /// </summary>
    public Vector3 PointOnThisShiftN(Vector3 pos) {
        Vector3 start = StartPointWithShift;
        Vector3 end = EndPointWithShift;
        return PointOnThisH(pos, start, end);
    }

    /// <summary>
    /// Projects with PointOnThisWOShift, then restores the input's height so only the horizontal
    /// position changes.
    /// </summary>
    public Vector3 PointOnThisSYWShift(Vector3 _point) {
        float _sy = _point.y;
        Vector3 sb = PointOnThisWOShift(_point);
        sb.y = _sy;
        return sb;
    }

    /// <summary>
    /// Projects with PointOnThis and keeps the input's height.
    /// </summary>
    public Vector3 PointOnThisSY(Vector3 _point) {
        float _sy = _point.y;
        Vector3 sb = PointOnThis(_point);
        sb.y = _sy;
        return sb;
    }

    /// <summary>
    /// Starts from the nearest point on the shifted line and steps 0.45 of the width forward, or
    /// backward when _forward is false, which stays just inside the wall's half-width. From there
    /// it raycasts along shiftRight against maskToStart. A miss returns Vector3.zero.
    /// </summary>
    public Vector3 ToStart(Vector3 _pos, bool _forward) {
        RaycastHit _hit;
        Vector3 _point = FUtilities.MinDistToLinePosWShift(this, _pos);
        if (_forward) {
            if (Physics.Raycast(new Ray(_point + this.thisTransform.forward * width * 0.45f, shiftRight), out _hit, Mathf.Infinity, maskToStart)) {
                return _hit.point;
            }
        } else {
            if (Physics.Raycast(new Ray(_point - this.thisTransform.forward * width * 0.45f, shiftRight), out _hit, Mathf.Infinity, maskToStart)) {
                return _hit.point;
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Mirror of ToStart: it casts along -shiftRight and still uses maskToStart.
    /// </summary>
    public Vector3 ToEnd(Vector3 _pos, bool _forward) {
        RaycastHit _hit;
        Vector3 _point = FUtilities.MinDistToLinePosWShift(this, _pos);
        if (_forward) {
            if (Physics.Raycast(new Ray(_point + this.thisTransform.forward * width * 0.45f, -shiftRight), out _hit, Mathf.Infinity, maskToStart)) {
                return _hit.point;
            }
        } else {
            if (Physics.Raycast(new Ray(_point - this.thisTransform.forward * width * 0.45f, -shiftRight), out _hit, Mathf.Infinity, maskToStart)) {
                return _hit.point;
            }
        }
        return Vector3.zero;
    }

    private void UpdateNumericText() {
        CountLengthsAndUpdateSizeVisible();
    }

    /// <summary>
    /// Recomputes the centre and side lengths and pushes the formatted values to the two label
    /// drawers. It does nothing until both endpoints exist.
    /// </summary>
    public void CountLengthsAndUpdateSizeVisible(bool updateVisible = true) {
        if (pointEnd == null || pointStart == null) {
            return;
        }
        if (!curveSave) {
            length1 = (p2x - p3x).magnitude;
            length2 = (p1x - p4x).magnitude;
            length = (pointEnd.thisTransform.position - pointStart.thisTransform.position).magnitude;
        } else {
            // On curves, the centre length is the sum of chords sampled every 0.01 of the Bezier,
            // starting from the start point's local position. This overwrites the coef and t2
            // fields, so their earlier values are lost. Each side length is the summed length of
            // its border polyline.
            length1 = length = length2 = 0f;
            coef = 0.01f;
            t2 = pointStart.thisTransform.localPosition;
            Vector3 last = Vector3.zero;
            while (coef <= 1) {
                last = BezjeInterp.GetBInterp(this, coef);
                length += (last - t2).magnitude;
                t2 = last;
                coef += 0.01f;
            }
            if (leftBorder.Count > 1) {
                for (int i = 1; i < leftBorder.Count; i++) {
                    length1 += (leftBorder[i] - leftBorder[i - 1]).magnitude;
                }
            }
            if (rightBorder.Count > 1) {
                for (int i = 1; i < rightBorder.Count; i++) {
                    length2 += (rightBorder[i] - rightBorder[i - 1]).magnitude;
                }
            }
        }
        // A side whose length comes out as zero falls back to the centre length. This covers, for
        // example, a curved wall whose border list has one point or none.
        if (length1 == 0) {
            length1 = length;
        }
        if (length2 == 0) {
            length2 = length;
        }
        // Both lengths are formatted to two decimals. The left drawer gets sign 1 with the p2x–p3x
        // corners and the right drawer gets sign -1 with p1x–p4x, even on curved walls.
        length2Str = FUtilities.FloatToString(length2, "0.00", true, "f2");
        length1Str = FUtilities.FloatToString(length1, "0.00", true, "f2");
        if (leftDr != null) {
            leftDr.CountLengthDrawer(1f, length1Str, p2x, p3x, width, updateVisible);
        }
        if (rightDr != null) {
            rightDr.CountLengthDrawer(-1f, length2Str, p1x, p4x, width, updateVisible);
        }
    }

    /// <summary>
    /// Repositions the two labels, using the same side signs that CountLengthsAndUpdateSizeVisible
    /// passes.
    /// </summary>
    public void UpdateSizesPositions() {
        if (leftDr != null) {
            leftDr.UpdatePosition(1f);
        }
        if (rightDr != null) {
            rightDr.UpdatePosition(-1f);
        }
    }

    /// <summary>
    /// User-level delete. The wall is unselected first, and the floor snapshot is taken before
    /// DestroyThis, so the undo entry records both the state before deletion and the state after
    /// it.
    /// </summary>
    public void DestroyThisMan() {
        if (MultiselectManager.Selected == this) {
            MultiselectManager.Unselect();
        }
        URFloorConstructChange _change = new URFloorConstructChange(this.myFloor);
        this.DestroyThis();
        _change.UpdateNewState();
        UndoRedo.InsertIntoUndoRedo(_change);
    }

    public override void DestroyThis() {
        DestroyThis(true);
    }

    /// <summary>
    /// Detaches the wall from its floor and from both endpoints, looking each endpoint up by id. An
    /// endpoint left with no walls is destroyed and its reference cleared; otherwise its remaining
    /// walls are recalculated. After that, holes and child objects are destroyed.
    /// </summary>
    public void DestroyThis(bool recalc) {
        if (myFloor != null) {
            myFloor.RemoveWall(this);
        }
        if (pointEnd != null) {
            pointEnd.RemoveWall(id);
            if (pointEnd.walls.Count == 0) {
                pointEnd.DestroyThis();
                pointEnd = null;
            } else {
                pointEnd.RecalculateAllWalls(false);
            }
        }
        if (pointStart != null) {
            pointStart.RemoveWall(id);
            if (pointStart.walls.Count == 0) {
                pointStart.DestroyThis();
                pointStart = null;
            } else {
                pointStart.RecalculateAllWalls(false);
            }
        }
        BezjeInterp.StopDrawWall(this);
        RemoveAllWindows();
        RemoveAllDoors();
        if (solidWallCommonPart != null) {
            Destroy(solidWallCommonPart.gameObject);
        }
        if (upWallPlane != null) {
            Destroy(upWallPlane.gameObject);
        }
        if (startCol != null) {
            Destroy(startCol.gameObject);
        }
        if (endCol != null) {
            Destroy(endCol.gameObject);
        }
        // The label drawers are removed with DestroyImmediate, so they are gone at once rather
        // than at the end of the frame like the other children.
        if (leftDr != null) {
            DestroyImmediate(leftDr.gameObject);
        }
        if (rightDr != null) {
            DestroyImmediate(rightDr.gameObject);
        }
        // The shared material and mesh are destroyed explicitly because destroying a GameObject
        // does not free these assets.
        if (thisRenderer != null) {
            Destroy(thisRenderer.sharedMaterial);
        }
        if (GetComponent<MeshFilter>() != null) {
            Destroy(GetComponent<MeshFilter>().sharedMesh);
        }
        Destroy(base.gameObject);
        // myFloor is still referenced after RemoveWall, so the floor can be rebuilt without this
        // wall. Passing recalc = false skips that rebuild.
        if (recalc && myFloor != null) {
            myFloor.ReBuildCommonFloor(false);
        }
    }

    /// <summary>
    /// Only drops the window from the list and flags the 3D mesh for rebuild. The window's
    /// GameObject is left alive.
    /// </summary>
    public void RemoveWindow(UFWindow _window) {
        if (_window == null) {
            return;
        }
        if (_windows == null) {
            return;
        }
        _windows.Remove(_window);
        NeedReduild3D = true;
    }

    /// <summary>
    /// Destroys every window GameObject that is still present, skipping null entries, then empties
    /// the list and flags a 3D rebuild.
    /// </summary>
    public void RemoveAllWindows() {
        if (_windows == null) {
            return;
        }
        for (int i = 0; i < _windows.Count; i++) {
            if (_windows[i] == null) {
                continue;
            }
            Destroy(_windows[i].gameObject);
        }
        _windows.Clear();
        NeedReduild3D = true;
    }

    public void RemoveDoor(UFDoor _door) {
        if (_door == null) {
            return;
        }
        if (this._doors == null) {
            return;
        }
        _doors.Remove(_door);
        NeedReduild3D = true;
    }

    /// <summary>
    /// Any hole that is not a UFWindow is passed on as a door. If it is neither type, the as-cast
    /// yields null and RemoveDoor returns without doing anything.
    /// </summary>
    public void RemoveHole(UFHole hole) {
        if (hole == null) {
            return;
        }
        if (hole as UFWindow != null) {
            RemoveWindow(hole as UFWindow);
        } else {
            RemoveDoor(hole as UFDoor);
        }
    }

    /// <summary>
    /// Door counterpart of RemoveAllWindows: destroys the live door objects, clears the list and
    /// flags a rebuild.
    /// </summary>
    public void RemoveAllDoors() {
        if (_doors == null) {
            return;
        }
        for (int i = 0; i < _doors.Count; i++) {
            if (_doors[i] == null) {
                continue;
            }
            Destroy(_doors[i].gameObject);
        }
        _doors.Clear();
        NeedReduild3D = true;
    }

    /// <summary>
    /// Only on the switch from off to on does it capture the current world-space shifts in the
    /// transform's local space. Repeated enable calls therefore keep the first capture.
    /// </summary>
    private void EnableUpdateShiftsFromLocal(bool en) {
        if (en && !updateShiftsFromLocal) {
            localStartShift = thisTransform.InverseTransformDirection(startShift);
            localEndShift = thisTransform.InverseTransformDirection(endShift);
        }
        updateShiftsFromLocal = en;
    }

    /// <summary>
    /// Drawing and local-shift updating are mutually exclusive: hiding the objects turns shift
    /// tracking on. The enabled flag of each live door and window component follows _draw.
    /// </summary>
    public void DrawMyObjects(bool _draw) {
        EnableUpdateShiftsFromLocal(!_draw);
        for (int i = 0; i < _doors.Count; i++) {
            if (_doors[i] == null) {
                continue;
            }
            _doors[i].enabled = _draw;
        }
        for (int i = 0; i < _windows.Count; i++) {
            if (_windows[i] == null) {
                continue;
            }
            _windows[i].enabled = _draw;
        }
    }

    /// <summary>
    /// Asks every door and then every window to reposition itself.
    /// </summary>
    public void UpdateMyObjsPos() {
        for (int i = 0; i < _doors.Count; i++) {
            _doors[i].UpdatePosition();
        }
        for (int i = 0; i < _windows.Count; i++) {
            _windows[i].UpdatePosition();
        }
    }

    /// <summary>
    /// Recomputes each door's and then each window's position relative to the given point.
    /// </summary>
    public void UpdateMyObjsPos(SimplePoint _p) {
        for (int i = 0; i < _doors.Count; i++) {
            _doors[i].CountPos(_p);
        }
        for (int i = 0; i < _windows.Count; i++) {
            _windows[i].CountPos(_p);
        }
    }

    /// <summary>
    /// Encodes the FSWall record as JSON through its CreateHWall form.
    /// </summary>
    public override string Serialize() {
        return JSON.JsonEncodeH(this.SerealizeToFS().CreateHWall(), true);
    }

    /// <summary>
    /// Copies the wall's state into a new FSWall, storing endpoints by id; both endpoints must be
    /// set. Windows and doors are serialised through their own SerializeToFS.
    /// </summary>
    public FSWall SerealizeToFS() {
        FSWall _wall = new FSWall() {
            height = height,
            type = type,
            id = id,
        };
        if (this.lot != null) {
            _wall.myLot = new FSLot(this.lot.id);
        }
        _wall.width = width;
        _wall.startShift = startShift;
        _wall.endShift = endShift;
        _wall.pointStart = pointStart.id;
        _wall.pointEnd = pointEnd.id;
        _wall.curve = curve;
        _wall.dont_cut = this.DontCut;
        _wall.buildtoroof = buildtoroof;
        _wall.unlinkable = unlinkable;
        _wall.includeToPlan = includeToPlan;
        _wall.splinePOint = splinePoint;
        _wall.namePart1 = namePart1;
        _wall.namePart2 = namePart2;
        _wall.options = GetOptions();
        if (Windows != null) {
            _wall.windows = new List<FSWindow>();
            for (int i = 0; i < Windows.Count; i++) {
                FSWindow _window = Windows[i].SerializeToFS();
                _wall.windows.Add(_window);
            }
        }
        if (Doors != null) {
            _wall.doors = new List<FSDoor>();
            for (int i = 0; i < Doors.Count; i++) {
                FSDoor _door = Doors[i].SerializeToFS();
                _wall.doors.Add(_door);
            }
        }
        _wall.myMats = GetColors();
        _wall.wallsPlans = wallsPlans;
        return _wall;
    }

    /// <summary>
    /// A single id list is passed for both ref parameters of the FSWall constructor, and a new list
    /// is created when none is given.
    /// </summary>
    public override void Deserialize(string data, Action onDone, List<string> ids = null) {
        if (ids == null) {
            ids = new List<string>();
        }
        FSWall _wall = new FSWall(JSON.JsonDecodeH(data), ref ids, ref ids);
        UpdateFromFS(_wall, onDone);
    }

    /// <summary>
    /// Applies a saved record to this wall. A null record only invokes onDone. Options and lot are
    /// applied before the endpoints are resolved.
    /// </summary>
    public void UpdateFromFS(FSWall fsf, Action onDone) {
        if (fsf == null) {
            if (onDone != null) {
                onDone();
            }
            return;
        }
        unlinkable = fsf.unlinkable;
        SetupOptions(fsf.options);
        if (fsf.myLot != null) {
            this.lot = CatalogObjectStatic.FindLotById(fsf.myLot.id);
        } else {
            this.lot = null;
        }

        // find points start and end
        SimplePoint _startSP = myFloor.GetPoint(fsf.pointStart);
        // pointStart is assigned before the null check, so if either lookup fails pointStart may
        // be set while pointEnd stays unchanged. The wall is registered with its endpoints only
        // when both are found.
        pointStart = _startSP;
        SimplePoint _endSP = myFloor.GetPoint(fsf.pointEnd);
        if (_startSP == null || _endSP == null) {
            if (onDone != null) {
                onDone();
            }
            return;
        }
        pointEnd = _endSP;
        _endSP.AddWall(this);

        _startSP.AddWall(this);
        // Width and height go into saveWidth and saveHeight rather than straight into width and
        // height.
        saveWidth = fsf.width;
        saveHeight = fsf.height;
        startShift = fsf.startShift;
        endShift = fsf.endShift;
        splinePoint = fsf.splinePOint;
        curve = fsf.curve;
        DontCut = fsf.dont_cut;
        buildtoroof = fsf.buildtoroof;
        includeToPlan = fsf.includeToPlan;
        namePart1 = fsf.namePart1;
        namePart2 = fsf.namePart2;
        wallsPlans = fsf.wallsPlans;
        if (fsf.myLot != null) {
            this.lot = CatalogObjectStatic.FindLotById(fsf.myLot.id);
        }
        if (fsf.myMats != null) {
            myMats = fsf.myMats;
        }

        // Each saved window reuses a floor object with the same id, or HoleManager creates a new
        // one. Either way it is then updated from its record. Doors below follow the same pattern.
        if (fsf.windows != null) {
            for (int i = 0; i < fsf.windows.Count; i++) {
                UFWindow _oldW = null;
                _oldW = myFloor.GetPOPObject(fsf.windows[i].id) as UFWindow;
                if (_oldW == null) {
                    _oldW = HoleManager.CreateWindow(fsf.windows[i].id, this, fsf.windows[i]);
                }

                if (_oldW != null) {
                    _oldW.UpdateFromFS(fsf.windows[i], null);
                }
            }
        }
        if (fsf.doors != null) {
            for (int i = 0; i < fsf.doors.Count; i++) {
                UFDoor _oldD = null;
                _oldD = myFloor.GetPOPObject(fsf.doors[i].id) as UFDoor;
                if (_oldD == null) {
                    _oldD = HoleManager.CreateDoor(fsf.doors[i].id, this, fsf.doors[i]);
                }

                if (_oldD != null) {
                    _oldD.UpdateFromFS(fsf.doors[i], null);
                }
            }
        }
        ChooseColor();
        // The re-slice coroutine runs only while the 3D view is active; the mesh is flagged for
        // rebuild and the vertices recomputed in every case.
        if (URGui.in3D) {
            StartCoroutine(ReSliceAfterCutHoles());
        }
        _needReduild3D = true;
        CalculateVerts();
        // Saved materials take priority over the lot's sets. They are set up first, then applied
        // in parallel to each solid part that exists. onDone and the change notification fire only
        // after all of those coroutines finish.
        if (fsf.myMats != null && fsf.myMats.Count > 0) {
            setsSetuped = true;
            CommonHelper.RunCoroutine(SetupColors(fsf.myMats, true), () => {
                var arr = new List<IEnumerator>();
                if (solidWallPart1 != null) {
                    arr.Add(SetupMatsTo(solidWallPart1, false));
                }
                if (solidWallPart2 != null) {
                    arr.Add(SetupMatsTo(solidWallPart2, false));
                }
                if (solidWallCommonPart != null) {
                    arr.Add(SetupMatsTo(solidWallCommonPart, false));
                }
                if (arr.Count > 0) {
                    CommonHelper.RunCoroutines(() => {
                        if (onDone != null) {
                            onDone();
                        }
                        this.CallOnObjectChange();
                    }, arr.ToArray());
                } else {
                    if (onDone != null) {
                        onDone();
                    }
                    this.CallOnObjectChange();
                }
            });
        } else {
            // With no saved materials, the lot's sets are applied, and onDone and the change
            // notification follow once that coroutine completes.
            CommonHelper.RunCoroutine(SetupSets(this.lot), () => {
                if (onDone != null) {
                    onDone();
                }
                this.CallOnObjectChange();
            });
        }
    }
}
