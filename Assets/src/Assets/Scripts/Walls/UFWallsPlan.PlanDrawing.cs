/*
 * Draws a wall in the 2D plan and handles its sideways shift gesture. Each frame Update queues
 * immediate-mode GL drawers for the wall line, balcony glass strips or railing, then runs the
 * shift gesture: a right-button press on the wall records its start state, holding the right
 * button with Alt drags startShift/endShift through SetShift with snapping to neighbour faces, and
 * release rebuilds joints and records undo. The press fields beginShift, diff, currentMouseCoef
 * and prevStartShift/prevEndShift carry the gesture across frames. Selection, hover colouring,
 * plan lifting, arc setup and projection of points onto the wall complete the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

public partial class UFWallsPlan : WallsPlanObject
{
    /// <summary>
    /// Queues a quad drawer for a glass-balcony wall: 0.01-wide strips along p1–p4 and p2–p3 plus a
    /// 0.005-wide centre strip, all raised by glDrawVup. The drawer reads the p-points and borders
    /// when it runs, not when it is queued.
    /// </summary>
    private void DrawBalconyGlass()
    {
        if (!(this.lot != null) || this.lot.typeOnPlan != PlanObjectType.BalkonGlass || URGui.in3D || !this.thisRenderer.enabled)
        {
            return;
        }
        Vector3 sp = this.StartPointWithShift;
        Vector3 ep = this.EndPointWithShift;
        if (!this.curve)
        {
            // Horizontal unit normal of the wall axis, so the half-widths 0.005 and 0.0025 offset
            // the strips sideways in the floor plane.
            Vector3 n = Vector3.Normalize(Vector3.Cross(Vector3.Normalize(ep - sp), Vector3.up));
            GLDrawer.AddDrawer(delegate
            {
                // Mode 7 is GL.QUADS: every four vertices form one strip.
                GL.Begin(7);
                GL.Color(UGlobalParameters.handler.wallColor);
                GL.Vertex(this.p1 + n * 0.005f + this.glDrawVup);
                GL.Vertex(this.p1 - n * 0.005f + this.glDrawVup);
                GL.Vertex(this.p4 - n * 0.005f + this.glDrawVup);
                GL.Vertex(this.p4 + n * 0.005f + this.glDrawVup);
                GL.Vertex(this.p2 + n * 0.005f + this.glDrawVup);
                GL.Vertex(this.p2 - n * 0.005f + this.glDrawVup);
                GL.Vertex(this.p3 - n * 0.005f + this.glDrawVup);
                GL.Vertex(this.p3 + n * 0.005f + this.glDrawVup);
                GL.Vertex(sp + n * 0.0025f + this.glDrawVup);
                GL.Vertex(sp - n * 0.0025f + this.glDrawVup);
                GL.Vertex(ep - n * 0.0025f + this.glDrawVup);
                GL.Vertex(ep + n * 0.0025f + this.glDrawVup);
                GL.End();
            });
        }
        else
        {
            GLDrawer.AddDrawer(delegate
            {
                GL.Begin(7);
                GL.Color(UGlobalParameters.handler.wallColor);
                // Curved walls are drawn segment by segment, each with its own normal, so the
                // strips follow the bend. rightBorder is indexed with the same i, so it needs at
                // least as many points as leftBorder.
                for (int i = 0; i < this.leftBorder.Count - 1; i++)
                {
                    Vector3 n2 = Vector3.Normalize(Vector3.Cross(Vector3.Normalize(this.leftBorder[i + 1] - this.leftBorder[i]), Vector3.up));
                    GL.Vertex(this.leftBorder[i] + n2 * 0.005f + this.glDrawVup);
                    GL.Vertex(this.leftBorder[i] - n2 * 0.005f + this.glDrawVup);
                    GL.Vertex(this.leftBorder[i + 1] - n2 * 0.005f + this.glDrawVup);
                    GL.Vertex(this.leftBorder[i + 1] + n2 * 0.005f + this.glDrawVup);
                    n2 = Vector3.Normalize(Vector3.Cross(Vector3.Normalize(this.rightBorder[i + 1] - this.rightBorder[i]), Vector3.up));
                    GL.Vertex(this.rightBorder[i] + n2 * 0.005f + this.glDrawVup);
                    GL.Vertex(this.rightBorder[i] - n2 * 0.005f + this.glDrawVup);
                    GL.Vertex(this.rightBorder[i + 1] - n2 * 0.005f + this.glDrawVup);
                    GL.Vertex(this.rightBorder[i + 1] + n2 * 0.005f + this.glDrawVup);
                    // The centre strip joins midpoints of matching border points; the captured sp
                    // and ep are reused as scratch for each segment.
                    sp = (this.leftBorder[i] + this.rightBorder[i]) * 0.5f;
                    ep = (this.leftBorder[i + 1] + this.rightBorder[i + 1]) * 0.5f;
                    n2 = Vector3.Normalize(Vector3.Cross(Vector3.Normalize(ep - sp), Vector3.up));
                    GL.Vertex(sp + n2 * 0.0025f + this.glDrawVup);
                    GL.Vertex(sp - n2 * 0.0025f + this.glDrawVup);
                    GL.Vertex(ep - n2 * 0.0025f + this.glDrawVup);
                    GL.Vertex(ep + n2 * 0.0025f + this.glDrawVup);
                }
                GL.End();
            });
        }
    }
    /// <summary>
    /// Release of a gesture is handled before a new press within the same frame, and nothing runs
    /// while the owning project is inactive.
    /// </summary>
    private void Update()
    {
        if (this.myFlat == null || !this.myFlat.MyProject.IsActive)
        {
            return;
        }
        // While this wall is dragged, only the size labels are refreshed and no line is queued.
        if (this.draggingMe)
        {
            this.CountLengthsAndUpdateSizeVisible(true);
        }
        else if (this.drawGlLine && !URGui.in3D && this.drawGLOnPlanExport)
        {
            if (this.isRailing)
            {
                this.DrawPerila();
            }
            else
            {
                // Mode 1 is GL.LINES, so vertices pair into segments. The delegate runs later, so
                // it re-checks this and thisRenderer with Unity's destroyed-object test.
                GLDrawer.AddWorldDrawer(delegate
                {
                    if (this != null && this.thisRenderer != null)
                    {
                        GL.Begin(1);
                        GL.Color(this.thisRenderer.sharedMaterial.color);
                        if (!this.curveSave)
                        {
                            GL.Vertex(this.pointEnd.thisTransform.position);
                            GL.Vertex(this.pointStart.thisTransform.position);
                        }
                        else if (this.length != 0f)
                        {
                            // Curves are sampled about every 0.1 units: step = 0.1 / length.
                            // Example length 0.25: step 0.4 gives segments 0→0.4, 0.4→0.8,
                            // 0.8→1.001; the overshoot is pinned to 1.001 so the last segment
                            // reaches the end and the loop stops. Zero-length curves draw nothing.
                            float t = 0f;
                            float step = 0.1f / this.length;
                            while (t <= 1f)
                            {
                                GL.Vertex(this.GetPosition(t));
                                t += step;
                                if (t > 1f)
                                {
                                    t = 1.001f;
                                }
                                GL.Vertex(this.GetPosition(t));
                            }
                        }
                        GL.End();
                    }
                });
            }
        }
        if (this.drawGLOnPlanExport)
        {
            this.DrawBalconyGlass();
        }
        // Right button released with left not held ends the gesture. Joints at both ends are
        // rebuilt and undo recorded only if a shift differs from its value at press.
        if (InputVCR.handler.GetMouseButtonUp(1) && !InputVCR.handler.GetMouseButton(0) && this.drawShift)
        {
            if (this.prevEndShift != this.endShift || this.prevStartShift != this.startShift)
            {
                this.pointStart.RecalculateAllWalls(false);
                this.pointEnd.RecalculateAllWalls(false);
                // When GetUR returns null no undo step is added, but room areas and the size
                // combining check still run.
                ICommand i = this.GetUR();
                if (i != null)
                {
                    RecalculateConstruct c = new RecalculateConstruct(new List<UFWallsPlan> { this });
                    UndoRedo.InsertIntoUndoRedo(new URList(LanguageManager.GetTranslateWord("undo.actions"), new List<ICommand> { i }, c));
                }
                this.UpdateRealAreaForMyRooms();
                WallSizesManager.CheckForCombine(this.myFloor.myFlat);
            }
            // Cleared even when nothing changed, so the next press starts fresh.
            this.drawShift = false;
        }
        // With global UI disabled no gesture can start or drag, though release handling above
        // still runs.
        if (!GLobalUI.enableGlobalUI)
        {
            return;
        }
        RaycastHit raycastHit;
        // A gesture starts only when the ray on the 2DWalls layer hits this wall's own transform
        // and wall editing is allowed.
        if (InputVCR.handler.GetMouseButtonDown(1) && !InputVCR.handler.GetMouseButton(0) && !UGlobalParameters.DisableEditWalls && Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), out raycastHit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("2DWalls")) && raycastHit.transform == this.thisTransform)
        {
            // beginShift briefly holds the nearest axis point so diff becomes the unit direction
            // from the axis to the cursor; it is then replaced by the cursor position, which
            // SetShift measures movement from.
            this.beginShift = FUtilities.MinDistToLinePos(this.pointStart.thisTransform.position, this.pointEnd.thisTransform.position, FUtilities.MouseRayToPlanePos);
            this.diff = (FUtilities.MouseRayToPlanePos - this.beginShift).normalized;
            // Fraction along the wall at the press (0 start, 1 end); SetShift and the snap checks
            // use it to pick which end to move.
            this.currentMouseCoef = this.CoefOnThis(FUtilities.MouseRayToPlanePos);
            this.drawShift = true;
            this.prevEndShift = this.endShift;
            this.prevStartShift = this.startShift;
            this.beginShift = FUtilities.MouseRayToPlanePos;
            this.InitURState();
        }
        if (this.drawShift && InputVCR.handler.GetMouseButton(1) && HotKeysManager.AltDown)
        {
            this.SetShift();
        }
    }
    /// <summary>
    /// Movement since the press is projected onto diff, added to the shifts saved at press and
    /// clamped to half the width. Example width 0.2: a 0.3 drag still yields a shift of length 0.1.
    /// Snapping may then override the result.
    /// </summary>
    private void SetShift()
    {
        this.shiftSnapped = false;
        this.newShift = Vector3.Project(FUtilities.MouseRayToPlanePos - this.beginShift, this.diff);
        // With Shift, both ends move together. Whichever shift snaps, the other gets the same
        // delta from its press value, keeping the ends parallel: prevStart 0, prevEnd 0.02,
        // snapped endShift 0.05 gives startShift 0.03.
        if (HotKeysManager.ShiftDown)
        {
            this.startShift = Vector3.ClampMagnitude(this.prevStartShift + this.newShift, this.width * 0.5f);
            this.CheckShiftSnap(this, this.pointStart, this.currentMouseCoef, out this.shiftSnapped);
            if (!this.shiftSnapped)
            {
                this.endShift = Vector3.ClampMagnitude(this.prevEndShift + this.newShift, this.width * 0.5f);
                this.CheckShiftSnap(this, this.pointStart, this.currentMouseCoef, out this.shiftSnapped);
                if (this.shiftSnapped)
                {
                    this.startShift = Vector3.ClampMagnitude(this.prevStartShift - (this.prevEndShift - this.endShift), this.width * 0.5f);
                }
            }
            else
            {
                this.endShift = Vector3.ClampMagnitude(this.prevEndShift - (this.prevStartShift - this.startShift), this.width * 0.5f);
            }
        }
        else
        {
            // Without Shift, the half of the wall that was pressed picks the end: coef 0.7 moves
            // endShift and snaps at pointEnd, coef 0.3 moves startShift at pointStart.
            if (this.currentMouseCoef > 0.5f)
            {
                this.endShift = Vector3.ClampMagnitude(this.newShift + this.prevEndShift, this.width * 0.5f);
                this.CheckShiftSnap(this, this.pointEnd, this.currentMouseCoef, out this.shiftSnapped);
            }
            else
            {
                this.startShift = Vector3.ClampMagnitude(this.newShift + this.prevStartShift, this.width * 0.5f);
                this.CheckShiftSnap(this, this.pointStart, this.currentMouseCoef, out this.shiftSnapped);
            }
        }
        if (this.newShift != this.beginShift)
        {
            // Rebuilds the corner points from the new shifts and queues the preview, coloured by
            // shiftSnapped.
            this.CalculatePPoints();
            this.DrawLineBorder();
        }
    }
    /// <summary>
    /// Sorts the walls at _p by angle against _w and tests element 1 and, with more than two walls,
    /// the last element as snap targets. Both walls must be Simple; a point with fewer than two
    /// walls does nothing. When both targets match, the later one sets the final shift.
    /// </summary>
    private void CheckShiftSnap(UFWallsPlan _w, SimplePoint _p, float _mouseCoef, out bool _shiftSnapped)
    {
        _shiftSnapped = false;
        if (_p.walls.Count < 2)
        {
            return;
        }
        List<UFWallsPlan> sortedWalls = _p.SortWallsByAngle(_w, true);
        if (sortedWalls.Count <= 1)
        {
            return;
        }
        if (sortedWalls[1].type == WallType.Simple && _w.type == WallType.Simple)
        {
            this.CheckShiftSnapToWall(_w, sortedWalls[1], _p, _mouseCoef, out _shiftSnapped);
        }
        if (sortedWalls.Count > 2 && sortedWalls[sortedWalls.Count - 1].type == WallType.Simple && _w.type == WallType.Simple)
        {
            this.CheckShiftSnapToWall(_w, sortedWalls[sortedWalls.Count - 1], _p, _mouseCoef, out _shiftSnapped);
        }
    }
    /// <summary>
    /// Compares this wall's face offsets at the end picked by _mouseCoef (±forward·width/2 plus
    /// that end's shift, relative to the joint) with w1's face offsets at its end on _p. The first
    /// pair within 0.01 wins, in the order front/front, front/back, back/front, back/back.
    /// </summary>
    private void CheckShiftSnapToWall(UFWallsPlan _w, UFWallsPlan w1, SimplePoint _p, float _mouseCoef, out bool _shiftSnapped)
    {
        _shiftSnapped = false;
        Vector3 frontEdge;
        Vector3 backEdge;
        if (_mouseCoef < 0.5f)
        {
            frontEdge = this.thisTransform.forward * this.width * 0.5f + this.startShift;
            backEdge = -this.thisTransform.forward * this.width * 0.5f + this.startShift;
        }
        else
        {
            frontEdge = this.thisTransform.forward * this.width * 0.5f + this.endShift;
            backEdge = -this.thisTransform.forward * this.width * 0.5f + this.endShift;
        }
        Vector3 w1FrontEdge;
        Vector3 w1BackEdge;
        // w1 may touch _p with either end, so its shift is chosen by which of its points is _p.
        if (_p == w1.pointStart)
        {
            w1FrontEdge = w1.thisTransform.forward * w1.width * 0.5f + w1.startShift;
            w1BackEdge = -w1.thisTransform.forward * w1.width * 0.5f + w1.startShift;
        }
        else
        {
            w1FrontEdge = w1.thisTransform.forward * w1.width * 0.5f + w1.endShift;
            w1BackEdge = -w1.thisTransform.forward * w1.width * 0.5f + w1.endShift;
        }
        float tolerance = 0.01f;
        if (w1FrontEdge.EqualsAp(frontEdge, tolerance))
        {
            if (_mouseCoef < 0.5f)
            {
                // forward·(m − width/2) moves this wall's face to distance m. Example: w1 face
                // offset length 0.15, width 0.2 → shift 0.05, front face at 0.15.
                this.startShift = _w.thisTransform.forward * (w1FrontEdge.magnitude - _w.width * 0.5f);
                _shiftSnapped = true;
                return;
            }
            this.endShift = _w.thisTransform.forward * (w1FrontEdge.magnitude - _w.width * 0.5f);
            _shiftSnapped = true;
            return;
        }
        else if (w1FrontEdge.EqualsAp(backEdge, tolerance))
        {
            if (_mouseCoef < 0.5f)
            {
                // Here this wall's back face matched, so the shift points along −forward.
                this.startShift = -_w.thisTransform.forward * (w1FrontEdge.magnitude - _w.width * 0.5f);
                _shiftSnapped = true;
                return;
            }
            this.endShift = -_w.thisTransform.forward * (w1FrontEdge.magnitude - _w.width * 0.5f);
            _shiftSnapped = true;
            return;
        }
        else if (w1BackEdge.EqualsAp(frontEdge, tolerance))
        {
            if (_mouseCoef < 0.5f)
            {
                this.startShift = _w.thisTransform.forward * (w1BackEdge.magnitude - _w.width * 0.5f);
                _shiftSnapped = true;
                return;
            }
            this.endShift = _w.thisTransform.forward * (w1BackEdge.magnitude - _w.width * 0.5f);
            _shiftSnapped = true;
            return;
        }
        else
        {
            // No pair within tolerance: the shift stays as SetShift computed it and the flag stays
            // false.
            if (!w1BackEdge.EqualsAp(backEdge, tolerance))
            {
                return;
            }
            if (_mouseCoef < 0.5f)
            {
                this.startShift = -_w.thisTransform.forward * (w1BackEdge.magnitude - _w.width * 0.5f);
                _shiftSnapped = true;
                return;
            }
            this.endShift = -_w.thisTransform.forward * (w1BackEdge.magnitude - _w.width * 0.5f);
            _shiftSnapped = true;
            return;
        }
    }

    /// <summary>
    /// Queues a GL.LINES preview of the shifted faces: shiftColor normally, dragHintColor once a
    /// snap matched.
    /// </summary>
    public void DrawLineBorder()
    {
        GLDrawer.AddDrawer(delegate
        {
            GL.Begin(1);
            if (!this.shiftSnapped)
            {
                GL.Color(UGlobalParameters.handler.shiftColor);
            }
            else
            {
                GL.Color(UGlobalParameters.handler.dragHintColor);
            }
            if (this.curve)
            {
                // Curved walls get four 0.3-long ticks, each ending at a corner point and pointing
                // back along the first or last border segment; both borders need at least two
                // points.
                this.currSquare = (this.rightBorder[1] - this.rightBorder[0]).normalized;
                GL.Vertex(this.p1 - this.currSquare * 0.3f);
                GL.Vertex(this.p1);
                this.currSquare = (this.leftBorder[1] - this.leftBorder[0]).normalized;
                GL.Vertex(this.p2 - this.currSquare * 0.3f);
                GL.Vertex(this.p2);
                this.currSquare = (this.rightBorder[this.rightBorder.Count - 2] - this.rightBorder[this.rightBorder.Count - 1]).normalized;
                GL.Vertex(this.p4 - this.currSquare * 0.3f);
                GL.Vertex(this.p4);
                this.currSquare = (this.leftBorder[this.leftBorder.Count - 2] - this.leftBorder[this.leftBorder.Count - 1]).normalized;
                GL.Vertex(this.p3 - this.currSquare * 0.3f);
                GL.Vertex(this.p3);
            }
            else
            {
                // For straight walls currSquare is zero, so the ±0.3 terms vanish and each face
                // line runs between the shifted end points at ±width/2 along forward.
                this.currSquare = Vector3.zero;
                GL.Vertex(this.pointEnd.thisTransform.position + this.endShift + this.thisTransform.forward * this.width * 0.5f + this.currSquare * 0.3f);
                GL.Vertex(this.pointStart.thisTransform.position + this.startShift + this.thisTransform.forward * this.width * 0.5f - this.currSquare * 0.3f);
                GL.Vertex(this.pointEnd.thisTransform.position + this.endShift - this.thisTransform.forward * this.width * 0.5f + this.currSquare * 0.3f);
                GL.Vertex(this.pointStart.thisTransform.position + this.startShift - this.thisTransform.forward * this.width * 0.5f - this.currSquare * 0.3f);
            }
            GL.End();
        });
    }
    /// <summary>
    /// Until this is called, DrawPerila keeps drawing the cached geometry even if the wall changed.
    /// </summary>
    private void DropDrawPerilaPoints()
    {
        this.perilaPointsForDraw = null;
    }
    /// <summary>
    /// Plan railing: points about one unit apart, a 0.06-wide rail between consecutive points and a
    /// 0.1 square post at each, then thin outlines in wallColor. Points are built only while the
    /// cache is null.
    /// </summary>
    private void DrawPerila()
    {
        Vector3 step = Vector3.Normalize(this.EndPointWithShift - this.StartPointWithShift);
        Vector3 n = step.normalized;
        Vector3 forward = this.thisTransform.forward;
        Vector3 startPointWithShift = this.StartPointWithShift;
        // Segments = floor(length + 0.1) clamped to 1..100, sharing the length evenly. Example
        // length 3.95: 4 segments of 0.9875; length 0.5: one segment of 0.5.
        float lengthWithMargin = this.length + 0.1f;
        float segmentCount = Mathf.Clamp(Mathf.Floor(lengthWithMargin), 1f, 100f);
        float segmentLength = (lengthWithMargin - 0.1f) / segmentCount;
        step *= segmentLength;
        if (this.perilaPointsForDraw == null)
        {
            if (!this.curve)
            {
                this.perilaPointsForDraw = new List<Vector3>();
                // segmentCount points from the start, then the exact end point, so segmentCount +
                // 1 points.
                for (int i = 0; i < (int)segmentCount; i++)
                {
                    this.perilaPointsForDraw.Add(startPointWithShift + step * (float)i);
                }
                this.perilaPointsForDraw.Add(this.EndPointWithShift);
            }
            else
            {
                this.perilaPointsForDraw = this.PointsForPerila(segmentLength, Vector3.zero);
            }
        }
        GLDrawer.AddDrawer(delegate
        {
            if (this.thisRenderLocal == null || this.thisTransform == null || this.perilaPointsForDraw == null)
            {
                return;
            }
            float halfThickness = 0.005f;
            Vector3 side = this.thisTransform.forward;
            Vector3 dir = n;
            GL.Begin(7);
            GL.Color(this.thisRenderer.sharedMaterial.color);
            for (int j = 0; j < this.perilaPointsForDraw.Count; j++)
            {
                // End points use the overall chord direction n; inner points use the direction
                // between their neighbours, so posts turn with curves.
                if (j == this.perilaPointsForDraw.Count - 1)
                {
                    dir = n;
                }
                else if (j == 0)
                {
                    dir = n;
                }
                else
                {
                    dir = (this.perilaPointsForDraw[j + 1] - this.perilaPointsForDraw[j - 1]).normalized;
                }
                side = Vector3.Cross(dir, Vector3.up);
                if (j < this.perilaPointsForDraw.Count - 1)
                {
                    GL.Vertex(this.perilaPointsForDraw[j] + side * 0.03f);
                    GL.Vertex(this.perilaPointsForDraw[j] - side * 0.03f);
                    GL.Vertex(this.perilaPointsForDraw[j + 1] - side * 0.03f);
                    GL.Vertex(this.perilaPointsForDraw[j + 1] + side * 0.03f);
                }
                GL.Vertex(this.perilaPointsForDraw[j] + side * 0.05f - dir * 0.05f);
                GL.Vertex(this.perilaPointsForDraw[j] - side * 0.05f - dir * 0.05f);
                GL.Vertex(this.perilaPointsForDraw[j] - side * 0.05f + dir * 0.05f);
                GL.Vertex(this.perilaPointsForDraw[j] + side * 0.05f + dir * 0.05f);
            }
            // Second pass: thin outline quads around each post and along the rail's long edges,
            // offset by halfThickness 0.005 along forward and dir.
            GL.Color(UGlobalParameters.handler.wallColor);
            for (int j = 0; j < this.perilaPointsForDraw.Count; j++)
            {
                if (j == this.perilaPointsForDraw.Count - 1)
                {
                    dir = n;
                }
                else if (j == 0)
                {
                    dir = n;
                }
                else
                {
                    dir = (this.perilaPointsForDraw[j + 1] - this.perilaPointsForDraw[j - 1]).normalized;
                }
                side = Vector3.Cross(dir, Vector3.up);
                Vector3 corner1 = this.perilaPointsForDraw[j] + side * 0.05f - dir * 0.05f;
                Vector3 corner2 = this.perilaPointsForDraw[j] + side * 0.05f + dir * 0.05f;
                Vector3 corner3 = this.perilaPointsForDraw[j] - side * 0.05f + dir * 0.05f;
                Vector3 corner4 = this.perilaPointsForDraw[j] - side * 0.05f - dir * 0.05f;
                GL.Vertex(corner1 + (forward - dir) * halfThickness);
                GL.Vertex(corner2 + (forward + dir) * halfThickness);
                GL.Vertex(corner2 + (-forward + dir) * halfThickness);
                GL.Vertex(corner1 - (forward + dir) * halfThickness);
                GL.Vertex(corner2 + (forward + dir) * halfThickness);
                GL.Vertex(corner3 + (-forward + dir) * halfThickness);
                GL.Vertex(corner3 - (forward + dir) * halfThickness);
                GL.Vertex(corner2 + (forward - dir) * halfThickness);
                GL.Vertex(corner3 + (-forward + dir) * halfThickness);
                GL.Vertex(corner4 - (forward + dir) * halfThickness);
                GL.Vertex(corner4 + (forward - dir) * halfThickness);
                GL.Vertex(corner3 + (forward + dir) * halfThickness);
                GL.Vertex(corner4 - (forward + dir) * halfThickness);
                GL.Vertex(corner1 + (forward - dir) * halfThickness);
                GL.Vertex(corner1 + (forward + dir) * halfThickness);
                GL.Vertex(corner4 + (-forward + dir) * halfThickness);
                if (j < this.perilaPointsForDraw.Count - 1)
                {
                    corner1 = this.perilaPointsForDraw[j] + side * 0.03f + dir * 0.05f;
                    corner2 = this.perilaPointsForDraw[j + 1] + side * 0.03f - dir * 0.05f;
                    corner3 = this.perilaPointsForDraw[j + 1] - side * 0.03f - dir * 0.05f;
                    corner4 = this.perilaPointsForDraw[j] - side * 0.03f + dir * 0.05f;
                    GL.Vertex(corner1 + (forward - dir) * halfThickness);
                    GL.Vertex(corner2 + (forward + dir) * halfThickness);
                    GL.Vertex(corner2 + (-forward + dir) * halfThickness);
                    GL.Vertex(corner1 - (forward + dir) * halfThickness);
                    GL.Vertex(corner3 + (-forward + dir) * halfThickness);
                    GL.Vertex(corner4 - (forward + dir) * halfThickness);
                    GL.Vertex(corner4 + (forward - dir) * halfThickness);
                    GL.Vertex(corner3 + (forward + n) * halfThickness);
                }
            }
            GL.End();
        });
    }
    /// <summary>
    /// true always shows the renderer; false hides it only when both adjacent rooms exist with
    /// equal sType and showFloor, otherwise visibility is left unchanged.
    /// </summary>
    public void CheckForDrawGLOnPlan(bool _enable)
    {
        if (_enable)
        {
            this.thisRenderer.enabled = true;
            return;
        }
        if (this.roomForPart1 != null && this.roomForPart2 != null && this.roomForPart1.sType.Equals(this.roomForPart2.sType) && this.roomForPart1.showFloor == this.roomForPart2.showFloor)
        {
            this.thisRenderer.enabled = false;
        }
    }
    /// <summary>
    /// Moves the wall and its holes up by height (true) or down (false) in world space and sets
    /// glDrawVup to match. Moves are relative, so calls must alternate: two true calls lift twice.
    /// </summary>
    public void PrepareForPlan(bool prep)
    {
        Vector3 translation = Vector3.up * this.height * (float)(prep ? 1 : -1);
        this.glDrawVup = (prep ? Vector3.up * this.height : Vector3.zero);
        this.thisTransform.Translate(translation, Space.World);
        List<UFHole> holes = this.Holes;
        for (int i = 0; i < holes.Count; i++)
        {
            holes[i].transform.Translate(translation, Space.World);
        }
    }
    /// <summary>
    /// Both ends get the normal at t = 0 times _coef·width/2, without SetShift's clamp; width 0.2
    /// and coef 1 give 0.1 times the normal.
    /// </summary>
    public void SetMaxShift(float _coef)
    {
        Vector3 normal = this.GetNormal(0f);
        this.endShift = normal * _coef * this.width * 0.5f;
        this.startShift = normal * _coef * this.width * 0.5f;
    }
    /// <summary>
    /// Places splinePoint for an arc of radius r through both points. |r| is raised to at least
    /// half the chord plus 0.1 so the root stays real; the sign picks the side. The point sits
    /// twice the rise (|r| − centre-to-chord distance) from the chord midpoint. Example chord 4, r
    /// 3: distance ≈ 2.236, rise ≈ 0.764, offset ≈ 1.528; r 1 becomes 2.1.
    /// </summary>
    public void SetRadius(float r)
    {
        this.curve = true;
        float magnitude = (this.pointEnd.thisTransform.position - this.pointStart.thisTransform.position).magnitude;
        r = Mathf.Sign(r) * Mathf.Max(Mathf.Abs(r), magnitude * 0.5f + 0.1f);
        float centerToChord = Mathf.Sqrt(r * r - magnitude * magnitude * 0.25f);
        Vector3 a = Vector3.Cross(this.Direction, Vector3.up) * Mathf.Sign(r);
        this.splinePoint = (this.pointEnd.thisTransform.position + this.pointStart.thisTransform.position) * 0.5f + 2f * a * (Mathf.Abs(r) - centerToChord);
    }
    /// <summary>
    /// Recolours leftDr and rightDr, then picks one colour by priority: selected, hovered, balcony,
    /// uncut, default. sharedMaterial is changed, so every renderer sharing it changes too.
    /// </summary>
    public override void ChooseColor()
    {
        if (this == null || this.thisRenderer == null || this.thisRenderer.sharedMaterial == null)
        {
            return;
        }
        if (this.leftDr != null)
        {
            this.leftDr.ChooseColor();
        }
        if (this.rightDr != null)
        {
            this.rightDr.ChooseColor();
        }
        if (this.isSelected || this.msSelected)
        {
            this.thisRenderer.sharedMaterial.SetColor("_Color", UGlobalParameters.handler.selectedColor);
            return;
        }
        if (this.hovered)
        {
            this.thisRenderer.sharedMaterial.SetColor("_Color", UGlobalParameters.handler.hoverColor);
            return;
        }
        if (this.type == WallType.BalkonSimple)
        {
            // && binds tighter than ||, so a railing is white even without a glass lot.
            if (this.lot != null && this.lot.typeOnPlan == PlanObjectType.BalkonGlass || this.isRailing)
            {
                this.thisRenderer.sharedMaterial.SetColor("_Color", Color.white);
                return;
            }
            this.thisRenderer.sharedMaterial.SetColor("_Color", UGlobalParameters.handler.balkonWall);
            return;
        }
        else
        {
            // DontCut walls use uncutedColor except while a plan screenshot is in progress.
            if (this.DontCut && !ScreenShotManager.createPlanInProgress)
            {
                this.thisRenderer.sharedMaterial.SetColor("_Color", UGlobalParameters.handler.uncutedColor);
                return;
            }
            this.thisRenderer.sharedMaterial.SetColor("_Color", UGlobalParameters.handler.wallColor);
            return;
        }
    }
    public override void Hover()
    {
        base.Hover();
        // StartCoroutine runs the routine to its first yield at once, and this one never waits a
        // frame, so recolouring happens now.
        StartCoroutine(this.StartHover());
    }
    public override void UnHover()
    {
        base.UnHover();
        if (!this.DraggingMe())
        {
            this.ChooseColor();
        }
    }
    /// <summary>
    /// No recolour while a hole or point is hovered, wall editing is disabled, or anything is
    /// dragged.
    /// </summary>
    private IEnumerator StartHover()
    {
        if (HoleManager.hoveredHole != null || PlanManager.hoveredPoint != null || UGlobalParameters.DisableEditWalls)
        {
            yield break;
        }
        if (PlanManager.draggedObject == null)
        {
            this.ChooseColor();
        }
        yield break;
    }
    public override void Select()
    {
        base.Select();
        if (URGui.in2D)
        {
            base.SendMessage("DrawOptionControl", SendMessageOptions.DontRequireReceiver);
        }
        if (this.pointStart != null)
        {
            this.pointStart.NormalColorStatus = SimplePoint.OverrideNormalColor.AsStart;
            this.pointStart.SetSelectPrioritize = true;
        }
        if (this.pointEnd != null)
        {
            this.pointEnd.NormalColorStatus = SimplePoint.OverrideNormalColor.AsEnd;
            this.pointEnd.SetSelectPrioritize = true;
        }
        this.showSize = true;
        this.ChooseColor();
        // Numeric command-line input now sets this wall's width and rebuilds both joints; once the
        // wall is destroyed the handler clears itself.
        CommandLine.LastCommandFunction = delegate (float val)
        {
            if (this == null)
            {
                CommandLine.LastCommandFunction = null;
                return;
            }
            this.width = val;
            this.pointStart.RecalculateAllWalls(false);
            this.pointEnd.RecalculateAllWalls(false);
        };
    }
    /// <summary>
    /// Point markers are reset before base.Unselect; sizes are recounted only if the wall is not
    /// still multi-selected.
    /// </summary>
    public override void Unselect()
    {
        if (this.pointStart != null)
        {
            this.pointStart.NormalColorStatus = SimplePoint.OverrideNormalColor.None;
            this.pointStart.SetSelectPrioritize = false;
        }
        if (this.pointEnd != null)
        {
            this.pointEnd.NormalColorStatus = SimplePoint.OverrideNormalColor.None;
            this.pointEnd.SetSelectPrioritize = false;
        }
        base.Unselect();
        if (!this.msSelected)
        {
            this.CountLengthsAndUpdateSizeVisible(true);
        }
    }
    public override void SelectMS()
    {
        base.SelectMS();
        this.hovered = true;
        this.showSize = true;
        this.hovered = false;
        // Snapshot of width, height, lot and type at multi-selection.
        this.lastWidth = this.width;
        this.lastHeight = this.height;
        this.lastLot = this.lot;
        this.lastType = this.type;
    }
    public override void UnselectMS()
    {
        base.UnselectMS();
        this.CountLengthsAndUpdateSizeVisible(true);
    }
    public void CheckWrongWallObjects()
    {
    }
    private void OnEnable()
    {
        this.showSize = Plan2DFilter.showSize;
    }
    private bool DraggingMyPoints()
    {
        return this.DraggingMyPoints(PlanManager.draggedObject);
    }
    /// <summary>
    /// True only for a dragged UFPoint matching either end point's id; both points must be set.
    /// </summary>
    private bool DraggingMyPoints(DraggedObject _obj)
    {
        return _obj != null && _obj.type == DraggedObjectType.UFPoint && (this.pointEnd.id == _obj.id || this.pointStart.id == _obj.id);
    }
    private bool DraggingMe()
    {
        return this.DraggingMe(PlanManager.draggedObject);
    }
    private bool DraggingMe(DraggedObject _obj)
    {
        return _obj != null && _obj.id == this.id && _obj.type == DraggedObjectType.UFWall;
    }
    /// <summary>
    /// Only the wallWidth field is handled; unparsable text leaves the width unchanged.
    /// </summary>
    private void ChangeWidth(string _id, string _newWidth)
    {
        float width;
        if (_id == "wallWidth" && FUtilities.FloatTryParse(_newWidth, out width))
        {
            this.width = width;
            this.pointStart.RecalculateAllWalls(false);
            this.pointEnd.RecalculateAllWalls(false);
        }
    }
    /// <summary>
    /// No await, so the whole reset finishes before the returned task completes; height comes from
    /// the unlinkable default or the floor.
    /// </summary>
    protected override async Task ResetTransformationToDefault()
    {
        this.isDefault = true;
        this.width = UGlobalParameters.defaultWallWidth;
        this.height = (this.unlinkable ? PlanManager.UnlinkableWallDefaultHeight : this.myFloor.Height);
        this.includeToPlan = true;
        this.curve = false;
        this.lot = null;
        this.splinePoint = default(Vector3);
        this.startShift = Vector3.zero;
        this.endShift = Vector3.zero;
        this.pointEnd.RecalculateAllWalls(false);
        this.pointStart.RecalculateAllWalls(false);
        this.ChooseColor();
        this.ClearOptions();
        this.myFloor.ReBuildCommonFloor(false);
    }
    /// <summary>
    /// Scans t in 0.01 steps for the first point where MaxWidthOnWall reaches _width; 0 means
    /// either no match or a match at the start.
    /// </summary>
    public float CountPosForWidth(float _width)
    {
        for (float t = 0f; t <= 1f; t += 0.01f)
        {
            if (FUtilities.MaxWidthOnWall(this, this.PointOnThisWShift(t)) >= _width)
            {
                return t;
            }
        }
        return 0f;
    }
    /// <summary>
    /// With Unity's axes, a wall along +z and a point at +x gives cross.y = 1, so true means right
    /// of start→end seen from above; collinear points count as right.
    /// </summary>
    public bool IsPointByRight(Vector3 p)
    {
        Vector3 wallDir = (this.pointEnd.thisTransform.position - this.pointStart.thisTransform.position).normalized;
        Vector3 pointDir = (p - this.pointStart.thisTransform.position).normalized;
        return Vector3.Cross(wallDir, pointDir).y >= 0f;
    }
    /// <summary>
    /// If the nearest axis point is farther from either end than the wall's length, it lies beyond
    /// the wall and the nearer end's value (0 or 1) is returned; otherwise a Bézier search over
    /// start, splinePoint and end supplies it.
    /// </summary>
    public float CoefBOnThis(Vector3 _point)
    {
        Vector3 closest = FUtilities.MinDistToLinePos(this, _point);
        if ((closest - this.pointEnd.thisTransform.position).magnitude > (this.pointEnd.thisTransform.position - this.pointStart.thisTransform.position).magnitude || (this.pointStart.thisTransform.position - closest).magnitude > (this.pointEnd.thisTransform.position - this.pointStart.thisTransform.position).magnitude)
        {
            if ((closest - this.pointEnd.thisTransform.position).magnitude > (this.pointStart.thisTransform.position - closest).magnitude)
            {
                return 0f;
            }
            return 1f;
        }
        return BezjeInterp.ClosestPointToCubicBezier(_point, 100, 2, this.pointStart.thisTransform.position, this.splinePoint, this.pointEnd.thisTransform.position);
    }
    /// <summary>
    /// Otherwise the fraction is the distance from start over the length: length 4, nearest point 1
    /// from start → 0.25.
    /// </summary>
    public float CoefOnThis(Vector3 _point)
    {
        Vector3 closest = FUtilities.MinDistToLinePosN(this, _point);
        if ((closest - this.pointEnd.thisTransform.position).magnitude > (this.pointEnd.thisTransform.position - this.pointStart.thisTransform.position).magnitude || (this.pointStart.thisTransform.position - closest).magnitude > (this.pointEnd.thisTransform.position - this.pointStart.thisTransform.position).magnitude)
        {
            if ((closest - this.pointEnd.thisTransform.position).magnitude > (this.pointStart.thisTransform.position - closest).magnitude)
            {
                return 0f;
            }
            return 1f;
        }
        return (closest - this.pointStart.thisTransform.position).magnitude / (this.pointEnd.thisTransform.position - this.pointStart.thisTransform.position).magnitude;
    }
    /// <summary>
    /// Same clamp and ratio as CoefOnThis, but both ends are offset by their shifts.
    /// </summary>
    public float CoefOnThisWShift(Vector3 _point)
    {
        Vector3 closest = FUtilities.MinDistToLinePos(this, _point);
        if ((closest - (this.pointEnd.thisTransform.position + this.endShift)).magnitude > (this.pointEnd.thisTransform.position + this.endShift - (this.pointStart.thisTransform.position + this.startShift)).magnitude || (this.pointStart.thisTransform.position + this.startShift - closest).magnitude > (this.pointEnd.thisTransform.position + this.endShift - (this.pointStart.thisTransform.position + this.startShift)).magnitude)
        {
            if ((closest - (this.pointEnd.thisTransform.position + this.endShift)).magnitude > (this.pointStart.thisTransform.position + this.startShift - closest).magnitude)
            {
                return 0f;
            }
            return 1f;
        }
        else
        {
            return (closest - (this.pointStart.thisTransform.position + this.startShift)).magnitude / (this.pointEnd.thisTransform.position + this.endShift - (this.pointStart.thisTransform.position + this.startShift)).magnitude;
        }
    }
    /// <summary>
    /// curveSave picks the branch: straight walls project onto the shifted line, curves interpolate
    /// at the shifted coefficient.
    /// </summary>
    public Vector3 PointOnThisWOShift(Vector3 _point)
    {
        if (!this.curveSave)
        {
            return FUtilities.MinDistToLinePosWShift(this, _point);
        }
        return BezjeInterp.GetInterPosWShift(this, this.CoefOnThisWShift(_point));
    }
}
