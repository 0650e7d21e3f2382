/*
 * Loads plan XML files, improves each one by snapping wall endpoints onto nearby endpoints of
 * other walls, and writes the result under the same file name into the improved folder. Start
 * deserializes every file twice: one copy is edited in place by TryImprovePlan, and the other
 * stays untouched so OnDrawGizmos can draw both side by side. TryImprovePlan rounds coordinates,
 * splits walls into exterior and other walls, then runs CalculateShiftWallsIE passes in a fixed
 * order. Each pass asks ShiftWallIfNeeded for the snap offset. The static currWallId is shared by
 * every instance and run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class VisioReader : MonoBehaviour
{
    public string fileName = @"/Volumes/Projects/TELROMEX/Temp/Visio/improved/33.84, эт 2-8.xml";
    public string pathForVisioFiles = @"d:\Developer\Temp\Listings\Out\";
    public string pathForImprovedVisioFiles = @"d:\Developer\Temp\Listings\Improved\";

    public VisioPlanConfig planConfig;
    public VisioPlanConfig planConfigSource;
    public float shiftVal = 10;

    /// <summary>
    /// The edited plan is drawn at the origin and the source copy shiftVal units along negative x,
    /// so the snapping can be compared visually.
    /// </summary>
    void OnDrawGizmos()
    {
        planConfig.DrawPlan(Vector3.zero);
        planConfigSource.DrawPlan(-Vector3.right * shiftVal);
    }

    /// <summary>
    /// The single fileName is queued first if it exists, then every *.xml in pathForVisioFiles is
    /// added, so a file found both ways is processed twice. fileName is overwritten each iteration,
    /// so it shows the file currently being worked on.
    /// </summary>
    IEnumerator Start()
    {
        List<string> files = new List<string>();
        if (File.Exists(fileName))
        {
            files.Add(fileName);
        }
        const string extTmpName = "*.xml";
        var arr = Directory.GetFiles(pathForVisioFiles, extTmpName);
        files.AddRange(arr);
        for (int i = 0; i < files.Count; i++)
        {
            fileName = files[i];
            Debug.LogFormat("Try improve {0}", fileName);
            planConfig = XmlParser.DeserializeObjectFromFile(fileName, typeof(VisioPlanConfig)) as VisioPlanConfig;
            // A second deserialization rather than a reference gives a separate object graph, so
            // edits to planConfig never reach planConfigSource.
            planConfigSource = XmlParser.DeserializeObjectFromFile(fileName, typeof(VisioPlanConfig)) as VisioPlanConfig;
            yield return StartCoroutine(TryImprovePlan(planConfig));
            //serializing
            yield return null;
            XmlParser.SerializeObjectToFile(pathForImprovedVisioFiles + Path.GetFileName(fileName), planConfig);
            // debug function
            if (Input.GetKey(KeyCode.Space))
                Debug.Break();
            yield return null;
        }
    }

    /// <summary>
    /// True when the wall is vertical or horizontal, using exact equality.
    /// </summary>
    bool WallIsRight(VisioPlanConfig.Wall w)
    {
        return w.xe == w.xs || w.ye == w.ys;
    }

    public static IEnumerator TryImprovePlan(VisioPlanConfig plan, bool forPlanRecognize = false)
    {
        var intWallinqId = new List<VisioPlanConfig.Wall>();
        var extWalls = new List<VisioPlanConfig.Wall>();


        // Coordinates are rounded in place on the plan's own wall objects, so every later pass
        // compares rounded values. Zero-length walls are detected by comparing formatted strings;
        // they stay in plan.walls but join neither list and are never moved.
        for (int wi = 0; wi < plan.walls.Count; wi++)
        {
            var wall = plan.walls[wi];
            wall.xe = FUtilities.RoundFloatFloat(wall.xe);
            wall.xs = FUtilities.RoundFloatFloat(wall.xs);
            wall.ye = FUtilities.RoundFloatFloat(wall.ye);
            wall.ys = FUtilities.RoundFloatFloat(wall.ys);

            if (string.Format("{0},{1}", wall.xe, wall.ye) == string.Format("{0},{1}", wall.xs, wall.ys))
                continue;

            if (wall.type == VisioPlanConfig.Wall.TypeWall.Exterior)
            {
                extWalls.Add(wall);
            }
            else
            {
                intWallinqId.Add(wall);
            }
        }
        Debug.Log("selected walls: " + intWallinqId.Count);
        yield return null;
        if (forPlanRecognize)
        {
            Debug.Log("Improve plan");
            yield return TryImproveRecognizePlan(plan);
        }
        else
        {
            // external by external
            Debug.Log("Improve ext wall by ext walls");
            // The passes must run in this order: exterior walls settle first, so the later
            // interior passes snap onto their final positions. With separateShift true the
            // connected-wall lists are not applied, so tWalls only matters in the whole-wall
            // passes.
            yield return CalculateShiftWallsIE(extWalls, intWallinqId, extWalls, true, 0.1f, 0.005f);

            // internals by external-walls
            Debug.Log("Improve int wall by ext walls");
            yield return CalculateShiftWallsIE(intWallinqId, intWallinqId, extWalls, false, 0.3f, 0.005f);

            // internals by internals
            Debug.Log("Improve int wall by int walls");
            yield return CalculateShiftWallsIE(intWallinqId, intWallinqId, intWallinqId, true, 0.15f, 0.005f);
            Debug.Log("2 Improve int wall by int walls");
            yield return CalculateShiftWallsIE(intWallinqId, intWallinqId, intWallinqId, false, 0.15f, 0.005f);
        }
        currWallId = "-1";
        intWallinqId.Dispose();
        extWalls.Dispose();
    }

    static string currWallId = "-1";
    /// <summary>
    /// Applies one snapping pass to every wall in walls, matching against byWalls. It also collects
    /// walls from tWalls whose endpoint lies on the current wall's line so they can follow a
    /// whole-wall move. It yields between steps, so a full run spans several frames.
    /// </summary>
    static IEnumerator CalculateShiftWallsIE(List<VisioPlanConfig.Wall> walls, List<VisioPlanConfig.Wall> tWalls, List<VisioPlanConfig.Wall> byWalls, bool separateShift, float dist, float accuracy = 0.005f)
    {
        for (int wi = 0; wi < walls.Count; wi++)
        {
            var currentWall = walls[wi];
            currWallId = currentWall.id;

            var connectedWallsByXS = new List<VisioPlanConfig.Wall>();
            var connectedWallsByXE = new List<VisioPlanConfig.Wall>();
            var connectedWallsByYS = new List<VisioPlanConfig.Wall>();
            var connectedWallsByYE = new List<VisioPlanConfig.Wall>();

            // checkByX marks a vertical wall (constant x) and checkByY a horizontal one. A
            // diagonal wall sets neither, finds no connected walls and moves only in whole-wall
            // mode.
            bool checkByX = currentWall.xe.Approximately(currentWall.xs, accuracy);
            bool checkByY = currentWall.ye.Approximately(currentWall.ys, accuracy);

            for (int twI = 0; twI < tWalls.Count; twI++)
            {
                var tW = tWalls[twI];
                if (tW.id == walls[wi].id)
                    continue;

                if (checkByX)
                {
                    // Exact equality is used here, not accuracy, so a connected wall must share
                    // the rounded coordinate exactly; FloatInRange accepts either endpoint order.
                    if (currentWall.xe == tW.xe && FloatInRange(tW.ye, currentWall.ys, currentWall.ye))
                    {
                        connectedWallsByXE.Add(tW);
                    }
                    if (currentWall.xe == tW.xs && FloatInRange(tW.ys, currentWall.ys, currentWall.ye))
                    {
                        connectedWallsByXS.Add(tW);
                    }
                }
                if (checkByY)
                {
                    if (currentWall.ye == tW.ye && FloatInRange(tW.xe, currentWall.xs, currentWall.xe))
                    {
                        connectedWallsByYE.Add(tW);
                    }
                    if (currentWall.ye == tW.ys && FloatInRange(tW.xs, currentWall.xs, currentWall.xe))
                    {
                        connectedWallsByYS.Add(tW);
                    }
                }
            }

            Vector2 ss = Vector2.zero;
            Vector2 se = Vector2.zero;
            var shift = ShiftWallIfNeeded(currentWall, byWalls, ref ss, ref se, dist);
            // shift sign caculation
            var vToS = new Vector3(currentWall.xs, 0, currentWall.ys);
            var vToF = new Vector3(currentWall.xe, 0, currentWall.ye);
            // The sign is computed from coordinates before the move. Example: wall (0,0)→(1,0)
            // gives dir (-1,0,0); shift (0,0.1) gives nsShift (0,0,1); cross y = 0·0 − (−1)·1 = 1
            // > 0, so shiftSign flips. A zero shift normalizes to zero and leaves the sign alone.
            // Each pass can flip it again.
            var dir = (vToS - vToF).normalized;
            var nsShift = new Vector3(shift.normalized.x, 0, shift.normalized.y);
            if (Vector3.Cross(dir, nsShift).y > 0)
            {
                currentWall.shiftSign *= -1;
            }

            yield return null;
            // Each endpoint moves by its own offset, but only along the wall's axis: a horizontal
            // wall takes just x, a vertical one just y, so it stays axis-aligned. An endpoint with
            // no match keeps a zero offset.
            if (separateShift)
            {
                if (checkByY)
                {
                    currentWall.xs += ss.x;
                    currentWall.xe += se.x;
                }
                if (checkByX)
                {
                    currentWall.ys += ss.y;
                    currentWall.ye += se.y;
                }
            }
            else
            {
                // Both ends move by the same last-found shift. Connected walls then move the
                // single touching coordinate, keeping joints shared.
                currentWall.xs += shift.x;
                currentWall.xe += shift.x;
                currentWall.ys += shift.y;
                currentWall.ye += shift.y;
                if (shift != Vector2.zero)
                {
                    // recalculate connected walls
                    foreach (var cw in connectedWallsByXE)
                        cw.xe += shift.x;
                    foreach (var cw in connectedWallsByXS)
                        cw.xs += shift.x;
                    foreach (var cw in connectedWallsByYE)
                        cw.ye += shift.y;
                    foreach (var cw in connectedWallsByYS)
                        cw.ys += shift.y;
                }
            }

            yield return null;
            connectedWallsByXS.Dispose();
            connectedWallsByXE.Dispose();
            connectedWallsByYS.Dispose();
            connectedWallsByYE.Dispose();
        }
    }

    /// <summary>
    /// Does nothing yet and ends at once.
    /// </summary>
    static IEnumerator TryImproveRecognizePlan(VisioPlanConfig pconf)
    {
        yield break;
    }

    /// <summary>
    /// Inclusive on both ends and independent of order: FloatInRange(2, 5, 1) is true.
    /// </summary>
    static bool FloatInRange(float num, float side1, float side2)
    {
        if (side1 < side2)
            return num >= side1 && num <= side2;
        return num >= side2 && num <= side1;
    }

    /// <summary>
    /// Convenience form that discards the per-end offsets.
    /// </summary>
    static Vector2 ShiftWallIfNeeded(VisioPlanConfig.Wall wall, List<VisioPlanConfig.Wall> walls, float dist)
    {
        Vector2 ss = Vector2.zero, se = Vector2.zero;
        return ShiftWallIfNeeded(wall, walls, ref ss, ref se, dist);
    }

    /// <summary>
    /// Tests start-start, start-end, end-start and end-end against every other wall. A pair farther
    /// than 0.001 but within dist yields an offset, and later matches overwrite earlier ones, so
    /// the returned shift comes from the last match of either end. Example: dist 0.1, start (0,0),
    /// other start (0.05,0) gives sShift (0.05,0). Pairs already within 0.001 count as joined and
    /// are ignored.
    /// </summary>
    static Vector2 ShiftWallIfNeeded(VisioPlanConfig.Wall wall, List<VisioPlanConfig.Wall> walls, ref Vector2 sShift, ref Vector2 eShift, float dist)
    {
        var me = new Vector2(wall.xs, wall.ys);
        var mf = new Vector2(wall.xe, wall.ye);
        Vector2 shift = Vector2.zero;
        for (int i = 0; i < walls.Count; i++)
        {
            if (wall.id == walls[i].id)
                continue;
            var so = new Vector2(walls[i].xs, walls[i].ys);
            var se = new Vector2(walls[i].xe, walls[i].ye);
            float distC = (me - so).magnitude;
            if (distC <= dist && distC > 0.001f)
            {
                sShift = shift = so - me;
            }

            distC = (me - se).magnitude;
            if (distC <= dist && distC > 0.001f)
            {
                sShift = shift = se - me;
            }

            distC = (mf - so).magnitude;
            if (distC <= dist && distC > 0.001f)
            {
                eShift = shift = so - mf;
            }

            distC = (mf - se).magnitude;
            if (distC <= dist && distC > 0.001f)
            {
                eShift = shift = se - mf;
            }
        }

        return shift;
    }
}
