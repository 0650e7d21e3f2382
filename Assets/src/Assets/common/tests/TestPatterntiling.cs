/*
 * Shows and builds repeated tilings of an FSPattern. In the editor, OnDrawGizmos redraws the
 * pattern on each gizmo pass, either as a fixed grid of cells stepped by the pattern's horizontal
 * and vertical shift vectors, or, with useTileRect on, as the cells whose origins GetTilePoints
 * finds around testObject's bounds. The public BuildMesh path uses the same GetTilePoints origins
 * to create one child GameObject per cell, each holding one mesh per tile. Tile colours come from
 * the colors dictionary, keyed by material id and filled lazily, so they stay the same between
 * redraws.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class TestPatterntiling : MonoBehaviour
{
    public GameObject testObject;

    /// <summary>
    /// Number of cells along the horizontal shift vector (the j loop in OnDrawGizmos) when
    /// useTileRect is off.
    /// </summary>
    public int rowCount_hor = 2;
    /// <summary>
    /// Number of cells along the vertical shift vector (the i loop in OnDrawGizmos) when
    /// useTileRect is off.
    /// </summary>
    public int columCount_vert = 2;
     public Rect tileRect  = new Rect(0,0,10,10);
    public TextAnchor tileAlign = TextAnchor.LowerLeft;
    /// <summary>
    /// Chooses between the fixed rowCount_hor by columCount_vert grid and the bounds-driven layout
    /// from TileRect.
    /// </summary>
    public bool useTileRect;
    /// <summary>
    /// Angle and shift passed to GetTilePoints by the gizmo path only; the public BuildMesh()
    /// passes 0 and Vector2.zero instead.
    /// </summary>
    public float mAngle;
    public Vector2 sShift;
    public FSPattern pattern;


    void OnDrawGizmos()
    {
        if (pattern == null || pattern.tiles == null)
            return;

        // The colour cache is built once and is then only extended by DrawTile, so each material
        // id keeps the same random colour across redraws.
        if (colors == null)
            UpdateColors();
        // Runs before HSVector and VSVector are read, so the step vectors match the pattern's
        // current settings.
        pattern.Update();
        Vector3 zero = transform.position;

        Vector2 hs = pattern.HSVector;
        var hsv3 = new Vector3(hs.x, hs.y);
        Vector2 vs = pattern.VSVector;
        var vsv3 = new Vector3(vs.x, vs.y);


        if (!useTileRect)
        {
            for (int j = 0; j < rowCount_hor; j++)
            {
                for (int i = 0; i < columCount_vert; i++)
                {
                    // Cell (j,i) starts at the object position plus i vertical steps, plus i times
                    // addShift along the unit horizontal direction, plus j horizontal steps. These
                    // offsets are not rotated by the transform, but the tile outlines inside
                    // DrawPattern are. Only cell (0,0) draws its shift arrows.
                    DrawPattern(pattern, zero 
                                + vsv3 * i 
                                + hsv3.normalized * pattern.horShift.addShift * i
                                + hsv3 * j,
                                j==0 && i==0,
                        transform);
                }
            }
        }else
        {
            if (testObject == null)
                testObject = gameObject;
            TileRect(testObject, tileAlign);
            // tilePoints is stored by TileRect, so each magenta sphere marks a cell origin found
            // on this pass.
            if (tilePoints != null)
            {
                Gizmos.color = Color.magenta;
                for (int i = 0; i < tilePoints.Count; i++)
                {
                    Gizmos.DrawSphere(tilePoints[i] , 0.01f);
                }
            }
        }
    }


    /// <summary>
    /// shift is a world-space origin. Tile geometry is turned by tr's rotation but not scaled, then
    /// offset by shift. When drawShifts is set, a red line shows the horizontal shift vector and a
    /// green line shows the vertical one.
    /// </summary>
    public void DrawPattern(FSPattern p, Vector3 shift, bool drawShifts, Transform tr)
    {
        if (p == null || p.tiles == null)
            return;

        for (int i = 0; i < p.tiles.Length; i++)
        {
            FSPattern.FSTile tile = p.tiles[i];
            DrawTile(tile, tr,shift);
        }
        if (drawShifts)
        {
            Gizmos.color = Color.red;
            Vector2 hs = p.HSVector;

            Gizmos.DrawLine(shift,  shift
                + tr.TransformDirection(new Vector3(hs.x, hs.y, 0)));
            Gizmos.color = Color.green;
            hs = p.VSVector;
            Gizmos.DrawLine(shift,  shift
                + tr.TransformDirection(new Vector3(hs.x, hs.y, 0)));
        }
    }

    Dictionary<string, Color> colors;
    /// <summary>
    /// Rebuilds the map from the pattern field, not from any pattern passed to DrawPattern, and
    /// gives each distinct matId one ColorHSV colour. Duplicate ids keep the first colour.
    /// </summary>
    void UpdateColors()
    {
        colors = new Dictionary<string, Color> ();
        for (int i = 0; i < pattern.tiles.Length; i++)
        {
            if (!colors.ContainsKey(pattern.tiles[i].matId))
            {
                colors.Add(pattern.tiles[i].matId, UnityEngine.Random.ColorHSV());
            }
        }
    }
    /// <summary>
    /// Draws the outline edges in the material colour, the anchors as small white spheres and the
    /// tile's localPosition as a cyan sphere. Each one is rotated by tr and offset by shift.
    /// </summary>
    void DrawTile (FSPattern.FSTile tile, Transform tr, Vector3 shift)
    {
        if (tile == null || tile.points == null)
            return;
        // A material id that has not been seen yet forces a full rebuild, so the colours of ids
        // already in the map also change.
        if (!colors.ContainsKey(tile.matId))
            UpdateColors();
        Gizmos.color = colors [tile.matId];
        Vector2[] points = tile.Points;
        for (int i = 0; i < points.Length; i++)
        {
            var pos = tr.TransformDirection(new Vector3(points[i].x, points[i].y, 0)) + shift;
            // Joins point i to the point GetCircleIndex returns for i+1, giving one edge per
            // point.
            var ne = tr.TransformDirection(new Vector3(points[TriangulatorD.GetCircleIndex(i+1, points.Length)].x, points[TriangulatorD.GetCircleIndex(i + 1, points.Length)].y, 0)) + shift;

            Gizmos.DrawLine(
                pos,
                ne);
        }


        Gizmos.color = Color.white;
        for (int i = 0; i < tile.anchorsCount; i++)
        {
            var anchor = tile.GetAnchor(i);
            Gizmos.DrawWireSphere(
                tr.TransformDirection(new Vector3(anchor.x, anchor.y))+shift,
                0.0015f
            );
        }

        Gizmos.color = Color.cyan;
        Vector2 localPos = tile.localPosition;
        Gizmos.DrawWireSphere(
            tr.TransformDirection(new Vector3(localPos.x, localPos.y))+shift,
            0.002f
        );
    }

    /// <summary>
    /// Finds cell origins around go's hierarchy bounds, keeps them in tilePoints for the sphere
    /// markers, and draws one pattern per origin. Arrows are drawn only on the cell that came from
    /// grid index (0,0).
    /// </summary>
    public void TileRect(GameObject go, TextAnchor align)
    {
        
        Bounds bounds = go.GetBoundsOfHierarchy( false);
        Transform tr = go.transform;
        int centerIndex;
        tilePoints = GetTilePoints(pattern, tr, bounds, align, out centerIndex, mAngle, sShift);
        for (int i = 0; i < tilePoints.Count; i++)
            DrawPattern(pattern, tilePoints[i], i==centerIndex, tr);
        
    }

    public void BuildMesh()
    {
        BuildMesh(pattern, testObject, tileAlign, 0, Vector2.zero);
    }

    /// <summary>
    /// Sets the pattern's angle and calls Update ten times before any geometry is read. Returns the
    /// created cell objects; a caller that only wants the meshes can ignore the list.
    /// </summary>
    public static List<GameObject> BuildMesh(FSPattern pat, GameObject go, TextAnchor align, float angle, Vector2 shift)
    {
        pat.angle = angle;
        for (int i = 0; i < 10; i++)
            pat.Update();

        Transform t = go.transform;
        return BuildMesh(pat, align, t, angle, shift);
    }

    static List<GameObject> BuildMesh(FSPattern pat, TextAnchor align, Transform tr, float angle, Vector2 shift)
    {
        Bounds bounds = tr.gameObject.GetBoundsOfHierarchy( false);

        int centerIndex;
        List<Vector3> points = GetTilePoints(pat, tr, bounds, align, out centerIndex, angle, shift);
        List<GameObject> objs = new List<GameObject>();
        for (int i = 0; i < points.Count; i++)
        {
            GameObject go = BuildMeshPat(pat, tr);
            // Cells are numbered from 1 in the order GetTilePoints returned their origins.
            go.name = string.Format("Cell {0}", i+1);
            go.transform.parent = tr;
            // Sets the world position to the origin, which GetTilePoints already converted with
            // TransformPoint. The identity local rotation then lines the cell up with tr.
            go.transform.position = points[i];
            go.transform.localRotation = Quaternion.identity;
            objs.Add(go);
        }

        return objs;
        
    }

    /// <summary>
    /// Builds one child per tile, named by its matId, under a new "Cell" root that is not parented
    /// here. Each mesh is a slab 2 * zShift thick: side quads along the outline plus a face over
    /// the front outline.
    /// </summary>
    static GameObject BuildMeshPat(FSPattern pat, Transform tr)
    {
        if (pat == null || pat.tiles == null)
            return null;

        float zShift = 0.002f;
        Vector3 norm = Vector3.forward;

        GameObject goLayout = new GameObject ("Cell");
        for (int i = 0; i < pat.tiles.Length; i++)
        {
            FSPattern.FSTile tile = pat.tiles [i];
            GameObject go = new GameObject (tile.matId);
            MeshCreator shape = new MeshCreator ();
            shape.StartNew ();


            Vector2[] points = tile.Points;
            // Mirrored in x and passed next to each vertex to AddSquare and AddPolyD.
            Vector2[] inversedPoints = new Vector2[tile.points.Length];
            for (int j = 0; j < tile.points.Length; j++)
                inversedPoints[j] = new Vector2(-tile.points[j].x, tile.points[j].y);

            List<Vector3> outlinePoints = new List<Vector3>();
            for (int j = 0; j < points.Length; j++)
            {
                // v and v2 are one outline edge moved +zShift along forward; v3 and v4 are the
                // same edge moved -zShift, which closes one side quad.
                var v = new Vector3(points[j].x, points[j].y) + norm*zShift;
                outlinePoints.Add(v);
                var v2 = new Vector3(points[TriangulatorD.GetCircleIndex(j + 1, points.Length)].x, points[TriangulatorD.GetCircleIndex(j + 1, points.Length)].y) + norm * zShift;
                      
                Vector3 v4 = v2 - norm * zShift;
                Vector3 v3 = v - norm * zShift;
                // Cross of the edge with back gives the side normal. For example, an edge along +x
                // gives (1,0,0) × (0,0,-1) = (0,1,0).
                var outNorm = Vector3.Cross(v2 - v, -norm).normalized;

                shape.AddSquare(v, v2, v4, v3, outNorm, inversedPoints[j],
                    inversedPoints[TriangulatorD.GetCircleIndex(j + 1, inversedPoints.Length)], inversedPoints[TriangulatorD.GetCircleIndex(j + 1, inversedPoints.Length)], inversedPoints[j]);
            }
            shape.AddPolyD (outlinePoints, norm, tr.right, inversedPoints);

            go.AddComponent<MeshFilter> ().sharedMesh = shape.Export ();
           
            // Each tile gets its own Material instance from the shader named here.
            var mat = new Material (Shader.Find ("Custom/Lightmapped_Diffuse_Rotation"));
            go.AddComponent<MeshRenderer> ().material = mat;
            go.transform.parent = goLayout.transform;
        }

        return goLayout;
    }

    void BuildMesh(FSPattern pat, Vector3 shift)
    {
        if (pat == null || pat.tiles == null)
            return;

        float zShift = 0.002f;
        Vector3 norm = Vector3.forward;

        GameObject zp = new GameObject ("Pattern " + name);
        for (int i = 0; i < pat.tiles.Length; i++)
        {
            FSPattern.FSTile tile = pat.tiles [i];
            GameObject go = new GameObject ("Tile " + tile.id);
            MeshCreator shape = new MeshCreator ();
            shape.StartNew ();

            Vector2[] points = tile.Points;
            List<Vector3> outlinePoints = new List<Vector3> ();

            for (int j = 0; j < points.Length; j++)
            {
                var v = new Vector3(points[j].x, points[j].y) + norm*zShift;
                outlinePoints.Add(v);
                var v2 = new Vector3(points[TriangulatorD.GetCircleIndex(j + 1, points.Length)].x, points[TriangulatorD.GetCircleIndex(j + 1, points.Length)].y) + norm * zShift;

                Vector3 v4 = v2 - norm * zShift;
                Vector3 v3 = v - norm * zShift;
                var outNorm = Vector3.Cross(v2 - v, -norm).normalized;

                shape.AddSquare(v, v2, v4, v3, outNorm);
            }
            shape.AddPolyD (outlinePoints, norm, Vector3.right, null);

            go.AddComponent<MeshFilter> ().sharedMesh = shape.Export ();

            var mat = new Material (Shader.Find ("Custom/Lightmapped_Diffuse_Rotation"));
            mat.color = colors [tile.matId];
            go.AddComponent<MeshRenderer> ().material = mat;
            go.transform.parent = zp.transform;
        }

        zp.transform.parent = transform;
        zp.transform.localPosition = shift;
    }

    /// <summary>
    /// Stores on each tile whether TileIsPartOf puts it inside rect.
    /// </summary>
    public void CheckByRect(FSPattern pat, Rect rect, Transform tr, Vector3 shift)
    {
        if (pat.tiles == null)
            return;
        for (int i = 0; i < pat.tiles.Length; i++)
            pat.tiles[i].isInRect = TileIsPartOf(pat.tiles[i], rect, tr, shift);
    }
    /// <summary>
    /// A tile counts as inside if any one of its vertices is inside. shift is added in local space
    /// before TransformPoint, and Rect.Contains checks only x and y. A tile with no points returns
    /// false.
    /// </summary>
    public bool TileIsPartOf(FSPattern.FSTile tile, Rect rect, Transform tr, Vector3 shift)
    {
        bool isin = false;
        Vector2[] points = tile.Points;
        for (int i = 0; i < points.Length; i++)
        {
            var p = tr.TransformPoint(new Vector3(points[i].x, points[i].y, 0) + shift);
            if (rect.Contains(p))
            {
                isin = true;
                break;
            }
        }
        return isin;
    }

    List<Vector3> tilePoints;
    /// <summary>
    /// Chooses a start corner from align, then tests a square grid of candidate origins against the
    /// bounds grown by one pattern size on every side. Kept points go through tr.TransformPoint.
    /// centerIndex is the position of candidate (0,0) in the list, or 0 if that candidate was not
    /// kept.
    /// </summary>
    static List<Vector3> GetTilePoints(FSPattern pat, Transform tr, Bounds bb, TextAnchor align, out int centerIndex, float angle, Vector2 _shift)
    {
        List<Vector3> points = new List<Vector3>();

        centerIndex = 0;
        Vector2 pos = bb.center;
        Vector2 size = pat.Size;

        switch (align)
        {
            case TextAnchor.UpperLeft:
                // Example (LowerLeft case below): bounds centre (0,0), size (4,2) and pattern size
                // (1,1) give pos = (-2, -1 + 1) = (-2, 0).
                pos = new Vector2(bb.center.x - bb.size.x * 0.5f, bb.center.y + bb.size.y * 0.5f); break;
            case TextAnchor.UpperCenter:
                pos = new Vector2(bb.center.x - size.x * 0.5f, bb.center.y + bb.size.y * 0.5f); break;
            case TextAnchor.UpperRight:
                pos = new Vector2(bb.center.x + bb.size.x * 0.5f - size.x * 0.5f, bb.center.y + bb.size.y * 0.5f); break;
            case TextAnchor.MiddleLeft:
                pos = new Vector2(bb.center.x - bb.size.x * 0.5f, bb.center.y + (size.y * 0.5f)); break;
            case TextAnchor.MiddleCenter:
                pos = new Vector2(bb.center.x - size.x * 0.5f, bb.center.y + (size.y * 0.5f)); break;
            case TextAnchor.MiddleRight:
                pos = new Vector2(bb.center.x + bb.size.x * 0.5f - size.x * 0.5f, bb.center.y + (size.y * 0.5f)); break;
            case TextAnchor.LowerLeft:
                pos = new Vector2(bb.center.x - bb.size.x * 0.5f, bb.center.y - bb.size.y * 0.5f + size.y); break;
            case TextAnchor.LowerCenter:
                pos = new Vector2(bb.center.x - size.x * 0.5f, bb.center.y - bb.size.y * 0.5f + size.y); break;
            case TextAnchor.LowerRight:
                pos = new Vector2(bb.center.x + bb.size.x * 0.5f - size.x * 0.5f, bb.center.y - bb.size.y * 0.5f + size.y); break;
        }

        Vector3 position = (pos + _shift);

        Rect rect = new Rect ();
        // With the same numbers the rect runs from x -3 to 3 and from y -2 to 2.
        rect.xMin = bb.center.x - bb.size.x * 0.5f - size.x;
        rect.xMax = bb.center.x + bb.size.x * 0.5f + size.x;
        rect.yMin = bb.center.y - bb.size.y * 0.5f - size.y;
        rect.yMax = bb.center.y + bb.size.y * 0.5f + size.y;


        Vector2 hs = pat.HSVector;
        var hsv3 = new Vector3(hs.x, hs.y);
        Vector2 vs = pat.VSVector;
        var vsv3 = new Vector3(vs.x, vs.y);

        // Half-width of the candidate grid. For the 6 by 4 rect: magnitude ≈ 7.21, divided by min
        // size 1, rounded up to 8, then doubled to 16. The loops then test indices -16 to 15 on
        // each axis, 1024 candidates.
        int sizeInt = Mathf.CeilToInt(new Vector2(rect.width, rect.height).magnitude / Mathf.Min(size.x, size.y))*2;
        for (int j = -sizeInt; j < sizeInt; j++)
        {
            for (int i = -sizeInt; i < sizeInt; i++)
            {
                // Uses the same step formula as the fixed grid in OnDrawGizmos. The Vector3 sum
                // becomes a Vector2, so only x and y are kept.
                Vector2 rotPos = position + vsv3 * i
                                 + hsv3.normalized * pat.horShift.addShift * i
                                 + hsv3 * j;
                
                CUtility.Rotate(rotPos, Vector2.zero, angle);

                // Only candidates whose origin falls inside the grown rect are kept, so cells that
                // only partly overlap the bounds are still included.
                if (rect.Contains(rotPos))
                {
                    points.Add(tr.TransformPoint(rotPos));
                    if (j == 0 && i == 0)
                        centerIndex = points.Count - 1;
                }
            }
        }

        return points;
    }
}
