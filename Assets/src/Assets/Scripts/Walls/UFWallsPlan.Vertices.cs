/*
 * Builds the plan geometry of one wall between its start and end points and derives the outlines
 * other code reads from it. CalculateVerts places and scales the wall transform and limits the end
 * shifts. It then builds the floor mesh and collider from the corner points p1..p4, updates
 * windows, doors, end colliders and render mode, and finally stores the closed contour. The
 * contour properties return that outline in the wall's own frame or split it into the p2 side and
 * the p4 side along the centerline. UpdatePlinthPoints turns the same corners, borders and hole
 * outlines into floor-level and top-level polylines for both sides and reports whether they
 * changed.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ProtoBuf;
using System.Xml.Serialization;
using UnityEngine.UI;

public partial class UFWallsPlan : WallsPlanObject
{
    /// <summary>
    /// Steps must run in this order: the transform is placed first because InverseTransformPoint
    /// below depends on it, and the shifts are clamped before CalculatePPoints uses them.
    /// </summary>
    public void CalculateVerts()
    {
        if (pointStart == null || pointEnd == null)
        {
            return;
        }
        if (thisTransform == null || pointStart.thisTransform == null || pointEnd.thisTransform == null)
            return;

         // A zero-length wall has no direction to face and would get a zero x scale, so nothing is
         // rebuilt for it.
         if (pointStart.thisTransform.localPosition == pointEnd.thisTransform.localPosition)
        {
            return;
        }

        drawedFlag = false;

        Vector3 wallVector = pointEnd.thisTransform.localPosition - pointStart.thisTransform.localPosition;
        // Midpoint of the wall, with y forced to 0. For example, start (0,0,0) and end (4,0,2)
        // give wallVector (4,0,2) and local position (2,0,1).
        tempVector3 = pointStart.thisTransform.localPosition + (0.5f * wallVector);
        thisTransform.localPosition = new Vector3(tempVector3.x, 0f, tempVector3.z);
        tempVector3 = wallVector.normalized;
        // The right axis is laid along the wall, with y dropped so the wall stays level even if
        // the two points differ in height.
        thisTransform.right = new Vector3(tempVector3.x, 0f,tempVector3.z);

        // A straight wall is stretched to its length on x and its width on z. A curved wall keeps
        // unit scale.
        if (curve == false)            
            thisTransform.localScale = new Vector3(
                wallVector.magnitude,
                thisTransform.localScale.y,
                width);
        else        
            thisTransform.localScale = Vector3.one;
        

        if (UGlobalParameters.disableLimitForWallShifts == false)
        {

            // Each shift is cut to half the wall width and keeps its direction. With width 0.2, an
            // endShift of length 0.3 becomes length 0.1.
            if (endShift.magnitude > width * 0.5f)
            {
                endShift = endShift.normalized * width * 0.5f;
            }

            if (startShift.magnitude > width * 0.5f)
            {
                startShift = startShift.normalized * width * 0.5f;
            }
        }

        // When the flag is set, p1..p4 are not recomputed here and must already be filled before
        // this call.
        if (SimplePoint.usePointPPPointsFind == false)
            CalculatePPoints();


        CountLengthsAndUpdateSizeVisible(true);

        MeshCreator mCreator;
        if (curveSave == false)
        {
            mCreator = new MeshCreator();
            mCreator.StartNew();
            // p1..p4 are stored in root2DObject space. They go to world space and then into this
            // transform's local space, so the mesh follows the transform's position, rotation and
            // scale.
            Vector3 cp1 = thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p1));
            Vector3 cp2 = thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p2));
            Vector3 cp3 = thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p3));
            Vector3 cp4 = thisTransform.InverseTransformPoint(myFloor.root2DObject.transform.TransformPoint(p4));
            Vector3 s = thisTransform.InverseTransformPoint(pointStart.thisTransform.position);
            Vector3 e = thisTransform.InverseTransformPoint(pointEnd.thisTransform.position);            

            // With the limit off, one quad spans the four corners. Otherwise the footprint is two
            // quads split along the start–end point line, one quad per side.
            if (UGlobalParameters.disableLimitForWallShifts == true)
                mCreator.AddSquare(cp1, cp2, cp3, cp4, Vector3.up);
            else
            {
                mCreator.AddSquare(s, cp2, cp3, e, Vector3.up);
                mCreator.AddSquare(cp1, s, e, cp4, Vector3.up);
            }



            // Thin vertical strips 0.01 deep hang below the two long edges (cp2–cp3 and cp1–cp4),
            // facing along the transform's forward axis.
            mCreator.AddSquare(cp3,
                cp2,
                cp2 - Vector3.up * 0.01f,
                cp3 - Vector3.up * 0.01f,
                thisTransform.forward);


            mCreator.AddSquare(cp1,
                cp4,
                cp4 - Vector3.up * 0.01f,
                cp1 - Vector3.up * 0.01f,
                thisTransform.forward);

        }
        else
        {
            mCreator = CreateSplineMesh();
        }
        MeshFilter f = CUtility.TryAddComponent<MeshFilter>(gameObject);
        f.sharedMesh = mCreator.Export(false, f.sharedMesh);


        // An existing collider gets the new mesh. When there is none, one is added, and any
        // exception from adding it is swallowed.
        MeshCollider m = gameObject.GetComponent<MeshCollider>();
        if (m != null)
        {
            m.sharedMesh = f.sharedMesh;
        }
        else
        {
            try
            {
               m =  gameObject.AddComponent<MeshCollider>();
            }
            catch (System.Exception eee)
            {
            }
        }

        // Openings are recalculated only after the wall transform and mesh are final.
        CalculateVertsWinDoors();

        // Each end collider sits at the middle of its end edge (p1–p2 or p3–p4) and lies along it.
        // If the two corners coincide, the direction is zero and the length falls back to 0.1.
        if (startCol != null)
        {
            startCol.position = (p1 + p2) * 0.5f;
            startCol.right = (p1 - p2).normalized;
            float l = 0.1f;
            if (p1 != p2)
            {
                l = (p1 - p2).magnitude;
            }
            startCol.localScale = new Vector3(l, 0.01f, 0f);
        }
        if (endCol != null)
        {
            endCol.position = (p3 + p4) * 0.5f;
            endCol.right = (p3 - p4).normalized;
            float l = 0.1f;
            if (p3 != p4)
            {
                l = (p3 - p4).magnitude;
            }
            endCol.localScale = new Vector3(l, 0.01f, 0f);
        }

        // Render mode is left unchanged while the wall is being dragged. A railing hides the mesh
        // and is drawn as a line instead.
        if (thisRenderer != null && draggingMe == false)
        {
            if (isRailing)
            {
                thisRenderer.enabled = false;
                drawGlLine = true;
            }
            else
            {
                thisRenderer.enabled = true;
                drawGlLine = false;
            }
        }

        UpdateShiftTransformPositions();

        wallContour = new List<Vector3>();

        // The curved outline runs start point, p2, the left border, p3, end point, p4, the right
        // border backwards, then p1. A border point at index 0 is skipped when it lies within 1e-6
        // of the point added just before it.
        if (curveSave)
        {
            //внешняя граница
            wallContour.Add(pointStart.MeanPositionWithShift);
            wallContour.Add(p2);
            for (int a = 0; a < leftBorder.Count; a++)
            {
                if (a == 0 && leftBorder[a].EqualsAp(wallContour[wallContour.Count - 1], 1e-06f) == true)
                    continue;
                wallContour.Add(leftBorder[a]);
            }
            wallContour.Add(p3);
            wallContour.Add(pointEnd.MeanPositionWithShift);
            wallContour.Add(p4);
            //внутренняя граница
            for (int a = rightBorder.Count - 1; a >= 0; a--)
            {
                if (a == 0 && rightBorder[a].EqualsAp(wallContour[wallContour.Count - 1], 1e-06f) == true)
                    continue;
                wallContour.Add(rightBorder[a]);
            }
            wallContour.Add(p1);
        }
        else
        {
            // The straight outline is a hexagon: start point, the p2–p3 side, end point, then the
            // p4–p1 side.
            wallContour.Add(pointStart.MeanPositionWithShift);
            wallContour.Add(p2);
            wallContour.Add(p3);
            wallContour.Add(pointEnd.MeanPositionWithShift);
            wallContour.Add(p4);
            wallContour.Add(p1);
        }
        // The outline returned by the intersection check replaces the built contour.
        wallContour = CalcAreaFromPoint.CheckForIntersections(wallContour);


        DropDrawPerilaPoints();

    }

    /// <summary>
    /// Converts the stored contour into the wall's frame. The inverse TRS uses unit scale, so
    /// lengths stay in world units even though the transform is stretched to the wall length.
    /// Consecutive equal points are dropped, and the result is null until the contour exists.
    /// </summary>
    public List<Vector3> WallContour
    {
        get
        {
            if (wallContour == null || thisTransform == null)
            {
                return null;
            }

            Matrix4x4 m = Matrix4x4.TRS(thisTransform.localPosition, thisTransform.rotation, Vector3.one).inverse;

            List<Vector3> res = new List<Vector3>();

            for (int a = 0; a < wallContour.Count; a++)
            {
                res.AddIfLastNotEqual(m.MultiplyPoint(wallContour[a]));
            }



            return res;
        }
    }
    /// <summary>
    /// Returns the stored list itself, so changes made by the caller alter the wall's contour.
    /// </summary>
    public List<Vector3> WallLocalContour
    {
        get
        {
            return wallContour;
        }
    }

    /// <summary>
    /// Half of the wall on the p4/p1 side. In the curved case it runs P4Valid, the right border
    /// backwards, P1Valid, the start point, then the midpoints of each left/right border pair as
    /// the centerline, and adds the end point unless it is already present. Each leftBorder index
    /// is also read from rightBorder.
    /// </summary>
    public List<Vector3> WallPart2Contour
    {
        get
        {
            List<Vector3> result = new List<Vector3>();
            if (curveSave)
            {
                result.Add(P4Valid);
                for (int a = rightBorder.Count - 1; a >= 0; a--)
                {
                    result.AddIfLastNotEqual(rightBorder[a]);
                }
                result.AddIfLastNotEqual(P1Valid);
                result.Add(pointStart.MeanPositionWithShift);
                for (int a = 0; a < leftBorder.Count; a++)
                {
                    result.AddIfLastNotEqual((leftBorder[a] + rightBorder[a]) * 0.5f);
                }
                result.AddIfNotContains(pointEnd.MeanPositionWithShift);

            }
            else
            {
                // The straight half is the quad end point, P4Valid, P1Valid, start point.
                result.Add(pointEnd.MeanPositionWithShift);
                result.Add(P4Valid);
                result.Add(P1Valid);

                result.Add(pointStart.MeanPositionWithShift);
            }
            return result;
        }
    }
    /// <summary>
    /// Mirror of WallPart2Contour for the p2/p3 side. It walks the left border forward to P3Valid
    /// and the end point, then comes back along the centerline to the start point.
    /// </summary>
    public List<Vector3> WallPart1Contour
    {
        get
        {
            List<Vector3> result = new List<Vector3>();
            if (curveSave)
            {
                result.Add(P2Valid);
                for (int a = 0; a < leftBorder.Count; a++)
                {
                    result.AddIfLastNotEqual(leftBorder[a]);
                }
                result.AddIfLastNotEqual(P3Valid);
                result.Add(pointEnd.MeanPositionWithShift);
                for (int a = leftBorder.Count - 1; a >= 0; a--)
                {
                    result.AddIfLastNotEqual((leftBorder[a] + rightBorder[a]) * 0.5f);
                }
                result.AddIfNotContains(pointStart.MeanPositionWithShift);
            }
            else
            {
                result.Add(pointStart.MeanPositionWithShift);
                result.Add(P2Valid);
                result.Add(P3Valid);
                result.Add(pointEnd.MeanPositionWithShift);
            }
            return result;
        }
    }

    public override bool IsOutOfLimit
    {
        get
        {
            // A wall without both endpoint transforms is never reported as out of limit. Otherwise
            // either endpoint being out is enough.
            if (pointEnd == null || pointStart == null || pointStart.thisTransform == null || pointEnd.thisTransform == null)
            {
                return false;
            }
            return SpaceLimiter.OutOfLimit(pointEnd.thisTransform.localPosition, false) || SpaceLimiter.OutOfLimit(pointStart.thisTransform.localPosition, false);
        }
    }

    public void CalculateVertsWinDoors()
    {
        if ((_windows != null))
        {
            for (int a = 0; a < _windows.Count; a++)
            {
                _windows[a].CalculateVerts();
            }
        }
        if ((_doors != null))
        {
            for (int d = 0; d < _doors.Count; d++)
            {
                _doors[d].CalculateVerts();
            }
        }
    }

    /// <summary>
    /// Resets the corners to zero and the rn values to one, then lets FindPoints fill each end's
    /// pair from its point: p1/p2 at the start and p3/p4 at the end. The start end also requires a
    /// non-null walls list, but the end end does not.
    /// </summary>
    public void CalculatePPoints()
    {
        p1 = Vector3.zero;
        p2 = Vector3.zero;
        p3 = Vector3.zero;
        p4 = Vector3.zero;

        rn1 = Vector3.one;
        rn2 = Vector3.one;
        rn3 = Vector3.one;
        rn4 = Vector3.one;

        if ((pointStart != null) && (pointStart.walls != null))
        {
            FindPoints(ref p1, ref p2, ref p1x, ref p2x, ref rn1, ref rn2, ref pointStart);
        }
        if ((pointEnd != null))
        {
            FindPoints(ref p3, ref p4, ref p3x, ref p4x, ref rn3, ref rn4, ref pointEnd);
        }

        // Without a floor, the corners keep whatever FindPoints produced, still with their y
        // values, and the collider and rebuild flag are not touched.
        if (myFloor == null)
            return;

        if (myFloor.root2DObject == null)
        {
            myFloor.CreateRoots();
        }

        p1.y = 0;
        p2.y = 0;
        p3.y = 0;
        p4.y = 0;



        RecalculateAdditionalCollider();
        collided = CheckCollided();
        NeedReduild3D = true;


    }

    /// <summary>
    /// The same tail steps as CalculatePPoints without recomputing the corners, for when p1..p4
    /// were already set some other way.
    /// </summary>
    public void CalculateAdditionalPPoints()
    {
        if (myFloor == null)
            return;

        if (myFloor.root2DObject == null)
        {
            myFloor.CreateRoots();
        }

        p1.y = 0;
        p2.y = 0;
        p3.y = 0;
        p4.y = 0;

        RecalculateAdditionalCollider();
        collided = CheckCollided();
        NeedReduild3D = true;
    }



    /*Поиск пересечения линии строительной по нормали
 с линиями другой стены в локальных координатах _p1, _n - относительно _p1*/
    Vector3 GetBorderCrossPoint(Vector3 _p1, Vector3 _n, List<Vector3> _border, out int i1, out int i2)
    {
        // Casts a line through _p1 along ±_n and tests each consecutive pair of border points. The
        // first crossing found wins, its segment indices go out, and its y is reset to _p1.y. With
        // no crossing, both indices stay -1. A border with fewer than two points returns _p1
        // unchanged.
        i1 = i2 = -1;

        Vector3 res = _p1;

        PLine normal = new PLine(_p1 - _n,
                            _p1,
                            _p1 + _n, false);


        for (int a = 0; a < _border.Count - 1; a++)
        {
            PLine border = new PLine(_border[a],
                            default(Vector3),
                            _border[a + 1], false);

            if (Intersections.LinesIntersect(normal, border, 0f, out res))
            {
                i1 = a;
                i2 = a + 1;
                res.y = _p1.y;
                break;
            }
        }

        return res;
    }

    public bool UpdatePlinthPoints()
    {
        Vector3 adds = Vector3.zero;
        Vector3 p2xx = p2x + adds;
        Vector3 p1xx = p1x + adds;
        Vector3 p3xx = p3x + adds;
        Vector3 p4xx = p4x + adds;
        Vector3 p2xb = p2 + adds;
        Vector3 p1xb = p1 + adds;
        Vector3 p3xb = p3 + adds;
        Vector3 p4xb = p4 + adds;


        List<UFHole> myHoles = Holes;

        List<Vector3> q1 = new List<Vector3>();
        List<Vector3> q2 = new List<Vector3>();
        List<Vector3> q3 = new List<Vector3>();
        List<Vector3> q4 = new List<Vector3>();
        List<Vector3> nq1 = new List<Vector3>();
        List<Vector3> nq2 = new List<Vector3>();
        List<Vector3> nq3 = new List<Vector3>();
        List<Vector3> nq4 = new List<Vector3>();

        if ((myHoles != null) && (myHoles.Count > 0))
        {
            // Holes are ordered by startPointDist, lowest first, because the comparison returns
            // the sign of the difference: -1, 0 or 1.
            myHoles.Sort(new System.Comparison<UFHole>((a, b) => { return (int)Mathf.Sign(a.startPointDist - b.startPointDist); }));


            for (int f = 0; f < myHoles.Count; f++)
            {
                // The plinth option is read before the hidden check, and hidden holes add nothing.
                bool buildplunth = myHoles[f].GetOption("b_BuildPlinthIn", false);

                if (myHoles[f].HiddenByGroup == true)
                {
                    continue;
                }
                myHoles[f].UpdateContourPoints();
                // Offset of half the wall thickness along the hole's forward axis. When the option
                // is on, each cut point gets a short segment from the side line into the opening:
                // plus cross on the left side, minus cross on the right.
                Vector3 cross = myHoles[f].myWall.width * 0.5f * myHoles[f].forward;
                float width = myHoles[f].LeftPladbandLineWidth;
                int _t1;
                int i1, i2;
                // An edge of the left hole outline counts as a floor edge when both its ends are
                // within 0.05 of y 0, and as a top edge when both are within 0.05 of height. With
                // height 2.7, ends at y 0.03 and 0.0 make a floor edge, and ends at 2.68 and 2.7
                // make a top edge. A matched edge advances the index an extra step, so the next
                // edge, which starts at this one's end, is skipped.
                for (_t1 = 0; _t1 < myHoles[f].poHolesl.Count; _t1++)
                {
                    Vector3 vEdge = myHoles[f].poHolesl[_t1];
                    Vector3 vEdgeNext = myHoles[f].poHolesl[TriangulatorD.GetCircleIndex(_t1 + 1, myHoles[f].poHolesl.Count)];
                    if (vEdge.y <= 0.05f)
                    {
                        if (vEdgeNext.y <= 0.05f)
                        {
                            vEdge.y = vEdgeNext.y = 0;
                            Vector3 n = myHoles[f].thisTransform.forward;
                            Vector3 dir = Vector3.Normalize(vEdgeNext - vEdge);
                            // The edge ends are pushed outward along the edge by the trim width
                            // before being projected onto the p2x–p3x line. On a curved wall, the
                            // unpushed end is instead intersected with the left border along the
                            // hole's forward axis.
                            Vector3 glPoint = curve
                                ? GetBorderCrossPoint(vEdge, n,
                                                        leftBorder, out i1, out i2)
                                : FUtilities.ClosestPointOnLine(p2x, p3x, vEdge - dir * width);

                            q1.Add(glPoint);
                            if (buildplunth == true)
                            {
                                nq1.Add(glPoint);
                                nq1.Add(glPoint + cross);
                            }

                            Vector3 glPoint1 = curve
                                ? GetBorderCrossPoint(vEdgeNext, n,
                                                        leftBorder, out i1, out i2)
                                : FUtilities.ClosestPointOnLine(p2x, p3x, vEdgeNext + dir * width);
                            q1.Add(glPoint1);
                            if (buildplunth == true)
                            {
                                nq1.Add(glPoint1);
                                nq1.Add(glPoint1 + cross);
                            }
                            _t1++;
                        }
                    }
                    else if (vEdge.y >= height - 0.05f && vEdgeNext.y >= height - 0.05f)
                    {
                        // On a curved wall, y is flattened to 0 so the point is matched against
                        // the floor-level border and then raised by height. A straight wall
                        // projects directly onto the p2x–p3x line lifted to height.
                        vEdge.y = vEdgeNext.y = (curve ? 0 : height);
                        Vector3 dir = Vector3.Normalize(vEdgeNext - vEdge);
                        Vector3 glPoint = curve ? FUtilities.ClosestPointOnLine(leftBorder, vEdge - dir * width) + Vector3.up * height
                            : FUtilities.ClosestPointOnLine(new Vector3(p2x.x, height, p2x.z),
                                                new Vector3(p3x.x, height, p3x.z), vEdge - dir * width);
                        q2.Add(glPoint);
                        if (buildplunth == true)
                        {
                            nq2.Add(glPoint);
                            nq2.Add(glPoint + cross);
                        }
                        Vector3 glPoint1 = curve ? FUtilities.ClosestPointOnLine(leftBorder, vEdgeNext + dir * width) + Vector3.up * height
                            : FUtilities.ClosestPointOnLine(new Vector3(p2x.x, height, p2x.z), new Vector3(p3x.x, height, p3x.z),
                                            vEdgeNext + dir * width);

                        q2.Add(glPoint1);
                        if (buildplunth == true)
                        {
                            nq2.Add(glPoint1);
                            nq2.Add(glPoint1 + cross);
                        }
                        _t1++;
                    }
                }

                // The right side repeats the left pass with the right trim width, the right hole
                // outline, the p1x–p4x line, the right border and a negated cross.
                width = myHoles[f].RightPladbandLineWidth;
                for (int _t2 = 0; _t2 < myHoles[f].poHolesr.Count; _t2++)
                {
                    Vector3 vEdge = myHoles[f].poHolesr[_t2];
                    Vector3 vEdgeNext = myHoles[f].poHolesr[TriangulatorD.GetCircleIndex(_t2 + 1, myHoles[f].poHolesr.Count)];
                    if (vEdge.y <= 0.05f)
                    {
                        if (vEdgeNext.y <= 0.05f)
                        {

                            vEdge.y = vEdgeNext.y = 0;
                            Vector3 n = myHoles[f].thisTransform.forward;
                            Vector3 dir = Vector3.Normalize(vEdgeNext - vEdge);


                            Vector3 glPoint = curve
                                ? GetBorderCrossPoint(vEdge, n,
                                                    rightBorder, out i1, out i2)
                                : FUtilities.ClosestPointOnLine(p1x, p4x, vEdge - dir * width);

                            q3.Add(glPoint);
                            if (buildplunth == true)
                            {
                                nq3.Add(glPoint);
                                nq3.Add(glPoint - cross);
                            }
                            Vector3 glPoint1 = curve
                                ? GetBorderCrossPoint(vEdgeNext, n,
                                                    rightBorder, out i1, out i2)
                                : FUtilities.ClosestPointOnLine(p1x, p4x,
                                                vEdgeNext + dir * width);
                            q3.Add(glPoint1);
                            if (buildplunth == true)
                            {
                                nq3.Add(glPoint1);
                                nq3.Add(glPoint1 - cross);
                            }
                            _t2++;
                        }
                    }
                    else if (vEdge.y >= height - 0.05f && vEdgeNext.y >= height - 0.05f)
                    {
                        vEdge.y = vEdgeNext.y = (curve ? 0 : height);
                        Vector3 dir = Vector3.Normalize(vEdgeNext - vEdge);
                        Vector3 glPoint = curve ? FUtilities.ClosestPointOnLine(rightBorder, vEdge - dir * width) + Vector3.up * height
                            : FUtilities.ClosestPointOnLine(new Vector3(p1x.x, height, p1x.z), new Vector3(p4x.x, height, p4x.z), vEdge - dir * width);
                        q4.Add(glPoint);
                        if (buildplunth == true)
                        {
                            nq4.Add(glPoint);
                            nq4.Add(glPoint - cross);
                        }
                        Vector3 glPoint1 = curve ? FUtilities.ClosestPointOnLine(rightBorder, vEdgeNext + dir * width) + Vector3.up * height
                            : FUtilities.ClosestPointOnLine(new Vector3(p1x.x, height, p1x.z), new Vector3(p4x.x, height, p4x.z), vEdgeNext + dir * width);
                        q4.Add(glPoint1);
                        if (buildplunth == true)
                        {
                            nq4.Add(glPoint1);
                            nq4.Add(glPoint1 - cross);
                        }
                        _t2++;
                    }
                }


            }

        }


        List<Vector3> liq1 = new List<Vector3>();
        List<Vector3> liq2 = new List<Vector3>();
        List<Vector3> liq3 = new List<Vector3>();
        List<Vector3> liq4 = new List<Vector3>();

        Vector3 newStartPoint = pointStart.thisTransform.position + startShift;
        Vector3 newEndPoint = pointEnd.thisTransform.position + endShift;

        // Curved walls add inner border vertices as doubled break points. For a border of 5
        // points, the list receives 1, (1,2), (2,3), 3, which is every inner vertex twice, so the
        // count stays even. The border must have at least two points for index 1.
        if (curve)
        {
            q1.Add(leftBorder[1]);
            q3.Add(rightBorder[1]);

            for (int a = 1; a < leftBorder.Count - 2; a++)
            {
                q1.Add(leftBorder[a]);
                q1.Add(leftBorder[a + 1]);
                q3.Add(rightBorder[a]);
                q3.Add(rightBorder[a + 1]);
            }
            q1.Add(leftBorder[leftBorder.Count - 2]);
            q3.Add(rightBorder[leftBorder.Count - 2]);
        }
        // Cut points are reordered by SortByLongFromPoint, using the side's start corner as the
        // reference, before they are framed by the corners.
        q1 = UFWallsSolid.SortByLongFromPoint(q1, p2xb);
        q3 = UFWallsSolid.SortByLongFromPoint(q3, p1xb);

        // Only an even count of left-side floor cuts fills both floor lists; otherwise they hold
        // just the hole segments added below. With one door cutting at a and b, the p2 side
        // becomes p2x, a, b, p3x, so read in pairs it gives p2x–a and b–p3x. The parity of the
        // right-side cuts is not checked.
        if (q1.Count % 2 == 0)
        {
            liq2.Add(p2xx);
            liq2.AddRange(q1);
            liq2.Add(p3xx);

            liq1.Add(p1xx);
            liq1.AddRange(q3);
            liq1.Add(p4xx);

            // After reversal, an end point shared with no other wall adds the end-cap pair
            // p4x–p3x, and a free start point adds p1x–p2x. Both caps go only into the p2 side
            // list.
            liq2.Reverse();
            if (pointEnd.walls.Count == 1)
            {
                liq2.Add(p4xx);
                liq2.Add(p3xx);
            }
            if (pointStart.walls.Count == 1)
            {
                liq2.Add(p1xx);
                liq2.Add(p2xx);
            }
        }
        liq2.AddRange(nq1);

        liq1.AddRange(nq3);

        // The top-level lists are built the same way, with every border point and corner lifted by
        // height.
        if (curve == true)
        {
            Vector3 upVector = Vector3.up * height;
            q2.Add(leftBorder[1] + upVector);
            q4.Add(rightBorder[1] + upVector);
            for (int a = 1; a < leftBorder.Count - 2; a++)
            {
                q2.Add(leftBorder[a] + upVector);
                q2.Add(leftBorder[a + 1] + upVector);
                q4.Add(rightBorder[a] + upVector);
                q4.Add(rightBorder[a + 1] + upVector);
            }
            q2.Add(leftBorder[leftBorder.Count - 2] + upVector);
            q4.Add(rightBorder[rightBorder.Count - 2] + upVector);
        }
        q2 = UFWallsSolid.SortByLongFromPoint(q2, p2xb + Vector3.up * height);
        q4 = UFWallsSolid.SortByLongFromPoint(q4, p1xb + Vector3.up * height);
        if (q2.Count % 2 == 0)
        {
            liq4.Add(p2xx + Vector3.up * height);
            liq4.AddRange(q2);
            liq4.Add(p3xx + Vector3.up * height);

            liq3.Add(p1xx + Vector3.up * height);
            liq3.AddRange(q4);
            liq3.Add(p4xx + Vector3.up * height);

            liq4.Reverse();
            if (pointEnd.walls.Count == 1)
            {
                liq4.Add(p4xx + Vector3.up * height);
                liq4.Add(p3xx + Vector3.up * height);
            }
            if (pointStart.walls.Count == 1)
            {
                liq4.Add(p2xx + Vector3.up * height);
                liq4.Add(p1xx + Vector3.up * height);
            }
        }

        liq4.AddRange(nq2);

        liq3.AddRange(nq4);

        // When lot is set, both top-level lists are emptied.
        if (lot != null)
        {
            liq4.Clear();
            liq3.Clear();
        }

        // If all four new lists match the stored ones within 1e-6, nothing is stored and false is
        // returned. Otherwise the p2-side lists go to the P1 fields, the p1-side lists go to the
        // P2 fields, and the method returns true.
        if (liq2.EqualsAp(plinthPointsP1, 1e-06f)
                && liq1.EqualsAp(plinthPointsP2, 1e-06f)
                && liq4.EqualsAp(plinthCeilPointsP1, 1e-06f)
                && liq3.EqualsAp(plinthCeilPointsP2, 1e-06f))
        {
            return false;
        }
        plinthPointsP1 = liq2;
        plinthPointsP2 = liq1;
        plinthCeilPointsP1 = liq4;
        plinthCeilPointsP2 = liq3;

        return true;
    }
}
