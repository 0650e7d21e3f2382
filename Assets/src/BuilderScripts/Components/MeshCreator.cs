/*
 * Collects triangle geometry (positions, normals, up to three UV channels and vertex colors) in
 * parallel lists, then turns it into a Unity Mesh or an OLDE CSG object. StartNew creates the
 * lists. The Add methods then append vertices and index triples, shifting incoming indices by the
 * number of vertices already held. Optional passes such as Weld, AutoSmoth and Flip rebuild or
 * reorder those lists in place. Finish shifts and transforms the vertices, builds the
 * range-checked index list tInd and sets finished, which unlocks the array properties; Export
 * calls Finish when needed and copies the lists into a Mesh. Static helpers weld, compute tangents
 * for, or split triangles of existing Unity meshes.
 */
using System.Collections.Generic;
using System.Linq;
using OLDE;
using UnityEngine;

/// <summary>
/// Основной класс для генерирации мешей. Набор полигонов
/// </summary>
public class MeshCreator
{
    public string name = "Generic";
    /// <summary>
    /// Default vertex color for the AddSquare overload that takes no colors.
    /// </summary>
    private static Color colWhite = Color.white;
    List<Vector3> newVertices;
    /// <summary>
    /// Export writes newUV1 to the Mesh's uv2 channel and newUV2 to uv3, each only when its count
    /// equals the vertex count; not every Add method fills them.
    /// </summary>
    List<Vector2> newUV, newUV1, newUV2;
    List<Vector3> newN;
    List<Color> colors;
    /// <summary>
    /// newTriangles collects raw index triples as geometry is added; tInd receives the
    /// range-checked copy that Finish builds and Export hands to the Mesh.
    /// </summary>
    List<int> newTriangles, tInd;
    /// <summary>
    /// Corner UVs used by the colored AddSquare overload: p1 gets (0,1), p2 (1,1), p3 (1,0) and p4
    /// (0,0).
    /// </summary>
    private static Vector2 uv1 = new Vector2(0, 1), uv2 = new Vector2(1, 1), uv3 = new Vector2(1, 0),
        uv4 = new Vector2(0, 0);
    /// <summary>
    /// Offset added to indices produced by triangulators and CSG data; each Add method advances it
    /// by the number of vertices it appends, so it follows newVertices.Count.
    /// </summary>
    int vertCount = 0;
    /// <summary>
    /// When true, AddTriangle reuses an existing vertex at the same position even if its normal or
    /// UV differs.
    /// </summary>
    public bool checkOnlyPosition = false;
    /// <summary>
    /// Sum of triangle areas added by Finish; StartNew does not reset it, so it grows over every
    /// Finish on this instance.
    /// </summary>
    public float meshArea = 0;
    /// <summary>
    /// Set by Finish; while false the array properties return null and Export runs Finish first.
    /// </summary>
    private bool finished = false;

    public int VertexCount
    {
        get
        {
            // Zero before StartNew has created the list.
            if (newVertices == null) return 0;
            return newVertices.Count;
        }
    }

    public Vector3[] Vertices
    {
        get
        {
            // Each array property returns null until Finish has run, and otherwise a fresh array
            // copied from the list on every read.
            if (!finished) return null;
            return newVertices.ToArray();
        }
    }

    public Vector3[] Normals
    {
        get
        {
            if (!finished) return null;
            return newN.ToArray();
        }
    }

    public Vector2[] UV
    {
        get
        {
            if (!finished) return null;
            return newUV.ToArray();
        }
    }

    public Vector2[] UV2
    {
        get
        {
            if (!finished) return null;
            return newUV2.ToArray();
        }
    }

    public Vector2[] UV1
    {
        get
        {
            if (!finished) return null;
            return newUV1.ToArray();
        }
    }

    public Color[] Colors
    {
        get
        {
            if (!finished) return null;
            return colors.ToArray();
        }
    }

    public int[] Triangles
    {
        get
        {
            if (!finished) return null;
            // Returns the raw newTriangles, not the range-checked tInd that Export uses.
            return newTriangles.ToArray();
        }
    }

    /// <summary>
    /// Старт генерации нового меша.
    /// </summary>
    public void StartNew()
    {
        // All lists are null until this runs, so every Add method needs it first; it drops earlier
        // geometry and clears finished, but leaves meshArea, checkOnlyPosition and name as they
        // were.
        newVertices = new List<Vector3>();
        newUV = new List<Vector2>();
        newUV2 = new List<Vector2>();
        newUV1 = new List<Vector2>();
        newN = new List<Vector3>();
        colors = new List<Color>();
        newTriangles = new List<int>();
        tInd = new List<int>();
        vertCount = 0;
        finished = false;
    }

    private Vector3 BiLinearInterpolation(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float kx, float ky)
    {
        // m1 moves from p2 toward p3 and m2 from p1 toward p4 by kx, then the result moves from m2
        // toward m1 by ky; so (kx,ky) = (0,0) gives p1, (0,1) gives p2, (1,1) gives p3, (1,0)
        // gives p4.
        var m1 = p2 + (p3 - p2) * kx;
        var m2 = p1 + (p4 - p1) * kx;
        return m2 + (m1 - m2) * ky;
    }

    /// <summary>
    /// Добавляет данные объекта CSG
    /// В OLDE установлено соответствиею между полигонами csg(набором вершин вершин) и треугльниками(набором индексов).
    /// </summary>
    /// <param name="csg">Объект получаемый в результате операции aplha, mod1, mod2</param>
    public void AddCSG(CSG csg)
    {
        // The Indexer gives each polygon vertex an index into its own Vertices list; those local
        // indices are shifted by vertCount so they point past the vertices already stored.
        var index = new Indexer();
        foreach (var poly in csg.Polygons)
        {
            var polygonIndices = new List<int>();
            for (var j = 0; j < poly.Vertices.Length; j++)
            {
                // Copies the polygon's Shared value onto each vertex; the color loop below casts
                // it to CSGAddData, so every polygon must carry that type.
                poly.Vertices[j].Shared = poly.Shared;
                var idx = index.Add(poly.Vertices[j]);
                polygonIndices.Add(idx);
            }

            // Fan triangulation from the first vertex: an n-sided polygon gives n-2 triangles.
            // Example: a quad with local indices 0,1,2,3 at vertCount 10 yields (10,11,12) and
            // (10,12,13).
            for (var j = 2; j < polygonIndices.Count; j++)
            {
                newTriangles.Add(polygonIndices[0] + vertCount);
                newTriangles.Add(polygonIndices[j - 1] + vertCount);
                newTriangles.Add(polygonIndices[j] + vertCount);
            }
        }

        // Position, normal, UV, UV1 and color are appended per indexed vertex; newUV2 is not
        // extended, so Export sets uv3 only if other calls bring its count into line.
        for (var i = 0; i < index.Vertices.Count; i++)
        {
            newVertices.Add(index.Vertices[i].Position);
            newN.Add(index.Vertices[i].Normal);
            newUV.Add(index.Vertices[i].UV);
            newUV1.Add(index.Vertices[i].UV1);
            colors.Add(((CSGAddData)index.Vertices[i].Shared).BrushTintColor);
        }

        vertCount += index.Vertices.Count;
    }

    /// <summary>
    /// Экспортирует данные из генератора в CSG объект
    /// </summary>
    /// <returns></returns>
    public CSG Export2CSG()
    {
        // Zero center and an identity TRS mean Finish neither shifts nor transforms anything; it
        // builds tInd, adds to meshArea and sets finished, which ToPolygon needs to read the array
        // properties.
        Finish(Vector3.zero, Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one));
        return CSG.FromPolygons(ToPolygon());
    }

    /// <summary>
    /// Конвертирует данные класса в полигоны. Набор полигонов формирует CSG объект.
    /// </summary>
    /// <returns>Полигоны</returns>
    private Polygon[] ToPolygon()
    {
        var polyLogs = new List<Polygon>();
        // Each index triple becomes its own three-vertex Polygon, so vertices shared by triangles
        // are duplicated. UV2 falls back to zero when that array is empty, and colors are not
        // carried.
        var tris = Triangles;
        var verts = Vertices;
        var norms = Normals;
        var uvs = UV;
        var uvs2 = UV2;
        for (int i = 0; i < tris.Length; i += 3)
        {
            var i1 = tris[i];
            var i2 = tris[i + 1];
            var i3 = tris[i + 2];
            var vert = verts[i1];
            var n = norms[i1];
            var uv = uvs[i1];
            var uv2 = uvs2.Length > 0 ? uvs2[i1] : Vector2.zero;
            var vertex1 = new Vertex(vert, n, uv, uv2);

            vert = verts[i2];
            n = norms[i2];
            uv = uvs[i2];
            uv2 = uvs2.Length > 0 ? uvs2[i2] : Vector2.zero;
            var vertex2 = new Vertex(vert, n, uv, uv2);

            vert = verts[i3];
            n = norms[i3];
            uv = uvs[i3];
            uv2 = uvs2.Length > 0 ? uvs2[i3] : Vector2.zero;
            var vertex3 = new Vertex(vert, n, uv, uv2);

            var poly = new Polygon(new[] {vertex1, vertex2, vertex3});
            polyLogs.Add(poly);
        }

        return polyLogs.ToArray();
    }

    public void AddPoly(List<Vector3> poly, Vector3 N)
    {
        // Only x and z are passed to Triangulator, so the outline is triangulated as seen from
        // above; the returned indices follow poly order and are shifted by vertCount.
        var points = new Vector2[poly.Count];
        for (int i = 0; i < poly.Count; i++)
        {
            points[i] = new Vector2(poly[i].x, poly[i].z);
        }

        var t = new Triangulator(points);
        var indices = t.Triangulate();
        for (int i = 0; i < indices.Length; i++)
        {
            newTriangles.Add(indices[i] + vertCount);
        }

        vertCount += points.Length;
        for (int i = 0; i < poly.Count; i++)
        {
            newVertices.Add(poly[i]);
            // Planar UVs from x and z at one unit per ten world units: a point at (25, 0, -5) gets
            // (2.5, -0.5). No color, UV1 or UV2 entry is added.
            newUV.Add(new Vector2(poly[i].x / 10f, poly[i].z / 10f));
            newN.Add(N);
        }
    }

    /// <summary>
    /// Добавляет полигон к данным
    /// </summary>
    /// <param name="poly">массив вершин полигона</param>
    /// <param name="N">нормаль порловины треугольника</param>
    /// <param name="contur">точки со смещением</param>
    public void AddPoly(List<Vector3> poly, Vector3 N, List<Vector2> contur)
    {
        // The contour is triangulated in 2D, and the resulting indices are used to read poly, so
        // contur must list matching points in the same order.
        var t = new Triangulator(contur.ToArray());
        var indices = t.Triangulate();

        // Winding is judged on the first triangle only; if its cross product points against N, the
        // first and third index of every triangle are swapped. Example: p0=(0,0,0), p1=(1,0,0),
        // p2=(1,0,1) give Cross((1,0,0),(0,0,1)) = (0,-1,0), so with N pointing up the order is
        // reversed.
        Vector3 p0 = poly[indices[0]];
        Vector3 p1 = poly[indices[1]];
        Vector3 p2 = poly[indices[2]];
        // Before generating normal, make sure the polygon facing the correct direction
        if (Vector3.Dot(N, Vector3.Cross(p1 - p0, p2 - p1)) < 0)
        {
            // Swap the first and second index, so the normal goes the right way
            for (int i = 0; i < indices.Length; i += 3)
            {
                var tmp = indices[i];
                indices[i] = indices[i + 2];
                indices[i + 2] = tmp;
            }
        }

        for (int i = 0; i < indices.Length; i++)
        {
            newTriangles.Add(indices[i] + vertCount);
        }

        vertCount += poly.Count;
        for (int i = 0; i < poly.Count; i++)
        {
            newVertices.Add(poly[i]);
            newUV.Add(new Vector2(poly[i].x / 10f, poly[i].z / 10f));
            newN.Add(N);
        }
    }


    /// <summary>
    /// Добавляет полигон к данным ~ объединяет данные из AddPoly и AddPolyD
    /// </summary>
    /// <param name="poly">массив вершин полигона</param>
    /// <param name="N">нормаль порловины треугольника</param>
    /// <param name="R">поворот тругольника</param>
    /// <param name="uv">в случае если не null, UV координаты вершин</param>
    public void AddPolyD(List<Vector3> poly, Vector3 N, Vector3 R, Vector2[] uv = null)
    {
        // Fewer than three points cannot form a triangle. The clean-up below removes entries from
        // the caller's list itself.
        if (poly.Count < 3) return;

        List<Vector2> points = null;
        // Supplied UVs are used only when there is one per point; they are copied into a list so
        // they can be trimmed in step with poly.
        if (uv != null && uv.Length == poly.Count)
        {
            points = new List<Vector2>(uv);
        }

        int current = 0;
        while (current < poly.Count)
        {
            // Neighbours wrap around through GetCircleIndex. A point is removed when the unit
            // directions to both neighbours are exactly equal (dot of 1); current then stays put
            // so the point that slides into that slot is checked next. A point equal to a
            // neighbour normalises to a zero vector and stays here for the duplicate pass.
            var v1 = poly[TriangulatorD.GetCircleIndex(current - 1, poly.Count)];
            var v2 = poly[current];
            var v3 = poly[TriangulatorD.GetCircleIndex(current + 1, poly.Count)];
            var a1 = Vector3.Normalize(v1 - v2);
            var a2 = Vector3.Normalize(v3 - v2);
            if (Vector3.Dot(a1, a2) == 1) // 3 in line
            {
                poly.RemoveAt(current);
                if (points != null) points.RemoveAt(current);
            }
            else
            {
                current++;
            }
        }

        // Removes every later point that EqualsAp matches to an earlier one with 0.001f, keeping
        // the first occurrence and its UV, and the count is checked again afterwards.
        for (int i = 0; i < poly.Count - 1; i++)
        {
            int k = i + 1;
            Vector3 start = poly[i];
            while (k < poly.Count)
            {
                if (start.EqualsAp(poly[k], 0.001f))
                {
                    poly.RemoveAt(k);
                    if (points != null) points.RemoveAt(k);
                }
                else
                {
                    k++;
                }
            }
        }

        if (poly.Count < 3) return;
        uv = points?.ToArray();

        // TrianglDelone fills commonV and tris, and tris indexes commonV before being shifted by
        // vertCount. If it throws, a warning is logged and whatever was already appended stays in
        // the lists.
        var td = new TriangulatorD();
        try
        {
            td.TrianglDelone(poly, N, R);

            newVertices.AddRange(td.commonV);
            for (int i = 0; i < td.tris.Count; i++)
            {
                newTriangles.Add(td.tris[i] + vertCount);
            }

            vertCount += td.commonV.Count;
            // Without supplied UVs the x/10, z/10 planar mapping is used, and UV1 and UV2 are left
            // untouched.
            if (uv == null)
            {
                for (int i = 0; i < td.commonV.Count; i++)
                {
                    newUV.Add(new Vector2(td.commonV[i].x / 10f, td.commonV[i].z / 10f));
                    newN.Add(N);
                }
            }
            else
            {
                for (int i = 0; i < td.commonV.Count; i++)
                {
                    // Each output vertex takes the UV of the poly point it matches, written to all
                    // three UV channels; a vertex with no match gets a normal but no UV entry.
                    int index = IndexOf(poly, td.commonV[i]);
                    if (index >= 0)
                    {
                        newUV.Add(uv[index]);
                        newUV1.Add(uv[index]);
                        newUV2.Add(uv[index]);
                    }

                    newN.Add(N);
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning("DEBUG: " + ex);
        }
    }

    /// <summary>
    /// Индекс вершины
    /// </summary>
    /// <param name="vectors">Список вершин</param>
    /// <param name="v">позиция вершины</param>
    /// <returns></returns>
    public static int IndexOf(List<Vector3> vectors, Vector3 v)
    {
        // Linear search that returns the first EqualsAp match with 0.000001f, or -1.
        for (int i = 0; i < vectors.Count; i++)
        {
            if (vectors[i].EqualsAp(v, 0.000001f))
                return i;
        }

        return -1;
    }

    public static int IndexOf(Vector3[] vectors, Vector3 v)
    {
        for (int i = 0; i < vectors.Length; i++)
        {
            if (vectors[i].EqualsAp(v, 0.000001f))
                return i;
        }

        return -1;
    }

    public int IndexOfVertex(Vector3 v)
    {
        // Before StartNew there are no vertices, so -1.
        if (newVertices == null)
        {
            return -1;
        }

        return IndexOf(newVertices, v);
    }

    /// <summary>
    /// Добавляет полигон из границ-данных, оболочка над AddPolyD
    /// </summary>
    /// <param name="poly"></param>
    /// <param name="N"></param>
    /// <param name="wallW"></param>
    public void AddPolyDWall(List<Vector3> poly, List<Vector2> uvs, Vector3 N, Vector3 R, float wallW)
    {
        // Duplicates are removed into a new list, so the caller's list is left unchanged; at least
        // four distinct points are required, so a plain triangle is skipped.
        poly = RemoveRepeat(poly);
        if (poly == null || poly.Count <= 3) return;
        try
        {
            var td = new TriangulatorD();
            // This TrianglDelone overload gets null as its second argument plus wallW; when it
            // reports TriangulateSuccess false, nothing has been appended.
            td.TrianglDelone(poly, null, N, R, wallW);
            if (td.TriangulateSuccess == false) return;
            newVertices.AddRange(td.commonV);
            for (int i = 0; i < td.tris.Count; i++)
            {
                newTriangles.Add(td.tris[i] + vertCount);
            }

            vertCount += td.commonV.Count;
            // Given UVs are taken as they are only when poly, uvs and the triangulated vertex list
            // all have the same count; otherwise the x/10, z/10 planar mapping is used.
            if (uvs != null && poly.Count == uvs.Count && td.commonV.Count == uvs.Count)
            {
                newUV.AddRange(uvs);
            }
            else
            {
                for (int i = 0; i < td.commonV.Count; i++)
                {
                    newUV.Add(new Vector2(td.commonV[i].x / 10f, td.commonV[i].z / 10f));
                }
            }

            // Normals come from the generated triangles rather than from N, one flat face normal
            // per vertex.
            newN.AddRange(CalcNormals(td.tris, td.commonV));
        }
        catch (System.Exception ex)
        {
            Debug.LogErrorFormat("AddPolyDWall has error {0}", ex.Message);
        }
    }

    List<Vector3> RemoveRepeat(List<Vector3> poly)
    {
        // Keeps the first of any points EqualsAp matches with 0.000001f and preserves order; the
        // cost grows with the square of the point count.
        var ret = new List<Vector3>();
        for (int i = 0; i < poly.Count; i++)
        {
            bool sub = false;
            for (int j = 0; j < ret.Count; j++)
            {
                if (ret[j].EqualsAp(poly[i], 0.000001f))
                {
                    sub = true;
                    break;
                }
            }

            if (!sub) ret.Add(poly[i]);
        }

        return ret;
    }

    /// <summary>
    /// Расчитывает нормали вершин
    /// </summary>
    /// <param name="tris"></param>
    /// <param name="verts"></param>
    /// <returns></returns>
    public static List<Vector3> CalcNormals(List<int> tris, List<Vector3> verts)
    {
        // Vertices that no triangle uses keep Vector3.forward. Each triangle writes its face
        // normal to its three vertices, so a vertex shared by several faces ends with the last
        // face's normal. Example: (0,0,0), (1,0,0), (1,0,1) give Cross((1,0,0),(0,0,1)) =
        // (0,-1,0).
        var normals = new List<Vector3>();
        for (int i = 0; i < verts.Count; i++)
        {
            normals.Add(Vector3.forward);
        }

        for (int i = 0; i < tris.Count; i += 3)
        {
            var v1 = verts[tris[i]];
            var v2 = verts[tris[i + 1]];
            var v3 = verts[tris[i + 2]];
            var n = Vector3.Cross(v2 - v1, v3 - v2).normalized;
            normals[tris[i]] = n;
            normals[tris[i + 1]] = n;
            normals[tris[i + 2]] = n;
        }

        return normals;
    }

    public static Vector3[] CalcNormals(int[] tris, Vector3[] verts)
    {
        // Same as the list version, except that unused vertices stay at the zero vector.
        var normals = new Vector3[verts.Length];

        for (int i = 0; i < tris.Length; i += 3)
        {
            var v1 = verts[tris[i]];
            var v2 = verts[tris[i + 1]];
            var v3 = verts[tris[i + 2]];
            var n = Vector3.Cross(v2 - v1, v3 - v2).normalized;
            normals[tris[i]] = n;
            normals[tris[i + 1]] = n;
            normals[tris[i + 2]] = n;
        }

        return normals;
    }

    /// <summary>
    /// Меняет порядок вершин в треугольниках на обратный
    /// </summary>
    public void Flip()
    {
        // Swapping the first and third index reverses the winding and so the facing, while normals
        // stay as they are. It edits newTriangles, so it reaches Export only if called before
        // Finish builds tInd.
        for (int i = 0; i < newTriangles.Count; i += 3)
        {
            var tmp = newTriangles[i];
            newTriangles[i] = newTriangles[i + 2];
            newTriangles[i + 2] = tmp;
        }
    }

    /// <summary>
    /// Добавляет четырехугольник на основе 2 треугольника
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    /// <param name="p3"></param>
    /// <param name="p4"></param>
    /// <param name="normal"></param>
    public void AddSquare(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector3 normal, Vector3 up,
        Vector2[] uvs = null)
    {
        // The inverse of a frame placed at p1 and rotated by LookRotation(normal, up) maps points
        // into a space where p1 is the origin and normal is +z, so local x and y give planar UVs
        // in world units, with p1 at (0,0). Supplied uvs must hold at least four entries, in
        // p1..p4 order.
        var m = Matrix4x4.TRS(p1, Quaternion.LookRotation(normal, up), Vector3.one).inverse;

        var localPoint = m.MultiplyPoint(p1);
        var vuv1 = uvs == null ? new Vector2(localPoint.x, localPoint.y) : uvs[0];
        localPoint = m.MultiplyPoint(p2);
        var vuv2 = uvs == null ? new Vector2(localPoint.x, localPoint.y) : uvs[1];
        localPoint = m.MultiplyPoint(p3);
        var vuv3 = uvs == null ? new Vector2(localPoint.x, localPoint.y) : uvs[2];
        localPoint = m.MultiplyPoint(p4);
        var vuv4 = uvs == null ? new Vector2(localPoint.x, localPoint.y) : uvs[3];

        // The quad is split along p1-p3 into p1,p2,p3 and p1,p3,p4.
        AddTriangle(p1, normal, vuv1, p2, normal, vuv2, p3, normal, vuv3);
        AddTriangle(p1, normal, vuv1, p3, normal, vuv3, p4, normal, vuv4);
    }


    public void AddSquare(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float l1, float l2, Vector3 N)
    {
        // With a 1 by 1 grid the interpolation returns the corners themselves, so v1..v4 are
        // p1..p4. UVs run from (0,0) at p1 to (l1,l2) at p3, with p2 at (0,l2) and p4 at (l1,0).
        int detX = 1, detY = 1;
        for (int i = 0, jx = detY; i < jx; i++)
        {
            for (int j = 0; j < detX; j++)
            {
                var v1 = BiLinearInterpolation(p1, p2, p3, p4, (j + 0) / ((float) detX), (i + 0) / ((float) detY));
                var v2 = BiLinearInterpolation(p1, p2, p3, p4, (j + 0) / ((float) detX), (i + 1) / ((float) detY));
                var v3 = BiLinearInterpolation(p1, p2, p3, p4, (j + 1) / ((float) detX), (i + 1) / ((float) detY));
                var v4 = BiLinearInterpolation(p1, p2, p3, p4, (j + 1) / ((float) detX), (i + 0) / ((float) detY));
                AddTriangle(v1, N, new Vector2((j + 0) / (float) detX * l1, (i + 0) / (float) detY * l2),
                    v2, N, new Vector2((j + 0) / (float) detX * l1, (i + 1) / (float) detY * l2),
                    v3, N, new Vector2((j + 1) / (float) detX * l1, (i + 1) / (float) detY * l2));
                AddTriangle(v1, N, new Vector2((j + 0) / ((float) detX) * l1, (i + 0) / ((float) detY) * l2),
                    v3, N, new Vector2((j + 1) / ((float) detX) * l1, (i + 1) / ((float) detY) * l2),
                    v4, N, new Vector2((j + 1) / ((float) detX) * l1, (i + 0) / ((float) detY) * l2));
            }
        }
    }

    public void AddSquare(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, List<Rect3D> maskRects, float l1, float l2,
        Vector3 N)
    {
        // Null masks fall back to the unmasked single-cell version; an empty list draws all four
        // cells.
        if (maskRects == null)
        {
            AddSquare(p1, p2, p3, p4, l1, l2, N);
            return;
        }


        // The quad is cut into a 2 by 2 grid, and a cell is dropped when Rect3D.Contains reports
        // any of its four corners inside any mask rect. Example: cell i=0, j=0 spans from p1 to
        // the quad centre, with UVs from (0,0) to (l1/2, l2/2).
        int detX = 2, detY = 2;
        for (int i = 0, jx = detY; i < jx; i++)
        {
            for (int j = 0; j < detX; j++)
            {
                var v1 = BiLinearInterpolation(p1, p2, p3, p4, (j + 0) / ((float) detX), (i + 0) / ((float) detY));
                var v2 = BiLinearInterpolation(p1, p2, p3, p4, (j + 0) / ((float) detX), (i + 1) / ((float) detY));
                var v3 = BiLinearInterpolation(p1, p2, p3, p4, (j + 1) / ((float) detX), (i + 1) / ((float) detY));
                var v4 = BiLinearInterpolation(p1, p2, p3, p4, (j + 1) / ((float) detX), (i + 0) / ((float) detY));
                bool ignor = false;
                foreach (var m in maskRects)
                {
                    if (m.Contains(v1) || m.Contains(v2) || m.Contains(v3) || m.Contains(v4))
                    {
                        ignor = true;
                        break;
                    }
                }

                if (!ignor)
                {
                    AddTriangle(v1, N, new Vector2((j + 0) / (float) detX * l1, (i + 0) / (float) detY * l2),
                        v2, N, new Vector2((j + 0) / (float) detX * l1, (i + 1) / (float) detY * l2),
                        v3, N, new Vector2((j + 1) / (float) detX * l1, (i + 1) / (float) detY * l2));
                    AddTriangle(v1, N, new Vector2((j + 0) / (float) detX * l1, (i + 0) / (float) detY * l2), v3, N,
                        new Vector2((j + 1) / (float) detX * l1, (i + 1) / (float) detY * l2), v4, N,
                        new Vector2((j + 1) / (float) detX * l1, (i + 0) / (float) detY * l2));
                }
            }
        }
    }

    public void AddSquare(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector3 N)
    {
        // Uses the fixed corner UVs and white for every corner.
        AddSquare(p1, p2, p3, p4, N, colWhite, colWhite, colWhite, colWhite);
    }

    public void AddSquare(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector3 N, Color c1, Color c2, Color c3,
        Color c4)
    {
        // The second triangle reuses p1 and p3; since AddTriangle shares matching vertices, a
        // reused vertex keeps the color stored first.
        AddTriangle(p1, N, uv1, p2, N, uv2, p3, N, uv3, c1, c2, c3);
        AddTriangle(p1, N, uv1, p3, N, uv3, p4, N, uv4, c1, c3, c4);
    }

    public void AddSquare(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector3 N, Vector2 _uv1, Vector2 _uv2,
        Vector2 _uv3, Vector2 _uv4)
    {
        // This uv1 is a local white Color that hides the static UV field; all four corners are
        // white.
        var uv1 = Color.white;
        AddTriangle(p1, N, _uv1, p2, N, _uv2, p3, N, _uv3, uv1, uv1, uv1);
        AddTriangle(p1, N, _uv1, p3, N, _uv3, p4, N, _uv4, uv1, uv1, uv1);
    }


    public void AddSquare(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float l1, float l2, Vector3 N, Color c1,
        Color c2, Color c3, Color c4)
    {
        // Same single-cell layout and UVs as the uncolored overload, with c1..c4 applied to
        // p1..p4.
        int detX = 1, detY = 1;
        for (int i = 0, jx = detY; i < jx; i++)
        {
            for (int j = 0; j < detX; j++)
            {
                var v1 = BiLinearInterpolation(p1, p2, p3, p4, (j + 0) / ((float) detX), (i + 0) / ((float) detY));
                var v2 = BiLinearInterpolation(p1, p2, p3, p4, (j + 0) / ((float) detX), (i + 1) / ((float) detY));
                var v3 = BiLinearInterpolation(p1, p2, p3, p4, (j + 1) / ((float) detX), (i + 1) / ((float) detY));
                var v4 = BiLinearInterpolation(p1, p2, p3, p4, (j + 1) / ((float) detX), (i + 0) / ((float) detY));
                AddTriangle(v1, N, new Vector2((j + 0) / (float) detX * l1, (i + 0) / (float) detY * l2),
                    v2, N, new Vector2((j + 0) / (float) detX * l1, (i + 1) / (float) detY * l2),
                    v3, N, new Vector2((j + 1) / (float) detX * l1, (i + 1) / (float) detY * l2), c1, c2, c3);
                AddTriangle(v1, N, new Vector2((j + 0) / (float) detX * l1, (i + 0) / (float) detY * l2), v3, N,
                    new Vector2((j + 1) / (float) detX * l1, (i + 1) / (float) detY * l2), v4, N,
                    new Vector2((j + 1) / (float) detX * l1, (i + 0) / (float) detY * l2), c1, c3, c4);
            }
        }
    }

    /// <summary>
    /// Добавляет треугольник
    /// </summary>
    public void AddTriangle(List<Vector3> verts, Vector3 _normal)
    {
        // Takes the first three entries; all UVs are zero.
        AddTriangle(verts[0], _normal, Vector2.zero, verts[1], _normal, Vector2.zero, verts[2], _normal, Vector2.zero);
    }

    public void AddTriangle(Vector3 p1, Vector3 n1, Vector2 uv1, Vector3 p2, Vector3 n2, Vector2 uv2, Vector3 p3,
        Vector3 n3, Vector2 uv3)
    {
        // All three vertex colors are white.
        AddTriangle(p1, n1, uv1, p2, n2, uv2, p3, n3, uv3,
            Color.white, Color.white, Color.white);
    }

    public void AddTriangle(Vector3 p1, Vector3 n1, Vector2 uv1, Vector3 p2, Vector3 n2, Vector2 uv2, Vector3 p3,
        Vector3 n3, Vector2 uv3, Color c1, Color c2, Color c3)
    {
        int t1, t2, t3;
        // Each corner first looks for an existing vertex with the same position, normal and UV
        // (position only when checkOnlyPosition is set), and only a miss appends a new one. Its
        // index is vertCount before the increment, which is its slot because vertCount follows
        // newVertices.Count. A reused vertex keeps its stored color. UV1 and UV2 are not filled,
        // and the linear search makes many triangles cost quadratic time.
        t1 = IndexOfVertex(p1, n1, uv1);
        if (t1 < 0)
        {
            newVertices.Add(p1);
            newN.Add(n1);
            newUV.Add(uv1);
            colors.Add(c1);
            t1 = vertCount++;
        }

        t2 = IndexOfVertex(p2, n2, uv2);
        if (t2 < 0)
        {
            newVertices.Add(p2);
            newN.Add(n2);
            newUV.Add(uv2);
            colors.Add(c2);
            t2 = vertCount++;
        }

        t3 = IndexOfVertex(p3, n3, uv3);
        if (t3 < 0)
        {
            newVertices.Add(p3);
            newN.Add(n3);
            newUV.Add(uv3);
            colors.Add(c3);
            t3 = vertCount++;
        }

        newTriangles.Add(t1);
        newTriangles.Add(t2);
        newTriangles.Add(t3);
    }

    private int IndexOfVertex(Vector3 p, Vector3 n, Vector2 uv)
    {
        // Returns the first vertex whose position matches; with checkOnlyPosition that is enough,
        // otherwise the normal (0.000001f) and the UV (EqualsAp without a tolerance argument) must
        // match too. The Count guards skip vertices that have no normal or UV entry.
        for (int i = 0; i < newVertices.Count; i++)
        {
            if (newVertices[i].EqualsAp(p, 0.000001f))
            {
                if (checkOnlyPosition)
                {
                    return i;
                }
                else if (newN.Count > i && newN[i].EqualsAp(n, 0.000001f) && newUV.Count > i &&
                         newUV[i].EqualsAp(uv))
                {
                    return i;
                }
            }
        }

        return -1;
    }

    public void AddMesh(Mesh ms, Vector3 offset, Vector3 scale)
    {
        if (ms == null) return;
        // Source indices are shifted by the current vertex count. Positions are scaled per axis
        // and then offset, so (1,2,3) with scale (2,2,2) and offset (0,1,0) becomes (6,5,6)... no:
        // (2,4,6)+(0,1,0) = (2,5,6). Normals are copied without the scale.
        int tmpCounter = newVertices.Count;
        var newTris = ms.triangles;
        var verts = ms.vertices;
        for (int i = 0; i < ms.vertexCount; i++)
        {
            newVertices.Add(new Vector3(verts[i].x * scale.x, verts[i].y * scale.y, verts[i].z * scale.z) + offset);
        }

        // The Mesh's uv, uv2, uv3 and colors go to newUV, newUV1, newUV2 and colors; a channel the
        // source lacks adds nothing, so that list falls behind the vertex count.
        newUV.AddRange(ms.uv);
        newUV1.AddRange(ms.uv2);
        newUV2.AddRange(ms.uv3);
        colors.AddRange(ms.colors);

        for (int i = 0; i < newTris.Length; i++)
        {
            newTriangles.Add(newTris[i] + tmpCounter);
        }

        newN.AddRange(ms.normals);
        vertCount += ms.vertexCount;
    }

    public void AddMesh(Mesh ms, Matrix4x4 m)
    {
        // Positions go through MultiplyPoint and normals through MultiplyVector, so normals get
        // rotation and scale but no translation and are not renormalised.
        int tmpCounter = newVertices.Count;
        var verts = ms.vertices;
        for (int i = 0; i < verts.Length; i++)
        {
            newVertices.Add(m.MultiplyPoint(verts[i]));
        }

        newUV.AddRange(ms.uv);
        newUV1.AddRange(ms.uv2);
        newUV2.AddRange(ms.uv3);
        colors.AddRange(ms.colors);
        var newTriss = ms.triangles;
        for (int i = 0; i < newTriss.Length; i++)
        {
            newTriangles.Add(newTriss[i] + tmpCounter);
        }

        var norms = ms.normals;
        for (int i = 0; i < norms.Length; i++)
        {
            newN.Add(m.MultiplyVector(norms[i]));
        }
        vertCount += verts.Length;
    }

    public void AddMesh(Mesh ms, Vector3 offset, Vector3 scale, Transform mx)
    {
        // Positions are scaled and offset as in the first AddMesh overload, and normals are copied
        // as they are.
        int tmpCounter = newVertices.Count;
        var verts = ms.vertices;
        for (int i = 0; i < verts.Length; i++)
        {
            newVertices.Add(new Vector3(verts[i].x * scale.x, verts[i].y * scale.y, verts[i].z * scale.z) + offset);
        }

        newUV.AddRange(ms.uv);
        newUV1.AddRange(ms.uv2);
        newUV2.AddRange(ms.uv3);
        colors.AddRange(ms.colors);
        var newTris = ms.triangles;
        for (int i = 0; i < newTris.Length; i++)
        {
            newTriangles.Add(newTris[i] + tmpCounter);
        }

        newN.AddRange(ms.normals);
        vertCount += verts.Length;
    }

    /// <summary>
    /// Экспортирует данные в Unity.mesh
    /// </summary>
    /// <param name="recalculateNormals">Пересчитать нормали</param>
    /// <param name="m">Mesh, если null - создается новый, иначе очищается и заполняется.
    /// В целях оптимизации можно отправлять дважды использованный меш. Избегайте создания новых мешей. Быстро кушают память.</param>
    /// <returns></returns>
    public Mesh Export(bool recalculateNormals = false, Mesh m = null)
    {
        // Zero center and no transform, so stored positions reach the Mesh unchanged.
        return Export(Vector3.zero, null, recalculateNormals, "Mesh generic", m);
    }

    public void Finish(Vector3 center, Transform tr = null)
    {
        // A transform supplies its worldToLocalMatrix, bringing vertices into that transform's
        // local space; without one the identity leaves them as they are.
        Matrix4x4 m = tr != null ? tr.worldToLocalMatrix : Matrix4x4.identity;
        Finish(center, m);
    }

    /// <summary>
    /// Завершает определение меша, отправляет триангуляцию в финальный вид mesh-а.
    /// </summary>
    /// <param name="center"></param>
    /// <param name="m"></param>
    public void Finish(Vector3 center, Matrix4x4 m)
    {
        // NaN components are zeroed and the center subtracted only when center is non-zero; with a
        // zero center neither step runs.
        if (center != Vector3.zero)
        {
            for (int i = 0; i < newVertices.Count; i++)
            {
                var v = newVertices[i];
                if (float.IsNaN(v.x))
                {
                    v.x = 0;
                }

                if (float.IsNaN(v.y))
                {
                    v.y = 0;
                }

                if (float.IsNaN(v.z))
                {
                    v.z = 0;
                }

                newVertices[i] = v - center;
            }
        }

        // The identity matrix skips this pass; normals use MultiplyVector, so translation does not
        // affect them.
        if (!m.isIdentity)
        {
            for (int i = 0; i < newVertices.Count; i++)
            {
                newVertices[i] = m.MultiplyPoint(newVertices[i]);
            }

            for (int i = 0; i < newN.Count; i++)
            {
                newN[i] = m.MultiplyVector(newN[i]);
            }
        }


        // Each index triple that passes the range check is copied into tInd and its area added to
        // meshArea. Only StartNew empties tInd, so another Finish on the same data appends every
        // triple again.
        for (int i = 0; i < newTriangles.Count; i += 3)
        {
            if (newTriangles[i] >= 0 && newTriangles[i] <= newVertices.Count &&
                newTriangles[i + 1] >= 0 && newTriangles[i + 1] <= newVertices.Count &&
                newTriangles[i + 2] >= 0 && newTriangles[i + 2] <= newVertices.Count)
            {
                tInd.Add(newTriangles[i]);
                tInd.Add(newTriangles[i + 1]);
                tInd.Add(newTriangles[i + 2]);
                meshArea += FUtilities.CalcAreaBySimplePoints(new[]
                {
                    newVertices[newTriangles[i]], newVertices[newTriangles[i + 1]], newVertices[newTriangles[i + 2]]
                });
            }
        }

        // From here the array properties return data and Export no longer calls Finish, so
        // geometry added afterwards reaches the Mesh's vertex arrays but not its triangles.
        finished = true;
    }

    /// <summary>
    /// Экспортирует данные в Unity.mesh
    /// </summary>
    /// <param name="center">Трансформация в мировой координаты</param>
    /// <param name="m">Mesh, если null - создается новый, иначе очищается и заполняется.
    /// В целях оптимизации можно отправлять дважды использованный меш. Избегайте создания новых мешей. Быстро кушают память.</param>
    /// <returns></returns>
    public Mesh Export(Vector3 center, Transform tr = null, bool recalculateNormals = false,
        string meshName = "Mesh generic", Mesh m = null)
    {
        // Finish runs only once. A supplied Mesh is cleared and refilled instead of a new one
        // being allocated, and the instance id is appended to the name.
        if (!finished) Finish(center, tr);
        if (m == null)
        {
            m = new Mesh();
        }
        else
        {
            m.Clear();
        }

        m.name = meshName + m.GetInstanceID();
        // With no vertices or more than 64999, the Mesh is returned empty under a fixed name.
        if (newVertices.Count > 64999 || newVertices.Count <= 0)
        {
            m.name = "Mesh generic to more vertices";
            return m;
        }

        // Vertices are assigned before triangles because the Mesh checks triangle indices against
        // its vertex count.
        m.vertices = newVertices.ToArray();
        m.uv = newUV.ToArray();
        // UV1, UV2 and colors are set only when their counts equal the vertex count; otherwise
        // those channels stay empty.
        if (newUV1.Count == newVertices.Count)
            m.uv2 = newUV1.ToArray();

        if (newUV2.Count == newVertices.Count)
            m.uv3 = newUV2.ToArray();

        if (colors.Count == newVertices.Count)
        {
            m.colors = colors.ToArray();
        }

        m.triangles = tInd.ToArray();
        // Stored normals are used when there is one per vertex, and RecalculateNormals may replace
        // them on request; otherwise normals are recalculated from the triangles.
        if (newN.Count == newVertices.Count)
        {
            m.normals = newN.ToArray();
            if (recalculateNormals)
            {
                m.RecalculateNormals();
            }
        }
        else
        {
            m.normals = new Vector3[newVertices.Count];
            m.RecalculateNormals();
        }

        return m;
    }


    void Weld()
    {
    }

    /// <summary>
    /// Merges vertices that lie close together and whose normals are similar, averaging their normals.
    /// </summary>
    /// <param name="angle">Vertices are merged only if the angle between their normals in degrees is less than this value.</param>
    /// <param name="w">Maximum distance between vertices that are merged.</param>
    public void Weld(float angle, float w = 0.001f)
    {
        // Walks every triangle corner and builds new lists. A corner joins the first earlier
        // output vertex within distance w if their normals differ by less than angle, and that
        // vertex's normal becomes the normalised sum; otherwise the corner becomes a new vertex. A
        // merged vertex keeps the UVs and color of its first corner, and vertices no triangle uses
        // are dropped.
        try
        {
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var tri = new List<int>();
            var uv = new List<Vector2>();
            var uv1 = new List<Vector2>();
            var uv2 = new List<Vector2>();
            var cols = new List<Color>();
            for (int i = 0; i < newTriangles.Count; i++)
            {
                // IsWelding returns only the first vertex in range; if its normal fails the angle
                // test, a new vertex is added even when a later one would pass.
                int ind = IsWelding(verts, newVertices[newTriangles[i]], w);
                if (ind >= 0 && Vector3.Angle(normals[ind], newN[newTriangles[i]]) < angle)
                {
                    tri.Add(ind);
                    normals[ind] = (normals[ind] + newN[newTriangles[i]]).normalized;
                }
                else
                {
                    verts.Add(newVertices[newTriangles[i]]);
                    uv.Add(newUV[newTriangles[i]]);
                    normals.Add(newN[newTriangles[i]]);
                    // UV1, UV2 and colors are rebuilt only when their counts line up; otherwise
                    // the new list stays empty and replaces the old one below whenever the old one
                    // held data.
                    if (newUV1 != null && newUV1.Count > 0 && newUV1.Count == newUV.Count)
                        uv1.Add(newUV1[newTriangles[i]]);
                    if (newUV2 != null && newUV2.Count > 0 && newUV2.Count == newUV.Count)
                        uv2.Add(newUV2[newTriangles[i]]);
                    if (colors != null && colors.Count > 0 && colors.Count == newVertices.Count)
                        cols.Add(colors[newTriangles[i]]);
                    tri.Add(verts.Count - 1);
                }
            }

            // The fields are replaced only after the loop, so an exception logged below leaves the
            // data as it was.
            newTriangles = tri;
            newVertices = verts;
            newN = normals;
            newUV = uv;
            if (newUV1 != null && newUV1.Count > 0) newUV1 = uv1;
            if (newUV2 != null && newUV2.Count > 0) newUV2 = uv2;
            if (colors != null && colors.Count > 0) colors = cols;
        }
        catch (System.Exception ex)
        {
            Debug.LogErrorFormat("Then try weld mesh error {0}", ex.Message);
        }
    }

    public void AutoSmoth(float angle = 30)
    {
        try
        {
            // Unlike Weld, every corner becomes its own vertex, so the result has one vertex per
            // index and only normals are smoothed. The first copy at a position holds a running
            // normalised sum of later normals within angle, and each later copy takes the value
            // current at its time. Example with face normals A, B, C: the first ends as
            // norm(norm(A+B)+C), the second keeps norm(A+B), the third equals the first.
            const float w = 0.001f;
            var verts = new List<Vector3>();
            var smothN = new List<Vector3>();
            var tri = new List<int>();
            var uv = new List<Vector2>();
            var uv1 = new List<Vector2>();
            for (int i = 0; i < newTriangles.Count; i++)
            {
                int ind = IsWelding(verts, newVertices[newTriangles[i]], w);
                Vector3 curN = newN[newTriangles[i]];
                if (ind >= 0 && Vector3.Angle(smothN[ind], newN[newTriangles[i]]) < angle)
                {
                    smothN[ind] = curN = (smothN[ind] + newN[newTriangles[i]]).normalized; // have smoth vertex
                }

                verts.Add(newVertices[newTriangles[i]]);
                uv.Add(newUV[newTriangles[i]]);
                smothN.Add(curN);
                // newUV2 and colors are not rebuilt here, so Export leaves uv3 and colors unset
                // unless their old counts happen to equal the new vertex count.
                if (newUV1 != null && newUV1.Count > 0 && newUV1.Count == newUV.Count)
                    uv1.Add(newUV1[newTriangles[i]]);
                tri.Add(verts.Count - 1);
            }

            newTriangles = tri;
            newVertices = verts;
            newN = smothN;
            newUV = uv;
            if (newUV1 != null && newUV1.Count > 0) newUV1 = uv1;
        }
        catch (System.Exception ex)
        {
            Debug.LogErrorFormat("Then try weld mesh error {0}", ex.Message);
        }
    }

    public static void CombineVertices(Mesh ms, float w)
    {
        // Every pair EqualsAp matches with w is moved to its midpoint; a vertex can move several
        // times as later pairs are compared. Triangles, normals and UVs are left alone, and the
        // cost grows with the square of the vertex count.
        var verts = ms.vertices;
        for (int i = 0; i < verts.Length - 1; i++)
        {
            for (int j = i + 1; j < verts.Length; j++)
            {
                if (verts[i].EqualsAp(verts[j], w))
                {
                    verts[i] = verts[j] = (verts[i] + verts[j]) * 0.5f;
                }
            }
        }

        ms.vertices = verts;
    }

    public static void Weld(Mesh ms, float w, float angle = 180)
    {
        // Runs the array weld, then clears the Mesh and assigns vertices before triangles so the
        // new indices are valid. The default angle of 180 merges any normals except exactly
        // opposite ones, because the test is strictly below.
        var inTris = ms.triangles;
        var inVerts = ms.vertices;
        var inNorms = ms.normals;
        var inUV = ms.uv;
        var inUV2 = ms.uv2;
        var inCols = ms.colors;
        Weld(w, angle, ref inTris, ref inVerts, ref inNorms, ref inUV, ref inUV2, ref inCols);
        ms.Clear();
        ms.vertices = inVerts;
        ms.colors = inCols;
        ms.uv = inUV;
        ms.uv2 = inUV2;
        ms.normals = inNorms;
        ms.triangles = inTris;
    }

    public static void Weld(ref MeshContainer ms, float w, float angle = 180)
    {
        // Same weld applied to the MeshContainer's arrays, with the results written back through
        // the reference.
        var inTris = ms.triangles;
        var inVerts = ms.vertices;
        var inNorms = ms.normals;
        var inUV = ms.uv;
        var inUV2 = ms.uv2;
        var inCols = ms.colors;
        Weld(w, angle, ref inTris, ref inVerts, ref inNorms, ref inUV, ref inUV2, ref inCols);
        ms.vertices = inVerts;
        ms.uv = inUV;
        ms.uv2 = inUV2;
        ms.normals = inNorms;
        ms.triangles = inTris;
        ms.colors = inCols;
    }

    public static void Weld(float w, float angle, ref int[] inTris, ref Vector3[] inVerts, ref Vector3[] inNorms,
        ref Vector2[] inUV, ref Vector2[] inUV2, ref Color[] inCols)
    {
        var verts = new List<Vector3>();
        var normals = new List<Vector3>();
        var tri = new List<int>();
        var uv = new List<Vector2>();
        // UV2 and colors are carried only when present; inUV must have an entry for every
        // referenced vertex.
        List<Vector2> uv2 = inUV2 != null && inUV2.Length > 0 ? new List<Vector2>() : null;
        List<Color> cols = inCols != null && inCols.Length > 0 ? new List<Color>() : null;
        // dicInd maps a source index to the output vertex it created, so later uses of that source
        // vertex need no search; source indices that merged into an earlier vertex are not
        // recorded and are searched again each time.
        var dicInd = new Dictionary<int, int>();
        for (int i = 0; i < inTris.Length; i++)
        {
            if (dicInd.ContainsKey(inTris[i]))
            {
                tri.Add(dicInd[inTris[i]]);
            }
            else
            {
                // A match needs a distance within w and a normal angle below angle; the kept
                // vertex's normal becomes the normalised sum.
                int ind = IsWelding(verts, normals, inVerts[inTris[i]], inNorms[inTris[i]], w, angle);
                if (ind >= 0)
                {
                    tri.Add(ind);
                    normals[ind] = (normals[ind] + inNorms[inTris[i]]).normalized;
                }
                else
                {
                    verts.Add(inVerts[inTris[i]]);
                    uv.Add(inUV[inTris[i]]);
                    normals.Add(inNorms[inTris[i]]);
                    if (uv2 != null)
                        uv2.Add(inUV2[inTris[i]]);
                    if (cols != null)
                        cols.Add(inCols[inTris[i]]);
                    tri.Add(verts.Count - 1);
                    dicInd.Add(inTris[i], verts.Count - 1);
                }
            }
        }

        // Triangles whose corners now share an output vertex are removed, e.g. output indices
        // 4,4,7. Stepping i back by 3 makes the loop re-examine the triple that slid into the same
        // position.
        for (int i = 0; i < tri.Count; i += 3)
        {
            if (tri[i] == tri[i + 1] || tri[i] == tri[i + 2] || tri[i + 1] == tri[i + 2])
            {
                tri.RemoveAt(i);
                tri.RemoveAt(i);
                tri.RemoveAt(i);
                i -= 3;
            }
        }

        inVerts = verts.ToArray();
        inNorms = normals.ToArray();
        inUV = uv.ToArray();
        if (uv2 != null) inUV2 = uv2.ToArray();
        inTris = tri.ToArray();
        if (cols != null) inCols = cols.ToArray();
    }


    /// <summary>
    /// Linear scan that returns the first point within distance w whose normal angle to n is below
    /// the limit passed last, or -1.
    /// </summary>
    private static int IsWelding(List<Vector3> points, List<Vector3> normals, Vector3 p, Vector3 n, float w, float an)
    {
        int ret = -1;
        if (points.Count <= 0) return ret;
        for (int i = 0; i < points.Count; i++)
        {
            if (Vector3.Distance(points[i], p) <= w && Vector3.Angle(normals[i], n) < an)
                return i;
        }

        return ret;
    }

    /// <summary>
    /// Position-only variant: the first point within distance w, or -1.
    /// </summary>
    private static int IsWelding(List<Vector3> points, Vector3 p, float w)
    {
        int ret = -1;
        if (points.Count <= 0) return ret;
        for (int i = 0; i < points.Count; i++)
        {
            if (Vector3.Distance(points[i], p) <= w)
                return i;
        }

        return ret;
    }

    public static void CalculateTangentArray(Mesh ms)
    {
        // Needs normals and uv with one entry per vertex. For each triangle, a tangent (sdir) and
        // bitangent (tdir) are solved from its position edges and UV edges and summed into its
        // three vertices.
        int[] tris = ms.triangles;
        Vector3[] vertices = ms.vertices;
        Vector3[] normals = ms.normals;
        Vector2[] uv = ms.uv;
        int vertexCount = ms.vertexCount;
        var triangleCount = tris.Length;
        var tan1 = new Vector3[vertexCount];
        var tan2 = new Vector3[vertexCount];
        for (int a = 0; a < triangleCount; a += 3)
        {
            var i1 = tris[a + 0];
            var i2 = tris[a + 1];
            var i3 = tris[a + 2];
            var p1 = vertices[i1];
            var p2 = vertices[i2];
            var p3 = vertices[i3];
            var w1 = uv[i1];
            var w2 = uv[i2];
            var w3 = uv[i3];
            var x1 = p2.x - p1.x;
            var x2 = p3.x - p1.x;
            var y1 = p2.y - p1.y;
            var y2 = p3.y - p1.y;
            var z1 = p2.z - p1.z;
            var z2 = p3.z - p1.z;
            var s1 = w2.x - w1.x;
            var s2 = w3.x - w1.x;
            var t1 = w2.y - w1.y;
            var t2 = w3.y - w1.y;
            // r is the determinant of the UV edge pairs. Example: positions (0,0,0), (1,0,0),
            // (0,1,0) with UVs (0,0), (1,0), (0,1) give r = 1, sdir = (1,0,0) and tdir = (0,1,0).
            var r = (s1 * t2 - s2 * t1);
            var m = 1.0f / r;
            var sdir = new Vector3((t2 * x1 - t1 * x2) * m,
                (t2 * y1 - t1 * y2) * m,
                (t2 * z1 - t1 * z2) * m);
            var tdir = new Vector3((s1 * x2 - s2 * x1) * m, (s1 * y2 - s2 * y1) * m, (s1 * z2 - s2 * z1) * m);
            tan1[i1] += sdir;
            tan1[i2] += sdir;
            tan1[i3] += sdir;

            tan2[i1] += tdir;
            tan2[i2] += tdir;
            tan2[i3] += tdir;
        }

        var tangents = new Vector4[vertexCount];
        for (long a = 0; a < vertexCount; ++a)
        {
            // The summed tangent loses its component along the normal and is normalised. w is -1
            // when Cross(n, t) points away from the summed bitangent, marking mirrored UVs; in the
            // example with n = (0,0,1), Cross gives (0,1,0), which agrees with tdir, so w = 1.
            var n = normals[a];
            var t = tan1[a];
            tangents[a] = (t - n * Vector3.Dot(n, t)).normalized;
            tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f;
        }

        ms.tangents = tangents;
    }

    public static void FixVertexOnEdge(GameObject go)
    {
        // Does nothing without the object, a MeshFilter or a shared mesh. It edits sharedMesh, so
        // every user of that mesh sees the change.
        if (go == null) return;
        var f = go.GetComponent<MeshFilter>();
        if (f == null || f.sharedMesh == null) return;
        FixVertexOnEdge(f.sharedMesh);
    }

    public static void FixVertexOnEdge(Mesh ms)
    {
        var tris = ms.triangles;
        var inVerts = ms.vertices;
        // For each vertex, any triangle that has it on an edge without using it as a corner is
        // replaced by two triangles fanned from it and appended at the end. j steps back so the
        // triple that moved into slot j is checked next. Vertex positions are not changed.
        var triss = new List<int>(tris);
        for (int i = 0; i < inVerts.Length; i++)
        {
            for (int j = 0; j < triss.Count; j += 3)
            {
                int[] correct;
                if (IsNeedFix(inVerts, i, triss[j], triss[j + 1], triss[j + 2], out correct))
                {
                    triss.RemoveRange(j, 3);
                    j -= 3;
                    triss.AddRange(correct);
                }
            }
        }

        ms.triangles = triss.ToArray();
    }

    private static bool IsNeedFix(Vector3[] inVerts, int ip, int i1, int i2, int i3, out int[] newTris)
    {
        newTris = null;
        // A triangle's own corners never count. Edges are tested in the order i1-i2, i2-i3, i3-i1
        // and the first hit wins; each split keeps the original winding. Example: vertex 5 on edge
        // 0-1 of triangle (0,1,2) gives (5,1,2) and (5,2,0).
        if (ip == i1 || ip == i2 || ip == i3) return false;
        var vp1 = inVerts[ip];
        var vi1 = inVerts[i1];
        var vi2 = inVerts[i2];
        var vi3 = inVerts[i3];
        if (FUtilities.PointOnLine(vi1, vi2, vp1, 0.000001f))
        {
            newTris = new[] {ip, i2, i3, ip, i3, i1};
            return true;
        }
        else if (FUtilities.PointOnLine(vi2, vi3, vp1, 0.000001f))
        {
            newTris = new[] {ip, i3, i1, ip, i1, i2};
            return true;
        }
        else if (FUtilities.PointOnLine(vi3, vi1, vp1, 0.000001f))
        {
            newTris = new[] {ip, i1, i2, ip, i2, i3};
            return true;
        }

        return false;
    }
}
