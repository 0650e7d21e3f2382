/*
 * Builds wall plans on a floor in four ways: a preset polygon the user drags and drops, two
 * importers that read a VisioPlanConfig, and a routine that joins points given in pairs. In the
 * preset path, Start calls BuildPreset. While the left button is held, BuildPreset calls DragThis
 * each frame; DragThis snaps the position through CheckDrag and GetSnapToWall and tests for
 * collisions. PlaceNewRoom then turns the points into walls with CheckNextPoint. The importers
 * create and join points and walls for each config wall, then fetch catalog lots and add windows,
 * doors, furniture, labels and room settings, yielding frames between steps. Static fields carry
 * drag state between these methods, and CheckNextPointWithShifts fills the shifts list that
 * ApplyShifts later consumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Component that places one preset room when it starts and then destroys itself; the rest of its
/// members are static builders that other code can call with a floor.
/// </summary>
public class WallsPresets : MonoBehaviour
{
	#region INSPECTOR
	/// <summary>
	/// Polygon corners in preset units, in drawing order; the last corner is joined back to the
	/// first when the room is built. Start builds nothing when this is null.
	/// </summary>
	public WallPreset myPreset;
    /// <summary>
    /// Uniform factor applied to both axes of every preset corner, both when building and when
    /// ToJSON writes the points.
    /// </summary>
    public float scale = 1;
    #endregion

    /// <summary>
    /// Drag anchor added to every scaled preset corner. DragThis rewrites it each frame,
    /// PlaceNewRoom receives its X and Z after the button is released, and the drawing closures
    /// read it when they run.
    /// </summary>
    private static Vector3 mousePos;
    /// <summary>
    /// Bounds of the scaled preset corners on the XZ plane, computed by BuildPreset. CheckDrag uses
    /// only its size, to offset its snap rays to the preset's edges.
    /// </summary>
    private static Bounds bs;

    /// <summary>
    /// Reads a JSON string into scale and myPreset. Null, empty or undecodable input changes
    /// nothing. The "scale" key defaults to 1 when absent, and each entry of "points" must be a
    /// hashtable that FUtilities.CreateV2 can turn into a Vector2.
    /// </summary>
    void SetValue(string data)
    {
        if (string.IsNullOrEmpty(data))
            return;

        Hashtable hash = JSON.JsonDecodeH(data);
        if (hash == null)
            return;
        
        // Scale is assigned before the points are checked, so a payload with a scale but no
        // "points" array changes scale and keeps the previous preset.
        scale = CUtility.TryGetFloat(hash, "scale", 1);

        ArrayList points = CUtility.TryGetArray(hash, "points");
        if (points == null)
            return;

        // A fresh preset replaces the old one instead of adding to it, and the corners keep the
        // order of the JSON array.
        myPreset = new WallPreset();
        myPreset.points = new List<Vector2>();
        for (var i = 0; i < points.Count; i++)
        {
            myPreset.points.Add(FUtilities.CreateV2(points[i] as Hashtable));
        }
    }

    /// <summary>
    /// Logs the preset as JSON with scale already applied, so the output has only a "points" key.
    /// Each point is a string at three decimals, for example (1, 2) at scale 2 becomes "(2.000,
    /// 4.000)".
    /// </summary>
    void ToJSON()
    {
        if (myPreset == null)
            Debug.Log("NULL!!");
        Hashtable h = new Hashtable();
        ArrayList l = new ArrayList();
        for (var i = 0; i < myPreset.points.Count; i++)
        {
            Vector2 p = myPreset.points[i] * scale;
            // Vector2.ToString with "f3" yields the parenthesised, comma-separated form, not a
            // nested object, so SetValue's CreateV2 path would get strings rather than hashtables
            // if this output were fed back.
            l.Add(p.ToString("f3"));

        }
        h.Add("points", l);

        
        Debug.Log(JSON.JsonEncodeH(h, true));
    }
    // Use this for initialization
    IEnumerator Start ()
    {
        // Start is a coroutine, so the build can span many frames. The JSON dump runs first on
        // every start.
        ToJSON();
        if (myPreset != null)
        {
            // Scale is passed as the same value for X and Y, and the build is awaited before the
            // object is destroyed.
            yield return StartCoroutine(BuildPreset(ProjectsManager.CurrentFlat.currentFloor, myPreset, new Vector2(scale, scale)));
        }



        // Runs after the build completes or is cancelled, and also when there is no preset, so the
        // component acts once per instance.
        Destroy(gameObject);


    }

    /// <summary>
    /// Pairs of point and offset. CreateFlatFromVisio resets the list, CheckNextPointWithShifts
    /// appends to it and ApplyShifts adds each offset to its point in list order. A point listed
    /// twice therefore moves by the sum of its offsets.
    /// </summary>
    private static List<KeyValuePair<SimplePoint, Vector3>> shifts;

    /// <summary>
    /// Drives one drag-and-drop placement. It waits through the held-button drag, refuses a
    /// colliding drop with a hint, and in the 2D view places the room at the released position. In
    /// the 3D view it only offers a switch to 2D. If the button is not held when this starts, the
    /// drag loop is skipped and the values of mousePos and collided left from earlier are used.
    /// </summary>
    public static IEnumerator BuildPreset(Floor floor, WallPreset preset, Vector2 _scale)
    {
        // Starts as a zero-size box at the first scaled corner and grows to enclose the rest, so
        // the preset needs at least one point. For example, corners (0,0) and (2,1) at scale
        // (1.5,1.5) give centre (1.5,0,0.75) and size (3,0,1.5).
        bs = new Bounds(new Vector3(preset.points[0].x * _scale.x, 0, preset.points[0].y * _scale.y), Vector3.zero);
        for (int i = 1; i < preset.points.Count; i++)
        {
            bs.Encapsulate(new Vector3(preset.points[i].x * _scale.x, 0, preset.points[i].y * _scale.y));
        }
        // Input is read through InputVCR.handler rather than Input directly. Each frame with the
        // button down moves and snaps the preview once, then yields.
        while (InputVCR.handler.GetMouseButton(0))
        {

            // Escape or a right click cancels the whole placement and nothing is built.
            if (InputVCR.handler.GetKeyDown(KeyCode.Escape) || InputVCR.handler.GetMouseButtonDown(1))
                yield break;

            DragThis(preset, _scale);
            yield return null;
        }

        // collided holds the result of the last DragThis call, which is the position where the
        // button was released.
        if (collided)
        {
            UITHintManager.ShowHintFromTranslation("195_room_place_error");
            yield break;
        }
        // Waits one more frame after release before the view and interface checks.
        yield return null;

        // The room is placed only in 2D and only when the pointer is not over interface, judged by
        // FUtilities.IsPointOnInterface.
        if (!URGui.in3D)
        {
            if (preset != null && !FUtilities.IsPointOnInterface())
            {

                // The coroutine is started through CommonHelper.RunCoroutine, and its completion
                // callback sets a flag. Yielding until the flag is set makes this method finish
                // only after the room is built.
                bool end = false;
                CommonHelper.RunCoroutine(PlaceNewRoom(floor, new Vector2(mousePos.x, mousePos.z), preset, _scale), () =>
                {
                    end = true;
                });
                while (!end)
                {
                    yield return null;
                }
            }
        }
        else
        {

            // In 3D the drop is not placed. The balloon has an empty title and a translated
            // message; one callback returns at once, and the other runs GoTo2dFirst.
            ConfirmBaloonGUI.handler.CreateConfirmationBaloon(string.Empty, LanguageManager.GetTranslateWord("187_object_only_2d"),
                () =>
                {
                    return;
                }, () =>
                {
                    CommonHelper.RunCoroutine(GoTo2dFirst(), () => 
                    {
                        return;
                    });
                }, true);


        }
    }

    /// <summary>
    /// Turns the preset into a closed chain of walls offset by _pos. It needs at least two corners
    /// and a floor. The first corner reuses or creates a point and may split a wall under it; each
    /// further corner is reached with CheckNextPoint from the previous one, and a last call closes
    /// the loop back to the first corner.
    /// </summary>
    static IEnumerator PlaceNewRoom(Floor floor, Vector2 _pos, WallPreset preset, Vector2 _scale)
    {
        if (preset.points.Count < 2)
            yield break;

        if (floor == null)
            yield break;

        SimplePoint ep = null;
        List<SimplePoint> pts = new List<SimplePoint>();
        UFWallsPlan p2 = null;
        // Corner position equals preset point times scale plus the drop offset. For example, (1,2)
        // at scale (2,2) dropped at (10,5) lands at (12,9).
        Vector2 p = new Vector2(preset.points[0].x * _scale.x, preset.points[0].y * _scale.y) + _pos;
        LayerMask m = LayerMask.GetMask(new string[] { "SimplePoint", "2DWalls" });
        // A radius of 0.00045 finds only colliders practically at the exact corner, so a nearby
        // point is not reused unless it lies there.
        var cols = Physics.OverlapSphere(new Vector3(p.x, 0, p.y), 0.00045f, m);
        foreach (var col in cols)
        {
            if (ep == null && col.gameObject.layer == LayerMask.NameToLayer("SimplePoint"))
            {
                ep = col.GetComponent<SimplePoint>();
            }
            if (p2 == null && col.gameObject.layer == LayerMask.NameToLayer("2DWalls"))
            {
                p2 = col.GetComponent<UFWallsPlan>();
            }
            if (p2 != null && ep != null)
                break;
        }
        // No existing point here, so a new one is created at the 2D position.
        if (ep == null)
        {
            ep = PlanManager.CreateNewPoint(floor, p);
        }
        // The wall is split only if both wall and point allow linking and the point is not already
        // one of its ends, which avoids splitting a wall at its own endpoint.
        if (p2 != null && !p2.unlinkable)
        {
            if (!ep.HasWall(p2) && !ep.unlinkable)
                PlanManager.SplitWallByPoint(ep, p2);
        }
        // pts collects the points returned for the corners, so that their walls can be
        // recalculated at the end.
        pts.Add(ep);
        // One frame is yielded per corner. CheckNextPoint may pass through existing points on the
        // way, and the point it returns becomes the start of the next edge.
        for (int i = 1; i < preset.points.Count; i++)
        {
            p = new Vector2(preset.points[i].x * _scale.x, preset.points[i].y * _scale.y) + _pos;
            ep = CheckNextPoint(ep, new Vector3(p.x, 0, p.y));
            pts.Add(ep);
            yield return null;
        }

        // Closing edge from the last returned point back to the first corner's position. Its
        // return value is not stored.
        p = new Vector2(preset.points[0].x * _scale.x, preset.points[0].y * _scale.y) + _pos;
        CheckNextPoint(ep, new Vector3(p.x, 0, p.y));
        // Wall geometry is recalculated for each stored point after all edges exist, then the
        // floor rebuild is awaited.
        for (int i = 0; i < pts.Count; i++)
        {
            pts[i].RecalculateAllWalls(false);
        }

        yield return floor.ReBuildCommonFloorIE(null, false);
    }

    /// <summary>
    /// Imports a plan config in ordered stages. It builds a wall for each config wall, welds points
    /// lying close together, splits walls that pass over points, recalculates geometry and rebuilds
    /// the floor. It then adds windows, doors, furniture and labels, and sets room types, ceilings,
    /// plan rotation and materials. Each catalog fetch is awaited with a completion flag before its
    /// results are used.
    /// </summary>
    public static IEnumerator CreateFlatFromRevit(Floor floor, VisioPlanConfig _conf)
    {
        bool end = false;
        Debug.Log("Build walls");

        // The static SimplePoint.stopWatchScale flag is raised for the wall stages and lowered
        // after the full floor rebuild.
        SimplePoint.stopWatchScale = true;
        List<SimplePoint> pts = new List<SimplePoint>();
        // pts gets both endpoints of every config wall, so a point shared by several walls appears
        // several times.
        for (int i = 0; i < _conf.walls.Count; i++)
        {
            // A wall whose start equals its end would have no direction and no length, so it is
            // logged and skipped.
            if (_conf.walls[i].xs == _conf.walls[i].xe && _conf.walls[i].ys == _conf.walls[i].ye)
            {
                Debug.LogWarningFormat("WRONG WALL {0}", _conf.walls[i].id);
                continue;
            }

            // Floor height comes from the config wall at index 0 only; if that wall is skipped
            // above, the height is not set from the config.
            if (i == 0)
            {
                floor.Height = _conf.walls[i].height;
            }
            SimplePoint ep = null;
            Vector3 startPos = new Vector3(_conf.walls[i].xs,0,_conf.walls[i].ys);
            Vector3 endPos = new Vector3(_conf.walls[i].xe, 0, _conf.walls[i].ye);
            Vector3 startShift = Vector3.zero;
            // Every point within 0.05 of the start is visited and the last one wins. Its offset
            // from the config start keeps only the part perpendicular to the wall.
            foreach (var col in Physics.OverlapSphere(startPos, 0.05f, LayerMask.GetMask(new string[] { "SimplePoint" })))
            {
                ep = col.GetComponent<SimplePoint>();
                startShift = ep.thisTransform.position - startPos;
                // Cross with up turns the wall direction into its horizontal normal. For a wall
                // from (0,0,0) to (4,0,0), start minus end is (-4,0,0) and the cross product is
                // (0,0,-4). A point found at (0.02,0,0.03) then gives a shift of (0,0,0.03),
                // because the along-wall part is dropped.
                var dir = Vector3.Cross(startPos - endPos, Vector3.up);
                startShift = Vector3.Project(startShift, dir);
            }
            if (ep == null)
            {
                // No point near the start, so one is created exactly at the config coordinates.
                ep = PlanManager.CreateNewPoint(floor, startPos);
            }

            pts.Add(ep);

            UFWallsPlan w = null;
            // Reuses or creates the end point and joins it to the start point. w is non-null only
            // when a new wall was made, that is when the two points differ and share no wall yet.
            ep = CheckNextPointWithShiftsNoLimits(ep, endPos, _conf.walls[i], startShift, out w);
            if (w != null)
            {
                // The shifts are the offsets from each endpoint's actual position to the exact
                // config coordinates, so the wall geometry still runs between the config
                // coordinates even when a reused point sits slightly off. CalculateVerts rebuilds
                // the wall mesh from them.
                w.startShift = startPos - w.pointStart.thisTransform.position;
                w.endShift = endPos - w.pointEnd.thisTransform.position;
                w.CalculateVerts();
            }
            pts.Add(ep);


            yield return null;
        }
        yield return null;
        Debug.Log("Weld points");

        // Поиск соседних точек

        List<Vector3> pointsPositions = new List<Vector3>();
        // Point positions are copied before welding, because welding moves points and merges some
        // into others. Destroyed or transformless entries are skipped.
        for (int i = 0; i < pts.Count; i++)
        {
            if (pts[i] == null || pts[i].thisTransform == null)
                continue;
            pointsPositions.Add(pts[i].thisTransform.position);
        }

        for (int i = 0; i < pointsPositions.Count; i++)
        {
            // Points within 0.2 of each stored position form a cluster; a hit count of one means
            // the point is alone.
            var cols = Physics.OverlapSphere(pointsPositions[i], 0.2f, LayerMask.GetMask(new string[] { "SimplePoint" }));
            if (cols.Length > 1)
            {
                List<SimplePoint> neighbours = new List<SimplePoint>();
                Vector3 average = Vector3.zero;
                bool averageSet = false; 
                for (int j = 0; j < cols.Length; j++)
                {
                    SimplePoint p = cols[j].GetComponent<SimplePoint>();
                    if (p != null)
                    {
                        neighbours.Add(p);
                        if (!averageSet)
                        {
                            average = p.thisTransform.position;
                            averageSet = true;
                        }
                        else
                            average = (average + p.thisTransform.position) * 0.5f;
                    }
                }

                // Merging needs at least two points in the cluster after non-point colliders are
                // dropped.
                if(neighbours.Count > 1)
                {
                    // Filter points with common wall
                    for (int j = 0; j < neighbours.Count - 1; j++)
                    {
                        // For each j, k scans from j upward. The first point that shares a wall
                        // with neighbours[j] is removed, and j is stepped back so the same index
                        // is scanned again after the removal.
                        for(int k = j; k < neighbours.Count; k++)
                        {
                            if (neighbours[j].HasCommonWall(neighbours[k]))
                            {
                                neighbours.RemoveAt(k);
                                j--;
                                break;
                            }
                        }

                    }


                    // The weld target is the first remaining neighbour's position, not a mean of
                    // the cluster.
                    average = neighbours[0].thisTransform.position;
                    for (int j = 0; j < neighbours.Count; j++)
                    {
                        // Before a point moves, the shift of each wall end attached to it is
                        // rewritten as point position plus old shift minus target. The shifted end
                        // stays where it was. For example, a point at (1,0,0) with shift (0,0,0.1)
                        // and target (1.1,0,0) gets shift (-0.1,0,0.1), and the target plus the
                        // new shift is still (1,0,0.1).
                        for (int k = 0; k < neighbours[j].walls.Count; k++)
                        {
                            // Ids decide which end of the wall belongs to this point, so only that
                            // end's shift is rewritten.
                            if(neighbours[j].walls[k].pointStart.id == neighbours[j].id)
                            {
                                neighbours[j].walls[k].startShift =
                                    neighbours[j].walls[k].pointStart.thisTransform.position +
                                    neighbours[j].walls[k].startShift - average;
                            }
                            else
                            {
                                neighbours[j].walls[k].endShift =
                                    neighbours[j].walls[k].pointEnd.thisTransform.position +
                                    neighbours[j].walls[k].endShift - average;
                            }
                        }
                        // The first neighbour is moved onto the target. Every other neighbour with
                        // a different id that shares no wall with it has its walls handed over
                        // through ReplacePointWalls.
                        if (j == 0)
                            neighbours[j].thisTransform.position = average;
                        else
                        {
                            if(neighbours[0].id != neighbours[j].id && !neighbours[0].HasCommonWall(neighbours[j]))
                                PlanManager.ReplacePointWalls(neighbours[j], neighbours[0], true);
                        }
                    }

                    // One frame is yielded per merged cluster.
                    yield return null;
                }
            }
        }

        yield return null;
        // From here on pts is the floor's whole point list, not only the points created above.
        pts = floor.points;
        Debug.Log("Split walls");
        // Поиск стен, которые должны соединитсья с точками

        for (int i = 0; i < pts.Count; i++)
        {
            if (pts[i] == null || pts[i].thisTransform == null)
                continue;
            // Any wall within 0.1 of a point that does not already end at it is split at that
            // point. The split is issued with false as the last argument, and a frame is yielded
            // after each split.
            var cols = Physics.OverlapSphere(pts[i].thisTransform.position, 0.1f, LayerMask.GetMask(new string[] { "2DWalls" }));
            if (cols == null || cols.Length == 0)
                continue;
            for (int j = 0; j < cols.Length; j++)
            {
                // A split can destroy the point being processed, so the remaining hits for it are
                // abandoned.
                if (pts[i] == null || pts[i].thisTransform == null)
                    break;

                if (cols[j] == null)
                    continue;
                UFWallsPlan p2 = cols[j].GetComponent<UFWallsPlan>();
                if (p2 == null || pts[i].HasWall(p2))
                    continue;

                PlanManager.SplitWallByPoint(pts[i], p2, false);
                yield return null;
            }

            yield return null;
        }

        yield return null;
        Debug.Log("Recalculate walls");
        // Geometry of every floor point is recalculated, with one frame each, before the single
        // full floor rebuild.
        for (int i = 0; i < pts.Count; i++)
        {
            pts[i].RecalculateAllWalls(false);
            yield return null;
        }




        // The full rebuild runs before openings and furniture are placed.
        floor.ReBuildCommonFloorTotal();
        
        // The wall stages are over, so the SimplePoint.stopWatchScale flag is cleared.
        SimplePoint.stopWatchScale = false;
        List<Lot> defWindows = new List<Lot>();
        end = false;
        // Fetches the three default window lots. The result callback fills defWindows and the
        // completion callback sets end, which the loop below waits on.
        CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(new List<string>() 
        {
            "30",
            "28",
            "31"
        }, (sres) =>
        {
            defWindows.AddRange(sres.lots);
            return;
        }, null, true), () => 
        {
            end = true;
            return;
        });
        while (!end)
        {
            yield return null;
        }
        // For each config window, the wall nearest its centre is searched for within half the
        // window's width.
        foreach (var w in _conf.windows)
        {
            Vector3 pos = new Vector3(w.posx, 0, w.posy);
            // The search radius scales with the window, so a window 1.0 wide looks 0.5 around its
            // centre.
            var cols = Physics.OverlapSphere(pos, w.width * 0.5f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DWalls") }));
            if(cols.Length == 0)
            {
                Debug.LogWarning("Can't find wall for window " + w.id);
                continue;
            }
            UFWallsPlan wall = null;
            float dist = 1000;
            // Keeps the wall whose nearest line position from FUtilities.MinDistToLinePos is
            // closest to the window centre.
            foreach (var c in cols)
            {
                var wp = c.GetComponent<UFWallsPlan>();
                if (wp == null)
                    continue;

                var v = FUtilities.MinDistToLinePos(wp, pos) - pos;
                if (v.magnitude < dist)
                {
                    v = FUtilities.MinDistToLinePos(wp, pos) - pos;
                    dist = v.magnitude;
                    wall = wp;
                }
            }

            // A window with no wall in range, or with the closest wall more than 0.5 away, is
            // logged and skipped.
            if (wall == null || dist > 0.5f)
            {
                Debug.LogWarning("Can't find close wall for window " + w.id);
                continue;
            }

            end = false;
            // Position of the window along the chosen wall, as computed by CoefOnThisWShift, which
            // passes it to CreateWindow.
            float coef = wall.CoefOnThisWShift(pos);
            Lot defLot = null;
            // Default lot by width: below 1.2 uses "30", above 1.6 uses "31", and anything from
            // 1.2 to 1.6 inclusive uses "28". For example, width 1.4 picks "28".
            if(w.width < 1.2f)
            {
                foreach(var dw in defWindows)
                {
                    if (dw.id.Equals("30"))
                        defLot = dw;
                }
            }
            else if(w.width > 1.6f)
            {
                foreach (var dw in defWindows)
                {
                    if (dw.id.Equals("31"))
                        defLot = dw;
                }
            }
            else
            {
                foreach (var dw in defWindows)
                {
                    if (dw.id.Equals("28"))
                        defLot = dw;
                }
            }
            // Widths below 0.1 are replaced by the X size of the chosen lot.
            if(w.width < 0.1f)
            {
                w.width = defLot.size.x;
            }
            // Creates the opening in the wall from width, height, overfloor, position along the
            // wall and lot id.
            var hole = HoleManager.CreateWindow(wall, w.width, w.height, w.overfloor, coef, defLot.id);
            // Set setup is started but not awaited, so the next window is processed while it runs.
            if(hole != null)
                CommonHelper.RunCoroutine(hole.SetupSets(hole.lot));

            yield return null;
        }

        // Same fetch-and-wait pattern for the three default door lots.
        List<Lot> defDoors = new List<Lot>();
        end = false;
        CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(new List<string>()
        {
            "4757",
            "5663",
            "12805"
        }, (sres) =>
        {
            defDoors.AddRange(sres.lots);
            return;
        }, null, true), () =>
        {
            end = true;
            return;
        });
        while (!end)
        {
            yield return null;
        }
        // Doors use the same nearest-wall search and 0.5 limit as windows.
        foreach (var d in _conf.doors)
        {
            Vector3 pos = new Vector3(d.posx, 0, d.posy);
            var cols = Physics.OverlapSphere(pos, d.width * 0.5f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DWalls") }));
            if (cols.Length == 0)
            {
                Debug.LogWarning("Can't find wall for door " + d.id);
                continue;
            }
            UFWallsPlan wall = null;
            float dist = 1000;
            foreach (var c in cols)
            {
                var wp = c.GetComponent<UFWallsPlan>();
                if (wp == null)
                    continue;

                var v = FUtilities.MinDistToLinePos(wp, pos) - pos;
                if (v.magnitude < dist)
                {
                    v = FUtilities.MinDistToLinePos(wp, pos) - pos;
                    dist = v.magnitude;
                    wall = wp;
                }
            }

            if (wall == null || dist > 0.5f)
            {
                Debug.LogWarning("Can't find close wall for door " + d.id);
                continue;
            }
            // d1 is the open type given to every door here; this method never changes it from 0.
            int d1 = 0;
            Lot defLot = null;
            float coef = wall.CoefOnThisWShift(pos);
            // Lot choice depends on the lower-cased nameU. A match on either of the first two
            // substrings picks "5663". Otherwise, matching both of the next two substrings picks
            // "12805". Anything else falls to "4757".
            if(d.nameU.ToLower().Contains("входная") || d.nameU.ToLower().Contains("наруж"))
            {
                foreach(var dw in defDoors)
                {
                    if (dw.id.Equals("5663"))
                    {
                        defLot = dw;
                        break;
                    }
                }
            }
            else if (d.nameU.ToLower().Contains("двойн") && d.nameU.ToLower().Contains("остеклен"))
            {
                foreach (var dw in defDoors)
                {
                    if (dw.id.Equals("12805"))
                    {
                        defLot = dw;
                        break;
                    }
                }
            }
            else
            {
                foreach (var dw in defDoors)
                {
                    if (dw.id.Equals("4757"))
                    {
                        defLot = dw;
                        break;
                    }
                }
            }            
            // Creates the door with the position along the wall, a fixed 1, the lot id and the
            // config overfloor.
            var hole = HoleManager.CreateDoor(wall, d.width, d.height, coef, 1, defLot.id, d.overfloor);
            if (hole != null)
            {
                CommonHelper.RunCoroutine(hole.SetupSets(hole.lot));
                // The open type is set on the hole, and CalculateVerts and ChooseColor below apply
                // it.
                hole.openType = d1;
                // The "12805" lot is the one door whose doState is set to false.
                if (defLot.id == "12805")
                    hole.doState = false;
                hole.CalculateVerts();
                hole.ChooseColor();
            }            
        }

        // The settings map links furniture types to lot ids. Several types may share an id, so the
        // ids are collected without repeats for a single fetch.
        Dictionary<string, Lot> fLots = new Dictionary<string, Lot>();
        List<string> ids = new List<string>();
        // AddIfNotContains keeps ids unique across types that map to the same lot.
        foreach (var l in UGlobalParameters.handler.visioFurnitureLots.Keys)
        {
            ids.AddIfNotContains(UGlobalParameters.handler.visioFurnitureLots[l]);
        }
        end = false;
        CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(ids, (sres) =>
        {
            foreach (var l in sres.lots)
            {
                if (!fLots.ContainsKey(l.id))
                    fLots.Add(l.id, l);
            }
            return;
        }, null, true), () =>
        {
            end = true;
            return;
        });
        while (!end)
        {
            yield return null;
        }


        // Furniture whose type has no mapped lot, or whose lot was not returned by the fetch, is
        // skipped.
        foreach (var f in _conf.furnitures)
        {
            if (!UGlobalParameters.handler.visioFurnitureLots.ContainsKey(f.type))
                continue;

            var lid = UGlobalParameters.handler.visioFurnitureLots[f.type];
            if (!fLots.ContainsKey(lid))
            {
                Debug.LogWarning("Can't find lot " + lid);
                continue;
            }
            // flipX is applied as a half turn by adding PI to the angle. This changes the config
            // object itself.
            if(f.flipX)
            {
                f.angle += Mathf.PI;
            }
            Lot l = fLots[lid];
            // The furniture is added to the floor, and UpdateMyRoom is sent to it; having no
            // receiver is allowed.
            var fc = floor.AddFurniture(l, true, true, false);
            fc.SendMessage("UpdateMyRoom", SendMessageOptions.DontRequireReceiver);
            var go = fc.gameObject;
            // Placed on the ground plane at the config X and Y.
            go.transform.position = new Vector3(f.posx, 0, f.posy);
            
            // Config angles are in radians and become degrees about Y. Most types use the negated
            // angle and some add offsets. For angle PI/2, Bath turns to -90, Shower to 90-90=0 and
            // Bath1 to 90+180=270. The scale types differ as well: width on X and depth on Z for
            // Bath, Bath1 and the stairs, swapped for the others.
            switch (f.type)
            {
                // Bath-like and kitchen types find their room with a ray onto the floor below and
                // set its sType key.
                case VisioPlanConfig.Furniture.TypeFurniture.Bath:
                    if(!f.ignoreRotation)
                        go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    if(!f.ignoreSize)
                        go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall(f.cahngeForward);
                    }
                    UpdateRoomForFurniture(fc);                    
                    if(fc.myRoom != null)
                        fc.myRoom.sType = "173_bathroom";
                    break;
                // The Cooker marks its room with the "kitchen" sType.
                case VisioPlanConfig.Furniture.TypeFurniture.Cooker:
                    if(!f.ignoreRotation)
                        go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    if(!f.ignoreSize)
                        go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall(f.cahngeForward);
                    }
                    UpdateRoomForFurniture(fc);
                    if (fc.myRoom != null)
                        fc.myRoom.sType = "kitchen";
                    break;
                // Sink calls MoveToNearestWall with no argument and does not look up its room.
                case VisioPlanConfig.Furniture.TypeFurniture.Sink:
                    if(!f.ignoreRotation)
						go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    if(!f.ignoreSize)
						go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall();
                    }
					break;
                // WC is handled like Bath except for the scale axes.
                case VisioPlanConfig.Furniture.TypeFurniture.WC:
                    if(!f.ignoreRotation)
						go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    if(!f.ignoreSize)
						go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall(f.cahngeForward);
                    }
                    UpdateRoomForFurniture(fc);
                    if (fc.myRoom != null)
                        fc.myRoom.sType = "173_bathroom";
                    break;
                // Shower turns by the positive angle less 90 degrees instead of the negated angle.
                case VisioPlanConfig.Furniture.TypeFurniture.Shower:
                    if(!f.ignoreRotation)
						go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg - 90, 0));
                    if(!f.ignoreSize)
						go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall(f.cahngeForward);
                    }
                    UpdateRoomForFurniture(fc);
                    if (fc.myRoom != null)
                        fc.myRoom.sType = "173_bathroom";
                    break;
                // Bath1 has no move to the nearest wall.
                case VisioPlanConfig.Furniture.TypeFurniture.Bath1:
                    if(!f.ignoreRotation)
						go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg + 180, 0));
                    if(!f.ignoreSize)
						go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    UpdateRoomForFurniture(fc);
                    if (fc.myRoom != null)
                        fc.myRoom.sType = "173_bathroom";
                    break;
                // None keeps the standard transform and wall move but sets no room.
                case VisioPlanConfig.Furniture.TypeFurniture.None:
                    if(!f.ignoreRotation)
                        go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    if(!f.ignoreSize)
                        go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall(f.cahngeForward);
                    }
                    break;
                // The Colona and stair cases ignore ignoreRotation and ignoreSize.
                case VisioPlanConfig.Furniture.TypeFurniture.Colona:
                    go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.StairU:
                    go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg, 0));
                    go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    break;
                // Stair turns by the positive angle plus 180 degrees.
                case VisioPlanConfig.Furniture.TypeFurniture.Stair:
                    go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg + 180, 0));
                    go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.StairS:

                    go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg + 90, 0));
                    go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    break;
                // Stair1 turns by the positive angle with no offset.
                case VisioPlanConfig.Furniture.TypeFurniture.Stair1:
                    go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg, 0));
                    go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    // After rotation, Stair1 is moved by half its width against its own right
                    // axis.
                    go.transform.position -= go.transform.right * f.width * 0.5f;
                    break;
                // Other types only get the negated rotation, with no size change.
                default:
                    go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    break;
            }
            // The final Euler angles are saved on the control as eulerOf3DObject.
            fc.eulerOf3DObject = go.transform.eulerAngles;
            // Set setup is awaited, then two more frames pass before the mirror and overfloor
            // messages are sent.
            yield return fc.SetupSets(fc.lot);
            yield return null;
            yield return null;
            
            // flipY is applied as a MirrorObject message, unlike flipX, which changed the angle.
            if(f.flipY)
            {
                go.SendMessage("MirrorObject", SendMessageOptions.DontRequireReceiver);
            }
            // Overfloor is applied last, through a SetupOverFloor message with no required
            // receiver.
            go.SendMessage("SetupOverFloor", f.overfloor, SendMessageOptions.DontRequireReceiver);


        }

        // Fetches lot "26" and keeps the first result as the template for every label.
        Lot defLabel = null;
        end = false;
        CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(new List<string>()
        {
            "26"
        }, (sres) =>
        {
            if (sres.lots.Count > 0)
                defLabel = sres.lots[0];
            return;
        }, null, true), () =>
        {
            end = true;
            return;
        });
        while (!end)
        {
            yield return null;
        }
        end = false;
        // The template's objects are loaded and awaited before any label is added.
        CommonHelper.RunCoroutine(defLabel.LoadObjects(), () =>
        {
            end = true;
            return;
        });
        while (!end)
        {
            yield return null;
        }

        // Each label keeps its own Y and takes the config X and Y as its X and Z. The text is set
        // without a change notification.
        foreach (var l in _conf.labels)
        {
            LabelControl lc = floor.AddLabel(defLabel);
            // Only X and Z come from the config; the label's own Y stays as it was.
            lc.transform.position = new Vector3(l.posx, lc.transform.position.y, l.posy);
            lc.input.SetTextWithoutNotify(l.text);
            // Common labels get a font size of 30.
            if(l.isCommon)
            {
                LabelControl.SetFontSize(lc.text, 30);
            }
            // The collider is reset after the text change, then the label gets a freshly allocated
            // id and its colour.
            lc.ResetCollider();
            lc.id = POPObject.AllocateId;
            lc.ChooseColor();
        }

        // Each config room is matched to a built room by the mean of its polygon points. A square
        // (0,0),(4,0),(4,2),(0,2) gives (2,1), which is then looked up with a range of 1000.
        foreach (var confRoom in _conf.rooms)
        {
            Vector2 center = Vector2.zero;
            // Sums the polygon's points for the mean taken below.
            for (int j = 0; j < confRoom.points.Count; j++)
            {
                center += confRoom.points[j];
            }
            // Divides the sum by the point count to get the polygon's centre.
            center /= confRoom.points.Count;
            // Looks for the built room under the centre within a range of 1000; config rooms with
            // no match are skipped.
            Room room = Room.GetRoomUnderPoint(new Vector3(center.x, 0, center.y), 1000f);
            if (room == null)
                continue;

            // Starts from the default type id. The first substring in the chain below that the
            // lower-cased type contains picks the id.
            int typeId = UGlobalParameters.DefaultRoomTypeId;
            if (confRoom.type.ToLower().Contains("кухня"))
                typeId = 2;
            else if (confRoom.type.ToLower().Contains("коридор"))
                typeId = 10;
            else if (confRoom.type.ToLower().Contains("ванная"))
                typeId = 12;
            else if (confRoom.type.ToLower().Contains("лоджия"))
                typeId = 20;
            else if (confRoom.type.ToLower().Contains("жилая"))
                typeId = 21;
            // The type id is stored, and the room's label and 2D colour are refreshed.
            room.typeId = typeId;
            room.UpdateTypeLabel();
            room.Apply2dColor();
        }

        // Rooms with realArea under 2 and no door on any wall get a closed ceiling and a hidden
        // type label. Every room is relabelled and recoloured afterwards.
        for (int i = 0; i < floor.rooms.Count; i++)
        {
            Room room = floor.rooms[i];
            // Only rooms smaller than 2 in realArea are checked for doors.
            if (room.realArea < 2f)
            {
                bool hasDoor = false;
                for (int j = 0; j < room.walls.Count; j++)
                {
                    List<UFDoor> doors = room.walls[j].Doors;
                    if (doors != null && doors.Count > 0)
                    {
                        hasDoor = true;
                        break;
                    }
                }
                // A small room with no door on any of its walls gets a closed ceiling and no type
                // label.
                if (!hasDoor)
                {
                    room.closeCeil = true;
                    room.showTypeLabel = false;
                }
            }
            room.UpdateTypeLabel();
            room.Apply2dColor();
        }

        // Counts walls by direction, treating opposite directions as one, to find the dominant
        // direction of the plan.
        List<KeyValuePair<Vector3, int>> directions = new List<KeyValuePair<Vector3, int>>();
        for (int i = 0; i < floor.walls.Count; i++)
        {
            Vector3 dir = floor.walls[i].ShiftDirection;
            bool found = false;
            // A wall joins an existing group when its ShiftDirection, or its reverse, passes
            // ApEqualsDir with the group's first direction. Otherwise it starts a new group with a
            // count of 1.
            for (int j = 0; j < directions.Count; j++)
            {
                // Testing the direction and its reverse puts parallel and antiparallel walls in
                // the same group.
                if (ApEqualsDir(directions[j].Key, dir) || ApEqualsDir(directions[j].Key, -dir))
                {
                    directions[j] = new KeyValuePair<Vector3, int>(directions[j].Key, directions[j].Value + 1);
                    found = true;
                    break;
                }
            }
            if (!found)
                directions.Add(new KeyValuePair<Vector3, int>(dir, 1));
        }
        // Sorted by count, highest first, so index 0 is the most common direction.
        directions.Sort((a, b) => { return b.Value.CompareTo(a.Value); });
        // The dominant direction decides how the whole plan is turned.
        Vector3 mainDir = directions[0].Key;
        // The turn is the signed angle from the dominant direction to +X about the up axis, plus
        // 90. A dominant direction along +X gives 0+90=90 degrees.
        float angle = Vector3.SignedAngle(mainDir, Vector3.right, Vector3.up) + 90;
        HiddenControlPanel.RotatePlan(floor.myFlat, angle);
        // After the first turn, a plan deeper in Z than wide in X gets a further -90 degree turn,
        // so its X extent is at least its Z extent.
        Bounds bounds = CameraControl.GetBoundsOfCurrentFloor(false, true);
        yield return null;
        // Compares the plan's depth in Z with its width in X after the first turn.
        if (bounds.size.z > bounds.size.x)
        {
            HiddenControlPanel.RotatePlan(floor.myFlat, -90);
            yield return null;
        }
        if (floor.labels != null)
        {
            // Labels are set back to rotation 0 after the plan turns.
            for (int i = 0; i < floor.labels.Count; i++)
            {
                floor.labels[i].SetRotation(0);
            }
        }

        // The result callback ignores the lots. The same four ids are looked up afterwards with
        // CatalogObjectStatic.FindLotById, so this fetch must finish before those lookups.
        end = false;
        CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(new List<string>()
        {
            "52914",
            "6287",
            "1295",
            "7871"
        }, (sres) =>
        {
            return;
        }, null, true), () =>
        {
            end = true;
            return;
        });
        while (!end)
        {
            yield return null;
        }

        // Gives each room floor and wall materials by type id. Types without a case keep the
        // default colours, null lots and no plinth.
        for (int i = 0; i < floor.rooms.Count; i++)
        {
            Room room = floor.rooms[i];
            // Default wall and floor colours, used by types that have no case below.
            Color wallColor = ColorHelper.RGBFromHex("f9f7f0ff");
            Color floorColor = ColorHelper.RGBFromHex("8a8a8aff");
            Lot wallLot = null;
            Lot floorLot = null;
            Lot plinthLot = null;
            // Each listed type id sets its own floor lot and colours; some also set a plinth or a
            // wall lot.
            switch (room.typeId)
            {
                case 2:
                    floorLot = CatalogObjectStatic.FindLotById("6287");
                    floorColor = ColorHelper.RGBFromHex("f0e8d5");
                    wallColor = ColorHelper.RGBFromHex("e7e1cb");
                    plinthLot = CatalogObjectStatic.FindLotById("52914");
                    break;
                case 10:
                    floorLot = CatalogObjectStatic.FindLotById("6287");
                    floorColor = ColorHelper.RGBFromHex("f0e8d5");
                    wallColor = ColorHelper.RGBFromHex("e7e1cb");
                    plinthLot = CatalogObjectStatic.FindLotById("52914");
                    break;
                case 21:
                    floorLot = CatalogObjectStatic.FindLotById("1295");
                    floorColor = ColorHelper.RGBFromHex("d5c8b7");
                    wallColor = ColorHelper.RGBFromHex("e7e1cbff");
                    plinthLot = CatalogObjectStatic.FindLotById("52914");
                    break;
                case 12:
                    floorLot = CatalogObjectStatic.FindLotById("6287");
                    floorColor = ColorHelper.RGBFromHex("b4b4b4");
                    wallLot = CatalogObjectStatic.FindLotById("7871");
                    wallColor = ColorHelper.RGBFromHex("ffffff");
                    break;
                case 20:
                    floorColor = ColorHelper.RGBFromHex("8a8a8a");
                    wallColor = ColorHelper.RGBFromHex("f9f7f0");
                    break;
            }
            // The floor gets the chosen lot, which may be null, with a colour modifier.
            SetterInfo setter = new SetterInfo("floor", floorLot);
            setter.mod = new MatMod(floorColor);
            room.SetupMats(setter);
            room.plinthLot = plinthLot;
            for (int j = 0; j < room.walls.Count; j++)
            {
                // Each wall has two sides. The side facing this room is p1 when the room is
                // roomForPart1 and p2 otherwise, giving setter names such as "wall3d_17_p2".
                string part = "p1";
                if (room.walls[j].roomForPart1 != room)
                    part = "p2";
                // The setter name combines the wall id with the side facing this room.
                setter = new SetterInfo(string.Format("wall3d_{0}_{1}", room.walls[j].id, part), wallLot);
                setter.mod = new MatMod(wallColor);
                room.walls[j].SetupMats(setter);
            }
        }

        // Wall sides with no room get a null lot and a single plain colour, so exterior faces are
        // still set.
        for (int i = 0; i < floor.walls.Count; i++)
        {
            UFWallsPlan wall = floor.walls[i];
            // Each side is checked separately, so a wall with rooms on neither side gets both
            // sides set.
            if (wall.roomForPart1 == null)
            {
                SetterInfo setter = new SetterInfo(string.Format("wall3d_{0}_p1", wall.id), (Lot)null);
                setter.mod = new MatMod(ColorHelper.RGBFromHex("f9f7f0"));
                wall.SetupMats(setter);
            }
            if (wall.roomForPart2 == null)
            {
                SetterInfo setter = new SetterInfo(string.Format("wall3d_{0}_p2", wall.id), (Lot)null);
                setter.mod = new MatMod(ColorHelper.RGBFromHex("f9f7f0"));
                wall.SetupMats(setter);
            }
        }
        
        // The camera is centred on the finished plan.
        CameraControl.handler.CentreCamera();

    }



    /// <summary>
    /// Tests whether two directions point the same way. Opposite vectors fail, so callers test the
    /// reverse themselves.
    /// </summary>
    public static bool ApEqualsDir(Vector3 v, Vector3 v1)
    {
        // For unit vectors a dot product above 0.97 means an angle under about 14 degrees.
        return Vector3.Dot(v, v1) > 0.97f;
    }

    /// <summary>
    /// Imports a config differently from CreateFlatFromRevit. Walls are joined through
    /// CheckAndSplitWall and CheckNextPointWithShifts, which record offsets that ApplyShifts adds
    /// after recalculation. Catalog fetches are yielded directly. Windows are clamped to the wall,
    /// and doors may first get walls built under them and take an open type from their flips.
    /// Furniture and labels follow, then optional global flips and balcony room types. Rotation,
    /// materials and small-room handling are not done here.
    /// </summary>
    public static IEnumerator CreateFlatFromVisio(Floor floor, VisioPlanConfig _conf)
    {
        if (floor == null)
            yield break;

        // A new list is made for each import, so offsets from an earlier import are dropped.
        shifts = new List<KeyValuePair<SimplePoint, Vector3>>();
        List<SimplePoint> pts = new List<SimplePoint>();
        // Config walls are handled in order; earlier walls create the points and walls that later
        // ones snap to and split.
        for (int i = 0; i < _conf.walls.Count; i++)
        {
            if (_conf.walls[i].xs == _conf.walls[i].xe && _conf.walls[i].ys == _conf.walls[i].ye)
            {
                Debug.LogWarningFormat("WRONG WALL {0}", _conf.walls[i].id);
                continue;
            }

            // Floor height comes from the config wall at index 0, as in CreateFlatFromRevit.
            if (i == 0)
            {
                floor.Height = _conf.walls[i].height;
            }
            SimplePoint ep = null;
            UFWallsPlan p2 = null;
            Vector3 startPos = new Vector3(_conf.walls[i].xs, 0, _conf.walls[i].ys);
            Vector3 endPos = new Vector3(_conf.walls[i].xe, 0, _conf.walls[i].ye);
            Vector3 startShift = Vector3.zero;
            // The search radius is half the point scale, on the point and wall layers at once; the
            // first point and the first wall found are kept.
            var cols = Physics.OverlapSphere(new Vector3(startPos.x,0,startPos.z), SimplePoint.PointScale * 0.5f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("2DWalls") }));
            for (int j = 0; j < cols.Length; j++)
            {
                // The reused point's offset is projected onto the wall's horizontal normal, so
                // only the sideways part is passed on as the start shift.
                if (ep == null && cols[j].gameObject.layer == LayerMask.NameToLayer("SimplePoint"))
                {
                    ep = cols[j].GetComponent<SimplePoint>();
                    startShift = ep.thisTransform.position - startPos;
                    // Cross with up gives the horizontal normal of the wall direction.
                    var dir = Vector3.Cross(startPos - endPos, Vector3.up);
                    startShift = Vector3.Project(startShift, dir);
                }
                if (p2 == null && cols[j].gameObject.layer == LayerMask.NameToLayer("2DWalls"))
                {
                    p2 = cols[j].GetComponent<UFWallsPlan>();
                }
                if (p2 != null && ep != null)
                    break;
            }
            // No point near the start, so one is created at the config start.
            if (ep == null)
            {
                ep = PlanManager.CreateNewPoint(floor, startPos);
            }
            // If the start lies on a linkable wall that does not already end at the point,
            // CheckAndSplitWall may merge the point into a nearby end or into a point on the wall.
            // It returns the point to use from then on.
            if (p2 != null && !p2.unlinkable)
            {
                if (!ep.HasWall(p2) && !ep.unlinkable)
                {
                    Vector3 posBefore = ep.thisTransform.position;
                    // The returned point replaces ep, because the original may have been merged
                    // away.
                    ep = CheckAndSplitWall(p2, ep, endPos);
                    Vector3 shift = ep.thisTransform.position - posBefore;
                    yield return null;
                }
            }
            // Both ends of every config wall are recorded, so that their walls can be recalculated
            // in the next loop.
            pts.Add(ep);
            
            // Builds the wall toward the config end, recording offsets in shifts, and returns the
            // end point.
            ep = CheckNextPointWithShifts(ep, endPos, _conf.walls[i], startShift);
            pts.Add(ep);


            yield return null;
			ep = null;
		}
        // Geometry is recalculated for each endpoint, with one frame each, before the recorded
        // offsets are applied.
        for (int i = 0; i < pts.Count; i++)
        {
            pts[i].RecalculateAllWalls(false);
            yield return null;
        }

        // The recorded offsets are applied after all walls exist, then the floor is rebuilt.
        yield return ApplyShifts();
        // Rebuilds the whole floor once the walls are in their final positions.
        floor.ReBuildCommonFloorTotal();
        
        List<Lot> defWindows = new List<Lot>();
        List<string> ids = new List<string>();
        ids.Add("30");
        ids.Add("28");
        ids.Add("31");
        // The fetch is yielded directly here, instead of the completion flag used in
        // CreateFlatFromRevit.
        yield return CatalogObjectStatic.GetLotsByIds(ids, (sres) =>
        {
            defWindows.AddRange(sres.lots);
            return;
        }, null, true);

        // Windows are matched to walls as in CreateFlatFromRevit, but walls without both end
        // points are skipped and there is no 0.5 distance limit.
        foreach (var w in _conf.windows)
        {
            Vector3 pos = new Vector3(w.posx, 0, w.posy);
            var cols = Physics.OverlapSphere(pos, w.width * 0.5f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DWalls") }));
            if (cols.Length == 0)
            {
                Debug.LogWarning("Can't find wall for window " + w.id);
                continue;
            }
            UFWallsPlan wall = null;
            float dist = 1000;
            foreach (var c in cols)
            {
                var wp = c.GetComponent<UFWallsPlan>();
                // Walls that do not have both end points set are skipped.
                if (wp == null || !wp.PointsNotNull)
                    continue;

                var v = FUtilities.MinDistToLinePos(wp, pos) - pos;
                if (v.magnitude < dist)
                {
                    v = FUtilities.MinDistToLinePos(wp, pos) - pos;
                    dist = v.magnitude;
                    wall = wp;
                }
            }

            // A window is dropped only when no wall with both end points was found, however far
            // that wall lies.
            if (wall == null || !wall.PointsNotNull)
            {
                Debug.LogWarning("Can't find close wall for window " + w.id);
                continue;
            }

            // Position along the wall, computed before the width is clamped.
            float coef = wall.CoefOnThisWShift(pos);
            Lot defLot = null;
            if (w.width < 1.2f)
            {
                foreach (var dw in defWindows)
                {
                    if (dw.id.Equals("30"))
                        defLot = dw;
                }
            }
            else if (w.width > 1.6f)
            {
                foreach (var dw in defWindows)
                {
                    if (dw.id.Equals("31"))
                        defLot = dw;
                }
            }
            else
            {
                foreach (var dw in defWindows)
                {
                    if (dw.id.Equals("28"))
                        defLot = dw;
                }
            }

            // The width is clamped to what the wall has room for at this position, less 0.01. A
            // maximum of 0.9 turns a config width of 1.0 into 0.89.
            float maxWidth = FUtilities.MaxWidthOnWall(wall, pos);
            // Mathf.Min keeps the config width when it already fits.
            w.width = Mathf.Min(maxWidth - 0.01f, w.width);

            // Creates the window with the clamped width and the lot chosen by the width bands
            // above.
            var hole = HoleManager.CreateWindow(wall, w.width, w.height, w.overfloor, coef, defLot.id);
            if (hole != null)
                CommonHelper.RunCoroutine(hole.SetupSets(hole.lot));

            yield return null;
        }

        // This importer uses a different set of default door lot ids.
        List<Lot> defDoors = new List<Lot>();
        ids = new List<string>();
        ids.Add("180");
        ids.Add("278");
        ids.Add("1703");
        yield return CatalogObjectStatic.GetLotsByIds(ids, (sres) =>
        {
            defDoors.AddRange(sres.lots);
            return;
        }, null, true);

        // When enabled, each door first gets a wall joining the two floor points nearest to it.
        // Points are then recalculated and the floor rebuilt, so the door search below can find
        // these walls.
        if(_conf.buildWallsUnderDoors)
        {
            foreach (var d in _conf.doors)
            {
                SimplePoint p1, p2;
                float wallWidth;
                // Picks two points near the door and a wall width taken from a wall aligned with
                // them. Both points come back null when the floor has fewer than two points.
                GetTwoNearPoints(new Vector3(d.posx, 0, d.posy), floor.points, out p1, out p2, out wallWidth);
                if(p1 != null && p2 != null)
                {
                    // The new wall is linked to both points by hand, with the width found above.
                    var wallDoor = PlanManager.CreateWall(floor);
                    wallDoor.pointStart = p1;
                    wallDoor.pointEnd = p2;
                    p1.AddWall(wallDoor);
                    p2.AddWall(wallDoor);
                    // The width comes from a wall aligned with the two points, or 0.1 when none is
                    // aligned.
                    wallDoor.width = wallWidth;
                }
            }


            // Every floor point is recalculated, with one frame each, before the rebuild.
            foreach (var p in floor.points)
            {
                p.RecalculateAllWalls(false);
                yield return null;
            }

            // Rebuilds the floor so the door search below sees the new walls.
            floor.ReBuildCommonFloorTotal();
        }

        // Doors use the same nearest-wall search as windows, but a door is dropped only when no
        // wall is in range.
        foreach (var d in _conf.doors)
        {
            Vector3 pos = new Vector3(d.posx, 0, d.posy);
            var cols = Physics.OverlapSphere(pos, d.width * 0.5f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DWalls") }));
            if (cols.Length == 0)
            {
                Debug.LogWarning("Can't find wall for door " + d.id);
                continue;
            }
            UFWallsPlan wall = null;
            float dist = 1000;
            foreach (var c in cols)
            {
                var wp = c.GetComponent<UFWallsPlan>();
                if (wp == null)
                    continue;

                var v = FUtilities.MinDistToLinePos(wp, pos) - pos;
                if (v.magnitude < dist)
                {
                    v = FUtilities.MinDistToLinePos(wp, pos) - pos;
                    dist = v.magnitude;
                    wall = wp;
                }
            }

            // There is no distance limit here, only a check that some wall was found.
            if (wall == null)
            {
                Debug.LogWarning("Can't find close wall for door " + d.id);
                continue;
            }
            // d1 is the open type used unless openToPoint is set. Each branch below sets it in its
            // own way.
            int d1 = 0;
            Lot defLot = null;
            float coef = wall.CoefOnThisWShift(pos);
            // For the first name match, the open type depends on which side of the wall has no
            // room. A missing roomForPart1 gives 2, a missing roomForPart2 gives 1, and rooms on
            // both sides leave 0.
            if (d.nameU.ToLower().Contains("входная"))
            {
                foreach (var dw in defDoors)
                {
                    if (dw.id.Equals("278"))
                    {
                        defLot = dw;
                        break;
                    }
                }
                // Chooses the open type from which side of the wall lacks a room.
                if (wall.roomForPart1 == null)
                {
                    d1 = 2;
                }
                else if(wall.roomForPart2 == null)
                {
                    d1 = 1;
                }
            }
            else if (d.nameU.ToLower().Contains("балкон"))
            {
                foreach (var dw in defDoors)
                {
                    if (dw.id.Equals("1703"))
                    {
                        defLot = dw;
                        break;
                    }
                }
                // This branch narrows the door by 0.01. Flips then map to open types: both give 0,
                // X only gives 3, Y only gives 2 and neither gives 1.
                d.width -= 0.01f;
                // Maps the flip flags to this branch's open types.
                if (d.flipX)
                {
                    if (d.flipY)
                        d1 = 0;
                    else
                        d1 = 3;
                }
                else
                {
                    if (d.flipY)
                        d1 = 2;
                    else
                        d1 = 1;
                }

                
            }
            else
            {
                // The default lot is "180". Its flip table differs from the branch above: both
                // give 3, X only gives 0, Y only gives 1 and neither gives 2.
                foreach (var dw in defDoors)
                {
                    if (dw.id.Equals("180"))
                    {
                        defLot = dw;
                        break;
                    }
                }

                // Maps the flip flags to the default branch's open types.
                if (d.flipX)
                {
                    if (d.flipY)
                        d1 = 3;
                    else
                        d1 = 0;
                }
                else
                {
                    if (d.flipY)
                        d1 = 1;
                    else
                        d1 = 2;
                }

            }

            // The optional clamp works as for windows: the maximum width on the wall, less 0.01.
            if (d.calculateMaxWidth)
            {
                float maxWidth = FUtilities.MaxWidthOnWall(wall, pos);
                d.width = Mathf.Min(maxWidth - 0.01f, d.width);
            }

            // Creates the door with the lot chosen above and the possibly clamped width.
            var hole = HoleManager.CreateDoor(wall, d.width, d.height, coef, 1, defLot.id, d.overfloor);
            if (hole != null)
            {
                // With openToPoint, the open type comes from how the door faces the config point.
                // A dot product of 0.9 or more between the hole's forward axis and the direction
                // to the point gives 1, and anything less gives 0. If the point is exactly at the
                // hole, the normalised direction is zero, the dot product is 0 and the type is 0.
                Vector3 dir = pos - hole.transform.position;
                Vector3 dir2 = dir.normalized;
                // Otherwise d1 from the name branches is used as the open type.
                if (d.openToPoint)
                {
                    if(Vector3.Dot(hole.transform.forward, dir2) < 0.9f)
                    {
                        hole.openType = 0;
                    }
                    else
                    {
                        hole.openType = 1;
                    }
                }
                else
                    hole.openType = d1;
                CommonHelper.RunCoroutine(hole.SetupSets(hole.lot));
                hole.CalculateVerts();
                hole.ChooseColor();
            }
        }

        // Furniture lots are collected, fetched and placed the same way as in CreateFlatFromRevit.
        Dictionary<string, Lot> fLots = new Dictionary<string, Lot>();
        List<string> lids = new List<string>();
        foreach (var l in UGlobalParameters.handler.visioFurnitureLots.Keys)
        {
            lids.AddIfNotContains(UGlobalParameters.handler.visioFurnitureLots[l]);
        }
        yield return CatalogObjectStatic.GetLotsByIds(lids, (sres) =>
        {
            foreach (var l in sres.lots)
            {
                if (!fLots.ContainsKey(l.id))
                    fLots.Add(l.id, l);
            }
            return;
        }, null, true);


        // Each config furniture item is skipped unless its type maps to a lot that was fetched.
        foreach (var f in _conf.furnitures)
        {
            if (!UGlobalParameters.handler.visioFurnitureLots.ContainsKey(f.type))
                continue;

            var lid = UGlobalParameters.handler.visioFurnitureLots[f.type];
            if (!fLots.ContainsKey(lid))
            {
                Debug.LogWarning("Can't find lot " + lid);
                continue;
            }
            if (f.flipX)
            {
                f.angle += Mathf.PI;
            }
            Lot l = fLots[lid];
            var fc = floor.AddFurniture(l, true, true, false);
            fc.SendMessage("UpdateMyRoom", SendMessageOptions.DontRequireReceiver);
            var go = fc.gameObject;
            go.transform.position = new Vector3(f.posx, 0, f.posy);

            switch (f.type)
            {
                case VisioPlanConfig.Furniture.TypeFurniture.Bath:
                    if (!f.ignoreRotation)
                        go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    if (!f.ignoreSize)
                        go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall(f.cahngeForward);
                    }
                    UpdateRoomForFurniture(fc);
                    if (fc.myRoom != null)
                        fc.myRoom.sType = "173_bathroom";
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.Cooker:
                    if (!f.ignoreRotation)
                        go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    if (!f.ignoreSize)
                        go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall(f.cahngeForward);
                    }
                    UpdateRoomForFurniture(fc);
                    if (fc.myRoom != null)
                        fc.myRoom.sType = "kitchen";
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.Sink:
                    if (!f.ignoreRotation)
                        go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    if (!f.ignoreSize)
                        go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall();
                    }
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.WC:
                    if (!f.ignoreRotation)
                        go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    if (!f.ignoreSize)
                        go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall(f.cahngeForward);
                    }
                    UpdateRoomForFurniture(fc);
                    if (fc.myRoom != null)
                        fc.myRoom.sType = "173_bathroom";
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.Shower:
                    if (!f.ignoreRotation)
                        go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg - 90, 0));
                    if (!f.ignoreSize)
                        go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall(f.cahngeForward);
                    }
                    UpdateRoomForFurniture(fc);
                    if (fc.myRoom != null)
                        fc.myRoom.sType = "173_bathroom";
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.Bath1:
                    if (!f.ignoreRotation)
                        go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg + 180, 0));
                    if (!f.ignoreSize)
                        go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    UpdateRoomForFurniture(fc);
                    if (fc.myRoom != null)
                        fc.myRoom.sType = "173_bathroom";
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.None:
                    if (!f.ignoreRotation)
                        go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    if (!f.ignoreSize)
                        go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    if (f.moveToNearestWall)
                    {
                        fc.MoveToNearestWall(f.cahngeForward);
                    }
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.Colona:
                    go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    go.transform.localScale = new Vector3(f.depth, go.transform.localScale.y, f.width);
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.StairU:
                    go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg, 0));
                    go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.Stair:
                    go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg + 180, 0));
                    go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.StairS:

                    go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg + 90, 0));
                    go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    break;
                case VisioPlanConfig.Furniture.TypeFurniture.Stair1:
                    go.transform.rotation = Quaternion.Euler(new Vector3(0, f.angle * Mathf.Rad2Deg, 0));
                    go.transform.localScale = new Vector3(f.width, go.transform.localScale.y, f.depth);
                    go.transform.position -= go.transform.right * f.width * 0.5f;
                    break;
                default:
                    go.transform.rotation = Quaternion.Euler(new Vector3(0, -f.angle * Mathf.Rad2Deg, 0));
                    break;
            }
            fc.eulerOf3DObject = go.transform.eulerAngles;

            yield return fc.SetupSets(fc.lot);
            yield return null;
            yield return null;

            if (f.flipY)
            {
                go.SendMessage("MirrorObject", SendMessageOptions.DontRequireReceiver);
            }
            go.SendMessage("SetupOverFloor", f.overfloor, SendMessageOptions.DontRequireReceiver);


        }

        // Labels use template lot "26", as in CreateFlatFromRevit, but ChooseColor is not called
        // here.
        Lot defLabel = null;
        ids = new List<string>();
        ids.Add("26");
        yield return CatalogObjectStatic.GetLotsByIds(ids, (sres) =>
        {
            if (sres.lots.Count > 0)
                defLabel = sres.lots[0];
            return;
        }, null, true);

        // The template's objects must be loaded before labels are added from it.
        yield return defLabel.LoadObjects();

        foreach (var l in _conf.labels)
        {
            LabelControl lc = floor.AddLabel(defLabel);
            lc.transform.position = new Vector3(l.posx, lc.transform.position.y, l.posy);
            lc.input.SetTextWithoutNotify(l.text);

            if (l.isCommon)
            {
                LabelControl.SetFontSize(lc.text, 30);
            }
            lc.ResetCollider();
            lc.id = POPObject.AllocateId;
        }
        // The global flips run after everything is placed, so walls, openings, furniture and
        // labels all flip together.
        if (_conf.globalFlipX)
            HiddenControlPanel.FlipSceneByX(floor.myFlat);

        if (_conf.globalFlipY)
            HiddenControlPanel.FlipSceneByZ(floor.myFlat);

        // A room that has any wall of type BalkonSimple gets the type id registered for the alias
        // "73_balcon".
        foreach (var r in floor.rooms)
        {
            foreach (var w in r.walls)
            {
                // The first BalkonSimple wall found is enough; the rest of the room's walls are
                // not checked.
                if (w.type == WallType.BalkonSimple)
                {
                    r.typeId = UGlobalParameters.RoomTypeIdByAlias("73_balcon");
                    break;
                }
            }
        }

        

        // The camera is centred on the imported plan.
        CameraControl.handler.CentreCamera();
    }

    /// <summary>
    /// Chooses two points to carry a wall under a door at p, and the width for that wall. The two
    /// nearest points are used unless they lie on a diagonal, in which case a pair with the third
    /// nearest point is tried.
    /// </summary>
    static void GetTwoNearPoints(Vector3 p, List<SimplePoint> points, out SimplePoint p1, out SimplePoint p2, out float wallWidth)
    {
        // Width used when no wall on either chosen point is aligned with them.
        wallWidth = 0.1f;
        // Fewer than two points cannot make a pair, so both outputs are null.
        if (points == null || points.Count < 2)
        {
            p1 = p2 = null;
            return;
        }


        // Every point is paired with its distance to p, then sorted so the nearest come first.
        List<KeyValuePair<float, SimplePoint>> nums = new List<KeyValuePair<float, SimplePoint>>();
        foreach (var pp in points)
        {
            nums.Add(new KeyValuePair<float, SimplePoint>(Vector3.Distance(p, pp.Position), pp));
        }
        // Sorted by distance, nearest first.
        nums.Sort((a, b) => { return a.Key.CompareTo(b.Key); });
        p1 = nums[0].Value;
        p2 = nums[1].Value;

        // Direction between the two nearest points, used to decide whether they are axis-aligned.
        var dir = (p1.Position - p2.Position).normalized;
        // If the pair is aligned with neither X nor Z within IsOnePlane, and a third point exists,
        // a pair with the third point is tried.
        if(nums.Count > 2
            && !IsOnePlane(dir, Vector3.right) 
            && !IsOnePlane(dir, Vector3.forward))
        {
            var p3 = nums[2].Value;
            var p1_ = p1;
            var p2_ = p2;
            // If the third point shares a wall with p1 but not with p2, it replaces p1; otherwise
            // it replaces p2.
            if(p1.HasCommonWall(p3)
                && !p3.HasCommonWall(p2))
            {
                p1_ = p3;
            }
            else
            {
                p2_ = p3;
            }

            // The new pair is kept only if its length is within 0.2 of the original pair's.
            // Lengths of 0.9 and 1.0 differ by 0.1, so the new pair is accepted.
            if(Mathf.Abs(Vector3.Distance(p1_.Position, p2_.Position) - Vector3.Distance(p1.Position, p2.Position)) < 0.2f)
            {
                p1 = p1_;
                p2 = p2_;
                dir = (p1.Position - p2.Position).normalized;
            }

        }

        // The width comes from the first wall on either point that runs along the pair's
        // direction.
        List<UFWallsPlan> ws = new List<UFWallsPlan>();
        ws.AddRange(p1.walls);
        ws.AddRange(p2.walls);
        foreach (var w in ws)
        {
            // A wall counts as running along the pair when IsOnePlane is true for its direction.
            if(IsOnePlane(w.Direction, dir))
            {
                wallWidth = w.width;
                return;
            }
        }
        
    }

    /// <summary>
    /// Tests whether two directions are parallel or opposite; the sign of the dot product is
    /// ignored.
    /// </summary>
    static bool IsOnePlane(Vector3 v1, Vector3 v2)
    {
        // For unit vectors an absolute dot product above 0.9 means an angle within about 26
        // degrees of one line.
        return Mathf.Abs(Vector3.Dot(v1, v2)) > 0.9f;
    }

    /// <summary>
    /// Sets the furniture's room from the floor collider directly below it. If nothing is hit,
    /// myRoom keeps its value; if the hit object is not a Room, myRoom becomes null.
    /// </summary>
    static void UpdateRoomForFurniture(FurnitureControl _f)
    {
        if (_f.transform == null)
            return;
        RaycastHit hitt2;
        // Casts 100 units straight down, against the floor layer only.
        if (Physics.Raycast(_f.transform.position, -Vector3.up, out hitt2, 100f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("floor") })))
        {
            // Gets the object owning the hit collider and sets myRoom from it.
            Room r = CUtility.GetPOPObject(hitt2.collider.gameObject) as Room;
            _f.myRoom = r;
        }
    }



    /// <summary>
    /// Attaches point _p to wall _w and returns the point that now stands at that spot. A point on
    /// the wall between the projection and _eP, or a wall end within 0.075, absorbs _p. Otherwise
    /// the wall is split at _p.
    /// </summary>
    static SimplePoint CheckAndSplitWall(UFWallsPlan _w, SimplePoint _p, Vector3 _eP)
    {
        // Projects _p onto the wall, so the checks below measure along the wall.
        Vector3 sP = _w.PointOnThis(_p.thisTransform.position);
        RaycastHit hit;
        // The ray runs from the projection toward _eP for their full distance. A point it hits
        // that already belongs to _w takes over _p's walls.
        if(Physics.Raycast(new Ray(sP, _eP - sP), out hit, (sP - _eP).magnitude, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("SimplePoint") })))
        {
            SimplePoint p3 = hit.transform.GetComponent<SimplePoint>();
            if (p3 != null)
            {
                // The hit point absorbs _p only if it already belongs to _w.
                if (p3.HasWall(_w))
                {
                    PlanManager.ReplacePointWalls(_p, p3, true);
                    return p3;
                }
            }

        }
        // A wall end within 0.075 of the projection is moved onto it and takes over _p's walls.
        // For example, an end 0.05 away is moved onto the projection and reused.
        if ((_w.pointStart.thisTransform.position - sP).magnitude < 0.075f)
        {
            var p = _w.pointStart;

            // The wall end is moved onto the projection before it takes over _p's walls.
            p.thisTransform.position = sP;
            PlanManager.ReplacePointWalls(_p, p, true);
            return p;
        }

        // The same check for the wall's other end.
        if ((_w.pointEnd.thisTransform.position - sP).magnitude < 0.075f)
        {
            var p = _w.pointEnd;

            p.thisTransform.position = sP;
            PlanManager.ReplacePointWalls(_p, p, true);

            return p;
        }

        // No point to reuse, so _p splits the wall and is returned itself.
        PlanManager.SplitWallByPoint(_p, _w, false);
        return _p;
    }

    /// <summary>
    /// Like CheckAndSplitWall without the ray test and with a 0.05 limit. Before _p is merged into
    /// a wall end, the shifts on _p's walls are rewritten so their shifted ends stay in place.
    /// </summary>
    static void CheckAndSplitWallNew(UFWallsPlan _w, SimplePoint _p)
    {
        // Projects _p onto the wall before the distance checks.
        Vector3 sP = _w.PointOnThis(_p.thisTransform.position);

        if ((_w.pointStart.thisTransform.position - sP).magnitude < 0.05f)
        {
            var p = _w.pointStart;
            // For each wall on _p, the end at _p gets shift = _p position + old shift - new point
            // position, so position plus shift is unchanged after the merge.
            for(int i = 0; i < _p.walls.Count; i++)
            {
                // Ids decide which end of the wall is _p.
                if(_p.walls[i].pointStart.id == _p.id)
                {
                    _p.walls[i].startShift = 
                        _p.walls[i].pointStart.thisTransform.position + 
                        _p.walls[i].startShift 
                        - p.thisTransform.position;
                }
                else
                {
                    _p.walls[i].endShift =
                        _p.walls[i].pointEnd.thisTransform.position + 
                        _p.walls[i].endShift 
                        - p.thisTransform.position;
                }

            }
            // _p's walls are handed over to the wall's start point.
            PlanManager.ReplacePointWalls(_p, p, true);
            return;
        }

        // The same handling for the wall's end point.
        if ((_w.pointEnd.thisTransform.position - sP).magnitude < 0.05f)
        {
            var p = _w.pointEnd;
            for (int i = 0; i < _p.walls.Count; i++)
            {
                if (_p.walls[i].pointStart.id == _p.id)
                {
                    _p.walls[i].startShift =
                        _p.walls[i].pointStart.thisTransform.position +
                        _p.walls[i].startShift
                        - p.thisTransform.position;
                }
                else
                {
                    _p.walls[i].endShift =
                        _p.walls[i].pointEnd.thisTransform.position +
                        _p.walls[i].endShift
                        - p.thisTransform.position;
                }
            }
            PlanManager.ReplacePointWalls(_p, p, true);
            return;
        }


        // No end is near enough, so _p splits the wall.
        PlanManager.SplitWallByPoint(_p, _w, false);
    }


    /// <summary>
    /// Builds one wall for each consecutive pair in points: index 0 to 1, 2 to 3, and so on. The
    /// array length must be even. recalcRooms is passed to the splits and decides whether the floor
    /// is rebuilt and awaited at the end.
    /// </summary>
    public static IEnumerator PlaceWalls(Floor floor, Vector3[] points, bool recalcRooms = false)
    {
        List<SimplePoint> pts = new List<SimplePoint>();
        // Steps through the array in pairs; points[i] is a wall's start and points[i+1] its end.
        for (int i = 0; i < points.Length; i += 2)
        {
            SimplePoint ep = null;
            UFWallsPlan p2 = null;
            Vector3 point = points[i];
            // Reuses a point or wall within 0.0375 of each start.
            var cols = Physics.OverlapSphere(new Vector3(point.x, 0, point.z), 0.0375f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("2DWalls") }));
            for (int j = 0; j < cols.Length; j++)
            {
                if (ep == null && cols[j].gameObject.layer == LayerMask.NameToLayer("SimplePoint"))
                {
                    ep = cols[j].GetComponent<SimplePoint>();
                    // An unlinkable point is not reused, so a new point will be created.
                    if (ep.unlinkable)
                        ep = null;

                }
                if (p2 == null && cols[j].gameObject.layer == LayerMask.NameToLayer("2DWalls"))
                {
                    p2 = cols[j].GetComponent<UFWallsPlan>();
                    // An unlinkable wall is not split.
                    if (p2.unlinkable)
                        p2 = null;
                }
                if (p2 != null && ep != null)
                    break;
            }
            // No reusable point near the start, so a new one is created there.
            if (ep == null)
            {
                ep = PlanManager.CreateNewPoint(floor, point);
            }
            // The start splits the wall it lies on, unless it is already one of that wall's ends.
            // One frame is yielded after the split.
            if (p2 != null && !p2.unlinkable)
            {
                if (!ep.HasWall(p2) && !ep.unlinkable)
                {
                    PlanManager.SplitWallByPoint(ep, p2, recalcRooms);
                    yield return null;
                }
            }
            pts.Add(ep);
            // The pair's second entry is the wall's end.
            point = points[i+1];
            ep = CheckNextPoint(ep, new Vector3(point.x, 0, point.z));
            pts.Add(ep);


            yield return null;
            ep = null;
        }

        // Geometry is recalculated for each returned endpoint.
        for (int i = 0; i < pts.Count; i++)
        {
            pts[i].RecalculateAllWalls(false);
        }
        // With recalcRooms, the floor rebuild is started and awaited through the completion-flag
        // pattern.
        if (recalcRooms)
        {
            bool end = false;
            CommonHelper.RunCoroutine(floor.ReBuildCommonFloorIE(null, false), () =>
            {
                end = true;
                return;
            });
            while (!end)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Public entry that builds walls with no config settings.
    /// </summary>
    public static SimplePoint CheckNextPoint(SimplePoint _p, Vector3 _to)
    {
        return CheckNextPoint(_p, _to, null);
    }

    /// <summary>
    /// Joins _p directly to a point at _to, without casting along the path. It reuses the first
    /// point within 0.05 of _to or creates one. w returns the new wall, or null when the two points
    /// are the same or already share a wall. CalculateVerts is left to the caller.
    /// </summary>
    static SimplePoint CheckNextPointWithShiftsNoLimits(SimplePoint _p, Vector3 _to, VisioPlanConfig.Wall _w, Vector3 _startShift, out UFWallsPlan w)
    {
        Vector3 dir = _to - _p.thisTransform.position;
        SimplePoint p = null;
        float defWallWidth = 1;

        w = null;

        // Looks for an existing point within 0.05 of _to.
        var cols = Physics.OverlapSphere(_to, 0.05f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("SimplePoint") }));
        for (int j = 0; j < cols.Length; j++)
        {
            p = cols[j].transform.GetComponent<SimplePoint>();
            if (p != null)
            {
                break;
            }
        }
        // No point near _to, so one is created there.
        if (p == null)
        {
            p = PlanManager.CreateNewPoint(_p.myFloor, _to);
        }



        // A wall is made only between distinct points that share no wall yet.
        if (!p.HasCommonWall(_p) && p.id != _p.id)
        {
            w = PlanManager.CreateWall(_p.myFloor);
            w.pointStart = _p;
            w.pointEnd = p;
            p.AddWall(w);
            _p.AddWall(w);
            // Config settings come from SetupFromVisio. The max shift of 1 is added only when
            // addMaxShift is set, and the radius only for curved walls.
            if (_w != null)
            {
                w.SetupFromVisio(_w);
                // The fixed width of 1 is used as the max shift only when the config asks for it.
                if (_w.addMaxShift)
                    w.SetMaxShift(defWallWidth);
                if (_w.curved)
                {
                    w.SetRadius(_w.radius);
                }
            }
        }
        return p;
    }

    /// <summary>
    /// Like CheckNextPoint, but for each wall it records one offset in shifts for ApplyShifts. Each
    /// offset's sideways part is taken from the wall's normal. The longer of the end offset and
    /// _startShift decides which point moves. If the end offset is longer, _p moves by the end
    /// offset; otherwise the end point moves by _startShift.
    /// </summary>
    static SimplePoint CheckNextPointWithShifts(SimplePoint _p, Vector3 _to, VisioPlanConfig.Wall _w, Vector3 _startShift)
    {
        Vector3 dir = _to - _p.thisTransform.position;
        RaycastHit hitt;
        SimplePoint p2 = null;
        Vector3 endShift = Vector3.zero;
        float defWallWidth = 1;
        // Casts from _p toward _to to find an existing point on the way.
        if (Physics.Raycast(new Ray(_p.thisTransform.position, dir), out hitt, dir.magnitude, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("SimplePoint") })))
        {
            // Only a hit on another point is handled as a meeting point.
            if (hitt.transform != _p.thisTransform)
            {
                p2 = hitt.transform.GetComponent<SimplePoint>();
                if (p2 == null)
                {
                    p2 = PlanManager.CreateNewPoint(_p.myFloor, hitt.transform.position);
                }
                // A hit closer to _to than its own X scale counts as the end point, so the wall
                // ends there and recursion stops.
                if (Vector3.Distance(hitt.transform.position, _to) < hitt.transform.localScale.x)
                {
                    Debug.LogWarningFormat("Found end point {0}", p2.name);
                    // The end point's offset from _to, projected onto the wall's horizontal
                    // normal.
                    endShift = p2.thisTransform.position - _to;
                    var dir2 = Vector3.Cross(_p.transform.position - _to, Vector3.up);
                    endShift = Vector3.Project(endShift, dir2);
                    // For example, an end offset of 0.03 against a start shift of 0.05 records
                    // 0.05 for the end point; an end offset of 0.08 records 0.08 for _p.
                    if(endShift.magnitude > _startShift.magnitude)
                        shifts.Add(new KeyValuePair<SimplePoint, Vector3>(_p, endShift));
                    else
                        shifts.Add(new KeyValuePair<SimplePoint, Vector3>(p2, _startShift));

                    // A wall is made only if the two points share none yet.
                    if (!_p.HasCommonWall(p2))
                    {
                        var w = PlanManager.CreateWall(_p.myFloor);
                        w.pointStart = _p;
                        _p.AddWall(w);
                        p2.AddWall(w);
                        w.pointEnd = p2;
                        if (_w != null)
                        {
                            w.SetupFromVisio(_w);
                            if(_w.addMaxShift)
                                w.SetMaxShift(defWallWidth);
                            if (_w.curved)
                            {
                                w.SetRadius(_w.radius);
                            }
                        }
                        w.CalculateVerts();
                    }
                    return p2;
                }
                // The hit point lies partway along. Its offset is recorded, a wall is built to it,
                // and the rest of the path continues from it.
                endShift = p2.thisTransform.position - _to;
                var dir1 = Vector3.Cross(_p.transform.position - _to, Vector3.up);
                endShift = Vector3.Project(endShift, dir1);
                if (endShift.magnitude > _startShift.magnitude)
                    shifts.Add(new KeyValuePair<SimplePoint, Vector3>(_p, endShift));
                else
                    shifts.Add(new KeyValuePair<SimplePoint, Vector3>(p2, _startShift));

                if (!_p.HasCommonWall(p2))
                {
                    var w = PlanManager.CreateWall(_p.myFloor);
                    w.pointStart = _p;
                    _p.AddWall(w);
                    p2.AddWall(w);
                    w.pointEnd = p2;
                    if (_w != null)
                    {
                        w.SetupFromVisio(_w);
                        if (_w.addMaxShift)
                            w.SetMaxShift(defWallWidth);
                        if (_w.curved)
                        {
                            w.SetRadius(_w.radius);
                        }
                    }
                    w.CalculateVerts();
                }
                // The remaining stretch uses plain CheckNextPoint, which keeps the config but
                // records no more offsets.
                return CheckNextPoint(p2, _to, _w);
            }
            else
                return null;
        }


        // Nothing on the path, so a point at _to is reused if it lies within half of _p's scale
        // plus 0.001; otherwise one is created.
        foreach (var col in Physics.OverlapSphere(_to, _p.thisTransform.localScale.x * 0.5f + 0.001f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("SimplePoint") })))
        {
            p2 = col.transform.GetComponent<SimplePoint>();
            if (p2 != null)
            {
                break;
            }
        }
        if (p2 == null)
        {
            p2 = PlanManager.CreateNewPoint(_p.myFloor, _to);
        }

        // The end offset is projected onto the normal, then the longer of the end and start
        // offsets is recorded.
        endShift = p2.thisTransform.position - _to;
        var dir3 = Vector3.Cross(_p.transform.position - _to, Vector3.up);
        endShift = Vector3.Project(endShift, dir3);
        // The longer offset decides which point gets recorded.
        if (endShift.magnitude > _startShift.magnitude)
            shifts.Add(new KeyValuePair<SimplePoint, Vector3>(_p, endShift));
        else
            shifts.Add(new KeyValuePair<SimplePoint, Vector3>(p2, _startShift));

        // Linkable walls overlapping the end point that do not already end at it are joined
        // through CheckAndSplitWall. That call may hand back a different point.
        foreach (var collider in Physics.OverlapSphere(p2.thisTransform.position, p2.thisTransform.localScale.x * 0.5f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DWalls") })))
        {
            UFWallsPlan w = collider.GetComponent<UFWallsPlan>();
            if (w != null && !w.unlinkable && !p2.unlinkable && !p2.HasWall(w))
            {
                // The returned point replaces p2, because the original may have been merged away.
                p2 = CheckAndSplitWall(w, p2, _to);
            }
        }

        // The final wall is built only between distinct, unlinked points, and its mesh is computed
        // at once.
        if (!p2.HasCommonWall(_p) && p2.id != _p.id)
        {
            var w = PlanManager.CreateWall(_p.myFloor);
            w.pointStart = _p;
            w.pointEnd = p2;
            p2.AddWall(w);
            _p.AddWall(w);
            if (_w != null)
            {
                w.SetupFromVisio(_w);
                if (_w.addMaxShift)
                    w.SetMaxShift(defWallWidth);
                if (_w.curved)
                {
                    w.SetRadius(_w.radius);
                }
            }
            w.CalculateVerts();
        }
        return p2;
    }

    /// <summary>
    /// Adds each recorded offset to its point and recalculates that point's walls, one frame per
    /// entry. Entries whose point has been destroyed are skipped.
    /// </summary>
    static IEnumerator ApplyShifts()
    {
        // A null or empty list does nothing.
        if (shifts != null)
        {
            if (shifts.Count == 0)
                yield break;

            foreach (var s in shifts)
            {
                // Skips entries whose point has been destroyed.
                if (s.Key != null)
                {
                    // Offsets add up, so a point recorded twice moves by the sum of both.
                    s.Key.thisTransform.position += s.Value;
                    s.Key.ReCalculateConnectedWalls(false);
                    yield return null;
                }
            }
        }

    }

    /// <summary>
    /// Builds walls from _p to _to, linking to existing points on the way. The nearest linkable
    /// point on the segment becomes the end if it is close to _to. Otherwise it becomes an
    /// intermediate point and the method recurses from it. A segment from (0,0) to (6,0) that
    /// passes a point at (3,0) becomes walls 0–3 and 3–6. With a config, each wall gets its
    /// settings and always a max shift of 1.
    /// </summary>
    static SimplePoint CheckNextPoint(SimplePoint _p, Vector3 _to, VisioPlanConfig.Wall _w)
    {
        Vector3 dir = _to - _p.thisTransform.position;
        SimplePoint simplePoint = null;
        // Collects every point the segment passes through.
        RaycastHit[] hits = Physics.RaycastAll(new Ray(_p.thisTransform.position, dir), dir.magnitude, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("SimplePoint") }));
        // RaycastAll returns hits in no set order, so they are sorted by distance to take the
        // nearest first.
        hits = hits.OrderBy(h => h.distance).ToArray();
        float defWallWidth = 1;

        // Unlinkable points are passed over, and the next hit is tried.
        foreach (var hit in hits)
        {
            if (hit.transform != _p.thisTransform)
            {
                simplePoint = hit.transform.GetComponent<SimplePoint>();
                // The nearest linkable point is used for the wall.
                if (simplePoint != null && !simplePoint.unlinkable)
                {
                    if (_w != null)
                    {
                        // For Balcony and Porch walls, _p is moved by the difference between the
                        // hit transform's position and the point's own transform position.
                        if(_w.type == VisioPlanConfig.Wall.TypeWall.Balcony || _w.type == VisioPlanConfig.Wall.TypeWall.Porch)
                        {
                            _p.thisTransform.position -= hit.transform.position - simplePoint.thisTransform.position;
                        }
                    }
                    // A hit closer to _to than its own X scale is the end point, and recursion
                    // stops there.
                    if (Vector3.Distance(hit.transform.position, _to) < hit.transform.localScale.x)
                    {
                        if (!_p.HasCommonWall(simplePoint))
                        {
                            var w = PlanManager.CreateWall(_p.myFloor);
                            w.pointStart = _p;
                            _p.AddWall(w);
                            simplePoint.AddWall(w);
                            w.pointEnd = simplePoint;
                            if (_w != null)
                            {
                                w.SetupFromVisio(_w);
                                // This path always applies the max shift when a config is given,
                                // unlike the shift-recording variant.
                                w.SetMaxShift(defWallWidth);
                                if (_w.curved)
                                {
                                    w.SetRadius(_w.radius);
                                }
                            }
                            w.CalculateVerts();
                        }
                        return simplePoint;
                    }
                    // The hit lies partway, so a wall is built to it if the two are not yet
                    // joined.
                    if (!_p.HasCommonWall(simplePoint))
                    {
                        var w = PlanManager.CreateWall(_p.myFloor);
                        w.pointStart = _p;
                        _p.AddWall(w);
                        simplePoint.AddWall(w);
                        w.pointEnd = simplePoint;
                        if (_w != null)
                        {
                            w.SetupFromVisio(_w);
                            w.SetMaxShift(defWallWidth);
                            if (_w.curved)
                            {
                                w.SetRadius(_w.radius);
                            }
                        }
                        w.CalculateVerts();
                    }
                    // The search continues from the intermediate point toward the same target.
                    return CheckNextPoint(simplePoint, _to, _w);
                }
            }
            else
                return null;
        }


        // No point on the path, so a linkable point practically at _to (within 0.00045) is looked
        // for.
        foreach (var col in Physics.OverlapSphere(_to, 0.00045f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("SimplePoint") })))
        {
            simplePoint = col.transform.GetComponent<SimplePoint>();
            // An unlinkable point at _to is not reused.
            if (simplePoint.unlinkable)
                simplePoint = null;
            
            if (simplePoint != null)
            {
                // For ordinary walls, finding the point is enough.
                if (_w == null || (_w.type != VisioPlanConfig.Wall.TypeWall.Balcony && _w.type != VisioPlanConfig.Wall.TypeWall.Porch))
                    break;
                // For Balcony and Porch walls, _p is also moved by that point's offset from _to.
                _p.thisTransform.position += simplePoint.thisTransform.position - _to;
                break;
            }
        }
        // No usable point at _to, so one is created there.
        if (simplePoint == null)
        {
            simplePoint = PlanManager.CreateNewPoint(_p.myFloor, _to);
        }

        // Any linkable wall passing through the end point, and not ending at it, is split there.
        foreach (var collider in Physics.OverlapSphere(simplePoint.thisTransform.position, 0.00045f, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DWalls") })))
        {
            UFWallsPlan w = collider.GetComponent<UFWallsPlan>();
            if (w != null && !w.unlinkable && !simplePoint.unlinkable && !simplePoint.HasWall(w))
            {
                PlanManager.SplitWallByPoint(simplePoint, w, false);
            }
        }

        // The closing wall is built only between distinct, unlinked points.
        if (!simplePoint.HasCommonWall(_p) && simplePoint.id != _p.id)
        {
            var w = PlanManager.CreateWall(_p.myFloor);
            w.pointStart = _p;
            w.pointEnd = simplePoint;
            simplePoint.AddWall(w);
            _p.AddWall(w);
            if (_w != null)
            {
                w.SetupFromVisio(_w);
                w.SetMaxShift(defWallWidth);
                if (_w.curved)
                {
                    w.SetRadius(_w.radius);
                }
            }
            w.CalculateVerts();
        }
        return simplePoint;
    }

    #region COMMON_FUNCS
    
    /// <summary>
    /// Result of the latest collision test in DragThis. BuildPreset reads it after the drag, and
    /// the preview closure reads it to pick a colour.
    /// </summary>
    static bool collided = false;

    /// <summary>
    /// Runs once per drag frame. It moves the preview to the snapped mouse position and checks each
    /// edge for leaving the allowed space or crossing an existing wall. It then queues a GL drawing
    /// of the outline, coloured by the result.
    /// </summary>
    static void DragThis(WallPreset preset, Vector2 _scale)
    {
        collided = false;
        // The raw mouse point on the plan plane; CheckDrag adjusts it and the result is stored
        // back.
        mousePos = FUtilities.MouseRayToPlanePos;

        // Snaps the anchor to nearby points or wall ends.
        mousePos = CheckDrag(mousePos, bs, preset, _scale);

        // Each edge runs from corner i to the next, and GetCircleIndex wraps the last corner back
        // to index 0.
        for (int i = 0; i < preset.points.Count; i++)
        {

            p1 = new Vector3(preset.points[i].x, -0.0005f, preset.points[i].y);
            // Edge end, from the corner after i with wrap-around.
            p2 = new Vector3(preset.points[TriangulatorD.GetCircleIndex(i + 1, preset.points.Count)].x, -0.0005f, preset.points[TriangulatorD.GetCircleIndex(i + 1, preset.points.Count)].y);


            p1 = new Vector3(p1.x * _scale.x, 0, p1.z * _scale.y) + mousePos;
            p2 = new Vector3(p2.x * _scale.x, 0, p2.z * _scale.y) + mousePos;

            // A start corner outside SpaceLimiter's limits marks the drop as colliding and ends
            // the check.
            if (SpaceLimiter.OutOfLimit(p1))
            {
                collided = true;
                break;
            }

            // Only the first wall hit along each edge is tested for crossing.
            if (Physics.Raycast(new Ray(p1, p2 - p1), out hit1, (p1 - p2).magnitude, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DWalls") })))
            {
                UFWallsPlan wp = hit1.transform.GetComponent<UFWallsPlan>();
                if (wp != null)
                {
                    FUtilities.Tsegment s1;
                    s1.A = new Vector2(p1.x, p1.z);
                    s1.B = new Vector2(p2.x, p2.z);
                    // Both segments are trimmed to 1%–99% of their length, so touching at an end
                    // does not count as crossing. An edge (0,0)–(10,0) is tested as
                    // (0.1,0)–(9.9,0).
                    s1.A = Vector2.Lerp(new Vector2(p1.x, p1.z), new Vector2(p2.x, p2.z), 0.01f);
                    s1.B = Vector2.Lerp(new Vector2(p1.x, p1.z), new Vector2(p2.x, p2.z), 0.99f);

                    FUtilities.Tsegment s2;
                    s2.A = new Vector2(wp.pointStart.thisTransform.position.x, wp.pointStart.thisTransform.position.z);
                    s2.B = new Vector2(wp.pointEnd.thisTransform.position.x, wp.pointEnd.thisTransform.position.z);
                    // The wall is trimmed the same way as the edge.
                    s2.A = Vector2.Lerp(new Vector2(wp.pointStart.thisTransform.position.x, wp.pointStart.thisTransform.position.z), new Vector2(wp.pointEnd.thisTransform.position.x, wp.pointEnd.thisTransform.position.z), 0.01f);
                    s2.B = Vector2.Lerp(new Vector2(wp.pointStart.thisTransform.position.x, wp.pointStart.thisTransform.position.z), new Vector2(wp.pointEnd.thisTransform.position.x, wp.pointEnd.thisTransform.position.z), 0.99f);


                    // If any trimmed endpoints match exactly, the edge and wall are treated as
                    // sharing an end, and this edge is skipped.
                    if (s2.A == s1.A || s2.B == s1.A || s2.A == s1.B || s2.B == s1.B)
                        continue;

                    // A true crossing of the trimmed segments marks the drop as colliding.
                    if (FUtilities.IsLinesCross(s1, s2))
                    {
                        collided = true;
                        break;
                    }
                }
            }
        }
        // The closure reads collided and mousePos when it runs. It draws each edge from i to i+1,
        // then the closing edge between the first and last corner.
        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.LINES);
            GL.Color(collided ? UGlobalParameters.handler.wrongColor : UGlobalParameters.handler.selectedColor);
            for (int i = 0; i < preset.points.Count - 1; i++)
            {

                GL.Vertex(new Vector3(preset.points[i].x * _scale.x, 0, preset.points[i].y * _scale.y) + mousePos);
                GL.Vertex(new Vector3(preset.points[i + 1].x * _scale.x, 0, preset.points[i + 1].y * _scale.y) + mousePos);
            }

            // Closing edge of the outline, between the first and the last corner.
            GL.Vertex(new Vector3(preset.points[0].x * _scale.x, 0, preset.points[0].y * _scale.y) + mousePos);
            GL.Vertex(new Vector3(preset.points[preset.points.Count - 1].x * _scale.x, 0, preset.points[preset.points.Count - 1].y * _scale.y) + mousePos);
            GL.End();
        });

    }


    /// <summary>
    /// Scratch values for DragThis's edge loop.
    /// </summary>
    static Vector3 p1, p2;
    /// <summary>
    /// Ray hit result reused by DragThis for each edge.
    /// </summary>
    static RaycastHit hit1;

    /// <summary>
    /// Aligns the preset with existing points. Rays across the plan along the preset's edges snap Z
    /// and X to the first point they meet. Axes still free are then tried against wall ends through
    /// GetSnapToWall. A guide line is queued for each snapped axis.
    /// </summary>
    public static Vector3 CheckDrag(Vector3 mPos, Bounds b, WallPreset wallPreset, Vector2 sc)
    {
        // Only points take part in the ray snaps; walls are handled through GetSnapToWall.
        int layerMask = LayerMask.GetMask(new string[] { "SimplePoint" });

        bool zh = false;
        bool xh = false;

        Vector3 zHitPos = Vector3.zero;
        Vector3 xHitPos = Vector3.zero;

        RaycastHit hit;
        // The ray runs along +X for 200 units, starting 100 units to the left, on the line of the
        // preset's top edge at mPos.z plus half its depth. With depth 4 and mouse z 10, the ray
        // runs at z=12. A point there at z=12.02 sets mPos.z to 12.02-2=10.02.
        if (Physics.Raycast(mPos + Vector3.forward * b.size.z * 0.5f - Vector3.right * 100, Vector3.right, out hit, 200, layerMask))
        {

            zh = true;
            // The top edge is aligned with the point's Z.
            mPos.z = hit.transform.position.z - b.size.z * 0.5f;
            xHitPos = hit.transform.position;
        }
        // Otherwise the bottom edge is tried, and on a hit the anchor becomes the point's Z plus
        // half the depth.
        if (!zh)
        {
            if (Physics.Raycast(mPos - Vector3.forward * b.size.z * 0.5f - Vector3.right * 100, Vector3.right, out hit, 200, layerMask))
            {
                zh = true;
                mPos.z = hit.transform.position.z + b.size.z * 0.5f;
                xHitPos = hit.transform.position;
            }
        }

        RaycastHit hit1;
        // The same check along +Z on the preset's right edge; a hit there sets X.
        if (Physics.Raycast(mPos + Vector3.right * b.size.x * 0.5f - Vector3.forward * 100, Vector3.forward, out hit1, 200, layerMask))
        {

            xh = true;
            mPos.x = hit1.transform.position.x - b.size.x * 0.5f;
            zHitPos = hit1.transform.position;
        }
        if (!xh)
        {
            // Otherwise the left edge is tried for X.
            if (Physics.Raycast(mPos - Vector3.right * b.size.x * 0.5f - Vector3.forward * 100, Vector3.forward, out hit1, 200, layerMask))
            {
                xh = true;
                mPos.x = hit1.transform.position.x + b.size.x * 0.5f;
                zHitPos = hit1.transform.position;
            }
        }

        // Each scaled corner, offset by the static mousePos rather than by mPos, is tried against
        // wall ends while either axis is still free.
        for (int i = 0; i < wallPreset.points.Count; i++)
        {
            // Each corner is offset by the static mousePos, the raw mouse position set before this
            // call.
            Vector3 pos = new Vector3(wallPreset.points[i].x * sc.x, 0, wallPreset.points[i].y * sc.y) + mousePos;
            if (!zh || !xh)
                GetSnapToWall(pos, ref zh, ref xh, ref mPos, ref xHitPos, ref zHitPos);
        }


        // A Z snap draws a guide along X through the point it snapped to.
        if (zh)
        {
            GLDrawer.AddDrawer(() =>
            {
                GL.Begin(GL.LINES);
                GL.Color(UGlobalParameters.handler.dragHintColor);
                GL.Vertex(xHitPos - Vector3.right * 100);
                GL.Vertex(xHitPos + Vector3.right * 100);
                GL.End();
            });
        }

        // An X snap draws a guide along Z through the point it snapped to.
        if (xh)
        {
            GLDrawer.AddDrawer(() =>
            {
                GL.Begin(GL.LINES);
                GL.Color(UGlobalParameters.handler.dragHintColor);
                GL.Vertex(zHitPos - Vector3.forward * 100);
                GL.Vertex(zHitPos + Vector3.forward * 100);
                GL.End();
            });

        }

        // The anchor is returned with any snaps applied.
        return mPos;
    }

    

    /// <summary>
    /// Snaps a free axis to the end of the wall under pos. If the nearer wall end is within half
    /// the wall's width of pos along Z, or along X, the anchor moves by that amount on that axis,
    /// and the axis is marked as snapped.
    /// </summary>
    static void GetSnapToWall(Vector3 pos, ref bool zh, ref bool xh, ref Vector3 mPos, ref Vector3 xHitPos, ref Vector3 zHitPos)
    {
        int wallLayerMask = LayerMask.GetMask(new string[] { "2DWalls" });
        RaycastHit hit;
        // Casts down from one unit above pos onto the wall layer.
        if (Physics.Raycast(pos + Vector3.up, -Vector3.up, out hit, 200, wallLayerMask))
        {
            UFWallsPlan wp = hit.collider.GetComponent<UFWallsPlan>();
            if (wp != null)
            {
                Vector3 s = wp.pointStart.thisTransform.position;
                Vector3 e = wp.pointEnd.thisTransform.position;
                // The wall end nearer to pos is the snap target.
                Vector3 x = s;
                if ((e - pos).magnitude < (s - pos).magnitude)
                    x = e;


                // Splits the offset to that end into its X and Z parts.
                Vector3 pointAtX = Vector3.Project(x - pos, Vector3.right);
                Vector3 pointAtZ = Vector3.Project(x - pos, Vector3.forward);

                // For example, with wall width 0.2, an end 0.06 away along Z is under 0.1, so the
                // anchor moves 0.06 in Z.
                if (pointAtZ.magnitude < wp.width * 0.5f && !zh)
                {
                    mPos = mPos + pointAtZ;
                    zh = true;
                    xHitPos = x;
                }


                // The same test on X, for an X axis still free.
                if (pointAtX.magnitude < wp.width * 0.5f && !xh)
                {
                    mPos = mPos + pointAtX;
                    zHitPos = x;
                    xh = true;
                }
            }
        }

    }

    #endregion
    #region REFACTORING

    /// <summary>
    /// Switches the interface to view 0 through URGui.ChangeView and waits for it to finish. It
    /// does nothing when no URGui exists.
    /// </summary>
    static IEnumerator GoTo2dFirst()
    {
        // Finds the URGui in the scene, if there is one.
        URGui gui = FindObjectOfType(typeof(URGui)) as URGui;
        if (gui == null)
            yield break;

        

        bool end = false;
        // The completion callback sets the flag that ends the wait loop below.
        CommonHelper.RunCoroutine(gui.ChangeView(0, () => { return; }), () => { end = true; });
        while (!end)
        {
            yield return null;
        }
    }


    #region MONOBEHAVIOUR

    #endregion
    #endregion

}
