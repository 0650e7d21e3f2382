/*
 * Shows the floor area under this object's position as text on its LabelControl. A coroutine
 * started in Start recalculates every second while not in 3D. Dragging in from the catalog
 * switches CalculateArea to multi-room mode. In that mode several connected rooms get one extra
 * label each, and the main label shows their summed area. The extra labels are kept in sectionTM,
 * keyed by their game object. Each recalculation keeps the ones whose room is still found and
 * destroys the rest, and OnDestroy destroys them all. The static helpers build a closed room
 * outline from a ring of wall points, then drop near-collinear vertices and splice self-crossing
 * edges.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CalcAreaFromPoint : MonoBehaviour
{
    TMPro.TMP_InputField myTypeTM => labelControl != null ? labelControl.input : null;
    /// <summary>
    /// True from StartDragFromCatalog until the end of OnEndDrag. It makes IsSimple false and
    /// enables the extra-label bookkeeping in CalculateArea.
    /// </summary>
    bool fromCatalog = false;
    /// <summary>
    /// Maps each spawned extra label to the room it marks. It is null until the first catalog-mode
    /// calculation. A room gets at most one label, because labels are only added for rooms not
    /// already present as a value.
    /// </summary>
    Dictionary<GameObject, Room> sectionTM = null;

    public LabelControl labelControl;

    /// <summary>
    /// Proxies the flag stored on labelControl. It reads false and ignores writes while
    /// labelControl is null. CalculateArea sets it true once several sections are found, and
    /// nothing in this class sets it back, so IsSimple stays false afterwards.
    /// </summary>
    bool CalculateAreaAllSections { get => labelControl != null && labelControl.calculateAreaAllSections; set { if (labelControl != null) labelControl.calculateAreaAllSections = value; } }

    void StartDragFromCatalog()
    {
        fromCatalog = true;
    }

    void OnEndDrag()
    {
        CalculateArea();
        // Cleared only after CalculateArea, so this last recalculation still runs in catalog mode.
        fromCatalog = false;
    }

    void OnDestroy()
    {
        // Keys are null-checked because a label destroyed elsewhere compares equal to null in
        // Unity. DontRequireReceiver keeps a missing handler from logging an error.
        if (sectionTM != null)
        {
            foreach (GameObject g in sectionTM.Keys)
                if (g != null) g.SendMessage("DestroyThisImmediate", SendMessageOptions.DontRequireReceiver);
        }
    }
    
    /// <summary>
    /// Polls once per second. The enabled check comes after each wait, so a disabled component
    /// stops after at most one more tick.
    /// </summary>
    IEnumerator Start()
    {
        while (enabled)
        {
            yield return new WaitForSeconds(1);
            // Updates are skipped while URGui.in3D is true, so the text only refreshes in the plan
            // view.
            if (!URGui.in3D)
                UpdateFloor();
        }
    }

    void UpdateFloor()
    {
        CalculateArea();
    }

    void SetText(string text) => labelControl?.SetTextWithoutNotify(text);

    /// <summary>
    /// True only when neither flag is set. In that case just the single room under the point is
    /// measured and no sections are collected.
    /// </summary>
    bool IsSimple
    {
        get
        {
            if (fromCatalog || CalculateAreaAllSections)
                return false;
            else
                return true;
        }
    }

    void CalculateArea()
    {
        // A fresh list is made on each call. The static overload fills it only in non-simple mode,
        // so in simple mode it stays empty and the catalog branch treats it as a single section.
        sections = new List<Room>();

        Room rf = null;
        float square = CalculateArea(transform.position, ref sections, IsSimple, ref rf);

        // The miss value -1 and a zero area both show the translated message. For example, 12.5
        // becomes "12.500 м²".
        if (square > 0)
             SetText($"{square.ToString("f3")} м²");
        else
             SetText(LanguageManager.GetTranslateWord("152_cant_calc_area"));

        // Outside catalog mode, existing extra labels are neither added nor removed here.
        if (fromCatalog)
        {
            // This message has no DontRequireReceiver option, so Unity reports an error if nothing
            // on this object handles ResetCollider.
            gameObject.SendMessage("ResetCollider");

            if (sectionTM != null)
            {
                // A new map is built instead of removing entries, so sectionTM is never changed
                // while its keys are enumerated.
                Dictionary<GameObject, Room> newSections = new Dictionary<GameObject, Room>();
                foreach (GameObject g in sectionTM.Keys)
                {
                    if (!sections.Contains(sectionTM[g]))
                        g.SendMessage("DestroyThisImmediate", SendMessageOptions.DontRequireReceiver);
                    else
                        newSections.Add(g, sectionTM[g]);
                }
                sectionTM = newSections;
            }
            else sectionTM = new Dictionary<GameObject, Room>();

            float sum = 0;

            // With one section (or none), the single-room text set above stays and all extra
            // labels go. With two or more, each section gets a label and the main text becomes
            // their total.
            if (sections.Count > 1)
            {
                // Keeps later polls after the drag ends in all-sections mode, so the sum keeps
                // updating.
                CalculateAreaAllSections = true;
                for (int i = 0; i < sections.Count; i++)
                {
                    if (!sectionTM.ContainsValue(sections[i]))
                    {
                        // The new label uses the same lot as the main label, a font 4 points
                        // smaller, and destroyByParent set.
                        LabelControl lc = labelControl.myFloor.AddLabel(labelControl.lot,-1,true);
                        lc.text.fontSize = labelControl.text.fontSize - 4;
                        lc.destroyByParent = true;
                        Vector2 v2;
                        Vector3 v3;
                        // Placement order: the room's centre, then TryGetCenterOfRoomSimple when
                        // that centre falls in another room (as it can for a concave room), and
                        // the top-left edge when no centre is found.
                        if (sections[i].TryGetCenterOfRoom(out v2))
                        {
                            // The 2D centre maps onto the ground plane, with x to x and y to z.
                            v3 = new Vector3(v2.x, 0, v2.y);
                            if (Room.GetRoomUnderPoint(v3) != sections[i])
                            {
                                v2 = sections[i].TryGetCenterOfRoomSimple(v2);
                                v3 = new Vector3(v2.x, 0, v2.y);
                            }
                        }
                        else
                        {
                            v3 = sections[i].GetTopLeftEdge();
                        }
                        // Takes the main label's height, so all labels sit on one level.
                        v3.y = labelControl.lPosition.y;
                        lc.lPosition = v3;
                        lc.gameObject.SendMessage("UpdateFloor", SendMessageOptions.DontRequireReceiver);
                        lc.ChooseColor();
                        // The width is measured a frame later, by a coroutine running on this
                        // component rather than on the new label.
                        StartCoroutine(lc.CountWidthAfterFrame());
                        sectionTM.Add(lc.gameObject, sections[i]);
                    }
                    // Every section adds to the sum, including ones labelled on earlier calls. For
                    // example, 10.2 and 5.3 give "15.500 м²".
                    sum += sections[i].realArea;
                }
                SetText($"{sum.ToString("f3")} м²");
            }
            else
            {
                if (sectionTM != null)
                    foreach (GameObject g in sectionTM.Keys)
                        if (g != null) g.SendMessage("DestroyThisImmediate", SendMessageOptions.DontRequireReceiver);
                sectionTM = new Dictionary<GameObject, Room>();
            }
        }
    }

    List<Room> sections = new List<Room>();
    
    /// <summary>
    /// Casts a ray straight down from one unit above the point's XZ at height 0, reaching 1000
    /// units, against the "floor" layer only; the point's own y is ignored. A miss, or a hit that
    /// is not a Room, returns -1. A miss also leaves _rf unchanged. A non-Room hit sets _rf to
    /// null.
    /// </summary>
    static public float CalculateArea(Vector3 point, ref List<Room> _sections, bool _simple, ref Room _rf)
    {
        Vector3 _point = point;
        RaycastHit hit;
        if (Physics.Raycast(new Ray(new Vector3(_point.x, 0, _point.z) + Vector3.up, -Vector3.up), out hit, 1000f, 1 << LayerMask.NameToLayer("floor")))
        {
            _rf = CUtility.GetPOPObject(hit.collider.gameObject) as Room;

            if (_rf != null)
            {
                if (!_simple)
                    return _rf.GetAllArea(ref _sections);
                else
                    return _rf.realArea;
            }
        }
        return -1;
    }

    /// <summary>
    /// Walks an ordered ring of corner points and, for each consecutive pair, appends their shared
    /// wall's right-hand face. It returns null for a null or empty list, or when any pair shares no
    /// wall. A wall whose previous or next neighbour wall is missing adds nothing.
    /// </summary>
    public static Vector3[] GetRealRightPointsOfCloseArea(List<SimplePoint> points, bool calcCurveSpline = true, bool forCeil = false)
    {
        if (points == null || points.Count <= 0)
            return null;
        List<Vector3> contour = new List<Vector3>();

        int i;
        for (i = 0; i < points.Count; i++)
        {
            // Indices wrap through TriangulatorD.GetCircleIndex, so the last point pairs with the
            // first and i - 1 at 0 reaches the last point.
            UFWallsPlan wp1 = points[i].GetCommonWall(points[TriangulatorD.GetCircleIndex(i + 1, points.Count)]);
            if (wp1 == null)
                return null;
            
            UFWallsPlan wp2 = points[TriangulatorD.GetCircleIndex(i - 1, points.Count)].GetCommonWall(points[i]);
            UFWallsPlan wp3 = points[TriangulatorD.GetCircleIndex(i + 1, points.Count)].GetCommonWall(points[TriangulatorD.GetCircleIndex(i + 2, points.Count)]);
            if (wp2 == null || wp3 == null)
                continue;
            // && binds tighter than ||. Zero-width walls, and ceiling walls lower than the floor
            // height, use the wall's centre line instead of a face.
            if (wp1.WallIsZeroWidth || forCeil && wp1.height < wp1.myFloor.Height)
            {
                if (wp1.pointStart.id == points[i].id)
                {
                    if (wp1.curve && calcCurveSpline)
                    {
                        // The count is limited to the shorter border, so every index has both
                        // samples to average. The loop starts at 1, skipping the first sample
                        // along the walk.
                        int count = Mathf.Min(wp1.rightBorder.Count, wp1.leftBorder.Count);
                        for (int j = 1; j < count; j++)
                        {
                            contour.Add((wp1.rightBorder[j] + wp1.leftBorder[j]) * 0.5f);
                        }
                    }
                    else
                    {
                        // Only the first point of each wall can repeat the previous wall's last
                        // point, so only it goes through AddIfLastNotEqual.
                        contour.AddIfLastNotEqual(wp1.pointStart.thisTransform.localPosition);
                        contour.Add(wp1.pointEnd.thisTransform.localPosition);
                    }
                }
                else
                {
                    if (wp1.curve && calcCurveSpline)
                    {
                        int index = Mathf.Min(wp1.rightBorder.Count, wp1.leftBorder.Count) - 1;
                        for (int j = index; j >= 0; j--)
                        {
                            contour.Add((wp1.rightBorder[j] + wp1.leftBorder[j]) * 0.5f);
                        }
                    }
                    else
                    {
                        contour.AddIfLastNotEqual(wp1.pointEnd.thisTransform.localPosition);
                        contour.Add(wp1.pointStart.thisTransform.localPosition);
                    }
                }
            }
            else
            {
                // The wall is walked start to end. A wall reached end first is walked backwards,
                // and its faces swap sides relative to the walk, so the right contour then reads
                // leftBorder in reverse.
                if (wp1.pointStart.id == points[i].id)
                {
                    if (wp1.curve && calcCurveSpline)
                    {
                        for (int j = 1; j < wp1.rightBorder.Count; j++)
                        {
                            contour.Add(wp1.rightBorder[j]);
                        }
                    }
                    else
                    {
                        // The p1 corner is used only when the previous wall is zero width and the
                        // start point joins exactly two walls; otherwise p1x is used. The end
                        // corner follows the same rule with p4 and the next wall.
                        contour.AddIfLastNotEqual(
                            wp2.WallIsZeroWidth && wp1.pointStart.walls.Count == 2 ? wp1.p1 : wp1.p1x);
                        contour.Add(
                            wp3.WallIsZeroWidth && wp1.pointEnd.walls.Count == 2 ? wp1.p4 : wp1.p4x);
                    }
                }
                else
                {
                    if (wp1.curve && calcCurveSpline)
                    {
                        // Starting at Count - 2 skips the last sample, which is the first one
                        // along this reversed walk.
                        int max = wp1.leftBorder.Count - 2;
                        for (int j = max; j >= 0; j--)
                        {
                            contour.Add(wp1.leftBorder[j]);
                        }
                    }
                    else
                    {
                        contour.AddIfLastNotEqual(
                            wp2.WallIsZeroWidth && wp1.pointEnd.walls.Count == 2 ? wp1.p3 : wp1.p3x);
                        contour.Add(
                            wp3.WallIsZeroWidth && wp1.pointStart.walls.Count == 2 ? wp1.p2 : wp1.p2x);
                    }
                }
            }
        }
        // Drops the closing point when the ring returns to its start. Unity's Vector3 == allows a
        // tolerance of about 1e-5.
        if (contour[0] == contour[contour.Count - 1])
            contour.RemoveAt(contour.Count - 1);
        // Removes the middle vertex of nearly straight triples. An absolute dot above 0.99999
        // means the direction turns under about 0.26 degrees or doubles straight back. For
        // example, (0,0,0), (1,0,0), (2,0,0) gives dot 1, and (1,0,0) is removed.
        for (i = 0; i < contour.Count; i++)
        {
            int ai = i;
            int bi = TriangulatorD.GetCircleIndex(i + 1, contour.Count);
            int ci = TriangulatorD.GetCircleIndex(i + 2, contour.Count);

            Vector3 a = contour[ai];
            Vector3 b = contour[bi];
            Vector3 c = contour[ci];

            if (Mathf.Abs(Vector3.Dot(Vector3.Normalize(b - a), Vector3.Normalize(c - b))) > 0.99999f)
            {
                contour.RemoveAt(bi);
            }
        }
        contour = CheckForIntersections(contour);
        return contour.ToArray();
    }

    /// <summary>
    /// Works on a copy. Fewer than four points return the input list itself. Each edge i→i+1 is
    /// tested in the XZ plane against edge i+2→i+3. On a crossing, the points at i+1 and i+2 are
    /// replaced by the crossing point, which takes point i's y. For example, (0,0), (2,2), (2,0),
    /// (0,2) in XZ becomes (0,0), (1,1), (0,2).
    /// </summary>
    public static List<Vector3> CheckForIntersections(List<Vector3> points)
    {
        if (points.Count < 4)
            return points;
        List<Vector3> result = new List<Vector3>();
        result.AddRange(points);

        for (int i = 0; i < result.Count; i++)
        {
            int i1x = TriangulatorD.GetCircleIndex(i + 1, result.Count);
            float i1y = result[i].y;
            Vector2 a1 = new Vector2(result[i].x, result[i].z);
            Vector2 b1 = new Vector2(result[i1x].x, result[i1x].z);
            int i2x = TriangulatorD.GetCircleIndex(i + 2, result.Count);
            int i2 = TriangulatorD.GetCircleIndex(i + 3, result.Count);
            // Removals shrink the list. Once fewer than four points remain, the wrapped indices
            // land back on i and the loop stops.
            if (i2x == i || i2 == i)
                break;
            Vector2 a2 = new Vector2(result[i2x].x, result[i2x].z);
            Vector2 b2 = new Vector2(result[i2].x, result[i2].z);

            Vector2 intersection = Vector2.zero;
            if (LineSegmentsIntersection(a1, b1, a2, b2, out intersection))
            {
                int index = TriangulatorD.GetCircleIndex(i + 1, result.Count);
                result.RemoveAt(index);
                // After the first removal, the old i+2 point has moved to index, so this call
                // removes it.
                result.RemoveAt(TriangulatorD.GetCircleIndex(index, result.Count));
                if (i + 1 < result.Count)
                {
                    result.Insert(i + 1, new Vector3(intersection.x, i1y, intersection.y));
                }
                else
                {
                    result.Add(new Vector3(intersection.x, i1y, intersection.y));
                }
            }
        }
        return result;
    }

    private static void AddPointAfter(List<Vector3> list, Vector3 afterPoint, Vector3 point)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].EqualsAp(afterPoint))
            {
                if (i + 1 < list.Count)
                {
                    list.Insert(i + 1, point);
                }
                else
                {
                    list.Add(point);
                }
            }
        }
    }

    private static void AddPointBefore(List<Vector3> list, Vector3 afterPoint, Vector3 point)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].EqualsAp(afterPoint))
            {
                list.Insert(i, point);
            }
        }
    }

    private static float Perimetr(List<Vector3> list)
    {
        float result = 0;
        for (int i = 0; i < list.Count; i++)
        {
            result += (list[i] - list[TriangulatorD.GetCircleIndex(i + 1, list.Count)]).magnitude;
        }
        return result;
    }
    /// <summary>
    /// Solves p1 + u(p2 - p1) = p3 + v(p4 - p3). d is the cross product of the two directions, and
    /// it is zero for parallel or collinear segments, which return false. Endpoints count as hits,
    /// since 0 and 1 are allowed. For example, (0,0)-(2,2) against (2,0)-(0,2) gives d = 8, u = v =
    /// 0.5, and the point (1,1). Only p4's x and y are read.
    /// </summary>
    public static bool LineSegmentsIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector3 p4,
            out Vector2 intersection)
    {
        intersection = Vector2.zero;

        var d = (p2.x - p1.x) * (p4.y - p3.y) - (p2.y - p1.y) * (p4.x - p3.x);

        if (d == 0.0f)
        {
            return false;
        }

        var u = ((p3.x - p1.x) * (p4.y - p3.y) - (p3.y - p1.y) * (p4.x - p3.x)) / d;
        var v = ((p3.x - p1.x) * (p2.y - p1.y) - (p3.y - p1.y) * (p2.x - p1.x)) / d;

        if (u < 0.0f || u > 1.0f || v < 0.0f || v > 1.0f)
        {
            return false;
        }

        intersection.x = p1.x + u * (p2.x - p1.x);
        intersection.y = p1.y + u * (p2.y - p1.y);

        return true;
    }

    /// <summary>
    /// Mirrors GetRealRightPointsOfCloseArea for the left-hand face. Forward walls read leftBorder
    /// with corners p2/p3, and reversed walls read rightBorder backwards with p4/p1. The same null
    /// returns, centre-line cases and clean-up steps apply.
    /// </summary>
    public static Vector3[] GetRealLeftPointsOfCloseArea(List<SimplePoint> points, bool calcCurveSpline = true, bool forCeil = false)
    {
        if (points == null || points.Count <= 0)
            return null;
        List<Vector3> contour = new List<Vector3>();

        int i;
        for (i = 0; i < points.Count; i++)
        {
            UFWallsPlan wp1 = points[i].GetCommonWall(points[TriangulatorD.GetCircleIndex(i + 1, points.Count)]);
            if (wp1 == null)
                return null;

            UFWallsPlan wp2 = points[TriangulatorD.GetCircleIndex(i - 1, points.Count)].GetCommonWall(points[i]);
            UFWallsPlan wp3 = points[TriangulatorD.GetCircleIndex(i + 1, points.Count)].GetCommonWall(points[TriangulatorD.GetCircleIndex(i + 2, points.Count)]);
            if (wp2 == null || wp3 == null)
                continue;
            if (wp1.WallIsZeroWidth || forCeil && wp1.height < wp1.myFloor.Height)
            {
                if (wp1.pointStart.id == points[i].id)
                {
                    if (wp1.curve && calcCurveSpline)
                    {
                        int count = Mathf.Min(wp1.rightBorder.Count, wp1.leftBorder.Count);
                        for (int j = 1; j < count; j++)
                        {
                            contour.Add((wp1.rightBorder[j] + wp1.leftBorder[j]) * 0.5f);
                        }
                    }
                    else
                    {
                        contour.AddIfLastNotEqual(wp1.pointStart.thisTransform.localPosition);
                        contour.Add(wp1.pointEnd.thisTransform.localPosition);
                    }
                }
                else
                {
                    if (wp1.curve && calcCurveSpline)
                    {
                        int index = Mathf.Min(wp1.rightBorder.Count, wp1.leftBorder.Count) - 1;
                        for (int j = index; j >= 0; j--)
                        {
                            contour.Add((wp1.rightBorder[j] + wp1.leftBorder[j]) * 0.5f);
                        }
                    }
                    else
                    {
                        contour.AddIfLastNotEqual(wp1.pointEnd.thisTransform.localPosition);
                        contour.Add(wp1.pointStart.thisTransform.localPosition);
                    }
                }
            }
            else
            {
                if (wp1.pointStart.id == points[i].id)
                {
                    if (wp1.curve && calcCurveSpline)
                    {
                        for (int j = 1; j < wp1.leftBorder.Count; j++)
                        {
                            contour.Add(wp1.leftBorder[j]);
                        }
                    }
                    else
                    {
                        contour.AddIfLastNotEqual(
                            wp2.WallIsZeroWidth && wp1.pointStart.walls.Count == 2 ? wp1.p2 : wp1.p2x);
                        contour.Add(
                            wp3.WallIsZeroWidth && wp1.pointEnd.walls.Count == 2 ? wp1.p3 : wp1.p3x);
                    }
                }
                else
                {
                    if (wp1.curve && calcCurveSpline)
                    {
                        int max = wp1.rightBorder.Count - 2;
                        for (int j = max; j >= 0; j--)
                        {
                            contour.Add(wp1.rightBorder[j]);
                        }
                    }
                    else
                    {
                        contour.AddIfLastNotEqual(
                            wp2.WallIsZeroWidth && wp1.pointEnd.walls.Count == 2 ? wp1.p4 : wp1.p4x);

                        contour.Add(
                            wp3.WallIsZeroWidth && wp1.pointStart.walls.Count == 2 ? wp1.p1 : wp1.p1x);
                    }
                }
            }
        }
        if (contour[0] == contour[contour.Count - 1])
            contour.RemoveAt(contour.Count - 1);
        for (i = 0; i < contour.Count; i++)
        {
            int ai = i;
            int bi = TriangulatorD.GetCircleIndex(i + 1, contour.Count);
            int ci = TriangulatorD.GetCircleIndex(i + 2, contour.Count);

            Vector3 a = contour[ai];
            Vector3 b = contour[bi];
            Vector3 c = contour[ci];

            if (Mathf.Abs(Vector3.Dot(Vector3.Normalize(b - a), Vector3.Normalize(c - b))) > 0.99999f)
            {
                contour.RemoveAt(bi);
            }
        }
        contour = CheckForIntersections(contour);
        return contour.ToArray();
    }   

    /// <summary>
    /// Compares the three-decimal text forms. For example, 0.9996 and 1.0004 both print 1.000 and
    /// match, while 1.0004 and 1.0006 print differently.
    /// </summary>
    public static bool Vector3Equals(Vector3 a, Vector3 b) { return a.ToString("f3").Equals(b.ToString("f3")); }
    /// <summary>
    /// Orders SimplePoints by ascending id, in the form List.Sort expects.
    /// </summary>
    public static int SortWallsById(SimplePoint a, SimplePoint b) { return a.id.CompareTo(b.id); }

}
