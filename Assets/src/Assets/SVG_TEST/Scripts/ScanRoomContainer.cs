/*
 * Exports a flat's plans as files under workPath. Each floor can become an SVG floor plan, and
 * each room can become SVG wall elevations, a JSON legend of electric groups, a detail plan and a
 * ceiling plan. With DO_SVG off, the older path renders PNG images through a temporary top-down
 * camera instead. CreatePrintsForFlat switches to each floor in turn and runs either
 * CreateFlooPlanSVG (FloorToSVG, then CreateRoomsSVG) or CreatePrintsForFloor. Shared state ties
 * the steps together: workPath is set by the entry coroutine, and skeepedSimplePoints is rebuilt
 * by each wall scan and read by GetCorners2 and CreateRoomPlan, so a room's scan must run before
 * its corners are placed. Every SVG coordinate goes through the same mapping: subtract the bounds
 * minimum, multiply x and z by globalCoff*globalScale (20), flip z and add the margins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public class ScanRoomContainer : MonoBehaviour {

    /// <summary>
    /// Pure downward offset of 5000 units, used to move the camera-path plan copy away from the
    /// live scene. It is also added to the corner label positions; Point2SVGPoint drops y, so this
    /// offset has no effect on SVG output.
    /// </summary>
    Vector3 downShift = -Vector3.up * 5000;
    /// <summary>
    /// Output directory for every written file. It stays empty until CreatePrintsForFlat(flat,
    /// path) assigns it, and the one-argument overload reuses whatever value it holds.
    /// </summary>
    string workPath = "";
    #region GUI Components
    /// <summary>
    /// After CreateScanForSVG or AddScanForSVG, this component exposes the windows, doors and
    /// elGroups lists that the elevation code reads back and scales into the SVG.
    /// </summary>
    public ScanWallsRoomContainer wallScanUI;
    public GameObject verticalSizeGO;
    /// <summary>
    /// Template for numbered labels. The corner, door and window label code clones it, parents each
    /// clone under the template's own parent, activates it and destroys it after rendering.
    /// </summary>
    public GameObject numberIn3D;
    public Camera cam;
    /// <summary>
    /// When true, the temporary render textures are requested with a 24-bit depth buffer and 8
    /// samples; otherwise the default GetTemporary overload is used.
    /// </summary>
    public bool rtAA = false;              // Use Anti-Aliasing for export rendering temporary Unity RenderTextures
    #endregion GUI Components


    /// <summary>
    /// Divisor that turns UI font sizes into SVG font sizes (see Font2SVGFont and the label
    /// export). The int cast truncates, so a quotient a hair below a whole number drops by one.
    /// </summary>
    static float fontSizeKof = 2.6666667f;
    /// <summary>
    /// Chooses the export route for each floor and room: SVG generation when true, camera renders
    /// saved as PNG when false.
    /// </summary>
    public bool DO_SVG = true;

    /// <summary>
    /// Convenience overload that keeps the current workPath, which is empty unless an earlier call
    /// set it.
    /// </summary>
    public IEnumerator CreatePrintsForFlat(Flat flat) { yield return StartCoroutine(CreatePrintsForFlat(flat, workPath)); }
    /// <summary>
    /// Processes floors one at a time: switch to the floor with shifting, wait a frame, clear snap
    /// points, recalculate walls, then wait two seconds of scaled game time before exporting. With
    /// a zero time scale that wait never ends. A null or empty floor list exits before workPath is
    /// changed.
    /// </summary>
    public IEnumerator CreatePrintsForFlat(Flat flat, string _workPath)
    {
        if (flat.floors == null || flat.floors.Count <= 0)
            yield break;
        workPath = _workPath;
        for (int i = 0; i < flat.floors.Count; i++)
        {
            yield return StartCoroutine(flat.SwitchToFloor(flat.floors[i], shiftWhenSwitching: true));
            yield return null;

            // Snap point helpers are removed and every wall of the floor is recalculated before
            // export, so the exported geometry matches the walls as rebuilt here.
            DownFloorSnapPointsManager.DestroySnapPointsStatic();
            UndoRedoHelper.RecalculateAllWalls(flat.floors[i]);
            yield return new WaitForSeconds(2);

            if (DO_SVG)
            {
                // The IEnumerator is yielded directly rather than through StartCoroutine; Unity
                // runs a yielded enumerator as a nested coroutine, so the next floor waits for
                // this one.
                yield return CreateFlooPlanSVG(flat.floors[i], true);
            }
            else
            {
                // Camera route: a screenshot of the whole floor first, then after two more seconds
                // the per-room, door and window renders.
                yield return StartCoroutine(CreatePlanShotForCurrentFloorIE(flat.floors[i]));
                yield return new WaitForSeconds(2);

                yield return StartCoroutine(CreatePrintsForFloor(flat.floors[i]));
            }
        }

        yield return null;
        Debug.Log("Create prints for flat done.");
    }

    /// <summary>
    /// Marked Obsolete with the error flag false, so callers still compile with a warning. It
    /// builds a 2D copy of the floor, moves it down by downShift and creates an orthographic
    /// top-down camera. It then adds a translucent backdrop plane, fades furniture, exports each
    /// qualifying room and finally renders the door and window sheets before destroying the
    /// temporary objects.
    /// </summary>
    [Obsolete("These fields are obsolete and will eventually be deleted.", false)]
    public IEnumerator CreatePrintsForFloor(Floor floor)
    {
        GameObject copyFloor = null;
        // Create2DPlan hands the copy back only through the callback; the next line relies on
        // copyFloor having been set by the time that coroutine completes.
        yield return StartCoroutine(ScreenShotManager.handler.Create2DPlan(null, 100f, 100f, 0f, false, (go) => { copyFloor = go; }));
        copyFloor.transform.Translate(downShift, Space.World);
        // This local camera hides the cam field for the rest of the method. Rotating it 90 degrees
        // about its own x axis turns its forward vector from +z to straight down.
        GameObject camGO = new GameObject("CameraForPlans");
        Camera cam = camGO.AddComponent<Camera>();
        // Only layers in URGui.mask2D are drawn. The white background has zero alpha, so areas
        // with nothing drawn come out transparent in the PNGs.
        cam.cullingMask = URGui.mask2D;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = new Color(1f, 1f, 1f, 0f);
        cam.orthographic = true;
        cam.transform.Rotate(Vector3.right, 90, Space.Self);
        // Destroy only takes effect at the end of the frame, so the bounds computed on the next
        // line still include the 2DPoints object.
        Destroy(CUtility.GetObjectByName(copyFloor, "2DPoints"));
        Bounds bbFlat = FUtilities.GetBoundsOfHierarchy(copyFloor);
        // The plane is centred on the copy's bounds and raised by 0.55 of their height, which is
        // 0.05 of the height above the top face; it is scaled to the bounds size and put on the
        // "floor" layer.
        GameObject plane = FUtilities.CreatePlane(copyFloor.transform.position + bbFlat.center + Vector3.up * bbFlat.size.y * 0.55f, Quaternion.identity.eulerAngles);
        plane.transform.localScale = bbFlat.size;
        plane.layer = LayerMask.NameToLayer("floor");
        MeshRenderer plRenderer = plane.GetComponent<MeshRenderer>();
        if (plRenderer != null)
        {
            // Assigning through sharedMaterial changes the material asset shared by every renderer
            // that uses it, not just this plane. The same holds for the furniture colours below.
            plRenderer.sharedMaterial.shader = Shader.Find("Custom/ColoredUnlitTransparentTexture");
            plRenderer.sharedMaterial.color = new Color(1f, 1f, 1f, 0.6f);
        }
        // Furniture renderers found under the object whose name contains "2DFurnitures" are tinted
        // white at 50% alpha.
        GameObject furnsRoot = CUtility.GetObjectByContainsName(copyFloor, "2DFurnitures");
        if (furnsRoot != null)
        {
            MeshRenderer[] furnMRs = furnsRoot.GetComponentsInChildren<MeshRenderer>();
            Color tranpsC = new Color(1f, 1f, 1f, 0.5f);
            for (int i = 0; i < furnMRs.Length; i++)
                if (furnMRs != null)
                    furnMRs[i].sharedMaterial.color = tranpsC;
        }
        // Only active rooms take part. UpdateAreas runs first so that realArea is current for the
        // 0.7 threshold.
        if (floor.rooms != null && floor.rooms.Count > 0)
            for (int i = 0; i < floor.rooms.Count; i++)
            {
                if (floor.rooms[i].gameObject.activeSelf)
                {
                    floor.rooms[i].UpdateAreas();
                    if (floor.rooms[i].realArea < 0.7f)
                        continue;

                    // Picks the start corner. A vertex counts as a corner when its two edges are
                    // not exactly collinear (absolute dot below 1); corners are sorted by z,
                    // highest first, and among those within 0.001 of the top z the smallest x
                    // wins. Example: corners (0,5), (4,5), (4,0) in x,z give a top z of 5 and the
                    // start (0,5).
                    Vector3[] vs = CalcAreaFromPoint.GetRealRightPointsOfCloseArea(floor.rooms[i].points, false, false);
                    List<Vector3> sortedVectors = new List<Vector3>();
                    for (int j = 0; j < vs.Length; j++)
                    {
                        Vector3 p1 = vs[TriangulatorD.GetCircleIndex(j - 1, vs.Length)];
                        Vector3 p2 = vs[j];
                        Vector3 p3 = vs[TriangulatorD.GetCircleIndex(j + 1, vs.Length)];
                        float dot = Mathf.Abs(Vector3.Dot(Vector3.Normalize(p2 - p1), Vector3.Normalize(p3 - p2)));
                        if (dot < 1f)
                            sortedVectors.Add(p2);
                    }
                    sortedVectors.Sort((Vector3 a, Vector3 b) => { return b.z.CompareTo(a.z); });
                    float maxZ = sortedVectors[0].z;
                    Vector3 startVector = sortedVectors[0];
                    for (int j = 1; j < sortedVectors.Count; j++)
                    {
                        if (sortedVectors[j].z - maxZ < -0.001f)
                            break;
                        if (sortedVectors[j].x < startVector.x)
                            startVector = sortedVectors[j];
                    }

                    // Maps that geometric corner to the room SimplePoint whose local position is
                    // closest. The search starts from 100000 and defaults to points[0], so any
                    // point closer than that distance wins.
                    float minSum = 100000f;
                    SimplePoint sp = floor.rooms[i].points[0];
                    for (int j = 0; j < floor.rooms[i].points.Count; j++)
                    {
                        float sqr = Vector3.Magnitude(startVector - floor.rooms[i].points[j].thisTransform.localPosition);
                        if (sqr < minSum)
                        {
                            minSum = sqr;
                            sp = floor.rooms[i].points[j];
                        }
                    }

                    // Writes the wall elevation SVGs for this room and refills
                    // skeepedSimplePoints, which the room plan below depends on.
                    yield return StartCoroutine(ScanRoomSVG(floor.rooms[i], sp));

                    // Collects the furniture whose refreshed myRoom has this room's id. Only the
                    // camera branch consumes the list.
                    List<FurnitureControl> roomFurns = new List<FurnitureControl>();
                    if (floor.furnitures != null)
                        for (int j = 0; j < floor.furnitures.Count; j++)
                        {
                            floor.furnitures[j].UpdateMyRoom();
                            if (floor.furnitures[j].myRoom != null)
                                if (floor.furnitures[j].myRoom.id == floor.rooms[i].id)
                                    roomFurns.Add(floor.furnitures[j]);
                        }

                    // The SVG branch builds the detail plan from live scene data; the camera
                    // branch renders from the shifted copy with the shared camera.
                    if (DO_SVG)
                    {
                        CreateRoomPlanSVG(floor.rooms[i], sp);
                    }
                    else
                    {
                        yield return StartCoroutine(CreateRoomPlan(floor.rooms[i], roomFurns, copyFloor, bbFlat, cam, sp));
                    }

                }
            }
        // The door and window sheets reuse the camera and floor bounds. Then the camera, the
        // backdrop plane (plRenderer's object) and the copy are destroyed.
        yield return StartCoroutine(CreateDoorsPlan(copyFloor, bbFlat, cam, floor));
        yield return StartCoroutine(CreateWindowsPlan(copyFloor, bbFlat, cam, floor));
        Destroy(cam.gameObject);
        Destroy(plRenderer.gameObject);
        Destroy(copyFloor);
        Debug.LogFormat("Create prints for floor {0} done.", floor.id);
    }

    /// <summary>
    /// Marked Obsolete like the method above. Walks the room outline from startPoint and writes one
    /// elevation SVG per visible wall run. Collinear neighbouring walls of equal type and height
    /// are merged into one drawing, and the room's electric group legend is written as JSON at the
    /// end. It yields one frame per drawn wall.
    /// </summary>
    [Obsolete("These fields are obsolete and will eventually be deleted.", false)]
    public IEnumerator ScanRoomSVG(Room room, SimplePoint startPoint)
    {
        if (room == null)
        {
            Debug.LogWarningFormat("Init scan wall container failed. RoomFloor {0} has NULL Room!", name);
            yield break;
        }

        List<SimplePoint> points = room.points;
        if (points == null || points.Count <= 0)
            yield break;

        // Rebuilt on every scan, so GetCorners2 and CreateRoomPlan always see the merge result of
        // the most recent scan.
        skeepedSimplePoints = new List<int>();

        int stIdx = points.IndexOf(startPoint);
        // idx numbers the output walls and file names, and mergeCount counts the points absorbed
        // into merged walls. points.Count - mergeCount is passed on as the current wall total.
        int idx = 0;
        int mergeCount = 0;
        // groupIdx keeps counting across walls, so the G labels are unique within one room;
        // hGroups maps each label to its lot list for the legend.
        int groupIdx = 1;
        float prevH = 0;
        Hashtable hGroups = null;
        for (int i = 0; i < points.Count; i++)
        {
            // idx1, idx2 and idx3 are the previous, current and next points, counted from the
            // start point's index.
            int idx1 = TriangulatorD.GetCircleIndex(i + stIdx - 1, points.Count);
            int idx2 = TriangulatorD.GetCircleIndex(i + stIdx, points.Count);
            int idx3 = TriangulatorD.GetCircleIndex(i + stIdx + 1, points.Count);
            // wp3 runs from the current point to the next, wp1 from the previous point to the
            // current. If either wall is missing, the point is skipped without changing idx.
            UFWallsPlan wp3 = points[idx2].GetCommonWall(points[idx3]);
            if (wp3 == null)
                continue;
            UFWallsPlan wp1 = points[idx1].GetCommonWall(points[idx2]);
            if (wp1 == null)
                continue;

            SVGObject currSVG = new SVGObject();

            // Zero-height wall. If the wall before it also has zero height, the current point is
            // recorded as skipped and counted as merged; otherwise only the wall number advances
            // and no file is written.
            if (wp3.height <= 0f)
            {
                if (wp1.height <= 0f)
                {
                    skeepedSimplePoints.Add(points[idx2].id);
                    mergeCount++;
                }
                else
                    idx++;
            }
            else if (!(wp3.length / wp3.height > 10f || wp3.length / wp3.height < 0.01f || wp3.length < globalScale))
            {
                // ccw is true when the wall's own start point is the current point, i.e. the
                // outline walks the wall in its stored direction.
                bool ccw = wp3.pointStart.id == points[idx2].id;

                float totalW = 0f;
                float totalH = 0f;
                float area = 0f;
                // CreateScanForSVG fills the width, height and area totals and refreshes
                // wallScanUI's window, door and electric group lists for this wall.
                wallScanUI.CreateScanForSVG(wp3, ccw, ref totalW, ref totalH, ref area, idx, points.Count - mergeCount, globalCoff);

                // The loop index is never negative, so the test comes down to prevH. A wall as
                // tall as the previously drawn one gets no vertical dimension; the first wall is
                // compared against 0.
                bool addVSize = true;
                if (i >= 0 && prevH == totalH)
                    addVSize = false;
                prevH = totalH;

                // Merging stops at a missing wall, a change of type or height, a direction more
                // than about 14 degrees away from the first wall (absolute dot below 0.97), or a
                // wall already taken. The last test ends the loop when the run wraps all the way
                // round. Each merged wall marks its start point as skipped and adds its scan to
                // the totals, and i++ keeps the outer loop from visiting it again.
                List<int> mergeWalls = new List<int>();
                mergeWalls.Add(wp3.id);

                while (true)
                {
                    int nextIdx1 = TriangulatorD.GetCircleIndex(i + stIdx + 1, points.Count);
                    int nextIdx2 = TriangulatorD.GetCircleIndex(i + stIdx + 1 + 1, points.Count);
                    SimplePoint sp1 = points[nextIdx1];
                    SimplePoint sp2 = points[nextIdx2];
                    UFWallsPlan wpNext3 = sp1.GetCommonWall(sp2);
                    // The direction test always compares against the first wall of the run (idx2
                    // to idx3), not against the previously merged wall.
                    if (wpNext3 == null || wp3.type != wpNext3.type || wp3.height != wpNext3.height || Mathf.Abs(Vector3.Dot(Vector3.Normalize(points[idx3].thisTransform.position - points[idx2].thisTransform.position), Vector3.Normalize(sp2.thisTransform.position - sp1.thisTransform.position))) < 0.97f || mergeWalls.Contains(wpNext3.id))
                        break;
                    mergeWalls.Add(wpNext3.id);
                    skeepedSimplePoints.Add(sp1.id);
                    mergeCount++;

                    wallScanUI.AddScanForSVG(wpNext3, ccw, ref totalW, ref totalH, ref area, idx, points.Count - mergeCount, globalCoff);

                    i++;
                }

                yield return null;

                // Shorter walls are pushed down so their bottoms line up with full-height walls.
                // Example: floor height 2.7 gives h = 2700; a wall with totalH 2500 gets paddingT
                // = 5 + 200 * 0.02 = 9 and a drawn height of 50.
                float h = room.myFloor.Height * globalCoff;
                float h1 = totalH * globalScale;
                float w1 = totalW * globalScale;
                float paddingL = 5;
                float paddingT = 5;
                float paddingR = 5;
                // The larger bottom margin leaves space under the wall for the width dimension and
                // the corner markers; a drawn vertical dimension adds 6 on the left.
                float paddingB = 22;
                if (totalH < h)
                    paddingT += (h - totalH) * globalScale;
                if (addVSize)
                    paddingL += 6;

                // The size strings are in millimetres and the viewBox uses the same numbers, so
                // one drawing unit is one millimetre. Example: width 4000, height 2700 and a
                // vertical dimension give 80+11+5 = 96 mm by 54+5+22 = 81 mm.
                currSVG.SetSize($"{w1 + paddingL + paddingR}mm", $"{h1 + paddingT + paddingB}mm");
                currSVG.SetupViewBox(paddingL + paddingR + w1, paddingT + paddingB + h1);
                // The area is printed with two decimals followed by a unit label, just above the
                // top-left corner of the wall.
                currSVG.AddText($"{area.ToString("f2")} м²", paddingL, paddingT - 1, Color.black, 14,
                    SVGObject.SVGTextAnchor.start);
                // The left marker shows idx+1 and is inverted (black fill, white text) for the
                // first wall. The right marker shows idx+2, except on the last wall, where it
                // shows "1" inverted to close the loop. "Last" is measured against the merge count
                // known so far.
                currSVG.AddCornerMarker(paddingL, paddingT + paddingB + h1 - 5, paddingT + h1,
                    idx == 0 ? Color.black : Color.white, idx == 0 ? Color.white : Color.black, Color.black, (idx + 1).ToString());
                currSVG.AddCornerMarker(w1 + paddingL, paddingT + paddingB + h1 - 5, paddingT + h1,
                    idx == points.Count - mergeCount - 1 ? Color.black : Color.white,
                    idx == points.Count - mergeCount - 1 ? Color.white : Color.black, Color.black,
                    idx == points.Count - mergeCount - 1 ? "1" : (idx + 2).ToString());
                // The width dimension sits 6 units below the wall's bottom edge and shows totalW
                // without decimals.
                currSVG.AddHSize(paddingL, w1 + paddingL, paddingT + h1, paddingT + h1, 6, Color.gray, Color.gray, totalW.ToString("f0"), false, false);
                if (addVSize)
                    currSVG.AddVSize(paddingL, paddingL, paddingT, paddingT + h1, 0, Color.gray, Color.grey, totalH.ToString("f0"), true, true);

                if (this.wallScanUI.windows != null)
                    for (int j = 0; j < this.wallScanUI.windows.Count; j++)
                    {
                        // Window and door rectangles arrive in scan units with y measured from the
                        // top edge; they are scaled by globalScale and shifted by the margins.
                        Rect rr = this.wallScanUI.windows[j];
                        rr.x = rr.x * globalScale + paddingL;
                        rr.y = rr.y * globalScale + paddingT;
                        rr.width *= globalScale;
                        rr.height *= globalScale;
                        currSVG.AddWindow(rr);
                    }
                if (this.wallScanUI.doors != null)
                    for (int j = 0; j < this.wallScanUI.doors.Count; j++)
                    {
                        Rect rr = this.wallScanUI.doors[j];
                        rr.x = rr.x * globalScale + paddingL;
                        rr.y = rr.y * globalScale + paddingT;
                        rr.width *= globalScale;
                        rr.height *= globalScale;
                        currSVG.AddDoor(rr);
                    }

                if (wallScanUI.elGroups != null)
                {
                    // Created lazily, so a room with no electric groups writes no legend file.
                    if (hGroups == null)
                        hGroups = new Hashtable();

                    float prevLeft = paddingL;
                    // Groups are sorted by x so the chain of horizontal dimensions runs left to
                    // right; prevLeft starts at the wall's left edge.
                    wallScanUI.elGroups.Sort((ScanWallsRoomContainer.ElectricGroup x, ScanWallsRoomContainer.ElectricGroup y) => { return x.rect.x.CompareTo(y.rect.x); });
                    for (int k = 0; k < wallScanUI.elGroups.Count; k++)
                    {
                        ScanWallsRoomContainer.ElectricGroup eg = wallScanUI.elGroups[k];
                        if (eg.elements != null)
                        {
                            // Counts how often each Lot key appears in the group, for the legend's
                            // count field.
                            Dictionary<Lot, int> lotNsCount = new Dictionary<Lot, int>();
                            for (int j = 0; j < eg.elements.Count; j++)
                            {
                                Lot l = eg.elements[j].lot;
                                // A lot with an empty ElectricType modifier is drawn as a switch.
                                string type = l.Get2DModifierValue("ElectricType", "");
                                if (string.IsNullOrEmpty(type))
                                    type = "switch";
                                Rect rr = eg.elements[j].rect;
                                // The element rectangle's left and top edges move inward by 5% of
                                // its size while its right and bottom edges stay put. Example: x
                                // 100 and width 80 become x 104 and width 76, still ending at 180
                                // before scaling.
                                float padWidth = rr.width * 0.05f;
                                float padHeiht = rr.height * 0.05f;
                                rr.x = (rr.x + padWidth) * globalScale + paddingL;
                                rr.y = (rr.y + padHeiht) * globalScale + paddingT;
                                rr.width = (rr.width - padWidth) * globalScale;
                                rr.height = (rr.height - padHeiht) * globalScale;
                                currSVG.AddElectricElement(type, rr);
                                if(lotNsCount.ContainsKey(l))
                                    lotNsCount[l]++;
                                else
                                    lotNsCount.Add(l, 1);
                            }

                            // Each legend entry is a hashtable with lotId, article, caption and
                            // count, in the dictionary's key order.
                            ArrayList lgroup = new ArrayList();
                            foreach(Lot l in lotNsCount.Keys)
                            {
                                Hashtable lgroupItem = new Hashtable();
                                lgroupItem.Add("lotId", l.id);
                                lgroupItem.Add("article", l.article);
                                lgroupItem.Add("caption", l.caption);
                                lgroupItem.Add("count", lotNsCount[l]);
                                lgroup.Add(lgroupItem);
                            }

                            Rect rr1 = eg.rect;
                            // indL is measured centre to centre: for the first group from the
                            // wall's left edge, otherwise from the previous group's centre.
                            // Example: centres at 500 and 1300 print "500" and then "800".
                            float indL = 0;
                            if (k == 0)
                                indL = rr1.x + rr1.width * 0.5f;
                            else
                            {
                                indL = rr1.x + rr1.width * 0.5f - (wallScanUI.elGroups[k - 1].rect.x + wallScanUI.elGroups[k - 1].rect.width * 0.5f);
                            }
                            // indV is the wall height times globalCoff minus the group's vertical
                            // centre. With y measured down from the top, this is the centre's
                            // height above the bottom edge.
                            float indV = wp3.height * globalCoff - rr1.y - rr1.height * 0.5f;
                            rr1.x = rr1.x * globalScale + paddingL;
                            rr1.y = rr1.y  * globalScale + paddingT;
                            rr1.width *= globalScale;
                            rr1.height *= globalScale;
                            // The horizontal dimension runs from the previous group's centre (or
                            // the wall edge) to this centre and ties into the wall's bottom line.
                            // The small vertical dimension beside the group's left edge runs from
                            // its centre down to the bottom line.
                            currSVG.AddHSize(prevLeft, rr1.x + rr1.width * 0.5f, paddingT + h1, rr1.yMax + 0.5f, 0f, Color.gray, Color.gray, indL.ToString("f0"), false, true);
                            currSVG.AddVSizeSmall(rr1.xMin - 0.5f, rr1.xMin - 0.5f, rr1.y + rr1.height * 0.5f, paddingT + h1, Color.gray, Color.gray, indV.ToString("f0"), true, false);
                            string grStr = string.Format("G{0}", groupIdx);
                            currSVG.AddText(grStr, rr1.x + rr1.width * 0.5f, rr1.yMin - 1, Color.black, 11, SVGObject.SVGTextAnchor.middle);
                            groupIdx++;
                            prevLeft = rr1.x + rr1.width * 0.5f;

                            // Hashtable.Add rejects duplicate keys. groupIdx grows after every
                            // label, so the keys stay distinct within one call.
                            hGroups.Add(grStr, lgroup);
                        }
                    }
                }

                // The wall outline is added after its contents, so it is drawn on top of them.
                currSVG.AddRect(paddingL, paddingT, w1, h1, 1, "none", Color.black, 1, 0);

                // One file per drawn wall, named by floor, room and wall number. A failed write is
                // only logged, so the rest of the walls are still attempted.
                try { File.WriteAllText($"{workPath}{Path.DirectorySeparatorChar}floor-{room.myFloor.id}_room-{room.id}_wall-{idx}.svg", currSVG.ToString()); }
                catch (Exception e) { Debug.LogFormat("Error save wall svg plan {0}", e.Message); }
                idx++;
            }
        }

        // The legend JSON is written only when at least one group was recorded for the room.
        if (hGroups != null && hGroups.Count > 0)
        {
            Hashtable itemData = new Hashtable();
            itemData.Add("groups", hGroups);
            try { File.WriteAllText($"{workPath}{Path.DirectorySeparatorChar}floor-{room.myFloor.id}_room-{room.id}_v-legend.json", JSON.JsonEncodeH(itemData, true)); }
            catch (Exception e) { Debug.LogFormat("Error save room legend {0}", e.Message); }
        }
    }

    /// <summary>
    /// Same wall scan and elevation output as ScanRoomSVG, but run synchronously in one frame with
    /// different local names; CreateRoomsSVG calls it so the SVG route does not wait a frame per
    /// wall.
    /// </summary>
    public void ScanRoomSVG1(Room room, SimplePoint startPoint)
    {
        if (room == null)
        {
            Debug.LogWarningFormat("Init scan wall container failed. RoomFloor {0} has NULL Room!", name);
            return;
        }

        List<SimplePoint> points = room.points;
        if (points == null || points.Count <= 0)
            return;

        // Reset per room exactly as in the coroutine version; CreateRoomPlanSVG reads it through
        // GetCorners2 right after this call.
        skeepedSimplePoints = new List<int>();

        int stIdx = points.IndexOf(startPoint);
        int idx = 0;
        int mergeCount = 0;
        int groupIdx = 1;
        float prevH = 0;
        Hashtable hGroups = null;
        for (int i = 0; i < points.Count; i++)
        {
            int idx1 = TriangulatorD.GetCircleIndex(i + stIdx - 1, points.Count);
            int idx2 = TriangulatorD.GetCircleIndex(i + stIdx, points.Count);
            int idx3 = TriangulatorD.GetCircleIndex(i + stIdx + 1, points.Count);
            UFWallsPlan wp3 = points[idx2].GetCommonWall(points[idx3]);
            if (wp3 == null)
                continue;
            UFWallsPlan wp1 = points[idx1].GetCommonWall(points[idx2]);
            if (wp1 == null)
                continue;

            SVGObject currSVG = new SVGObject();

            if (wp3.height <= 0f)
            {
                if (wp1.height <= 0f)
                {
                    skeepedSimplePoints.Add(points[idx2].id);
                    mergeCount++;
                }
                else
                    idx++;
            }
            else if (!(wp3.length / wp3.height > 10f || wp3.length / wp3.height < 0.01f || wp3.length < globalScale))
            {
                bool ccw = wp3.pointStart.id == points[idx2].id;

                float totalW = 0f;
                float totalH = 0f;
                float area = 0f;
                // The scanner's totals and its window, door and electric group lists describe only
                // the wall passed here until AddScanForSVG extends them during merging.
                wallScanUI.CreateScanForSVG(wp3, ccw, ref totalW, ref totalH, ref area, idx, points.Count - mergeCount, globalCoff);

                bool addVSize = true;
                if (i >= 0 && prevH == totalH)
                    addVSize = false;
                prevH = totalH;

                #region SVG - Size, Texts, Arrows, Rect

                List<int> mergeWalls = new List<int>();
                mergeWalls.Add(wp3.id);

                // Same stop rules as in ScanRoomSVG: a missing wall, a different type or height,
                // more than about 14 degrees off the first wall's direction, or a wall already
                // merged.
                while (true)
                {
                    int nextIdx1 = TriangulatorD.GetCircleIndex(i + stIdx + 1, points.Count);
                    int nextIdx2 = TriangulatorD.GetCircleIndex(i + stIdx + 1 + 1, points.Count);
                    SimplePoint sp1 = points[nextIdx1];
                    SimplePoint sp2 = points[nextIdx2];
                    UFWallsPlan wpNext3 = sp1.GetCommonWall(sp2);
                    if (wpNext3 == null || wp3.type != wpNext3.type || wp3.height != wpNext3.height  || Mathf.Abs(Vector3.Dot(Vector3.Normalize(points[idx3].thisTransform.position - points[idx2].thisTransform.position), Vector3.Normalize(sp2.thisTransform.position - sp1.thisTransform.position))) < 0.97f || mergeWalls.Contains(wpNext3.id))
                        break;

                    mergeWalls.Add(wpNext3.id);
                    skeepedSimplePoints.Add(sp1.id);
                    mergeCount++;
                    wallScanUI.AddScanForSVG(wpNext3, ccw, ref totalW, ref totalH, ref area, idx, points.Count - mergeCount, globalCoff);
                    i++;
                }

                // leftSide, topSide, rightSide and bottomSide play the roles of the four paddings
                // in ScanRoomSVG, with the same 5/5/5/22 defaults.
                float leftSide = 5;
                float topSide = 5;
                float roomH = room.myFloor.Height * globalCoff;
                float currH = totalH * globalScale;
                float currW = totalW * globalScale;
                float rightSide = 5;
                float bottomSide = 22;
                // A wall lower than the floor height gets extra top margin so its base lines up
                // with full-height walls.
                if (totalH < roomH)
                    topSide += (roomH - totalH) * globalScale;
                if (addVSize)
                    leftSide += 6;

                currSVG.SetSize($"{currW + leftSide + rightSide}mm", $"{currH + topSide + bottomSide}mm");
                currSVG.SetupViewBox(leftSide + rightSide + currW, topSide + bottomSide + currH);
                currSVG.AddText($"{area.ToString("f2")} м²", leftSide, topSide - 1, Color.black, 14,
                    SVGObject.SVGTextAnchor.start);
                currSVG.AddCornerMarker(leftSide, topSide + bottomSide + currH - 5, topSide + currH,
                    idx == 0 ? Color.black : Color.white, idx == 0 ? Color.white : Color.black, Color.black, (idx + 1).ToString());
                currSVG.AddCornerMarker(currW + leftSide, topSide + bottomSide + currH - 5, topSide + currH,
                    idx == points.Count - mergeCount - 1 ? Color.black : Color.white,
                    idx == points.Count - mergeCount - 1 ? Color.white : Color.black, Color.black,
                    idx == points.Count - mergeCount - 1 ? "1" : (idx + 2).ToString());
                currSVG.AddHSize(leftSide, currW + leftSide, topSide + currH, topSide + currH, 6, Color.gray, Color.gray, totalW.ToString("f0"), false, false);
                if (addVSize)
                    currSVG.AddVSize(leftSide, leftSide, topSide, topSide + currH, 0, Color.gray, Color.grey, totalH.ToString("f0"), true, true);

                if (this.wallScanUI.windows != null)
                    for (int j = 0; j < this.wallScanUI.windows.Count; j++)
                    {
                        Rect rr = this.wallScanUI.windows[j];
                        rr.x = rr.x * globalScale + leftSide;
                        rr.y = rr.y * globalScale + topSide;
                        rr.width *= globalScale;
                        rr.height *= globalScale;
                        currSVG.AddWindow(rr);
                    }
                if (this.wallScanUI.doors != null)
                    for (int j = 0; j < this.wallScanUI.doors.Count; j++)
                    {
                        Rect rr = this.wallScanUI.doors[j];
                        rr.x = rr.x * globalScale + leftSide;
                        rr.y = rr.y * globalScale + topSide;
                        rr.width *= globalScale;
                        rr.height *= globalScale;
                        currSVG.AddDoor(rr);
                    }

                if(wallScanUI.elGroups != null)
                {
                    if (hGroups == null)
                        hGroups = new Hashtable();

                    float prevLeft = leftSide;
                    wallScanUI.elGroups.Sort((ScanWallsRoomContainer.ElectricGroup x, ScanWallsRoomContainer.ElectricGroup y) => { return x.rect.x.CompareTo(y.rect.x); });
                    for (int k = 0; k < wallScanUI.elGroups.Count; k++)
                    {
                        ScanWallsRoomContainer.ElectricGroup eg = wallScanUI.elGroups[k];
                        if (eg.elements != null)
                        {
                            Dictionary<Lot, int> lotNsCount = new Dictionary<Lot, int>();
                            for(int j = 0; j < eg.elements.Count; j++)
                            {
                                Lot l = eg.elements[j].lot;
                                string type = l.Get2DModifierValue("ElectricType", "");
                                if (string.IsNullOrEmpty(type))
                                    type = "switch";
                                Rect rr = eg.elements[j].rect;
                                float padWidth = rr.width * 0.05f;
                                float padHeiht = rr.height * 0.05f;
                                rr.x = (rr.x + padWidth) * globalScale + leftSide;
                                rr.y = (rr.y + padHeiht) * globalScale + topSide;
                                rr.width = (rr.width - padWidth) * globalScale;
                                rr.height = (rr.height - padHeiht) * globalScale;
                                currSVG.AddElectricElement(type, rr);
                                if (lotNsCount.ContainsKey(l))
                                    lotNsCount[l]++;
                                else
                                    lotNsCount.Add(l, 1);
                            }

                            ArrayList lgroup = new ArrayList();
                            foreach (Lot l in lotNsCount.Keys)
                            {
                                Hashtable lgroupItem = new Hashtable();
                                lgroupItem.Add("lotId", l.id);
                                lgroupItem.Add("article", l.article);
                                lgroupItem.Add("caption", l.caption);
                                lgroupItem.Add("count", lotNsCount[l]);
                                lgroup.Add(lgroupItem);
                            }

                            Rect rr1 = eg.rect;
                            float indL = 0;
                            if (k == 0)
                                indL = rr1.x + rr1.width * 0.5f;
                            else
                            {
                                indL = rr1.x + rr1.width * 0.5f - (wallScanUI.elGroups[k - 1].rect.x + wallScanUI.elGroups[k - 1].rect.width * 0.5f);
                            }   
                            float indV = wp3.height * globalCoff- rr1.y - rr1.height * 0.5f;
                            rr1.x = rr1.x * globalScale + leftSide;
                            rr1.y = rr1.y * globalScale + topSide;
                            rr1.width *= globalScale;
                            rr1.height *= globalScale;
                            currSVG.AddHSize(prevLeft, rr1.x + rr1.width * 0.5f, topSide + currH, rr1.yMax + 0.5f, 0, Color.gray, Color.gray, indL.ToString("f0"), false, true);
                            currSVG.AddVSizeSmall(rr1.xMin - 0.5f, rr1.xMin - 0.5f, rr1.y + rr1.height * 0.5f, topSide + currH, Color.gray, Color.gray, indV.ToString("f0"), true, false);
                            string grStr = $"G{groupIdx}";
                            currSVG.AddText(grStr, rr1.x + rr1.width * 0.5f, rr1.yMin - 1, Color.black, 11, SVGObject.SVGTextAnchor.middle);
                            groupIdx++;
                            prevLeft = rr1.x + rr1.width * 0.5f;

                            hGroups.Add(grStr, lgroup);
                        }
                    }
                }
                currSVG.AddRect(leftSide, topSide, currW, currH, 1, "none", Color.black, 1, 0);
            
                #endregion

                // The file name pattern is shared with ScanRoomSVG, so both versions overwrite the
                // same wall files for a room.
                try { File.WriteAllText($"{workPath}{Path.DirectorySeparatorChar}floor-{room.myFloor.id}_room-{room.id}_wall-{idx}.svg", currSVG.ToString()); }
                catch (Exception e) { Debug.LogFormat("Error save wall svg plan {0}", e.Message); }
                idx++;
            }
        }

        if(hGroups != null && hGroups.Count > 0)
        {
            Hashtable itemData = new Hashtable();
            itemData.Add("groups", hGroups);
            try { File.WriteAllText($"{workPath}{Path.DirectorySeparatorChar}floor-{room.myFloor.id}_room-{room.id}_v-legend.json", JSON.JsonEncodeH(itemData, true)); }
            catch (Exception e) { Debug.LogFormat("Error save room legend {0}", e.Message); }
        }
    }

    /// <summary>
    /// Writes a ceiling plan: the room outline from realRightPoints plus every light of this room
    /// mounted at or above floor height, each with distances to the nearest wall along z and along
    /// x. Rooms with fewer than three outline points produce nothing.
    /// </summary>
    void CreateRoomCeilPlanSVG(Room room)
    {
        if (room == null || room.realRightPoints == null)
            return;

        List<Vector3> cPoints = new List<Vector3>();
        cPoints.AddRange(room.realRightPoints);
        if (cPoints.Count < 3)
            return;

        // The bounds are seeded from the first point with zero size, so the origin is not pulled
        // in.
        Bounds cBB = new Bounds(cPoints[0], Vector3.zero);
        for (int i = 1; i < cPoints.Count; i++)
            cBB.Encapsulate(cPoints[i]);

        Vector3 upLeft = cBB.min;
        float paddingL = 1;
        float paddingT = 5;
        float paddingR = 1;
        float paddingB = 1;
        // Inlines the Point2SVGPoint mapping, with a 5-unit top margin that leaves space for the
        // area text.
        for (int i = 0; i < cPoints.Count; i++)
        {
            cPoints[i] -= upLeft;
            cPoints[i] = new Vector3(cPoints[i].x * globalCoff * globalScale + paddingL, 0, (cBB.size.z - cPoints[i].z) * globalCoff * globalScale + paddingT);
        }

        float w1 = cBB.size.x * globalCoff * globalScale;
        float h1 = cBB.size.z * globalCoff * globalScale;

        SVGObject currSVG = new SVGObject($"{paddingL + paddingR + w1}mm", $"{paddingT + paddingB + h1}mm");
        currSVG.SetupViewBox(paddingL + paddingR + w1, paddingT + paddingB + h1);

        currSVG.AddText($"{room.realArea.ToString("f2")} м²", paddingL, paddingT - 1, Color.black, 14,
            SVGObject.SVGTextAnchor.start);

        #region Lights
        if (room.myFloor.furnitures != null)
            for (int i = 0; i < room.myFloor.furnitures.Count; i++)
            {
                // Furniture on the floor is kept only if it belongs to this room, its lot is a
                // Light and its local y is at least the floor height.
                if (room.myFloor.furnitures[i].myRoom == null || room.myFloor.furnitures[i].myRoom.id != room.id ||
                room.myFloor.furnitures[i].lot.type != CatalogType.Light || room.myFloor.furnitures[i].transform.localPosition.y < room.myFloor.Height)
                    continue;

                Vector2 pos = new Vector2((room.myFloor.furnitures[i].transform.localPosition.x - upLeft.x) * globalCoff * globalScale + paddingL, (cBB.size.z - (room.myFloor.furnitures[i].transform.localPosition.z - upLeft.z)) * globalCoff * globalScale + paddingT);

                // The lamp symbol is a 1.5-unit square centred on the light's drawing position.
                Rect rect = new Rect(pos.x - 1.5f * 0.5f, pos.y - 1.5f * 0.5f, 1.5f, 1.5f);
                currSVG.AddElectricElement("lamp", rect);

                // Rays start at the light's plan position at y 0 and hit only the "2DWalls" layer
                // within 100 units. Of the forward and backward hits the nearer one wins, and
                // likewise for left and right.
                Vector3 currP = new Vector3(room.myFloor.furnitures[i].transform.localPosition.x, 0, room.myFloor.furnitures[i].transform.localPosition.z);

                RaycastHit hit;
                int mask = 1 << LayerMask.NameToLayer("2DWalls");
                Vector3 p20 = Vector3.one;
                Vector3 p40 = Vector3.one;
                // If no ray hits, the point stays Vector3.one and the distance stays 100000, and
                // those values are still used for the dimensions below.
                float sqrD2 = 100000;
                float sqrD4 = 100000;
                if (Physics.Raycast(new Ray(currP, Vector3.forward), out hit, 100, mask))
                {
                    p20 = hit.point;
                    sqrD2 = hit.distance;
                }
                if (Physics.Raycast(new Ray(currP, -Vector3.forward), out hit, 100, mask))
                    if (sqrD2 > hit.distance)
                    {
                        p20 = hit.point;
                        sqrD2 = hit.distance;
                    }
                if (Physics.Raycast(new Ray(currP, -Vector3.right), out hit, 100, mask))
                {
                    p40 = hit.point;
                    sqrD4 = hit.distance;
                }
                if (Physics.Raycast(new Ray(currP, Vector3.right), out hit, 100, mask))
                    if (sqrD4 > hit.distance)
                    {
                        p40 = hit.point;
                        sqrD4 = hit.distance;
                    }
                Vector2 pos2 = new Vector2((p20.x - upLeft.x) * globalCoff * globalScale + paddingL, (cBB.size.z - (p20.z - upLeft.z)) * globalCoff * globalScale + paddingT);
                Vector2 pos4 = new Vector2((p40.x - upLeft.x) * globalCoff * globalScale + paddingL, (cBB.size.z - (p40.z - upLeft.z)) * globalCoff * globalScale + paddingT);
                // Dimension text goes on the side away from the measured wall: right of the lamp
                // unless the x wall is to the right, above unless the z wall is above.
                float textOffset = 3.5f;
                if (pos4.x > pos.x)
                    textOffset = -2f;
                float textOffset2 = -3.5f;
                if (pos2.y < pos.y)
                    textOffset2 = 2;
                // Labels are the hit distance times globalCoff without decimals, so 1.234 prints
                // as "1234".
                currSVG.AddHSizeSmall(Mathf.Min(pos4.x, pos.x), Mathf.Max(pos4.x, pos.x), rect.yMin + textOffset2, rect.yMin + textOffset2,
                    Color.gray, Color.gray, (sqrD4 * globalCoff).ToString("f0"), true, true);
                currSVG.AddVSizeSmall(rect.xMax + textOffset, rect.xMax + textOffset, Mathf.Min(pos2.y, pos.y), Mathf.Max(pos2.y, pos.y),
                    Color.gray, Color.gray, (sqrD2 * globalCoff).ToString("f0"), true, true);
            }
        #endregion

        // The closed room outline is added after the lamps.
        currSVG.AddPath(cPoints, 1, Color.black, true);

        try { File.WriteAllText($"{workPath}{Path.DirectorySeparatorChar}floor-{room.myFloor.id}_room-{room.id}_v-ceil.svg", currSVG.ToString()); }
        catch (Exception e) { Debug.LogFormat("Error save ceil plan {0}", e.Message); }
    }

    /// <summary>
    /// Writes a room detail plan: the outer outline as a wall band, the room filled in its type
    /// colour, inner and non-main walls, openings, furniture, an optional type label and numbered
    /// corners. Rooms under 0.7 in area are skipped.
    /// </summary>
    public void CreateRoomPlanSVG(Room room, SimplePoint sp)
    {
        if (room.realArea < 0.7f)
            return;

        // Ignore all walls that do not belong to the room
        List<int> trIds = new List<int>();
        // Every floor wall not in the room becomes an ignored wall. This is set globally on
        // SimplePoint, so the recalculation runs as if the room stood alone.
        for (int i = 0; i < room.walls.Count; i++)
        {
            trIds.Add(room.walls[i].id);
        }
        List<int> ignWalls = new List<int>();
        for (int i = 0; i < room.myFloor.walls.Count; i++)
        {
            if (!trIds.Contains(room.myFloor.walls[i].id))
                ignWalls.Add(room.myFloor.walls[i].id);
        }


        SimplePoint.GlobalIgnoredWalls = ignWalls;
        for (int i = 0; i < room.points.Count; i++)
        {
            room.points[i].RecalculateAllWalls();
        }
        // The global ignore list is cleared before the outline is read, and the points are
        // recalculated once more with no ignore list after the read.
        SimplePoint.GlobalIgnoredWalls = null;
        List<Vector3> p1s = room.realLeftOutPoints;
        for (int i = 0; i < room.points.Count; i++)
        {
            room.points[i].RecalculateAllWalls();
        }
        // DI_pts holds the same list that is converted in place below, so the gizmos show the
        // converted SVG coordinates, not world ones.
        DI_pts = p1s;

        if (p1s == null)
            return;

        // The first outline point seeds the bounds. Each hole's shower hierarchy is then added so
        // its bounds count too.
        Bounds BB = new Bounds();
        for (int i = 0; i < p1s.Count; i++)
        {
            if (i == 0)
                BB = new Bounds(p1s[i], Vector3.zero);
            else
                BB.Encapsulate(p1s[i]);
        }

        for (int i = 0; i < room.walls.Count; i++)
        {
            if (room.walls[i] == null)
                continue;

            List<UFHole> holes = room.walls[i].Holes;
            if (holes == null)
                continue;

            for (int j = 0; j < holes.Count; j++)
            {
                if (holes[j] == null || holes[j].shower == null)
                    continue;

                BB.Encapsulate(FUtilities.GetTrullyBoundsOfHierarchy(holes[j].shower, false, true));
            }
        }

        // One-unit margins on every side.
        float marginL = 1;
        float marginR = 1;
        float marginT = 1;
        float marginB = 1;


        // Points
        float w1 = BB.size.x * globalCoff * globalScale;
        float h1 = BB.size.z * globalCoff * globalScale;

        SVGObject currSVG = new SVGObject($"{marginL + marginR + w1}mm", $"{marginT + marginB + h1}mm");
        currSVG.SetupViewBox(marginL + marginR + w1, marginT + marginB + h1);

        // Shared CSS: Wall elements use the wall colour for both fill and stroke, and Furniture
        // elements are drawn at half opacity.
        currSVG.AddClassStyles(
            new[]
            {
                        $".Wall{{stroke:{SVGObject.ColorToSVG(UGlobalParameters.handler.wallColor)};fill:{SVGObject.ColorToSVG(UGlobalParameters.handler.wallColor)};stroke-width:0}}",
                        ".Furniture{opacity:0.5}"
            });

        Vector3 upLeft = BB.min;
        for (int i = 0; i < p1s.Count; i++)
        {
            // Converted in place to drawing coordinates, with z flipped so larger z is higher on
            // the sheet.
            p1s[i] -= upLeft;
            p1s[i] = new Vector3(p1s[i].x * globalCoff * globalScale + marginL, 0, (BB.size.z - p1s[i].z) * globalCoff * globalScale + marginT);
        }
        // The outer outline is filled in wall colour first, and the room polygon is painted over
        // it, which leaves the wall thickness as a visible band.
        currSVG.AddPolygon(p1s, "roomBg", "Wall");

        if (room.realRightPoints != null)
        {
            p1s = new List<Vector3>();
            p1s.AddRange(room.realRightPoints);
            if (p1s.Count > 2)
            {
                for (int i = 0; i < p1s.Count; i++)
                {
                    p1s[i] = Point2SVGPoint(p1s[i], upLeft, marginL, marginT, BB.size.z);
                }
                RoomTypeSettings rts = UGlobalParameters.GetRoomTypeSettings(room.typeId);
                if (rts != null)
                    currSVG.AddPolygon(p1s, $"room_{room.id}", "0.01", rts.color, rts.color);
            }
        }

        // Inner walls are drawn first, then the room's own walls except MAIN ones, which the
        // outline band already shows.
        if (room.wallsIn != null)
            for (int i = 0; i < room.wallsIn.Count; i++)
            {
                UFWallsPlan wp = room.wallsIn[i];
                AddWall(currSVG, wp, upLeft, marginL, marginT, BB.size.z);
            }

        if (room.walls != null)
            for (int i = 0; i < room.walls.Count; i++)
            {
                UFWallsPlan wp = room.walls[i];
                if (wp.type == UnityRoom.WallType.MAIN)
                    continue;
                AddWall(currSVG, wp, upLeft, marginL, marginT, BB.size.z);
            }

        List<UFHole> roomHoles = room.GetHoles();
        if (roomHoles != null)
            for (int i = 0; i < roomHoles.Count; i++)
            {
                HoleToSVG(roomHoles[i], currSVG, upLeft, marginL, marginT, BB.size.z);
            }
    

        // Sorted by the world y of each counter so higher items are drawn later, on top. Only lots
        // with a plan image URL are drawn here.
        List<FurnitureControl> furns = room.GetFurnitures();
        if (furns != null)
        {
            furns.Sort((FurnitureControl a, FurnitureControl b) => { return a.counter.transform.position.y.CompareTo(b.counter.transform.position.y); });
            for (int i = 0; i < furns.Count; i++)
            {
                FurnitureControl fc = furns[i];
                if (fc == null || fc.lot == null || string.IsNullOrEmpty(fc.lot.planImageURL))
                    continue;

                Vector3 pos = Point2SVGPoint(fc.transform.localPosition, upLeft, marginL, marginT, BB.size.z);

                furns[i].UpdateMyRoom();
                AddFurniture(fc, currSVG, pos, true);
            }
        }

        // The translated room type name is centred on the room in wall colour at size 16.
        if (room.showTypeLabel)
        {
            Vector3 pos = Point2SVGPoint(room.GetCenterOfRoom(), upLeft, marginL, marginT, BB.size.z);
            currSVG.AddText(LanguageManager.GetTranslateWord(room.translateKeySType), pos.x, pos.z, UGlobalParameters.handler.wallColor,
                16, SVGObject.SVGTextAnchor.middle);
        }

        // With a start point, corners follow the scan's order and skips; without one, GetCorners
        // derives them from realRightsWTLine. Marker 1 is inverted.
        if (sp != null)
            p1s = GetCorners2(room, sp);
        else
            p1s = GetCorners(room);
        for (int i = 0; i < p1s.Count; i++)
        {
            p1s[i] = Point2SVGPoint(p1s[i], upLeft, marginL, marginT, BB.size.z);
            currSVG.AddCornerMarker(p1s[i].x, p1s[i].z, i == 0 ? Color.black : Color.white, i == 0 ? Color.white : Color.black, Color.black, (i + 1).ToString());
        }

        // Written as the room's _v-detail.svg; a failed write is only logged.
        try { File.WriteAllText($"{workPath}{Path.DirectorySeparatorChar}floor-{room.myFloor.id}_room-{room.id}_v-detail.svg", currSVG.ToString()); }
        catch (Exception e) { Debug.LogFormat("Error save v-view {0}", e.Message); }
    }

    /// <summary>
    /// Editor gizmos for the last detail outline: first point red, last gray, the rest green, as
    /// 0.05 spheres.
    /// </summary>
    void OnDrawGizmos()
    {
        if (DI_pts != null)
            for (int i = 0; i < DI_pts.Count; i++)
            {
                if (i == 0)
                    Gizmos.color = Color.red;
                else if (i == DI_pts.Count - 1)
                    Gizmos.color = Color.gray;
                else
                    Gizmos.color = Color.green;
                Gizmos.DrawSphere(DI_pts[i], 0.05f);
            }
    }

    /// <summary>
    /// SVG route for a floor's rooms: each active room of at least 0.7 in area gets a start corner
    /// picked by the same rule as in CreatePrintsForFloor. The wall scan runs first, then one frame
    /// passes, then the detail plan is drawn. The detail plan needs the scan's skipped points.
    /// </summary>
    public IEnumerator CreateRoomsSVG(List<Room> rooms)
    {
        if (rooms == null) yield break;

        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].gameObject.activeSelf)
            {
                rooms[i].UpdateAreas();
                if (rooms[i].realArea < 0.7f)
                    continue;

                Vector3[] vs = CalcAreaFromPoint.GetRealRightPointsOfCloseArea(rooms[i].points, false, false);
                List<Vector3> sortedVectors = new List<Vector3>();
                for (int j = 0; j < vs.Length; j++)
                {
                    Vector3 p1 = vs[TriangulatorD.GetCircleIndex(j - 1, vs.Length)];
                    Vector3 p2 = vs[j];
                    Vector3 p3 = vs[TriangulatorD.GetCircleIndex(j + 1, vs.Length)];
                    float dot = Mathf.Abs(Vector3.Dot(Vector3.Normalize(p2 - p1), Vector3.Normalize(p3 - p2)));
                    if (dot < 1f)
                        sortedVectors.Add(p2);
                }
                sortedVectors.Sort((Vector3 a, Vector3 b) => { return b.z.CompareTo(a.z); });
                float maxZ = sortedVectors[0].z;
                Vector3 startVector = sortedVectors[0];
                for (int j = 1; j < sortedVectors.Count; j++)
                {
                    if (sortedVectors[j].z - maxZ < -0.001f)
                        break;
                    if (sortedVectors[j].x < startVector.x)
                        startVector = sortedVectors[j];
                }

                float minSum = 100000f;
                SimplePoint sp = rooms[i].points[0];
                for (int j = 0; j < rooms[i].points.Count; j++)
                {
                    float sqr = Vector3.Magnitude(startVector - rooms[i].points[j].thisTransform.localPosition);
                    if (sqr < minSum)
                    {
                        minSum = sqr;
                        sp = rooms[i].points[j];
                    }
                }

                ScanRoomSVG1(rooms[i], sp);
                yield return null;
                CreateRoomPlanSVG(rooms[i], sp);
            }
        }
    }

    /// <summary>
    /// Scene lengths times globalCoff are the numbers printed on dimensions; those numbers times
    /// globalScale are drawing millimetres. Together, one scene unit is 20 mm on the sheet.
    /// </summary>
    public const float globalCoff = 1000f;
    public const float globalScale = 0.02f;
    /// <summary>
    /// Ids of the points absorbed by the latest wall scan. It stays null until a scan runs, and
    /// GetCorners2 and CreateRoomPlan read it.
    /// </summary>
    List<int> skeepedSimplePoints;
    /// <summary>
    /// Set by CreateRoomPlanSVG and only read by OnDrawGizmos.
    /// </summary>
    List<Vector3> DI_pts;

    /// <summary>
    /// Builds and returns the whole floor as SVG text. Bounds come from the caller or from every
    /// drawable element, then grow to fit the rotation angle. Everything is drawn inside one group
    /// rotated about the sheet centre. With createCeilPlan set, every drawn room also writes its
    /// ceiling SVG into workPath while the string is built.
    /// </summary>
    public string FloorToSVG(Floor floor, bool useCustomeBB, Bounds bb, 
        bool showWallSizes = true, bool createCeilPlan = true, 
        bool showSimpleWallSizes = false, bool showFurnitures = true, 
        bool showDimensionLines = true, float angle = 0, float padding = 0)
    {
        // Returns an empty string when the floor has no outer outline.
        List<List<Vector3>> polys = floor.GetOutFloorPoints();
        if (polys == null) return "";
        List<UFHole> holes = floor.holes;

        Bounds BB = new Bounds();
        if (useCustomeBB)
            BB = bb;
        else
        {
            for (int i = 0; i < polys.Count; i++)
            {
                for (int j = 0; j < polys[i].Count; j++)
                {
                    // The first outline point seeds the bounds, so a default Bounds at the origin
                    // does not enlarge the box.
                    if (i == 0 && j == 0)
                        BB = new Bounds(polys[i][j], Vector3.zero);
                    else
                        BB.Encapsulate(polys[i][j]);
                }
            }

            if (holes != null)
                for (int i = 0; i < holes.Count; i++)
                {
                    BB.Encapsulate(FUtilities.GetTrullyBoundsOfHierarchy(holes[i].shower, false, true));
                }

            if (floor.points != null)
                for (int i = 0; i < floor.points.Count; i++)
                {
                    // Points, polyline vertices, dimension ends and figure points are added as 0.1
                    // boxes, so the bounds reach 0.05 beyond each of them.
                    BB.Encapsulate(new Bounds(floor.points[i].thisTransform.localPosition, Vector3.one * 0.1f));
                }

            if (floor.polyLines != null && !SimpleExportGUI.SKIP_EXPORT_POLYLINES_TO_PLAN)
            {
                for (int i = 0; i < floor.polyLines.Count; i++)
                {
                    if (!floor.polyLines[i].is2D)
                        continue;

                    Vector3[] verts = floor.polyLines[i].Positions;
                    if (verts != null)
                    {
                        for (int j = 0; j < verts.Length; j++)
                        {
                            BB.Encapsulate(new Bounds(verts[j], Vector3.one * 0.1f));
                        }
                    }
                }
            }

            if (showDimensionLines)
            {
                if (floor.dimensionLines != null)
                    for (int i = 0; i < floor.dimensionLines.Count; i++)
                    {
                        if (floor.dimensionLines[i] == null)
                            continue;
                        BB.Encapsulate(new Bounds(floor.dimensionLines[i].p1.pos, Vector3.one * 0.1f));
                        BB.Encapsulate(new Bounds(floor.dimensionLines[i].p2.pos, Vector3.one * 0.1f));
                        // Each dimension line adds its offset midpoint (the midpoint pushed by
                        // forward times indent) and its text collider's bounds.
                        BB.Encapsulate(new Bounds((floor.dimensionLines[i].p1.pos + floor.dimensionLines[i].p2.pos) * 0.5f + floor.dimensionLines[i].forward 
                            * (floor.dimensionLines[i].indent), Vector3.one * 0.1f));
                        BB.Encapsulate(floor.dimensionLines[i].textCollider.bounds);
                    }
                if (floor.noteObjects != null)
                    for (int i = 0; i < floor.noteObjects.Count; i++)
                    {
                        if (floor.noteObjects[i] == null)
                            continue;
                        BB.Encapsulate(new Bounds(floor.noteObjects[i].p1.pos, Vector3.one * 0.1f));
                        BB.Encapsulate(new Bounds(floor.noteObjects[i].p2.pos, Vector3.one * 0.1f));
                        BB.Encapsulate(new Bounds(floor.noteObjects[i].P3W, Vector3.one * 0.1f));
                        BB.Encapsulate(floor.noteObjects[i].textCollider.bounds);
                    }
                if (floor.figures != null)
                    for (int i = 0; i < floor.figures.Count; i++)
                    {
                        Vector3[] pCloud = floor.figures[i].GlobalPoints;
                        if (pCloud != null)
                            for (int j = 0; j < pCloud.Length; j++)
                            {
                                BB.Encapsulate(new Bounds(pCloud[j], Vector3.one * 0.1f));
                            }
                    }
                if (floor.polygonalChains != null)
                    for (int i = 0; i < floor.polygonalChains.Count; i++)
                    {
                        Vector3[] pCloud = floor.polygonalChains[i].GlobalPoints;
                        if (pCloud != null)
                            for (int j = 0; j < pCloud.Length; j++)
                            {
                                BB.Encapsulate(new Bounds(pCloud[j], Vector3.one * 0.1f));
                            }
                    }
            }
        }

        // The four plan corners of the box, centred on the origin, are rotated by angle about y
        // and wrapped in a new box, which is moved back to the old centre. Example: a 4 by 2 box
        // turned 90 degrees becomes 2 by 4. The rebuilt box has zero height, and only its x and z
        // are used.
        Vector3 center = BB.center;
        Quaternion quat = Quaternion.Euler(0, angle, 0);
        Vector3 size = BB.size;
        BB = new Bounds(quat * new Vector3(size.x * 0.5f, size.y, size.z * 0.5f), Vector3.zero);
        BB.Encapsulate(quat * new Vector3(- size.x * 0.5f, size.y, - size.z * 0.5f));
        BB.Encapsulate(quat * new Vector3(size.x * 0.5f, size.y, - size.z * 0.5f));
        BB.Encapsulate(quat * new Vector3(-size.x * 0.5f, size.y, size.z * 0.5f));
        BB.center = center;
        // The padding argument adds a tenth of itself to every margin: 1 unit normally, 8 when
        // simple wall sizes are shown.
        float padExtra = padding * 0.1f;
        float padL = 1f + padExtra;
        float padR = 1f + padExtra;
        float padT = 1f + padExtra;
        float padB = 1f + padExtra;

        // Example: a 10 by 8 box with no padding gives w1 = 200, h1 = 160 and a 202 by 162 mm
        // sheet.
        float w1 = BB.size.x * globalCoff * globalScale;
        float h1 = BB.size.z * globalCoff * globalScale;

        if (showSimpleWallSizes)
        {
            float paddingS = 8f + padExtra;
            padB = paddingS;
            padT = paddingS;
            padL = paddingS;
            padR = paddingS;
        }

        float w = padL + padR + w1;
        float h = padT + padB + h1;

        SVGObject svgFloorPlan = new SVGObject($"{w}mm", $"{h}mm");
        svgFloorPlan.SetupRootStyle($"style=\"background-color:#ffffffff\"");
        svgFloorPlan.SetupViewBox(w, h);

        // The Doors, Windows and Sizes classes have zero opacity, so the door and window number
        // groups are in the file but invisible by default.
        svgFloorPlan.AddClassStyles(
            new[]
            {
                $".Wall{{stroke:{SVGObject.ColorToSVG(UGlobalParameters.handler.wallColor)};fill:{SVGObject.ColorToSVG(UGlobalParameters.handler.wallColor)};stroke-width:0}}",
                ".Furniture{opacity:1}",
                ".Doors{opacity:0}",
                ".Windows{opacity:0}",
                ".Sizes{opacity:0}"
            });
        // With s fixed at 1, t works out to 0, so the group transform amounts to a rotation about
        // the sheet centre scaled by SVGObject.cof.
        float s = 1;
        float t = 0;
        if (angle != 0)
        {
            Vector2 nw1 = new Vector2(w, h);
            nw1 = CUtility.Rotate(nw1, angle);
            nw1.x = Mathf.Abs(nw1.x);
            nw1.y = Mathf.Abs(nw1.y);
            t = (1 - s) * w;
        }
        svgFloorPlan.Add($"<g  transform=\"rotate({angle} {w * 0.5f * SVGObject.cof}, {h * 0.5f * SVGObject.cof}),scale({s}),translate({t} {t})\">");
        Vector3 upLeft = BB.min;

        // The outline lists from GetOutFloorPoints are converted in place to drawing coordinates
        // before being filled as walls.
        for (int i = 0; i < polys.Count; i++)
        {
            List<Vector3> currPoly = polys[i];
            if (currPoly == null)
                continue;
            for (int j = 0; j < currPoly.Count; j++)
            {
                List<Vector3> v = currPoly;
                int iInd = j;
                v[iInd] = v[iInd] - upLeft;
                currPoly[j] = new Vector3(currPoly[j].x * globalCoff * globalScale + padL, 0, (BB.size.z - currPoly[j].z) * globalCoff * globalScale + padT);
            }
            svgFloorPlan.AddPolygon(currPoly, "floorBg", "Wall");
        }

        if(floor.rooms != null)
        {
            for (int i = 0; i < floor.rooms.Count; i++)
            {
                Room currRoom = floor.rooms[i];
                // Rooms are skipped when null, wall-less, closeCeil, under 1 in area or inactive;
                // the other room exports use 0.7 as the area threshold.
                if (currRoom == null || currRoom.walls == null || currRoom.closeCeil || currRoom.realArea < 1 || !currRoom.gameObject.activeSelf)
                    continue;
                if (currRoom.realRightPoints != null)
                {
                    polys = new List<List<Vector3>>();
                    polys.Add(new List<Vector3>());
                    polys[0].AddRange(currRoom.realRightPoints);
                    if (polys[0].Count > 2)
                    {
                        for (int j = 0; j < polys[0].Count; j++)
                        {
                            polys[0][j] = Point2SVGPoint(polys[0][j], upLeft, padL, padT, BB.size.z);
                        }

                        RoomTypeSettings rts = UGlobalParameters.GetRoomTypeSettings(currRoom.typeId);
                        if (rts != null)
                            svgFloorPlan.AddPolygon(polys[0], $"room_{currRoom.id}", "0.01", rts.color, rts.color, $"Room room_{currRoom.id}");
                    }
                }

                if (currRoom.wallsIn != null)
                    for (int j = 0; j < currRoom.wallsIn.Count; j++)
                    {
                        UFWallsPlan wp = currRoom.wallsIn[j];
                        if (wp != null && wp.includeToPlan)
                        {
                            AddWall(svgFloorPlan, wp, upLeft, padL, padT, BB.size.z);
                        }
                    }

                if (createCeilPlan)
                    CreateRoomCeilPlanSVG(currRoom);
                    
            }
        }

        if (floor.walls != null)
        {
            for (int i = 0; i < floor.walls.Count; i++)
            {
                UFWallsPlan wp = floor.walls[i];
                // Only walls marked includeToPlan with non-zero height are drawn. Their sizes are
                // added before the wall polygon, and each one is logged.
                if (wp != null && wp.includeToPlan && !Extensions.Approximately(wp.height, 0))
                {
                    Debug.Log($"Add {wp.name} to SVG plan. wall.includeToPlan = {wp.includeToPlan}");
                    if (showWallSizes)
                        AddWallSizes(svgFloorPlan, wp, upLeft, padL, padT, BB.size.z);
                    if (showSimpleWallSizes)
                        AddSimpleWallSizes(svgFloorPlan, wp, upLeft, padL, padT, BB.size.z, (int)((float)URGui.textSizeInt / fontSizeKof));
                    AddWall(svgFloorPlan, wp, upLeft, padL, padT, BB.size.z);
                }
            }

            // Combined sizes are drawn only when shown; a positive Coef keeps p1 before p2,
            // otherwise the ends are swapped.
            if (showSimpleWallSizes && WallSizesManager.combinedSizes != null)
            {
                for (int i = 0; i < WallSizesManager.combinedSizes.Count; i++)
                {
                    if (WallSizesManager.combinedSizes[i] != null && WallSizesManager.combinedSizes[i].wdCom != null && WallSizesManager.combinedSizes[i].wdCom.IsShowed)
                    {
                        Vector3 _p1 = WallSizesManager.combinedSizes[i].Coef > 0 ? WallSizesManager.combinedSizes[i].p1 :
                            WallSizesManager.combinedSizes[i].p2;
                        Vector3 _p2 = WallSizesManager.combinedSizes[i].Coef > 0 ? WallSizesManager.combinedSizes[i].p2 :
                            WallSizesManager.combinedSizes[i].p1;
                        AddSimpleSize(svgFloorPlan, _p1, _p2, upLeft, padL, padT, BB.size.z, Font2SVGFont(URGui.textSizeInt));
                    }
                }
            }
        }

        if (holes != null)
            for (int i = 0; i < holes.Count; i++)
            {
                HoleToSVG(holes[i], svgFloorPlan, upLeft, padL, padT, BB.size.z);
            }

        List<FurnitureControl> furns = floor.furnitures;
        if (showFurnitures && furns != null)
        {
            // Sorts floor.furnitures in place by counter height, so the floor's own list order
            // changes. Pairs with a null entry or null counter count as equal.
            floor.furnitures.Sort((FurnitureControl a, FurnitureControl b) => { 
                if(a == null || a.counter == null || b == null || b.counter == null) 
                    return 0;
                return a.counter.transform.position.y.CompareTo(b.counter.transform.position.y);
            });
            for (int i = 0; i < furns.Count; i++)
            {
                FurnitureControl fc = furns[i];
                // A lot qualifies with a plan image URL or as SVG, and the furniture must also be
                // marked to show on the plan.
                if (fc == null || fc.lot == null || (string.IsNullOrEmpty(fc.lot.planImageURL) && !fc.lot.IsSvg))
                    continue;

                if (!fc.ShowingOnPlan)
                    continue;
                Vector3 pos = Point2SVGPoint(fc.transform.localPosition, upLeft, padL, padT, BB.size.z);

                floor.furnitures[i].UpdateMyRoom();
                AddFurniture(fc, svgFloorPlan, pos, true);
            }
        }

        // Type labels use the same closeCeil and area filters as the room fills but do not check
        // whether the room is active.
        List<Room> rms = floor.rooms;
        if (rms != null)
        {
            for (int i = 0; i < rms.Count; i++)
            {
                Room currRoom = rms[i];
                if (currRoom == null || currRoom.walls == null)
                    continue;
                if (currRoom.showTypeLabel && !currRoom.closeCeil && currRoom.realArea >= 1)
                {
                    Vector3 pos = Point2SVGPoint(currRoom.GetCenterOfRoom(), upLeft, padL, padT, BB.size.z);
                    svgFloorPlan.AddText(LanguageManager.GetTranslateWord(currRoom.translateKeySType), pos.x, pos.z, UGlobalParameters.handler.wallColor,
                        16, SVGObject.SVGTextAnchor.middle);
                }
            }
        }

        // Free text labels are exported only while the floor's 2D drawing root is active; their
        // font size is converted through fontSizeKof.
        if(floor.labels != null && floor.drawingObjects2DRoot != null && floor.drawingObjects2DRoot.activeSelf)
        {
            for (int i = 0; i < floor.labels.Count; i++)
            {
                LabelControl lbl = floor.labels[i];
                if (lbl == null)
                    continue;
                Vector3 pos = Point2SVGPoint(lbl.transform.localPosition, upLeft, padL, padT, BB.size.z);
                svgFloorPlan.AddText(lbl.text.text, pos.x, pos.z, UGlobalParameters.handler.wallColor,
                    (int)((float)lbl.text.fontSize / fontSizeKof), SVGObject.SVGTextAnchor.middle);
            }
        }

        // Door and window markers are numbered in the order the floor's sorted lists give, inside
        // groups styled invisible by the CSS above.
        List<UFDoor> doors = floor.GetSortedDoors();
        if (doors != null)
        {
            svgFloorPlan.BeginGroup("doors", "Doors");
            for (int i = 0; i < doors.Count; i++)
            {
                Vector3 pos = Point2SVGPoint(doors[i].transform.position, upLeft, padL, padT, BB.size.z);
                svgFloorPlan.AddCornerMarker(pos.x, pos.z, Color.white, Color.black, Color.black, (i + 1).ToString());
            }
            svgFloorPlan.EndGroup();
        }

        List<UFWindow> wndws = floor.GetSortedWindows();
        if (wndws != null)
        {
            svgFloorPlan.BeginGroup("windows", "Windows");
            for (int i = 0; i < wndws.Count; i++)
            {
                Vector3 pos = Point2SVGPoint(wndws[i].transform.position, upLeft, padL, padT, BB.size.z);
                svgFloorPlan.AddCornerMarker(pos.x, pos.z, Color.white, Color.black, Color.black, (i + 1).ToString());
            }
            svgFloorPlan.EndGroup();
        }
        // Each 2D polyline becomes an open path with a white circle on every vertex and its
        // caption at the text anchor.
        if (floor.polyLines != null && !SimpleExportGUI.SKIP_EXPORT_POLYLINES_TO_PLAN)
        {
            for (int i = 0; i < floor.polyLines.Count; i++)
            {
                PolyLineControl polyLine = floor.polyLines[i];
                if (polyLine == null || !polyLine.is2D || polyLine.Points == null)
                    continue;

                List<Vector3> listPoints = new List<Vector3>();
                listPoints.AddRange(polyLine.Positions);
                for (int j = 0; j < listPoints.Count; j++)
                {
                    listPoints[j] = Point2SVGPoint(listPoints[j], upLeft, padL, padT, BB.size.z);
                }

                svgFloorPlan.AddPath(listPoints, polyLine.lineWidth, polyLine.LineColor, false);
                for (int j = 0; j < listPoints.Count; j++)
                    svgFloorPlan.AddCircle(listPoints[j].x, listPoints[j].z, 0.5f, polyLine.lineWidth, Color.white, polyLine.LineColor, 1f);
                Vector3 pos1 = Point2SVGPoint(polyLine.textAnchor.position, upLeft, padL, padT, BB.size.z);
                svgFloorPlan.AddText(polyLine.text.text, pos1.x, pos1.z, Color.black, 
                    11, SVGObject.SVGTextAnchor.middle);
            }
        }

        if (showDimensionLines)
        {
            // Markers are added before the dimension lines, figures and chains that use them.
            svgFloorPlan.AddDimensionMarkers(floor.dimensionLines, floor.noteObjects, floor.polygonalChains);
            if (floor.dimensionLines != null)
                for (int i = 0; i < floor.dimensionLines.Count; i++)
                {
                    DimensionLine dimensionLine = floor.dimensionLines[i];
                    if (dimensionLine == null)
                        continue;
                    svgFloorPlan.AddDimensionLine(dimensionLine, upLeft, padL, padT, BB.size.z);
                }
            if (floor.noteObjects != null)
                for (int i = 0; i < floor.noteObjects.Count; i++)
                {
                    NoteObject displayDimR = floor.noteObjects[i];
                    if (displayDimR == null)
                        continue;
                    svgFloorPlan.AddNoteObject(displayDimR, upLeft, padL, padT, BB.size.z);
                }
            if (floor.figures != null)
                for (int i = 0; i < floor.figures.Count; i++)
                {
                    Figure2D figure2D = floor.figures[i];
                    if (figure2D == null)
                        continue;
                    svgFloorPlan.AddFigure2D(figure2D, upLeft, padL, padT, BB.size.z);
                }
            if (floor.polygonalChains != null)
                for (int i = 0; i < floor.polygonalChains.Count; i++)
                {
                    PolygonalChain polygonalChain = floor.polygonalChains[i];
                    if (polygonalChain == null)
                        continue;
                    svgFloorPlan.AddPolygonalChain(polygonalChain, upLeft, padL, padT, BB.size.z);
                }
        }
       // Closes the rotation group opened before the outlines.
       svgFloorPlan.Add("</g>");

        return svgFloorPlan.ToString();
    }

    /// <summary>
    /// Rebuilds the common floor first, then writes the floor SVG as _v-view.svg and goes on to the
    /// room SVGs. The argument showWallSizes is passed into FloorToSVG's showSimpleWallSizes
    /// position, while FloorToSVG's own showWallSizes gets false and ceiling plans are on.
    /// </summary>
    public IEnumerator CreateFlooPlanSVG(Floor floor, bool showWallSizes = true)
    {
        if (floor == null || floor.rooms == null)
            yield break;

        yield return floor.ReBuildCommonFloorIE(null, false);

        string svg = FloorToSVG(floor, false, new Bounds(), false, true, showWallSizes);
        try { File.WriteAllText($"{workPath}{Path.DirectorySeparatorChar}floor-{floor.id}_v-view.svg", svg); }
        catch (Exception e) { Debug.LogFormat("Error save v-view {0}", e.Message); }
        yield return null;
        yield return CreateRoomsSVG(floor.rooms);
    }

    /// <summary>
    /// Two drawing routes. Furniture with an SVGCounter has its SVG data recoloured and embedded as
    /// a group or as a base64 image. Any other furniture uses the lot's preview texture. The
    /// footprint is the local x and z scale times 20.
    /// </summary>
    void AddFurniture(FurnitureControl fc, SVGObject svgFloorPlan, Vector3 p, bool asGroup = false)
    {
        SVGCounter sc = fc.GetComponentInChildren<SVGCounter>();
        if (sc != null)
        {
            // Any counter angle that is not a multiple of 180 swaps width and height. Example:
            // scale 1.2 by 0.6 gives 24 by 12, and at 90 degrees it becomes 12 by 24; the scale
            // factors are then computed from the swapped sizes.
            bool rt180 = !Extensions.Approximately(sc.CurrentAngle % 180, 0);
            float curH = fc.transform.localScale.z * globalCoff * globalScale;
            float curW = fc.transform.localScale.x * globalCoff * globalScale;
            // In group mode, dkX and dkY scale the source SVG size to the drawn size, including
            // SVGObject.cof; without group mode they start at 1.
            float dkX = asGroup ? curW * SVGObject.cof / sc.SourceSize.x : 1;
            float dkY = asGroup ? curH * SVGObject.cof / sc.SourceSize.y : 1;
            if (rt180)
            {
                float t = curW;
                curW = curH;
                curH = t;
                if (asGroup)
                {
                    dkX = asGroup ? curW * SVGObject.cof / sc.SourceSize.x : 1;
                    dkY = asGroup ? curH * SVGObject.cof / sc.SourceSize.y : 1;
                }
            }

            // Mirroring flips x, and y is flipped unless the counter says its source is already
            // flipped.
            if (fc.mirrored)
                dkX *= -1;

            if (!sc.flipYAxis)
                dkY *= -1;


            string svgS = StrokeManagher.PrepareSvgToExport(System.Text.Encoding.UTF8.GetString(sc.data), UGlobalParameters.handler.furnitureColor, asGroup, sc.ignoreSystemStrokeColor);

            if (asGroup)
            {
                // In group mode the anchor moves by half the size in the direction of each scale
                // sign, so negative scales still land on the footprint. The rotation is the
                // furniture's y angle minus the counter angle.
                svgFloorPlan.AddFurnitureAsSVG(svgS,
                (p.x - curW * 0.5f * Mathf.Sign(dkX)),
                (p.z - curH * 0.5f * Mathf.Sign(dkY)),
                curH, curW, dkX, dkY,
                fc.transform.localRotation.eulerAngles.y - sc.CurrentAngle, fc.myRoom != null ? $"room_{fc.myRoom.id}" : null,
                p.x - curW * 0.5f, p.z + curH * 0.5f
                );
            }
            else
            {
                svgFloorPlan.AddFurniture($"data:image/svg+xml;base64,{Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(svgS))}",
                (p.x - curW * 0.5f),
                (p.z - curH * 0.5f),
                curH, curW, dkX, dkY,
                fc.transform.localRotation.eulerAngles.y - sc.CurrentAngle, fc.myRoom != null ? $"room_{fc.myRoom.id}" : null);
            }
        }
        else
        {
            svgFloorPlan.AddFurniture(fc.lot.previewImage as Texture2D,
                    p.x - fc.transform.localScale.x * globalCoff * globalScale * 0.5f,
                    p.z - fc.transform.localScale.z * globalCoff * globalScale * 0.5f,
                    fc.transform.localScale.z * globalCoff * globalScale,
                    fc.transform.localScale.x * globalCoff * globalScale,
                    fc.mirrored ? -1 : 1, fc.transform.localRotation.eulerAngles.y,
                    fc.myRoom != null ? $"room_{fc.myRoom.id}" : null);
        }
    }

    /// <summary>
    /// Draws the length of each wall face whose room is open: face p2-p3 for roomForPart1, face
    /// p4-p1 for roomForPart2. The text is the face length times globalCoff without decimals.
    /// </summary>
    void AddWallSizes(SVGObject svgPlan, UFWallsPlan wall, Vector3 upLeftCenter, float leftSide, float topSide, float sizeZ)
    {
        if (wall == null)
            return;

        float StringOffset = 2.5f;
        float GapInLine = 1;

        if (wall.roomForPart1 != null && !wall.roomForPart1.closeCeil)
        {
            Vector3 p2 = Point2SVGPoint(wall.p2, upLeftCenter, leftSide, topSide, sizeZ);
            Vector3 p3 = Point2SVGPoint(wall.p3, upLeftCenter, leftSide, topSide, sizeZ);
            svgPlan.AddSize(p2.x, p3.x, p2.z, p3.z, Color.gray, Color.gray, ((wall.p2 - wall.p3).magnitude * globalCoff)
                            .ToString("f0"), StringOffset, GapInLine);
        }

        if (wall.roomForPart2 != null && !wall.roomForPart2.closeCeil)
        {
            Vector3 p4 = Point2SVGPoint(wall.p4, upLeftCenter, leftSide, topSide, sizeZ);
            Vector3 p1 = Point2SVGPoint(wall.p1, upLeftCenter, leftSide, topSide, sizeZ);
            svgPlan.AddSize(p4.x, p1.x, p4.z, p1.z, Color.gray, Color.gray, ((wall.p1 - wall.p4).magnitude * globalCoff)
                             .ToString("f0"), StringOffset, GapInLine);
        }
    }

    /// <summary>
    /// Like AddWallSizes, but each face is gated by its own shown flag and is also drawn when no
    /// room is attached to it.
    /// </summary>
    void AddSimpleWallSizes(SVGObject svgPlan, UFWallsPlan wall, Vector3 upLeftCenter, float leftSide, float topSide, float sizeZ, int textSize)
    {
        if (wall == null)
            return;

        if (wall.LeftSizeShowed)
            if (wall.roomForPart1 == null || (wall.roomForPart1 != null && !wall.roomForPart1.closeCeil))
            {
                AddSimpleSize(svgPlan, wall.p2, wall.p3, upLeftCenter, leftSide, topSide, sizeZ, textSize);
            }

        if (wall.RightSizeShowed)
            if (wall.roomForPart2 == null || (wall.roomForPart2 != null && !wall.roomForPart2.closeCeil))
            {
                AddSimpleSize(svgPlan, wall.p4, wall.p1, upLeftCenter, leftSide, topSide, sizeZ, textSize);
            }

    }

    /// <summary>
    /// The label uses the raw scene length in "#0.###" format, not times globalCoff, so 2.5 prints
    /// as "2.5".
    /// </summary>
    void AddSimpleSize(SVGObject svgPlan, Vector3 _p1, Vector3 _p2, Vector3 upLeftCenter, float leftSide, float topSide, float sizeZ, int textSize)
    {
        float StringOffset = 2.5f;
        float GapInLine = 1;

        Vector3 p1 = Point2SVGPoint(_p1, upLeftCenter, leftSide, topSide, sizeZ);
        Vector3 p2 = Point2SVGPoint(_p2, upLeftCenter, leftSide, topSide, sizeZ);
        svgPlan.AddSimpleSize(p1.x, p2.x, p1.z, p2.z, Color.gray, textSize, FUtilities.FloatToString((_p1 - _p2).magnitude, "", true, "#0.###"), StringOffset, GapInLine);
    }
    /// <summary>
    /// Example: a font size of 40 divided by 2.6666667 is just under 15 and is cast to an int.
    /// </summary>
    public static int Font2SVGFont(int fontSize)
    {
        return (int)(fontSize / fontSizeKof);
    }
    /// <summary>
    /// Example: 0.5 scene units become 0.5 * 1000 * 0.02 = 10 drawing units.
    /// </summary>
    public static float Float2SVGDistance(float len)
    {
        return len * globalCoff * globalScale;
    }

    /// <summary>
    /// Drops y and flips z. Example: upper-left (0,0,0), sizeZ 8, margins 1 and point (2,0,3) give
    /// x = 41 and z = (8-3)*20+1 = 101.
    /// </summary>
    public static Vector3 Point2SVGPoint(Vector3 p, Vector3 upleftCenter, float leftSide, float topSide, float sizeZ)
    {
        p -= upleftCenter;
        return new Vector3(p.x * globalCoff * globalScale + leftSide, 0, (sizeZ - p.z) * globalCoff * globalScale + topSide);
    }

    /// <summary>
    /// MAIN walls become one filled polygon. Curved ones use the left border forward and then the
    /// right border backward; straight ones use up to six distinct points going round the ends.
    /// BalkonGlass walls get a white body with edge and centre lines, and RailingWall walls get
    /// posts and bars. Other types produce nothing.
    /// </summary>
    void AddWall(SVGObject svgPlan, UFWallsPlan wall, Vector3 upLeftCenter, float leftSide, float topSide, float sizeZ)
    {
        if (wall == null)
            return;
        if (wall.type == UnityRoom.WallType.MAIN)
        {
            List<Vector3> vs = new List<Vector3>();

            if(wall.curve)
            {
                for(int i = 0; i < wall.leftBorder.Count; i++)
                {
                    vs.Add(wall.leftBorder[i]);
                }
                for (int i = wall.rightBorder.Count - 1; i >= 0; i--)
                {
                    vs.Add(wall.rightBorder[i]);
                }
            }
            else
            {
                FUtilities.AddIfNotContains(vs, wall.p4);
                FUtilities.AddIfNotContains(vs, wall.pointEnd.thisTransform.localPosition);
                FUtilities.AddIfNotContains(vs, wall.p3);
                FUtilities.AddIfNotContains(vs, wall.p2);
                FUtilities.AddIfNotContains(vs, wall.pointStart.thisTransform.localPosition);
                FUtilities.AddIfNotContains(vs, wall.p1);
            }

            // Fewer than three distinct points, as in a collapsed wall, draws nothing.
            if (vs.Count > 2)
            {
                for (int j = 0; j < vs.Count; j++)
                {
                    vs[j] = Point2SVGPoint(vs[j], upLeftCenter, leftSide, topSide, sizeZ);
                }

                svgPlan.AddPolygon(vs, "wall_" + wall.id, "Wall");
            }
        }
        else
        {
            if (wall.lot.typeOnPlan == PlanObjectType.BalkonGlass)
            {
                List<Vector3> vs = new List<Vector3>();
                List<Vector3> vsL = new List<Vector3>();
                List<Vector3> vsR = new List<Vector3>();
                List<Vector3> vsA = new List<Vector3>();
                // Curved glass walls index rightBorder with leftBorder's count; the centre line
                // runs through the midpoints of matching left and right border points.
                if (wall.curve)
                {                    
                    for (int j = 0; j < wall.leftBorder.Count; j++)
                    {
                        Vector3 p1 = Point2SVGPoint(wall.leftBorder[j], upLeftCenter, leftSide, topSide, sizeZ);
                        vs.Add(p1);
                        vsL.Add(p1);

                        Vector3 p2 = Point2SVGPoint(wall.rightBorder[wall.leftBorder.Count - 1 - j], upLeftCenter, leftSide, topSide, sizeZ);
                        vs.Add(p2);
                        vsR.Add(p2);

                        Vector3 p3 = Point2SVGPoint(wall.rightBorder[j], upLeftCenter, leftSide, topSide, sizeZ);
                        vsA.Add((p1 + p3) / 2);
                    }
                }
                else
                {
                    Vector3 p1 = Point2SVGPoint(wall.p1, upLeftCenter, leftSide, topSide, sizeZ);
                    Vector3 p2 = Point2SVGPoint(wall.p2, upLeftCenter, leftSide, topSide, sizeZ);
                    Vector3 p3 = Point2SVGPoint(wall.p3, upLeftCenter, leftSide, topSide, sizeZ);
                    Vector3 p4 = Point2SVGPoint(wall.p4, upLeftCenter, leftSide, topSide, sizeZ);
                    FUtilities.AddIfNotContains(vs, p4);
                    FUtilities.AddIfNotContains(vs, p3);
                    FUtilities.AddIfNotContains(vs, p2);
                    FUtilities.AddIfNotContains(vs, p1);

                    vsL.Add(p2);
                    vsL.Add(p3);

                    vsR.Add(p1);
                    vsR.Add(p4);

                    vsA.Add((p1 + p2) / 2);
                    vsA.Add((p3 + p4) / 2);
                }

                
                svgPlan.BeginGroup("wall_" + wall.id, null);
                if (vs.Count > 2)
                {
                    svgPlan.AddPolygon(vs, null, "0", Color.white, Color.white);
                }
                svgPlan.AddPath(vsL, null, $"0.5f", UGlobalParameters.handler.wallColor);

                svgPlan.AddPath(vsR, null, $"0.5f", UGlobalParameters.handler.wallColor);
                svgPlan.AddPath(vsA, null, "0.25f", UGlobalParameters.handler.wallColor);
                svgPlan.EndGroup();
            }
            else if (wall.lot.typeOnPlan == PlanObjectType.RailingWall)
            {
                List<Vector3> vs = new List<Vector3>();

                svgPlan.BeginGroup("wall_" + wall.id, null);

                // Posts are 0.1 long and 0.1 wide, and the bars between them are 0.06 wide.
                // Example: length 2.4 gives len 2.5, 2 bays of 1.2 and 3 posts, each bar running
                // from the end of one post to the start of the next.
                Vector3 moveDist = (wall.EndPointWithShift - wall.StartPointWithShift).normalized;
                Vector3 moveDistRel = moveDist.normalized;

                Vector3 shiftDirection = wall.thisTransform.forward;

                Vector3 startRailPoint = wall.StartPointWithShift - moveDist.normalized * 0.05f;

                float len = wall.length + 0.1f;
                float railingCount = Mathf.Clamp(Mathf.Floor(len), 1, 100);
                float lenRail = (len - 0.1f) / railingCount;

                moveDist *= lenRail;

                for (float i = 0; i <= railingCount; i++)
                {
                    vs = new List<Vector3>();
                    vs.Add(Point2SVGPoint(startRailPoint + shiftDirection * 0.05f + moveDist * i, upLeftCenter, leftSide, topSide, sizeZ));
                    vs.Add(Point2SVGPoint(startRailPoint - shiftDirection * 0.05f + moveDist * i, upLeftCenter, leftSide, topSide, sizeZ));
                    vs.Add(Point2SVGPoint(startRailPoint - shiftDirection * 0.05f + moveDist * i + moveDistRel * 0.1f, upLeftCenter, leftSide, topSide, sizeZ));
                    vs.Add(Point2SVGPoint(startRailPoint + shiftDirection * 0.05f + moveDist * i + moveDistRel * 0.1f, upLeftCenter, leftSide, topSide, sizeZ));
                    svgPlan.AddPolygon(vs, null, "0.5", UGlobalParameters.handler.wallColor, Color.white);

                    if (i < railingCount)
                    {
                        vs = new List<Vector3>();
                        vs.Add(Point2SVGPoint(startRailPoint + shiftDirection * 0.03f + moveDist * i + moveDistRel * 0.1f, upLeftCenter, leftSide, topSide, sizeZ));
                        vs.Add(Point2SVGPoint(startRailPoint - shiftDirection * 0.03f + moveDist * i + moveDistRel * 0.1f, upLeftCenter, leftSide, topSide, sizeZ));
                        vs.Add(Point2SVGPoint(startRailPoint - shiftDirection * 0.03f + moveDist * (i + 1), upLeftCenter, leftSide, topSide, sizeZ));
                        vs.Add(Point2SVGPoint(startRailPoint + shiftDirection * 0.03f + moveDist * (i + 1), upLeftCenter, leftSide, topSide, sizeZ));
                        svgPlan.AddPolygon(vs, null, "0.5", UGlobalParameters.handler.wallColor, Color.white);
                    }
                }

                svgPlan.EndGroup();
            }
        }
    }

    /// <summary>
    /// Draws a door or window from its OPObject lines. Each point is moved into plan space by a
    /// matrix built from the hole's local position, its world rotation and the sign of its x scale,
    /// so mirrored holes flip. Then it is mapped to drawing coordinates.
    /// </summary>
    public void HoleToSVG(UFHole hole, SVGObject svg, Vector3 upleftCenter, float leftSide, float topSide, float sizeZ)
    {
        OPObject opObject = hole.opObject;
        Matrix4x4 holeMatrix = Matrix4x4.TRS(hole.thisTransform.localPosition, hole.thisTransform.rotation, new Vector3(Mathf.Sign(hole.transform.localScale.x), 1f, 1f));

        svg.BeginGroup("hole_" + hole.id, null);
        for (int j = 0; j < opObject.lines.Count; j++)
        {
            OPLine line = opObject.lines[j];
            Vector3 p1 = new Vector3(line.p1.fX, 0, line.p1.fY);
            Vector3 p2 = new Vector3(line.p2.fX, 0, line.p2.fY);
            Vector3 dir = p2 - p1;
            // Arc control point: the chord's midpoint pushed sideways by kof times half the chord
            // length. Example: (0,0,0) to (1,0,0) with kof 0.5 gives (0.5, 0, -0.25).
            Vector3 middle = 0.5f * (p2 + p1 + line.kof * Vector3.Cross(Vector3.up, dir).normalized * dir.magnitude);

            middle = Point2SVGPoint(holeMatrix.MultiplyPoint(middle), upleftCenter, leftSide, topSide, sizeZ);
            p1 = Point2SVGPoint(holeMatrix.MultiplyPoint(p1), upleftCenter, leftSide, topSide, sizeZ);
            p2 = Point2SVGPoint(holeMatrix.MultiplyPoint(p2), upleftCenter, leftSide, topSide, sizeZ);

            Color color = UGlobalParameters.handler.wallColor;
            // Lines whose colour components multiply to more than 0.95 (near white) take the
            // window or door colour; others use the wall colour. The alpha always comes from the
            // line.
            if (line.color.r * line.color.g * line.color.b > 0.95f)
            {
                if (hole is UFWindow)
                    color = UGlobalParameters.handler.windowColor;
                else
                    color = UGlobalParameters.handler.doorColor;
            }
            color.a = line.color.a;

            float lineWidth = line.fWidth * globalCoff * globalScale;
            // Radius lines are sampled at 21 points by slerping around the centre found from the
            // radius; their width is also scaled by SVGObject.cof.
            if (line.isRadius)
            {
                p1 = new Vector3(line.p1.fX, 0, line.p1.fY);
                p2 = new Vector3(line.p2.fX, 0, line.p2.fY);
                List<Vector3> arcPoints = new List<Vector3>();
                Vector3 arcCenter = OPObject.GetCenter(line.fRadius, p1, p2);
                for (int k = 0; k <= 20; k++)
                {
                    float part = k / 20f;
                    Vector3 p = arcCenter + Vector3.Slerp(p1 - arcCenter, p2 - arcCenter, part);
                    arcPoints.Add(Point2SVGPoint(holeMatrix.MultiplyPoint(p), upleftCenter, leftSide, topSide, sizeZ));
                }
                svg.AddPath(arcPoints, SVGObject.cof * lineWidth, color, false);
            }
            else if (line.isArc)
            {
                svg.AddCurvedPath(p1, p2, middle, lineWidth, color);
            }
            else
            {
                svg.AddLineScaled(p1.x, p1.z, p2.x, p2.z, color, lineWidth);
            }
        }
        svg.EndGroup();
    }

    /// <summary>
    /// Camera route for one room. The room's renderers, walls, openings and furniture in the plan
    /// copy are lifted 20 units. A floor-wide PNG is rendered, then a crop to the room with
    /// numbered corner labels, then the ceiling SVG is written. Finally the renderers are lowered
    /// again and the labels destroyed.
    /// </summary>
    public IEnumerator CreateRoomPlan(Room room, List<FurnitureControl> furns, GameObject copy2DFloor, Bounds bbFlat, Camera cam, SimplePoint sp)
    {
        GameObject roomGo = CUtility.GetObjectByName(copy2DFloor, $"2D_room_{room.id}");
        if (roomGo == null)
        {
            Debug.LogFormat("RoomGO for room {0} is NULL!", room.id);
            yield break;
        }

        // Wall size labels are hidden for the renders and switched back on before the corner
        // labels are placed.
        GameObject goWallSizes = CUtility.GetObjectByName(copy2DFloor, "2DWallSizes");
        goWallSizes.SetActive(false);

        List<MeshRenderer> mrsRoom = new List<MeshRenderer>();
        mrsRoom.AddRange(roomGo.GetComponentsInChildren<MeshRenderer>());
        List<UFWallsPlan> ufplans = room.GetWalls();
        for (int i = 0; i < ufplans.Count; i++)
        {
            GameObject wallGo = CUtility.GetObjectByContainsName(copy2DFloor, $"Wall_{ufplans[i].id}");
            if (wallGo == null)
            {
                Debug.LogFormat("WallGO for wall {0} is NULL!", ufplans[i].id);
                yield break;
            }
            mrsRoom.AddRange(wallGo.GetComponentsInChildren<MeshRenderer>());

            if (ufplans[i].Windows != null)
                for (int j = 0; j < ufplans[i].Windows.Count; j++)
                {
                    GameObject holeGo = CUtility.GetObjectByContainsName(copy2DFloor, $"Window_{ufplans[i].Windows[j].id}");
                    if (holeGo != null)
                        mrsRoom.AddRange(holeGo.GetComponentsInChildren<MeshRenderer>());
                }

            if (ufplans[i].Doors != null)
                for (int j = 0; j < ufplans[i].Doors.Count; j++)
                {
                    GameObject holeGo = CUtility.GetObjectByContainsName(copy2DFloor, $"Door_{ufplans[i].Doors[j].id}");
                    if (holeGo != null)
                        mrsRoom.AddRange(holeGo.GetComponentsInChildren<MeshRenderer>());
                }
        }

        if (furns != null)
            for (int i = 0; i < furns.Count; i++)
            {
                GameObject obj = CUtility.GetObjectByContainsName(copy2DFloor, $"2DFurn_{furns[i].id}");
                if (obj != null)
                    mrsRoom.AddRange(obj.GetComponentsInChildren<MeshRenderer>());
                else
                    Debug.Log($"2DFurn_{furns[i].id} nor found");
            }

        if (mrsRoom.Count <= 0)
        {
            Debug.LogFormat("Can't find renderers for room {0}.", room.id);
            yield break;

        }

        // The lift separates the room's objects from the rest of the copy for the renders below.
        for (int i = 0; i < mrsRoom.Count; i++)
            mrsRoom[i].transform.Translate(Vector3.up * 20, Space.World);

        #region Setup Camera and Render
        cam.farClipPlane = 50;

        // The image is 293 pixels tall, with the width following the bounds' aspect ratio up to
        // 1000. Example: 40 by 6 bounds give 1953, which is capped to 1000 wide and 150 tall.
        int iH = 293;
        int iW = (int)(iH * bbFlat.size.x / bbFlat.size.z);
        if (iW > 1000)
        {
            iW = 1000;
            iH = (int)(iW * bbFlat.size.z / bbFlat.size.x);
        }

        if (cam.orthographic)
        {
            cam.orthographicSize = bbFlat.size.z * 0.5f;
            cam.transform.position = copy2DFloor.transform.position + bbFlat.center + Vector3.up * 30;
        }
        else
        {
            cam.transform.position = copy2DFloor.transform.position + bbFlat.center + Vector3.up * 30;
            bbFlat.center = (copy2DFloor.transform.position + bbFlat.center);
            SetupCamToPosition(cam, iW, iH, bbFlat);
        }

        // Rendering waits for the end of the frame. The active render texture is saved, the camera
        // renders into a temporary texture, pixels are read back, and the saved texture is
        // restored.
        yield return new WaitForEndOfFrame();

        RenderTexture BackupRT = RenderTexture.active;
        Texture2D tex = new Texture2D(iW, iH, TextureFormat.ARGB32, false);

        if (rtAA)
            cam.targetTexture = RenderTexture.GetTemporary(tex.width, tex.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
        else
            cam.targetTexture = RenderTexture.GetTemporary(tex.width, tex.height);

        RenderTexture.active = cam.targetTexture;
        cam.Render();

        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0, false);
        tex.Apply();
        RenderTexture.active = BackupRT;

        yield return null;
        tex.filterMode = FilterMode.Trilinear;

        try { File.WriteAllBytes($"{workPath}{Path.DirectorySeparatorChar}floor-{room.myFloor.id}_room-{room.id}_v-view.png", tex.EncodeToPNG()); }
        catch (Exception e) { Debug.LogFormat("Error save room plan {0}", e.Message); }
        #endregion Setup Camera and Render

      
        #region Combine Room Bounds
        // The detail crop fits all collected renderers, taking their bounds after the lift.
        Bounds bbDetal = mrsRoom[0].bounds;
        if (mrsRoom.Count > 1)
            for (int i = 1; i < mrsRoom.Count; i++)
            {
                bbDetal.Encapsulate(mrsRoom[i].bounds);
            }
        #endregion Combine Room Bounds

        #region Wall Sizes Pre
        goWallSizes.SetActive(true);
        #endregion Wall Sizes Pre

        List<GameObject> cornerNumbers = new List<GameObject>();
        Vector3 _up = Vector3.up;
        int iStRoomPoint = room.points.IndexOf(sp);
        // The label scale follows the room's z size. kindent is minus (half the label width plus
        // 0.0375), which sets the label's offset from the corner.
        Vector3 n = Vector3.one * 0.00225f * bbDetal.size.z / 2.796317f;
        int countC = 0;
        for (int i = 0; i < room.points.Count; i++)
        {
            SimplePoint currLine = room.points[TriangulatorD.GetCircleIndex(i + iStRoomPoint, room.points.Count)];

            if (skeepedSimplePoints.Contains(currLine.id))
                continue;

            GameObject goN = UnityEngine.Object.Instantiate(numberIn3D);
            goN.transform.SetParent(numberIn3D.transform.parent, false);
            goN.SetActive(true);
            goN.transform.localScale = n;
            Vector2 sd = (goN.transform as RectTransform).sizeDelta;
            float leftS = sd.x * n.x;
            float kindent = -(leftS * 0.5f + 0.0375f);

            Vector3 p2 = room.points[TriangulatorD.GetCircleIndex(i + iStRoomPoint - 1, room.points.Count)].thisTransform.position;
            Vector3 p4 = currLine.thisTransform.position;
            Vector3 p6 = room.points[TriangulatorD.GetCircleIndex(i + iStRoomPoint + 1, room.points.Count)].thisTransform.position;

            // The neighbouring points are snapped to the nearest inner outline points, so the
            // labels sit against the inner faces.
            p2 = GetNearRealRightPoint(p2, room.realRightPoints);
            p4 = GetNearRealRightPoint(p4, room.realRightPoints);
            p6 = GetNearRealRightPoint(p6, room.realRightPoints);

            // l1 and l2 are the normals of the incoming and outgoing edges. Exactly parallel or
            // opposite normals offset along l1; otherwise the label moves along the bisector. At a
            // right angle, skin = cos45*k + sin45*k/tan45 = 1.414k, which puts it k away from both
            // edges.
            Vector3 l1 = Vector3.Cross(p4 - p2, _up).normalized;
            Vector3 l2 = Vector3.Cross(p6 - p4, _up).normalized;
            Vector3 np = Vector3.zero;
            float dotL1L2 = Vector3.Dot(l1, l2);
            if (dotL1L2 == 1f)
                np = p4 + l1 * kindent + downShift + Vector3.up * 24f;
            else if (dotL1L2 == -1f)
                np = p4 + l1 * kindent + downShift + Vector3.up * 24f;
            else
            {
                Vector3 ha = (l1 + l2).normalized;
                float alpha = Vector3.Angle(l1, l2) * Mathf.Deg2Rad;
                float skin = Mathf.Cos(alpha * 0.5f) * kindent + Mathf.Sin(alpha * 0.5f) * kindent / Mathf.Tan((Mathf.PI - alpha) * 0.5f);
                np = p4 + ha * skin + downShift + Vector3.up * 24f;
            }
            goN.transform.position = np;
            Text tx = goN.GetComponentInChildren<Text>();
            tx.text = (countC + 1).ToString();

            // The first label is inverted: white text with its white circle hidden.
            if (countC == 0)
            {
                tx.color = Color.white;
                CUtility.GetObjectByName(goN, "White circle").SetActive(false);
            }
            cornerNumbers.Add(goN);
            countC++;
        }

        cam.orthographicSize = bbDetal.size.z * 0.5f;
        cam.transform.position = bbDetal.center + Vector3.up * 10;

        iH = 293;
        iW = (int)(iH * bbDetal.size.x / bbDetal.size.z);
        // Integer division, so the crop is dropped once the width is at least 5 times the height
        // (for example 1500/293 = 5) or under 1 pixel. It cleans up the same way as the normal
        // end.
        if (iW / iH > 4 || iW < 1)
        {
            for (int i = 0; i < cornerNumbers.Count; i++)
                UnityEngine.Object.Destroy(cornerNumbers[i]);
            for (int i = 0; i < mrsRoom.Count; i++)
                mrsRoom[i].transform.Translate(-Vector3.up * 20, Space.World);
            yield break;
        }

        yield return new WaitForEndOfFrame();

        BackupRT = RenderTexture.active;
        tex = new Texture2D(iW, iH, TextureFormat.ARGB32, false);

        if (rtAA)
            cam.targetTexture = RenderTexture.GetTemporary(tex.width, tex.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
        else
            cam.targetTexture = RenderTexture.GetTemporary(tex.width, tex.height);

        RenderTexture.active = cam.targetTexture;
        cam.Render();

        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0, false);
        tex.Apply();
        RenderTexture.active = BackupRT;

        yield return null;
        tex.filterMode = FilterMode.Trilinear;

        try { File.WriteAllBytes($"{workPath}{Path.DirectorySeparatorChar}floor-{room.myFloor.id}_room-{room.id}_v-detail.png", tex.EncodeToPNG()); }
        catch (Exception e) { Debug.LogFormat("Error save room detail plan {0}", e.Message); }


        CreateRoomCeilPlanSVG(room);

        for (int i = 0; i < cornerNumbers.Count; i++)
            UnityEngine.Object.Destroy(cornerNumbers[i]);
        for (int i = 0; i < mrsRoom.Count; i++)
            mrsRoom[i].transform.Translate(-Vector3.up * 20, Space.World);
    }

    /// <summary>
    /// Linear nearest-point search by squared distance; on a tie the earlier point stays, and the
    /// list must not be empty.
    /// </summary>
    Vector3 GetNearRealRightPoint(Vector3 p, List<Vector3> pts)
    {
        Vector3 p1 = pts[0];
        float p1Sqrm = (p1 - p).sqrMagnitude;
        for (int i = 1; i < pts.Count; i++)
        {
            float p2Sqrm = (pts[i] - p).sqrMagnitude;
            if (p2Sqrm < p1Sqrm)
            {
                p1 = pts[i];
                p1Sqrm = p2Sqrm;
            }
        }

        return p1;
    }

    /// <summary>
    /// Same nearest search over SimplePoints, using local positions.
    /// </summary>
    SimplePoint GetNearSimplePoint(Vector3 p, List<SimplePoint> pts)
    {
        SimplePoint p1 = pts[0];
        float p1Sqrm = (p1.thisTransform.localPosition - p).sqrMagnitude;
        for (int i = 1; i < pts.Count; i++)
        {
            float p2Sqrm = (pts[i].thisTransform.localPosition - p).sqrMagnitude;
            if (p2Sqrm < p1Sqrm)
            {
                p1 = pts[i];
                p1Sqrm = p2Sqrm;
            }
        }

        return p1;
    }

    /// <summary>
    /// Renders the numbered door sheet. The doors root in the copy is lifted 10 units, and a label
    /// is put 15 above each door's copy. The bounds grow by a 0.45 box around each door. Bounds is
    /// a struct, so the caller's value is unchanged. The image is 600 tall, and its width is capped
    /// at 2000.
    /// </summary>
    public IEnumerator CreateDoorsPlan(GameObject copy2DFloor, Bounds bbFlat, Camera cam, Floor floor)
    {
        List<GameObject> numbersInsts = new List<GameObject>();
        GameObject goWallSizes = CUtility.GetObjectByName(copy2DFloor, "2DWallSizes");
        if (goWallSizes != null)
            goWallSizes.SetActive(false);

        GameObject doorsRoot = CUtility.GetObjectByName(copy2DFloor, "2DDoors");
        if (doorsRoot != null)
            doorsRoot.transform.position += Vector3.up * 10;

        Vector3 scales = Vector3.one * 0.0045f;
        List<UFDoor> doors = floor.GetSortedDoors();
        if (doors != null)
        {
            for (int i = 0; i < doors.Count; i++)
            {
                GameObject goBack = CUtility.GetObjectByContainsName(copy2DFloor, $"Door_{doors[i].id}");
                GameObject goN = UnityEngine.Object.Instantiate(numberIn3D);
                goN.transform.SetParent(numberIn3D.transform.parent, false);
                goN.SetActive(true);
                goN.transform.localScale = scales;
                goN.transform.position = goBack.transform.position + Vector3.up * 15;
                numbersInsts.Add(goN);

                bbFlat.Encapsulate(new Bounds(doors[i].transform.position, Vector3.one * 0.45f));

                Text tx = goN.GetComponentInChildren<Text>();
                tx.text = (i + 1).ToString();
            }
        }
        #region Setup Camera and Render
        cam.farClipPlane = 50;

        int iH = 600;
        int iW = (int)(iH * bbFlat.size.x / bbFlat.size.z);
        if (iW > 2000)
        {
            iW = 2000;
            iH = (int)(iW * bbFlat.size.z / bbFlat.size.x);
        }

        if (cam.orthographic)
        {
            cam.orthographicSize = bbFlat.size.z * 0.5f;
            cam.transform.position = copy2DFloor.transform.position + bbFlat.center + Vector3.up * 30;
        }
        else
        {
            cam.transform.position = copy2DFloor.transform.position + bbFlat.center + Vector3.up * 30;
            bbFlat.center = (copy2DFloor.transform.position + bbFlat.center);
            SetupCamToPosition(cam, iW, iH, bbFlat);
        }

        yield return new WaitForEndOfFrame();

        RenderTexture BackupRT = RenderTexture.active;
        Texture2D tex = new Texture2D(iW, iH, TextureFormat.ARGB32, false);

        if (rtAA)
            cam.targetTexture = RenderTexture.GetTemporary(tex.width, tex.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
        else
            cam.targetTexture = RenderTexture.GetTemporary(tex.width, tex.height);

        RenderTexture.active = cam.targetTexture;
        cam.Render();

        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0, false);
        tex.Apply();
        RenderTexture.active = BackupRT;

        yield return null;
        tex.filterMode = FilterMode.Trilinear;
        try { File.WriteAllBytes($"{workPath}{Path.DirectorySeparatorChar}floor-{floor.id}_v-doors.png", tex.EncodeToPNG()); }
        catch (Exception e) { Debug.LogFormat("Error save floor doors {0}", e.Message); }
        #endregion Setup Camera and Render


        #region Wall Sizes Pre
        if (goWallSizes != null)
            goWallSizes.SetActive(true);
        #endregion Wall Sizes Pre

        // Undoes the lift and destroys the labels, leaving the copy as it was for the window
        // sheet.
        if (doorsRoot != null)
            doorsRoot.transform.position -= Vector3.up * 10;


        for (int i = 0; i < numbersInsts.Count; i++)
            UnityEngine.Object.Destroy(numbersInsts[i]);
    }

    /// <summary>
    /// Same procedure as CreateDoorsPlan but for the "2DWindows" root and window objects. It writes
    /// _v-windows.png, and doorsRoot here holds the windows root.
    /// </summary>
    public IEnumerator CreateWindowsPlan(GameObject copy2DFloor, Bounds bbFlat, Camera cam, Floor floor)
    {
        List<GameObject> numbersInsts = new List<GameObject>();
        GameObject goWallSizes = CUtility.GetObjectByName(copy2DFloor, "2DWallSizes");
        if (goWallSizes != null)
            goWallSizes.SetActive(false);

        GameObject doorsRoot = CUtility.GetObjectByName(copy2DFloor, "2DWindows");
        if (doorsRoot != null)
            doorsRoot.transform.position += Vector3.up * 10;

        Vector3 scales = Vector3.one * 0.0045f;
        List<UFWindow> windows = floor.GetSortedWindows();
        if (windows != null)
        {
            for (int i = 0; i < windows.Count; i++)
            {
                GameObject goBack = CUtility.GetObjectByContainsName(copy2DFloor, $"Window_{windows[i].id}");
                GameObject goN = UnityEngine.Object.Instantiate(numberIn3D);
                goN.transform.SetParent(numberIn3D.transform.parent, false);
                goN.SetActive(true);
                goN.transform.localScale = scales;
                goN.transform.position = goBack.transform.position + Vector3.up * 15;
                numbersInsts.Add(goN);

                bbFlat.Encapsulate(new Bounds(windows[i].transform.position, Vector3.one * 0.45f));

                Text tx = goN.GetComponentInChildren<Text>();
                tx.text = (i + 1).ToString();
            }
        }

        #region Setup Camera and Render
        cam.farClipPlane = 50;

        int iH = 600;
        int iW = (int)(iH * bbFlat.size.x / bbFlat.size.z);
        if (iW > 2000)
        {
            iW = 2000;
            iH = (int)(iW * bbFlat.size.z / bbFlat.size.x);
        }

        if (cam.orthographic)
        {
            cam.orthographicSize = bbFlat.size.z * 0.5f;
            cam.transform.position = copy2DFloor.transform.position + bbFlat.center + Vector3.up * 30;
        }
        else
        {
            cam.transform.position = copy2DFloor.transform.position + bbFlat.center + Vector3.up * 30;
            bbFlat.center = (copy2DFloor.transform.position + bbFlat.center);
            SetupCamToPosition(cam, iW, iH, bbFlat);
        }

        yield return new WaitForEndOfFrame();

        RenderTexture BackupRT = RenderTexture.active;
        Texture2D tex = new Texture2D(iW, iH, TextureFormat.ARGB32, false);

        if (rtAA)
            cam.targetTexture = RenderTexture.GetTemporary(tex.width, tex.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
        else
            cam.targetTexture = RenderTexture.GetTemporary(tex.width, tex.height);

        RenderTexture.active = cam.targetTexture;
        cam.Render();

        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0, false);
        tex.Apply();
        RenderTexture.active = BackupRT;

        yield return null;
        tex.filterMode = FilterMode.Trilinear;
        try { File.WriteAllBytes($"{workPath}{Path.DirectorySeparatorChar}floor-{floor.id}_v-windows.png", tex.EncodeToPNG()); }
        catch (Exception e) { Debug.LogFormat("Error save floor windows {0}", e.Message); }
        #endregion Setup Camera and Render


        #region Wall Sizes Pre
        if (goWallSizes != null)
            goWallSizes.SetActive(true);
        #endregion Wall Sizes Pre

        if (doorsRoot != null)
            doorsRoot.transform.position -= Vector3.up * 10;


        for (int i = 0; i < numbersInsts.Count; i++)
            UnityEngine.Object.Destroy(numbersInsts[i]);
    }

    /// <summary>
    /// Corner marker positions in the scan's order, starting at sp and leaving out skipped points,
    /// with a fixed label width of 0.5. That gives kindent -0.2875, about 0.41 along the bisector
    /// at a right angle. The y offsets are dropped once the points are mapped to the drawing.
    /// </summary>
    public List<Vector3> GetCorners2(Room room, SimplePoint sp)
    {
        List<Vector3> currCorners = new List<Vector3>();

        Vector3 _up = Vector3.up;
        int iStRoomPoint = room.points.IndexOf(sp);

        int countC = 0;
        for (int i = 0; i < room.points.Count; i++)
        {
            SimplePoint currLine = room.points[TriangulatorD.GetCircleIndex(i + iStRoomPoint, room.points.Count)];

            if (skeepedSimplePoints.Contains(currLine.id))
                continue;

            float fwidth = 0.5f;

            float leftS = fwidth;
            float kindent = -(leftS * 0.5f + 0.0375f);

            Vector3 p2 = room.points[TriangulatorD.GetCircleIndex(i + iStRoomPoint - 1, room.points.Count)].thisTransform.position;
            Vector3 p4 = currLine.thisTransform.position;
            Vector3 p6 = room.points[TriangulatorD.GetCircleIndex(i + iStRoomPoint + 1, room.points.Count)].thisTransform.position;

            p2 = GetNearRealRightPoint(p2, room.realRightPoints);
            p4 = GetNearRealRightPoint(p4, room.realRightPoints);
            p6 = GetNearRealRightPoint(p6, room.realRightPoints);

            Vector3 l1 = Vector3.Cross(p4 - p2, _up).normalized;
            Vector3 l2 = Vector3.Cross(p6 - p4, _up).normalized;
            Vector3 np = Vector3.zero;
            float dotL1L2 = Vector3.Dot(l1, l2);
            if (dotL1L2 == 1f)
                np = p4 + l1 * kindent + downShift + Vector3.up * 24f;
            else if (dotL1L2 == -1f)
                np = p4 + l1 * kindent + downShift + Vector3.up * 24f;
            else
            {
                Vector3 ha = (l1 + l2).normalized;
                float alpha = Vector3.Angle(l1, l2) * Mathf.Deg2Rad;
                float skin = Mathf.Cos(alpha * 0.5f) * kindent + Mathf.Sin(alpha * 0.5f) * kindent / Mathf.Tan((Mathf.PI - alpha) * 0.5f);
                np = p4 + ha * skin + downShift + Vector3.up * 24f;
            }

            currCorners.Add(np);
            countC++;
        }

        return currCorners;
    }

    /// <summary>
    /// Corner positions when no start point is given. realRightsWTLine is searched for the top-left
    /// point, and the walk starts at its nearest entry. Consecutive outline points that map to the
    /// same nearest room point are merged into one corner.
    /// </summary>
    public List<Vector3> GetCorners(Room room)
    {
        List<Vector3> _points = new List<Vector3>();

        _points.AddRange(room.realRightsWTLine);
        _points.Sort((Vector3 a, Vector3 b) => { return b.z.CompareTo(a.z); });

        // The index set while searching the sorted copy is replaced by the nearest-index search
        // below, so only the second value is used.
        int indM = 0;
        float maxZ = _points[0].z;
        Vector3 startVector = _points[0];
        for (int j = 1; j < _points.Count; j++)
        {
            if (_points[j].z - maxZ < -0.001f)
                break;
            if (_points[j].x < startVector.x)
            {
                startVector = _points[j];
                indM = j;
            }
        }

        List<Vector3> _points1 = new List<Vector3>();
        _points1.AddRange(room.realRightsWTLine);

        float minSum = 100000f;
        for (int j = 0; j < _points1.Count; j++)
        {
            float sqr = Vector3.Magnitude(startVector - _points1[j]);
            if (sqr < minSum)
            {
                minSum = sqr;
                indM = j;
            }
        }

        List<Vector3> vectors1 = new List<Vector3>();
        Vector3 _up = Vector3.up;

        int countC1 = 0;
        SimplePoint previusLine = null;
        for (int i = 0; i < _points1.Count; i++)
        {
            float fwidth = 0.5f;

            float leftS = fwidth;
            float kindent = -(leftS * 0.5f + 0.0375f);

            Vector3 p2 = _points1[TriangulatorD.GetCircleIndex(i + indM - 1, _points1.Count)];
            Vector3 p4 = _points1[TriangulatorD.GetCircleIndex(i + indM, _points1.Count)];
            Vector3 p6 = _points1[TriangulatorD.GetCircleIndex(i + indM + 1, _points1.Count)];

            SimplePoint currLine = GetNearSimplePoint(p4, room.points);

            // The first point is always kept because previusLine starts null; later points are
            // kept only when their nearest room point changes.
            if (currLine == previusLine)
                continue;
            previusLine = currLine;

            Vector3 l1 = Vector3.Cross(p4 - p2, _up).normalized;
            Vector3 l2 = Vector3.Cross(p6 - p4, _up).normalized;
            Vector3 np = Vector3.zero;
            float dotL1L2 = Vector3.Dot(l1, l2);
            if (dotL1L2 == 1f)
                np = p4 + l1 * kindent + downShift + Vector3.up * 24f;
            else if (dotL1L2 == -1f)
                np = p4 + l1 * kindent + downShift + Vector3.up * 24f;
            else
            {
                Vector3 ha = (l1 + l2).normalized;
                float alpha = Vector3.Angle(l1, l2) * Mathf.Deg2Rad;
                float skin = Mathf.Cos(alpha * 0.5f) * kindent + Mathf.Sin(alpha * 0.5f) * kindent / Mathf.Tan((Mathf.PI - alpha) * 0.5f);
                np = p4 + ha * skin + downShift + Vector3.up * 24f;
            }

            vectors1.Add(np);

            countC1++;
        }
        return vectors1;
    }

    /// <summary>
    /// Marked Obsolete like the other camera-route methods. It takes a 1040 by 1040 screenshot,
    /// reduces it to 600 by 600 in POPGui's exp_pla texture and saves that as the floor PNG.
    /// </summary>
    [Obsolete("These fields are obsolete and will eventually be deleted.", false)]
    IEnumerator CreatePlanShotForCurrentFloorIE(Floor floor)
    {
        yield return StartCoroutine(CameraControl.handler.CreateScreenShot(1040f, 1040f, false));

        yield return StartCoroutine(ScreenShotManager.ReduceTexture(POPGui.handler.exp_pla, 600, 600, (tex) => POPGui.handler.exp_pla = tex));

        yield return null;

        try { File.WriteAllBytes($"{workPath}{Path.DirectorySeparatorChar}floor-{floor.id}.png", POPGui.handler.exp_pla.EncodeToPNG()); }
        catch (Exception e) { Debug.LogFormat("Error save floor plan {0}", e.Message); }
    }

    #region Camera
    /// <summary>
    /// Fits a perspective camera to a box. The camera starts 1 above the centre; then each of the 8
    /// corners, and each corner pushed outward by its distance divided by height, is passed to
    /// CalcDH. The camera finally moves back along its forward axis by the largest result.
    /// </summary>
    public static void SetupCamToPosition(Camera cam, float width, float height, Bounds bb)
    {
        cam.transform.position = bb.center + Vector3.up * 1;

        Vector3 center = bb.center;
        Vector3 p1 = bb.center + Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        Vector3 p2 = bb.center + Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        Vector3 p3 = bb.center - Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        Vector3 p4 = bb.center - Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f + Vector3.up * bb.size.y * 0.5f;
        Vector3 p5 = bb.center + Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;
        Vector3 p6 = bb.center + Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;
        Vector3 p7 = bb.center - Vector3.right * bb.size.x * 0.5f + Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;
        Vector3 p8 = bb.center - Vector3.right * bb.size.x * 0.5f - Vector3.forward * bb.size.z * 0.5f - Vector3.up * bb.size.y * 0.5f;
        Vector3[] ps = new Vector3[] { p1, p2, p3, p4, p5, p6, p7, p8 };

        float maxDist = 0;
        for (int i = 0; i < ps.Length; i++)
        {
            float d = (ps[i] - center).magnitude / height;
            Vector3 p = (ps[i] - center).normalized * d;
            maxDist = Mathf.Max(maxDist, HiddenControlPanel.CalcDH(cam, ps[i] + p, width, height));
            maxDist = Mathf.Max(maxDist, HiddenControlPanel.CalcDH(cam, ps[i], width, height));
        }
        cam.transform.Translate(-cam.transform.forward * maxDist, Space.World);
    }
    #endregion Camera
}
