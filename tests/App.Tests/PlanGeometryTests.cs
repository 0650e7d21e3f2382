using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static InProcess;

// Geometry of the plan's 3D: walls with holes cut by CSG, curved walls, closed contours.
// The scene of GameObjects is shared static state, so these run in the same collection as UndoJsonTranslationsAndInputTests.
[Collection("Scene statics")]
public class PlanGeometryTests
{
    static SimplePoint Point(Vector3 pos)
    {
        GameObject go = new GameObject("point");
        go.transform.position = pos;
        return go.AddComponent<SimplePoint>();
    }

    static UFWallsPlan Wall(SimplePoint a, SimplePoint b, float width, float height)
    {
        UFWallsPlan wall = new GameObject("wall").AddComponent<UFWallsPlan>();
        wall.pointStart = a;
        wall.pointEnd = b;
        // Both end points list the wall, so it is found from either corner.
        a.walls.Add(wall);
        b.walls.Add(wall);
        wall.width = width;
        wall.height = height;
        return wall;
    }

    static float Area(GameObject go)
    {
        Mesh m = go.GetComponent<MeshFilter>().sharedMesh;
        Vector3[] v = m.vertices;
        int[] t = m.triangles;
        float area = 0f;
        for (int i = 0; i < t.Length; i += 3)
            area += Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).magnitude * 0.5f;
        return area;
    }

    [Fact]
    public void StraightWallWithWindowGetsItsHoleCutAndItsMeshesBuilt()
    {
        UFWallsPlan wall = Wall(Point(Vector3.zero), Point(new Vector3(4f, 0f, 0f)), 0.2f, 2.7f);
        // p1 to p4 are the footprint's corners, ±0.1 from the axis, which is half of the 0.2
        // width.
        wall.p1 = new Vector3(0f, 0f, -0.1f);
        wall.p2 = new Vector3(0f, 0f, 0.1f);
        wall.p3 = new Vector3(4f, 0f, 0.1f);
        wall.p4 = new Vector3(4f, 0f, -0.1f);

        UFWindow window = new GameObject("window").AddComponent<UFWindow>();
        window.myWall = wall;
        window.lot = new Lot { size = new Vector3(1f, 1.2f, 0.1f) };   // a plain window lot on the wall's floor, as every hole has
        // The window and the wall share one floor, and that floor belongs to a project's flat.
        wall.myFloor = window.myFloor = new Floor("1");
        new Project().Flat.AddFloor(wall.myFloor);
        window.width = 1f;
        window.height = 1.2f;
        window.over_floor = 0.9f;
        window.transform.localPosition = new Vector3(2f, 0f, 0f);
        wall.Windows.Add(window);

        // The hole is built first, so its CSGHole exists when BuildWallD cuts the wall.
        Run(UFWallsSolid.BuildUHole(window, false));
        Run(UFWallsSolid.BuildWallD(wall, Vector3.zero, true));

        Assert.NotNull(window.CSGHole);
        // both faces lose the 1 x 1.2 opening
        Assert.Equal(4f * 2.7f - 1.2f, Area(wall.solidWallPart1), 3);
        Assert.Equal(4f * 2.7f - 1.2f, Area(wall.solidWallPart2), 3);
        // free ends get their faces, the top stays whole, the reveal lines the opening through the wall
        Assert.Equal(0.2f * 2.7f, Area(wall.solidWallPartS), 3);
        Assert.Equal(0.2f * 2.7f, Area(wall.solidWallPartE), 3);
        Assert.Equal(4f * 0.2f, Area(wall.upWallPlane), 3);
        // The reveal is the opening's perimeter times the wall's depth: 2 × (1 + 1.2) × 0.2 =
        // 0.88.
        Assert.Equal(2f * (1f + 1.2f) * 0.2f, Area(window.holeBorder), 3);
        // the faces look outwards (each side in its own frame, turned with it): part 1 to +z (left of the wall's direction), part 2 to -z
        Assert.True(wall.solidWallPart1.transform.TransformDirection(wall.solidWallPart1.GetComponent<MeshFilter>().sharedMesh.normals[0]).z > 0.99f);
        Assert.True(wall.solidWallPart2.transform.TransformDirection(wall.solidWallPart2.GetComponent<MeshFilter>().sharedMesh.normals[0]).z < -0.99f);
    }

    [Fact]
    public void CurvedWallPointsFollowItsCurve()
    {
        Vector3 s = Vector3.zero, e = new Vector3(4f, 0f, 0f), c = new Vector3(2f, 0f, 2f);
        UFWallsPlan wall = Wall(Point(s), Point(e), 0.2f, 2.7f);
        wall.curve = true;
        wall.splinePoint = c;
        wall.length = 4.5f;

        List<Vector3> pts = wall.PointsForPerila(0.5f, Vector3.zero);

        // A 0.5 step along the 4.5 length gives 9 segments, so 10 points including both ends, with
        // t = i / 9.
        Assert.Equal(10, pts.Count);
        for (int i = 0; i < pts.Count; i++)
        {
            float t = i / 9f;
            // This is the quadratic Bézier with splinePoint as its control point.
            Vector3 expected = (1 - t) * (1 - t) * s + 2 * (1 - t) * t * c + t * t * e;
            Assert.True((pts[i] - expected).magnitude < 1e-3f, $"point {i}: {pts[i]} instead of {expected}");
        }
    }

    [Fact]
    public void ClosedContourWrapsAtBothEnds()
    {
        // (1,0,0) lies between the last point and the second one, (0.5,0,0) between the one before it and the first
        List<Vector3> contour = new List<Vector3> {
            new Vector3(1f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(2f, 0f, 2f),
            new Vector3(0f, 0f, 2f), new Vector3(0f, 0f, 0f), new Vector3(0.5f, 0f, 0f) };

        // Points lying on the straight line between their neighbours are dropped, and the first
        // and last points are judged against the other end of the list.
        List<Vector3> res = GUtilities.RemoveStraightSectios(contour);

        Assert.Equal(new List<Vector3> {
            new Vector3(2f, 0f, 0f), new Vector3(2f, 0f, 2f), new Vector3(0f, 0f, 2f), new Vector3(0f, 0f, 0f) }, res);
    }
}
