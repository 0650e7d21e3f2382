/*
 * Runs an interactive two-step tool that turns a clicked polyline into walls. StartBuildWalls is a
 * coroutine that first collects contour points from snapped cursor positions. It rejects positions
 * outside the space limit and positions whose new segment hits an existing 2D wall or crosses the
 * contour, and it accepts typed lengths through OnEnterInput. It then reads a thickness either
 * from the cursor's distance to a reference segment or from typed input. The contour is shifted by
 * half that thickness toward the chosen side and handed to BuildWalls, which reuses or creates
 * points, splits walls it lands on and joins consecutive points with walls, all recorded as one
 * undo step. Preview drawing is queued to GLDrawer each frame, and the tool restarts itself for
 * the next contour.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WallsByContourBuilder : MonoBehaviour
{
    /// <summary>
    /// Contour points of the current run, shared with OnEnterInput; replaced by an empty list at
    /// each start.
    /// </summary>
    static List<Vector3> points = null;
    /// <summary>
    /// Latest snapped cursor position; OnEnterInput uses it as the direction for a typed length.
    /// </summary>
    private static Vector3 p1 = Vector3.zero;
    /// <summary>
    /// Scratch 2D vectors holding (x, z), reused by IntersectWithPrevSegments.
    /// </summary>
    private static Vector2 _p1;
    private static Vector2 _p2;
    private static Vector2 _p3;
    private static Vector2 _p4;
    private static Vector2 _ps;
    /// <summary>
    /// Layer mask for 2D walls, looked up on first use; zero means it is not yet resolved.
    /// </summary>
    private static int mask2dObjects = 0;

    public static IEnumerator StartBuildWalls(Floor floor, int mask)
    {

        Color grey = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        Color perpendicularColor = ColorHelper.RGBFromHex("E756FA");
        p1 = Vector3.zero;
        Color pointColor = grey;
        Color lineColor = UGlobalParameters.handler.shiftColor;
        Vector3 saveRightMouseDownPos = Vector3.zero;
        points = new List<Vector3>();
        float wallSize = Mathf.Sqrt(2 * PlanManager.LastEditedWall.width * PlanManager.LastEditedWall.width);
        bool closed = false;
        float prevDist = 0f;
        bool updVal = false;

        

        bool allowFixFirstPoint = false;
        // Step one runs one iteration per frame until the contour is finished or dropped, or the
        // tool is interrupted.
        while (true)
        {
            PlanManager.enteredNewSize = 0f;
            yield return null;
            p1 = PlanManager.GetSnapedPosition(out _, mask, false, true, false, false, default, points);
            
            // A position is accepted only inside the space limit. Once points exist, its segment
            // from the last point must also miss 2D walls and not cross the earlier contour. The
            // wrong colour marks a rejected position.
            allowFixFirstPoint = !SpaceLimiter.OutOfLimit(p1);
            pointColor = allowFixFirstPoint ? grey : UGlobalParameters.handler.wrongColor;
            lineColor = allowFixFirstPoint ? UGlobalParameters.handler.shiftColor : UGlobalParameters.handler.wrongColor;
            DrawContour(points, pointColor, lineColor);
            DrawPoint(p1, pointColor);
            if (points.Count > 0)
            {
                // The crossing test needs two placed points, so while only one point exists just
                // the wall collision is checked.
                if (allowFixFirstPoint && !CheckForColid(points[points.Count - 1], p1) && (points.Count <= 1 || !IntersectWithPrevSegments(points, p1)))
                {

                }
                else
                {
                    allowFixFirstPoint = false;
                }

                lineColor = allowFixFirstPoint ? UGlobalParameters.handler.shiftColor : UGlobalParameters.handler.wrongColor;

                DrawLine(points[points.Count - 1], p1, lineColor);

            }
            // The press position is stored so that a right-button release ends the contour only
            // when the mouse moved less than 10 pixels. A longer right drag does not finish it.
            if (InputVCR.handler.GetMouseButtonDown(1))
            {

                saveRightMouseDownPos = InputVCR.handler.mousePosition;
            }



            if (InputVCR.handler.GetMouseButtonUp(1) && Vector3.Magnitude(saveRightMouseDownPos - InputVCR.handler.mousePosition) < 10)
            {
                lineColor = pointColor = UGlobalParameters.handler.shiftColor;
                break;
            }

            // Escape with no points leaves the tool. With points, it discards the contour and the
            // length input and keeps drawing.
            if (InputVCR.handler.GetKeyDown(KeyCode.Escape))
            {
                if (points.Count == 0)
                {
                    break;
                }
                else
                {
                    points.Clear();
                    PlanManager.DestroyInputForSize();

                }
            }

            // Switching to 3D, a construct lock or a stop request ends the coroutine without
            // building anything.
            if (URGui.in3D || URGui.ConstructLockStatus || PlanManager.StopBuildWalls)
            {
                yield break;
            }

            if (InputVCR.handler.GetMouseButtonDown(0))
            {
                // A left click on the interface ends step one just like a right click, so with two
                // or more points the thickness step still follows.
                if (FUtilities.IsPointOnInterface())
                {
                    break;
                }

                if (!allowFixFirstPoint)
                {
                    continue;
                }
                if (points.Count > 0)
                {
                    // A click within 0.001 of the first point closes the contour instead of adding
                    // a duplicate. Clicks on any other placed point are ignored.
                    if (points[0].EqualsAp(p1, 0.001f))
                    {
                        closed = true;
                        break;
                    }
                    if (InPoints(points, p1))
                    {
                        continue;
                    }
                }

                points.Add(p1);
                SnapsManager.AddGlobalPoint(p1);

                // The length input field appears with the first point and is kept positioned and
                // updated below.
                if (points.Count == 1)
                {
                    PlanManager.CreateInputForSize(LanguageManager.GetTranslateWord("78_length"));
                }
            }

            if (points.Count > 0)
            {
                // The distance from the last point to the cursor feeds the input field. updVal
                // marks whether that distance changed by more than 0.001 since the last value was
                // shown. Typed values go to OnEnterInput.
                float dist = Vector3.Magnitude(points[points.Count - 1] - p1);
                string text = FUtilities.FloatToString(dist, "0.00", true, "#0.###");
                updVal = false;
                if (Mathf.Abs(prevDist - dist) > 0.001f)
                {
                    prevDist = dist;
                    updVal = true;
                }
                PlanManager.UpdateInputForSizePosition(1, p1, points[points.Count - 1], 0.01f);
                PlanManager.InputHandler(text, updVal, OnEnterInput);
            }


            PlanManager.WatchScale();
        }

        // Fewer than two points cannot form a wall, so nothing is built.
        if (points.Count < 2)
        {
            yield break;
        }


        Debug.Log("End contour, goto step 2");

        Vector3[] _points = points.ToArray();

        // For an open contour the reference segment is the last drawn segment. For a closed
        // contour it is the closing segment from the last point back to the first. Its horizontal
        // normal gives the direction in which thickness is measured.
        Vector3 lastPoint = !closed ? _points[_points.Length - 1] : _points[0];
        Vector3 prevPoint = !closed ? _points[_points.Length - 2] : _points[_points.Length - 1];
        Vector3 cDist = lastPoint - prevPoint;
        Vector3 normal = Vector3.Cross(cDist.normalized, Vector3.up);

        Vector3 dist_from_normal = Vector3.zero;

        // Starting thickness is 0.1 on the normal's positive side.
        float width = 0.1f;
        float coef = 1f;

        bool resizing = true;
        float prevWidth = -1f;

        PlanManager.SetInputForSizeCaption(LanguageManager.GetTranslateWord("thickness"));
        // A typed thickness sets width and ends step two; the side still comes from coef.
        PlanManager.InputHandler(FUtilities.FloatToString(Mathf.Abs(width), "0.00", true, "#0.###"), updVal, (float newWidth) =>
             {
                 width = Mathf.Abs(newWidth);
                 resizing = false;
             });

        // Step two projects the cursor's offset from lastPoint onto the normal. The length of that
        // projection is the thickness, and the sign of its dot product with the normal picks the
        // side. Example: normal (0,0,1) and cursor offset (0.3,0,-0.2) give width 0.2 and coef -1.
        while (resizing)
        {
            PlanManager.UpdateInputForSizePosition(1, lastPoint, prevPoint, 0f);
            yield return null;
            updVal = false;
            dist_from_normal = Vector3.Project(PlanManager.GetSnapedPosition(out _, mask, false, true, false, false, default, points) - lastPoint, normal);
            width = dist_from_normal.magnitude;
            coef = Mathf.Sign(Vector3.Dot(dist_from_normal, normal));
            if (Mathf.Abs(prevWidth - width) > 0.001f)
            {
                prevWidth = width;
                updVal = true;
            }
            PlanManager.InputHandler(FUtilities.FloatToString(Mathf.Abs(width), "0.00", true, "#0.###"), updVal, (float newWidth) =>
            {
                width = Mathf.Abs(newWidth);
                resizing = false;
            });
            // A left click confirms the current width. If the click lands on the interface, the
            // contour is dropped instead.
            if (InputVCR.handler.GetMouseButtonDown(0))
            {
                if (FUtilities.IsPointOnInterface())
                {
                    yield break;
                }
                resizing = false;
            }

            // The preview shows the contour, an offset copy at the full signed thickness, and
            // either both closing segments or two end caps joining the copies. The perpendicular
            // line from the middle of the reference segment shows the measured offset.
            Vector3[] additionalLine = GUtilities.GetInnerPoints(_points, Vector3.up, closed, coef * width, 0f);
            DrawContour(_points, pointColor, lineColor);
            DrawContour(additionalLine, pointColor, lineColor);
            if (closed)
            {
                DrawLine(points[0], points[points.Count - 1], lineColor);
                DrawLine(additionalLine[0], additionalLine[additionalLine.Length - 1], lineColor);
            }
            else
            {
                DrawLine(points[0], additionalLine[0], lineColor);
                DrawLine(points[points.Count - 1], additionalLine[additionalLine.Length - 1], lineColor);
            }

            Vector3 mid = (lastPoint + prevPoint) * 0.5f;
            DrawLine(mid, mid + dist_from_normal, perpendicularColor);

            // Escape or any of the interruptions from step one abandons the contour, while a
            // right-button release builds with the current width.
            if (InputVCR.handler.GetKeyDown(KeyCode.Escape) || URGui.in3D || URGui.ConstructLockStatus || PlanManager.StopBuildWalls)
            {
                yield break;
            }
            if (InputVCR.handler.GetMouseButtonUp(1))
            {
                break;
            }
        }
        // Walls are centred on an offset of half the signed thickness, midway between the clicked
        // contour and the previewed copy.
        List<Vector3> pts = GUtilities.GetInnerPoints(_points, Vector3.up, closed, coef * width * 0.5f, 0f).ToList();
        AnalitycsSender.AddAction("workplane.createwall", "", true);
        // The floor state is captured before building and compared afterwards, so an undo entry is
        // added only when something changed.
        URFloorConstructChange ur = new URFloorConstructChange(floor);        
        yield return BuildWalls(floor, pts, closed, Mathf.Abs(width));
        ur.UpdateNewState();
        if (ur.HasChanges())
        {

            UndoRedo.InsertIntoUndoRedo(ur);
        }
        // Once this contour is built, the tool restarts for the next contour as a nested
        // coroutine.
        yield return StartBuildWalls(floor, mask);
    }

    static IEnumerator BuildWalls(Floor floor, List<Vector3> points, bool closed, float width)
    {
        Debug.LogWarning("BuildWalls");
        if (points == null || points.Count < 2)
        {
            yield break;
        }

        // End points of an open contour may shift along shiftDir, which points away from the
        // contour. For the first point it points backwards from the second point, and for the last
        // it points along the last segment. Interior points and all points of a closed contour
        // never shift.
        SimplePoint sp1 = AddPoint(floor, points[0], !closed, (points[0] - points[1]).normalized);
        SimplePoint sp2 = null;
        SimplePoint firstSP = sp1;

        // Waits a frame after the first point and after each wall, which spreads the build over
        // several frames.
        yield return null;
        for (int i = 1; i < points.Count; i++)
        {
            Vector3 pos = points[i];
            sp2 = AddPoint(floor, pos, i == points.Count - 1 && !closed, (pos - sp1.Position).normalized);
            AddWall(sp1, sp2, width);
            sp1 = sp2;
            yield return null;
        }
        // A closed contour gets a final wall from the last point back to the first.
        if (closed)
        {
            AddWall(sp2, firstSP, width);
        }

        PlanManager.DestroyInputForSize();
        yield return floor.ReBuildCommonFloorIE();
    }

    private static void AddWall(SimplePoint sp1, SimplePoint sp2, float width)
    {
        // Skips a second wall between points that already share one, which can happen when both
        // ends land on existing points.
        if (sp1.HasCommonWall(sp2))
        {
            return;
        }
        PlanManager.CreateWallBetweenTwoPoints(sp1, sp2, width);       
    }

    private static SimplePoint AddPoint(Floor floor, Vector3 pos, bool canShift = false, Vector3 shiftDir = default, float wallWidth = 0.01f)
    {
        // Callers leave wallWidth at 0.01, so the search radius is half the smaller of 0.01 and
        // PointScale. Lookup order is an existing point under pos, then for shiftable ends a point
        // reachable along shiftDir, then a wall under pos. A free point is created only when none
        // of these applies.
        float DETECT_RADIUS = Mathf.Min(wallWidth,SimplePoint.PointScale) * 0.5f;
        SimplePoint pointUnderClick = GetPointUnderPointInRadius(pos, DETECT_RADIUS);
        UFWallsPlan wallUnderClick = GetWallUnderPointInRadius(pos, DETECT_RADIUS);
                                      
        if( pointUnderClick == null & canShift )
        {   
            // The search reaches one wall width when a wall lies under pos, otherwise PointScale.
            pointUnderClick = GetPointByDirection(pos, shiftDir, wallUnderClick != null ? wallUnderClick.width: SimplePoint.PointScale);            
        }


        if (pointUnderClick != null)
        {
            return pointUnderClick;
        }

        if (wallUnderClick != null)
        {
            // On the wall's line, the point is made right at pos. Off the line, a shiftable end
            // goes where LineIntersect meets the wall with the segment from pos to one wall width
            // along shiftDir in the x-z plane, keeping pos's height. Either way, the wall is then
            // split at the new point using two fresh ids.
            if (FUtilities.PointOnLine(wallUnderClick.pointStart.Position, wallUnderClick.pointEnd.Position, pos, 1e-06f))
            {
                pointUnderClick = PlanManager.CreateNewPoint(wallUnderClick.myFloor, pos);
            }            
            else if(canShift)
            {
                Vector3 from = pos + shiftDir * wallUnderClick.width;
                Vector2 lineIntersection;
                if (UFWallsSolid.LineIntersect(wallUnderClick.pointStart.Position.x, wallUnderClick.pointStart.Position.z, wallUnderClick.pointEnd.Position.x, wallUnderClick.pointEnd.Position.z, pos.x, pos.z, from.x, from.z, out lineIntersection))
                {                    
                    pointUnderClick = PlanManager.CreateNewPoint(wallUnderClick.myFloor, new Vector3(lineIntersection.x, pos.y, lineIntersection.y));
                }
            }
            if (pointUnderClick != null)
            {
              
                int idWallStart = FUtilities.NewWallId;
                int idWallEnd = FUtilities.NewWallId;
                PlanManager.SplitWallByPoint(pointUnderClick, wallUnderClick, idWallStart, idWallEnd, false, false);
                return pointUnderClick;
            }
         
        }

        // Reached when nothing was found, or when the wall under pos could not be met.
        pointUnderClick = PlanManager.CreateNewPoint(floor, pos);

        return pointUnderClick;
    }

    static SimplePoint GetPointByDirection(Vector3 pos, Vector3 dir, float dist)
    {

        // Only colliders on the SimplePoint layer within dist along dir count.
        if (Physics.Raycast(new Ray(pos, dir), out RaycastHit hit, dist, 1 << LayerMask.NameToLayer("SimplePoint")))
        {
            return hit.transform.gameObject.GetComponent<SimplePoint>();
        }

        return null;
    }

    static SimplePoint GetPointUnderPointInRadius(Vector3 pos,float radius)
	{
        pos.y = 1; //height up of walls 
        {//We should point the point under 2D walls.
            // A sphere instead of a ray tolerates picking up to radius away from the point's
            // centre; the first SimplePoint hit within 10000 units is used.
            if (Physics.SphereCast(new Ray(pos, -Vector3.up), radius, out RaycastHit hit, 10000, 1 << LayerMask.NameToLayer("SimplePoint")))
            {

                return hit.transform.gameObject.GetComponent<SimplePoint>();
            }
        }


        return null;
    }

    public static UFWallsPlan GetWallUnderPointInRadius(Vector3 pos, float radius)
    {
        pos.y = 1; //height up of walls 
        {//We should point the point under 2D walls.
            // Same downward sphere cast on the 2DWalls layer. The hit is resolved through
            // CUtility.GetPOPObject, and the as cast yields null when it is not a UFWallsPlan.
            if (Physics.SphereCast(new Ray(pos, -Vector3.up), radius, out RaycastHit hit, 10000, 1 << LayerMask.NameToLayer("2DWalls")))
            {

                return CUtility.GetPOPObject(hit.transform.gameObject) as UFWallsPlan;
            }
        }


        return null;
    }

    static void OnEnterInput(float val)
    {
        // Places the next point at the typed distance from the last point toward the cursor.
        // Example: last point (0,0,0), cursor (3,0,4) and value 2 give (1.2,0,1.6). The same
        // checks as for clicks apply, and the camera recentres if the new point is off screen.
        Vector3 newPointV = points[points.Count - 1] + (p1 - points[points.Count - 1]).normalized * val;
        if (!SpaceLimiter.OutOfLimit(newPointV))
        {
            if (points.Count > 0 && PlanManager.CheckForColid(points[points.Count - 1], newPointV, 0f) || points.Count > 1 && IntersectWithPrevSegments(points, newPointV))
            {
                UITHintManager.ShowHintFromTranslation("action is impossible");
                return;
            }

            points.Add(newPointV);
            SnapsManager.AddGlobalPoint(newPointV);
            CenteringOnPointsIfNeed();
        }
        else
        {
            UITHintManager.ShowHintFromTranslation("action is impossible");
        }
    }

    static void CenteringOnPointsIfNeed()
	{
        Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);
        // Nothing happens while the newest point is on screen. Otherwise the camera centres on the
        // bounds of all points, padded by 0.5 and then by Expand(5), which adds 5 to each side
        // length.
        if (screenRect.Contains(CCamera.main.WorldToScreenPoint(points[points.Count - 1])))
        {
            return;
        }

        Bounds bound = new Bounds(points[0], Vector3.zero);
        for (int i = 1; i < points.Count; i++)
        {
            bound.Encapsulate(points[i]);
        }
        bound.size += Vector3.one * 0.5f;
        bound.Expand(5f);
        CameraControl.CentreCamera(bound);
    }

    static bool IntersectWithPrevSegments(List<Vector3> points, Vector3 p1)
    {
        Vector3 lastPoint = points[points.Count - 1];
        Vector3 secondPoint = points[points.Count - 2];
        // First rejects a p1 lying on the last segment: the two distances through p1 then add up
        // to that segment's length within 0.001. Example: points (0,0,0) then (2,0,0) and p1
        // (1,0,0) give 1 + 1 = 2. Needs at least two points, and both callers check this first.
        if ((secondPoint - lastPoint).magnitude.Approximately((lastPoint - p1).magnitude + (p1 - secondPoint).magnitude, 0.001f))
        {
            return true;
        }

        _p4.x = lastPoint.x;
        _p4.y = lastPoint.z;
        _ps.x = points[0].x;
        _ps.y = points[0].z;

        // Next, the new segment from the last point to p1 is tested against every contour segment
        // in the x-z plane. A hit at the last point is the shared joint and a hit at the first
        // point is how a contour closes, so both are allowed. Any other hit is a crossing.
        for (int i = 0; i < points.Count - 1; i++)
        {
            _p1.x = points[i].x;
            _p1.y = points[i].z;
            _p2.x = points[i + 1].x;
            _p2.y = points[i + 1].z;

            _p3.x = p1.x;
            _p3.y = p1.z;

            Vector2 _ipz;
            bool intersect = CalcAreaFromPoint.LineSegmentsIntersection(_p1, _p2, _p3, _p4, out _ipz);
            if (intersect && _ipz.EqualsAp(_p4) == false && _ipz.EqualsAp(_ps) == false)
            {
                return true;
            }
        }
        return false;
    }

    static bool CheckForColid(Vector3 p1, Vector3 p2)
	{
        if (mask2dObjects == 0)
        {
            mask2dObjects = LayerMask.GetMask("2DWalls");
        }
        
        // The ray starts 0.01 past p1 and stops 0.01 short of p2, so walls at either end point are
        // not counted as hits.
        Vector3 dir = Vector3.Normalize(p2 - p1);
        float eps = 0.01f;
        bool colid = Physics.Raycast(p1 + dir * eps, dir, out RaycastHit hit, Vector3.Magnitude(p2 - p1) - eps * 2, mask2dObjects);
        if (colid)
            Debug.Log("colid: " + hit.collider.name);
        return colid;
    }

    static bool InPoints(List<Vector3> pts, Vector3 p)
	{
		for (int i = 0; i < pts.Count; i++)
		{
			// Near-exact match at 1e-06, far tighter than the 0.001 used for closing on the first
			// point.
			if (pts[i].EqualsAp(p, 1e-06f))
				return true;
		}
		return false;
	}

	static void StopBuild()
	{
		MouseControl.watchMouse = true;
		PlanManager.StopBuildWalls = false;
		PlanManager.DestroySnapPoints();
	}

	/// <summary>
	/// Draws each point and a line from the previous point; the zero vector stands for no previous
	/// point.
	/// </summary>
	static void DrawContour(IEnumerable<Vector3> pts, Color colPoint, Color colLine)
	{
		if (pts == null)
			return;

		Vector3 prev = new Vector3();
		foreach (var pos in pts)
		{
			DrawPoint(pos, colPoint);
			if (prev != default)
				DrawLine(prev, pos, colLine);
			prev = pos;
		}
	}

	static void DrawPoint(Vector3 pos, Color col)
	{
        // The GL calls are wrapped in a delegate for GLDrawer, with pos and col captured now. It
        // fills a disc of radius 0.15 × PointScale with 24 triangles: 360 / 7.5 / 2 = 24, centred
        // every 15 degrees and each spanning ±7.5 degrees.
        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.TRIANGLES);
            GL.Color(col);
            float segment = 0;
            float angle = 0;
            float step = 7.5f;
            for (; segment < 360 / step / 2; segment++)
            {
                angle = segment * step * 2;
                GL.Vertex(pos);
                GL.Vertex(pos + Quaternion.AngleAxis(angle + step, Vector3.up) * Vector3.right * SimplePoint.PointScale * 0.15f);
                GL.Vertex(pos + Quaternion.AngleAxis(angle - step, Vector3.up) * Vector3.right * SimplePoint.PointScale * 0.15f);
            }
            GL.End();
        });
    }

	static void DrawLine(Vector3 p1, Vector3 p2, Color col, float width = 0f, float shift = 0f)
	{
        // Outlines a rectangle of the given width around the segment, moved sideways by shift
        // along its horizontal normal. With width and shift at 0, as every call here uses, the
        // corners collapse onto p1 and p2 and only the segment itself shows.
        Vector3 normal = Vector3.Cross(Vector3.up, (p2 - p1).normalized);
        Vector3 l11 = p1 + normal * (width * 0.5f + shift);
        Vector3 l12 = p1 + normal * (-width * 0.5f + shift);
        Vector3 l21 = p2 + normal * (width * 0.5f + shift);
        Vector3 l22 = p2 + normal * (-width * 0.5f + shift);

        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.LINES);
            GL.Color(col);
            GL.Vertex(l11);
            GL.Vertex(l12);

            GL.Vertex(l21);
            GL.Vertex(l22);

            GL.Vertex(l11);
            GL.Vertex(l21);

            GL.Vertex(l12);
            GL.Vertex(l22);
            GL.End();
        }); ;
    }
}
