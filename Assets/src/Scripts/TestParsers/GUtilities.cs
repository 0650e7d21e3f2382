/*
 * Builds, repairs and remaps Unity meshes and the polylines they are made from. The polyline code
 * thins collinear points, subdivides long segments and offsets a path sideways with mitred
 * corners. The contour builders sweep a 2D profile along such a path into a MeshCreator, and
 * BuildBodyRotation feeds them a generated arc. The edge code finds triangle edges used by no
 * other triangle, groups them by face normal and chains them into loops, while the
 * ClearMeshAfterBool methods split triangles at vertices lying on their edges. Other methods
 * mirror hierarchies across X, split multi-material meshes into child objects, add snap colliders,
 * write planar or cylindrical UVs and produce vertex quads for solid, dashed or dotted UI lines.
 * The class has no fields, so its methods share state only through the arrays, meshes and objects
 * passed to them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public static class GUtilities
{
    /// <summary>
    /// Keeps only the points where the path turns. Each point is tested against its neighbours i-1
    /// and i+1, looked up through TriangulatorD.GetCircleIndex, so the end points are tested too.
    /// The neighbours come from the unmodified input, so one removal never changes another point's
    /// test. Example: for (0,0,0),(1,0,0),(2,0,0),(2,1,0) the dot at (1,0,0) is 1, so that point is
    /// dropped. Because the absolute dot is used, a point where the path doubles straight back is
    /// also dropped. A zero-length step normalizes to zero, gives dot 0 and keeps the point.
    /// </summary>
    public static List<Vector3> RemoveStraightSectios(List<Vector3> pts)
    {
        List<Vector3> result = new List<Vector3>();
        for (int i = 0; i < pts.Count; i++)
        {
            Vector3 p0 = pts[TriangulatorD.GetCircleIndex(i - 1, pts.Count)];
            Vector3 p1 = pts[i];
            Vector3 p2 = pts[TriangulatorD.GetCircleIndex(i + 1, pts.Count)];
            // 0.9999 is the cosine of roughly 0.81 degrees, so any turn sharper than that
            // survives.
            if (Mathf.Abs(Vector3.Dot(Vector3.Normalize(p1 - p0), Vector3.Normalize(p2 - p1))) < 0.9999f)
            {
                result.Add(p1);
            }
        }
        return result;
    }
    /// <summary>
    /// Same rule for 2D points. For the dot product, the Vector2 directions are widened to Vector3
    /// with z = 0.
    /// </summary>
    public static List<Vector2> RemoveStraightSectios(List<Vector2> pts)
    {
        List<Vector2> result = new List<Vector2>();
        for (int i = 0; i < pts.Count; i++)
        {
            Vector2 p0 = pts[TriangulatorD.GetCircleIndex(i - 1, pts.Count)];
            Vector2 p1 = pts[i];
            Vector2 p2 = pts[TriangulatorD.GetCircleIndex(i + 1, pts.Count)];
            if (Mathf.Abs(Vector3.Dot((p1 - p0).normalized, (p2 - p1).normalized)) < 0.9999f)
            {
                result.Add(p1);
            }
        }
        return result;
    }
    /// <summary>
    /// Removes collinear points from a copy, so the input list is left unchanged. Unlike
    /// RemoveStraightSectios, each test uses the current, already thinned neighbours. After a
    /// removal, i steps back so that the point sliding into slot i is tested against its new
    /// neighbours. Example: with A(0,0,0), B(1,0,0), C(2,0,0), D(2,1,0), B goes first. C is then
    /// tested against A and D, turns by 90 degrees and stays.
    /// </summary>
    public static List<Vector3> RemoveStraightSectios2(List<Vector3> pts)
    {
        List<Vector3> s = new List<Vector3>(pts);
        // s.Count is re-read on every pass because removals shrink the list.
        for (int i = 0; i < s.Count; i++)
        {
            Vector3 p0 = s[TriangulatorD.GetCircleIndex(i - 1, s.Count)];
            Vector3 p1 = s[i];
            Vector3 p2 = s[TriangulatorD.GetCircleIndex(i + 1, s.Count)];
            if (Mathf.Abs(Vector3.Dot(Vector3.Normalize(p1 - p0), Vector3.Normalize(p2 - p1))) >= 0.9999f)
            {
                s.RemoveAt(i);
                i--;
            }
        }
        return s;
    }
    /// <summary>
    /// Chains the free edges from GetFreeEdges into ordered loops of vertex indices, one or more
    /// per normal group. A chain starts from the first remaining pair. It grows at either end by
    /// any pair sharing an index with its head or tail; each used pair is removed and the scan
    /// restarts. Example: pairs (1,2),(3,1),(2,3) give [1,2], then [3,1,2], then [3,1,2,3]. The
    /// repeated 3 is dropped, leaving [1,2,3]. Each group's edge list is emptied as it is consumed.
    /// </summary>
    public static List<List<int>> GetClosedOutEdges(Mesh mesh)
    {
        List<List<int>> result = new List<List<int>>();
        Vector3[] verts = mesh.vertices;
        Dictionary<string, List<int>> edges = GetFreeEdges(mesh);
        foreach (KeyValuePair<string, List<int>> kv in edges)
        {
            // Pairs are stored flat: an even position holds an edge's first index and the
            // following odd position holds its second.
            List<int> es = kv.Value;
            while (es.Count > 0)
            {
                List<int> l = new List<int>();
                l.Add(es[0]);
                l.Add(es[1]);
                es.RemoveAt(0);
                es.RemoveAt(0);
                for (int i = 0; i < es.Count; i += 2)
                {
                    bool added = false;
                    if (es[i] == l[l.Count - 1])
                    {
                        l.Add(es[i + 1]);
                        added = true;
                    }
                    else if (es[i + 1] == l[l.Count - 1])
                    {
                        l.Add(es[i]);
                        added = true;
                    }
                    else if (es[i] == l[0])
                    {
                        l.Insert(0, es[i + 1]);
                        added = true;
                    }
                    else if (es[i + 1] == l[0])
                    {
                        l.Insert(0, es[i]);
                        added = true;
                    }
                    if (added)
                    {
                        es.RemoveAt(i);
                        es.RemoveAt(i);
                        // Setting i to -2 lets the loop increment land on 0, which restarts the
                        // scan. This is needed because the newly extended end may now match a pair
                        // that was passed over earlier.
                        i = -2;
                    }
                }
                // A closed loop ends on the index it started with, so one copy is removed and each
                // vertex appears once.
                if (l[0] == l[l.Count - 1]) l.RemoveAt(0);
                // Chains with fewer than three indices cannot bound an area and are discarded.
                if (l.Count > 2) result.Add(l);
            }
        }
        return result;
    }
    /// <summary>
    /// Mesh overload that reads the mesh's triangle and vertex arrays.
    /// </summary>
    public static Dictionary<string, List<int>> GetFreeEdges(Mesh mesh)
    {
        return GetFreeEdges(mesh.triangles, mesh.vertices);
    }
    /// <summary>
    /// MeshContainer overload that reads the container's triangle and vertex arrays.
    /// </summary>
    public static Dictionary<string,List<int>> GetFreeEdges(MeshContainer meshCont)
    {
        return GetFreeEdges(meshCont.triangles, meshCont.vertices);
    }
    /// <summary>
    /// Groups every boundary edge, meaning one used by no other triangle, by the face normal of the
    /// triangle it belongs to. HasUniqEdge supplies each triangle's unshared edges as index pairs.
    /// The key is the unit normal formatted with three decimals, e.g. "(0.000, 1.000, 0.000)".
    /// Triangles facing the same way therefore share a list even when they lie in different planes,
    /// and opposite windings get different keys. Sharing is judged by index, so vertices duplicated
    /// at one position make their edges count as free. Each triangle is compared with all others,
    /// so the cost grows with the square of the triangle count.
    /// </summary>
    public static Dictionary<string, List<int>> GetFreeEdges(int[] _triangles, Vector3[] _vertices)
    {
        Dictionary<string, List<int>> result = new Dictionary<string, List<int>>();
        
        int[] triangles = _triangles;
        Vector3[] verts = _vertices;
        for(int i=0;i<triangles.Length;i+=3)
        {
            List<int> l = HasUniqEdge(i, triangles);
            // HasUniqEdge returns null when all three edges are shared.
            if (l != null && l.Count>0)
            {
                int idx0 = i;
                int idx1 = i + 1;
                int idx2 = i + 2;
                Vector3 p0 = verts[triangles[idx0]];
                Vector3 p1 = verts[triangles[idx1]];
                Vector3 p2 = verts[triangles[idx2]];

                // Cross(p1 - p0, p2 - p1) points the same way as Cross(p1 - p0, p2 - p0). A
                // degenerate triangle yields the zero vector and so gets its own key.
                Vector3 n = Vector3.Cross(p1 - p0, p2 - p1).normalized;
                string hs = n.ToString("f3");
                if (result.ContainsKey(hs))
                {
                    result[hs].AddRange(l);
                }
                else
                {
                    // The first list found for a key is stored as it is; pairs from later
                    // triangles are appended to it.
                    result.Add(hs, l);
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Projects each point onto the plane through the origin with normal n, then reads the
    /// projection's x (scaled by kx) and z as the UV. The projection's y is dropped, so this is a
    /// top-down mapping when n is along Y. Example: n = up and kx = 2 turn point (1,5,3) into
    /// (2,3).
    /// </summary>
    public static Vector2[] PolyPointsToUVs(List<Vector3> poly, Vector3 n, float kx = 1.0f)
    {
        Vector2[] result = new Vector2[poly.Count];
        for(int i=0;i<poly.Count;i++)
        {
            Vector3 pn = Vector3.ProjectOnPlane(poly[i],n);
            result[i] = new Vector2(kx*pn.x, pn.z);
        }
        return result;
    }

    /// <summary>
    /// Only the triangle list is replaced. ClearMeshAfterBool1 reuses existing vertex indices, so
    /// the vertex arrays need no change.
    /// </summary>
    public static void ClearMeshAfterBool(ref MeshContainer mesh)
    {
        mesh.triangles = ClearMeshAfterBool1(mesh.triangles, mesh.vertices);
    }

    /// <summary>
    /// Splits triangles at vertices that lie on their edges and writes the grown arrays back
    /// through the ref parameters. For a vertex j on edge id0-id1, a copy of j is appended with
    /// id0's normal and j's own UV, UV2 and colour. The triangle becomes (id0, copy, id2) and
    /// (copy, id1, id2) is appended, both keeping the original winding. Each pass splits each
    /// triangle at most once. Passes repeat until one adds no vertex or 21 passes have run.
    /// </summary>
    public static void ClearMeshAfterBool(ref int[] inTris, ref Vector3[] inVerts, ref Vector3[] inNorms, ref Vector2[] inUV, ref Vector2[] inUV2, ref Color[] inCols)
    {
        List<Vector3> verts = new List<Vector3>();
        List<Vector3> norms = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> tris = new List<int>();
        List<Vector2> uv2s = null;
        List<Color> cols = null;
        // startVC holds the vertex count before a pass; when a pass leaves it unchanged, the loop
        // ends.
        int startVC = inVerts.Length;

        int dc = 0;
        do
        {
            // The working lists were cleared at the end of the previous pass and are refilled here
            // from the arrays that pass produced.
            verts.AddRange(inVerts);
            norms.AddRange(inNorms);
            uvs.AddRange(inUV);
            tris.AddRange(inTris);

            // The UV2 and colour lists exist only when their inputs are non-empty. Otherwise they
            // stay null, and inUV2 and inCols are returned untouched.
            if (inUV2 != null && inUV2.Length > 0)
            {
                uv2s = new List<Vector2>();
                uv2s.AddRange(inUV2);
            }
            if (inCols != null && inCols.Length > 0)
            {
                cols = new List<Color>();
                cols.AddRange(inCols);
            }

            // Only the triangles present at the start of the pass are visited; triangles appended
            // during it are checked on the next pass.
            for (int i = 0; i < inTris.Length; i += 3)
            {
                int id0 = inTris[i];
                int id1 = inTris[i + 1];
                int id2 = inTris[i + 2];
                Vector3 pt0 = inVerts[id0];
                Vector3 pt1 = inVerts[id1];
                Vector3 pt2 = inVerts[id2];
                for (int j = 0; j < inVerts.Length; j++)
                {
                    if (j != id0 && j != id1 && j != id2)
                    {
                        // The three branches test edges id0-id1, id1-id2 and id2-id0 in turn,
                        // using FUtilities.PointOnLine with tolerance 1e-6. Each branch replaces
                        // the corner that ends the tested edge.
                        if (FUtilities.PointOnLine(pt0, pt1, inVerts[j], 1e-06f))
                        {
                            verts.Add(inVerts[j]);
                            int idn = verts.Count - 1;
                            // norms is already filled for this pass, so norms[id0] reads the
                            // normal of the starting corner. uvs[j] and the other attributes come
                            // from the vertex being copied.
                            norms.Add(norms[id0]);
                            uvs.Add(uvs[j]);
                            if (uv2s != null) uv2s.Add(uv2s[j]);
                            if (cols != null) cols.Add(cols[j]);

                            // The triangle is rewritten in its own slot of tris, while inTris
                            // keeps the old indices that the rest of this pass reads.
                            tris[i + 1] = idn;
                            tris.Add(idn);
                            tris.Add(id1);
                            tris.Add(id2);
                            // Stopping after one split keeps the pass working on the unmodified
                            // corners read above. Other vertices on the same triangle are found in
                            // later passes.
                            break;
                        }
                        else if (FUtilities.PointOnLine(pt1, pt2, inVerts[j], 1e-06f))
                        {
                            verts.Add(inVerts[j]);
                            int idn = verts.Count - 1;
                            norms.Add(norms[id1]);
                            uvs.Add(uvs[j]);
                            if (uv2s != null) uv2s.Add(uv2s[j]);
                            if (cols != null) cols.Add(cols[j]);

                            tris[i + 2] = idn;
                            tris.Add(idn);
                            tris.Add(id2);
                            tris.Add(id0);
                            break;
                        }
                        else if (FUtilities.PointOnLine(pt2, pt0, inVerts[j], 1e-06f))
                        {
                            verts.Add(inVerts[j]);
                            int idn = verts.Count - 1;
                            norms.Add(norms[id2]);
                            uvs.Add(uvs[j]);
                            if (uv2s != null) uv2s.Add(uv2s[j]);
                            if (cols != null) cols.Add(cols[j]);

                            tris[i] = idn;
                            tris.Add(idn);
                            tris.Add(id0);
                            tris.Add(id1);
                            break;
                        }
                    }
                }
            }
            // The pass output becomes the input of the next pass and, at the end, what the caller
            // receives.
            inVerts = verts.ToArray();
            inNorms = norms.ToArray();
            inUV = uvs.ToArray();
            if (uv2s != null) inUV2 = uv2s.ToArray();
            if (cols != null) inCols = cols.ToArray();
            inTris = tris.ToArray();

            verts.Clear();
            norms.Clear();
            tris.Clear();
            uvs.Clear();
            if (uv2s != null) uv2s.Clear();
            if (cols != null) cols.Clear();

            // An unchanged vertex count means no split happened, so the mesh has settled.
            if(inVerts.Length==startVC)
            {
                break;
            } else
            {
                startVC = inVerts.Length;
            }

            // The counter caps the work at 21 passes (dc from 0 to 20), even if splits keep
            // appearing.
            dc++;
        } while (dc <= 20);


    }


    /// <summary>
    /// Index-only version of the same split: no vertex is added, and the found vertex j is used
    /// directly as the new corner. Triangles appended to tris are visited later in the same call,
    /// because the loop re-reads tris.Count. Within one triangle, the local corner copies are
    /// updated after each split. The remaining vertices are then tested against the shrunken
    /// triangle, so several splits can happen in one scan. Example: vertex j on edge 0-1 of (0,1,2)
    /// turns it into (0,j,2) and appends (j,1,2).
    /// </summary>
    public static int[] ClearMeshAfterBool1(int[] inTris, Vector3[] inVerts)
    {
        List<int> tris = new List<int>(inTris);
        // baseV is the original index count; it bounds growth below.
        int baseV = inTris.Length;
        for (int i = 0; i < tris.Count; i += 3)
        {
            int id0 = tris[i];
            int id1 = tris[i + 1];
            int id2 = tris[i + 2];
            Vector3 pt0 = inVerts[id0];
            Vector3 pt1 = inVerts[id1];
            Vector3 pt2 = inVerts[id2];
            for (int j = 0; j < inVerts.Length; j++)
            {
                if (j != id0 && j != id1 && j != id2)
                {
                    Vector3 pt = inVerts[j];
                    if (FUtilities.PointOnLine(pt0, pt1, pt, 1e-07f))
                    {
                        tris.Add(j);
                        tris.Add(id1);
                        tris.Add(id2);

                        // Updating pt1 and id1 makes later vertices get tested against the new
                        // edge id0-j instead of the old one.
                        tris[i + 1] = j;
                        pt1 = pt;
                        id1 = j;
                    }
                    else if (FUtilities.PointOnLine(pt1, pt2, pt, 1e-07f))
                    {
                        tris.Add(j);
                        tris.Add(id2);
                        tris.Add(id0);

                        tris[i + 2] = j;
                        pt2 = pt;
                        id2 = j;
                    }
                    else if (FUtilities.PointOnLine(pt2, pt0, pt, 1e-07f))
                    {
                        tris.Add(j);
                        tris.Add(id0);
                        tris.Add(id1);

                        tris[i] = j;
                        pt0 = pt;
                        id0 = j;
                    }
                }
            }
            // Growth guard. Example: with 100 input triangles (300 indices), the scan logs an
            // error and stops after the first triangle whose splits push the list past 600
            // indices.
            if (tris.Count > 2 * baseV)
            {
                Debug.LogError("Too many triangles when clearing mesh after boolean operations.");
                break;
            }
        }
        return tris.ToArray();
    }

    /// <summary>
    /// Returns the edges of the triangle at offset idx that no other triangle contains, as index
    /// pairs in winding order (i0-i1, i1-i2, i2-i0). It returns null when every edge is shared. An
    /// edge counts as shared when both of its indices appear anywhere in another triangle, in
    /// either order. idx must be a multiple of three for the i != idx self-check to match.
    /// </summary>
    private static List<int> HasUniqEdge(int idx, int[] triangles)
    {
        List<int> result = null;
        bool u0 = true;
        bool u1 = true;
        bool u2 = true;
        for (int i = 0; i < triangles.Length; i += 3)
        {
            if (i != idx)
            {
                int i0 = triangles[idx];
                int i1 = triangles[idx + 1];
                int i2 = triangles[idx + 2];
                if (InThis(i0, i1, triangles[i], triangles[i + 1], triangles[i + 2]))
                {
                    u0 = false;
                }
                if (InThis(i1, i2, triangles[i], triangles[i + 1], triangles[i + 2]))
                {
                    u1 = false;
                }
                if (InThis(i2, i0, triangles[i], triangles[i + 1], triangles[i + 2]))
                {
                    u2 = false;
                }
            }
        }
        if (u0)
        {
            if (result == null) result = new List<int>();
            result.Add(triangles[idx]);
            result.Add(triangles[idx + 1]);
        }
        if (u1)
        {
            if (result == null) result = new List<int>();

            result.Add(triangles[idx + 1]);
            result.Add(triangles[idx + 2]);
        }
        if (u2)
        {
            if (result == null) result = new List<int>();

            result.Add(triangles[idx + 2]);
            result.Add(triangles[idx]);
        }
        return result;
    }
    /// <summary>
    /// True when both i and j are among the three given indices; their order is ignored.
    /// </summary>
    private static bool InThis(int i, int j, int i1, int i2, int i3)
    {
        return ((i == i1 || i == i2 || i == i3) && (j == i1 || j == i2 || j == i3));
    }

    /// <summary>
    /// Mirrors go and its active descendants across the plane through go's position that is
    /// perpendicular to go's local X axis. Every transform is first detached while keeping its
    /// world pose, so moving one part does not drag its children along. go is then put under a
    /// temporary root with go's position and rotation, which serves as the mirror frame for
    /// MirrorByXT. Afterwards the recorded parents are restored and the root is destroyed. Inactive
    /// descendants are not returned by GetComponentsInChildren and simply follow their parents.
    /// </summary>
    public static void MirrorByX(this GameObject go)
    {
        Dictionary<Transform, Transform> pparents = new Dictionary<Transform, Transform>();
        Transform[] tss = go.GetComponentsInChildren<Transform>();
        foreach (Transform t in tss)
        {
            // The dictionary includes go itself, since GetComponentsInChildren also returns the
            // object's own Transform.
            pparents.Add(t, t.parent);
            t.parent = null;
        }

        GameObject rootGO = new GameObject();
        rootGO.transform.position = go.transform.position;
        rootGO.transform.rotation = go.transform.rotation;
        go.transform.parent = rootGO.transform;
        foreach (Transform t in tss)
        {
            MirrorByXT(t, rootGO.transform);
        }
        foreach (Transform t in tss)
        {
            t.parent = pparents[t];
        }
        go.transform.parent = pparents[go.transform];
        // Destroy is deferred to the end of the frame; by then nothing is parented under the root.
        MonoBehaviour.Destroy(rootGO);

        // Any ContourContainer on go has its stored points mirrored the same way, by negating x.
        ContourContainer tt = go.GetComponent<ContourContainer>();
        if (tt != null)
        {
            for(int i=0;i<tt.points.Count;i++)
            {
                tt.points[i] = new Vector3(-tt.points[i].x, tt.points[i].y, tt.points[i].z);
            }
        }
    }

    /// <summary>
    /// Reflects one part in rootParent's local X. For a part with a mesh, each vertex goes to world
    /// space and then into rootParent's space, has x negated, and goes back to world. The part's
    /// position is mirrored the same way. The vertices are then brought into the part's local space
    /// at its new position. Rotation and scale are left as they are; the reflection lives in the
    /// vertex data. Reading mf.mesh gives this filter its own mesh instance, so other users of the
    /// shared mesh are not modified.
    /// </summary>
    public static void MirrorByXT(Transform part, Transform rootParent)
    {
        MeshFilter mf = part.GetComponent<MeshFilter>();
        if (mf != null && mf.sharedMesh != null)
        {
            Mesh mesh = mf.mesh;
            Vector3[] vertices = mesh.vertices;

            // Example: with rootParent at the origin and unrotated, a vertex at world (2,1,0) ends
            // up at (-2,1,0).
            for (int i=0;i< vertices.Length; i++)
            {
                Vector3 x = vertices[i];
                x = part.TransformPoint(x);
                x = rootParent.InverseTransformPoint(x);
                x.x = -x.x;
                x = rootParent.TransformPoint(x);
                vertices[i] = x;
            }

            Vector3 p = part.position;
            p = rootParent.InverseTransformPoint(p);
            p.x = -p.x;
            p = rootParent.TransformPoint(p);
            part.position = p;

            // This must follow the position change, because InverseTransformPoint uses the part's
            // new position.
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = part.InverseTransformPoint(vertices[i]);
            }
            mesh.vertices = vertices;


            // A reflection reverses triangle orientation. Without swapping the winding of every
            // submesh, the normals recalculated below would point inward.
            for (int i = 0;i<mesh.subMeshCount;i++)
            {
                int[] tris = mesh.GetTriangles(i);
                FlipTriangles(ref tris);
                mesh.SetTriangles(tris, i);
            }
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();

            mf.mesh = mesh;

            // A MeshCollider is pointed at the new mesh. A BoxCollider is replaced by a new one,
            // which Unity sizes to the object's current bounds when it is added. Destroy is
            // deferred, so both boxes exist until the end of the frame.
            if (part.GetComponent<Collider>()!=null)
            {
                if (part.GetComponent<Collider>() is MeshCollider)
                {
                    (part.GetComponent<Collider>() as MeshCollider).sharedMesh = mf.mesh;
                } else if (part.GetComponent<Collider>() is BoxCollider)
                {
                    Object.Destroy(part.GetComponent<Collider>());
                    part.gameObject.AddComponent<BoxCollider>();
                }
            }
        } else
        {
            // Parts without a mesh only have their position mirrored. Their orientation is kept,
            // so their own axes are not reflected.
            Vector3 p = part.position;
            p = rootParent.InverseTransformPoint(p);
            p.x = -p.x;
            p = rootParent.TransformPoint(p);
            part.position = p;
        }

    }

    /// <summary>
    /// Swaps the first and third index of each triple, which reverses its winding: (0,1,2) becomes
    /// (2,1,0). The array length must be a multiple of three.
    /// </summary>
    public static void FlipTriangles(ref int[] tris)
    {
        for(int i=0;i<tris.Length;i+=3)
        {
            int tmp = tris[i];
            tris[i] = tris[i + 2];
            tris[i + 2] = tmp;
        }
    }

    /// <summary>
    /// Rebuilds a child named "Snap" that carries six flat box colliders, one on each face of the
    /// bounding box returned by FUtilities.GetBoundsOfHierarchy. Any existing Snap child found by
    /// CUtility.GetObjectByName is destroyed first. That destruction is deferred, so the old and
    /// new children coexist until the end of the frame. The new child is put on the SnapPoint
    /// layer.
    /// </summary>
    public static void BuildSnapPoints(GameObject forGO)
    {
        Bounds b = FUtilities.GetBoundsOfHierarchy(forGO, false);
        Vector3 size = b.size;
        // The bounds size is divided by the object's scale because the colliders sit in a child
        // that the parent's scale multiplies again. X is divided by the absolute scale, and the
        // child's X scale of Mathf.Sign(scale.x) carries the sign. Example: a bounds width of 4 at
        // X scale -2 gives size.x = 2. The child's world X scale is then -2 times -1, which is 2,
        // so the width is 4 again.
        size.x /= Mathf.Abs( forGO.transform.localScale.x);
        size.y /= forGO.transform.localScale.y;
        size.z /= forGO.transform.localScale.z;
        Vector3 center = b.center;
        // k makes each face collider slightly larger along the two directions that lie in its
        // face.
        float k = 0.0001f;

        GameObject snap = CUtility.GetObjectByName(forGO,"Snap");
        if (snap!=null)
        {
            MonoBehaviour.Destroy(snap);
        }

        snap = new GameObject("Snap");
        snap.transform.parent = forGO.transform;
        snap.transform.localPosition = Vector3.zero;
        snap.transform.localRotation = Quaternion.identity;
        snap.transform.localScale = new Vector3(Mathf.Sign(forGO.transform.localScale.x),1,1);
        snap.layer = LayerMask.NameToLayer("SnapPoint");

        // Each pair of colliders sits at the centre plus and minus half the size along one axis,
        // with zero thickness on that axis. Example: size (2,1,1) and centre (0,0.5,0) put the +X
        // face at (1,0.5,0) with size (0, 1.0001, 1.0001).
        BoxCollider n0 = snap.AddComponent<BoxCollider>();
        
        n0.center = center+ Vector3.right * size.x * 0.5f;
        n0.size = new Vector3(0, size.y + k, size.z + k);

        BoxCollider n1 = snap.AddComponent<BoxCollider>();
        n1.center = center - Vector3.right * size.x * 0.5f;
        n1.size = new Vector3(0, size.y + k, size.z + k);


        BoxCollider n2 = snap.AddComponent<BoxCollider>();
        n2.center = center + Vector3.up * size.y * 0.5f;
        n2.size = new Vector3(size.x + k, 0, size.z + k);

        BoxCollider n3 = snap.AddComponent<BoxCollider>();
        n3.center = center- Vector3.up * size.y * 0.5f;
        n3.size = new Vector3(size.x + k, 0, size.z + k);


        BoxCollider n4 = snap.AddComponent<BoxCollider>();
        n4.center = center + Vector3.forward * size.z * 0.5f;
        n4.size = new Vector3(size.x + k, size.y + k, 0);

        BoxCollider n5 = snap.AddComponent<BoxCollider>();
        n5.center = center - Vector3.forward * size.z * 0.5f;
        n5.size = new Vector3(size.x + k, size.y + k, 0);


    }


    /// <summary>
    /// Creates a snap point at the origin with no parent.
    /// </summary>
    static GameObject CreateSnapPoint()
    {
        return CreateSnapPoint(null, Vector3.zero);
    }
    /// <summary>
    /// Builds a GameObject named SnapPoint with a sphere collider of radius 0.1. position is local
    /// to parent when one is given, and is the world position otherwise.
    /// </summary>
    static GameObject CreateSnapPoint(GameObject parent, Vector3 position)
    {
        GameObject res = new GameObject("SnapPoint");
        SphereCollider sc = res.AddComponent<SphereCollider>();
        sc.radius = 0.1f;
        if (parent != null) res.transform.parent = parent.transform;
        res.transform.localPosition = position;
        return res;
    }

    /// <summary>
    /// Shortest overload: the path is treated as closed.
    /// </summary>
    public static Mesh BuildContourElementByPoints(List<Vector3> points, List<Vector2> contourPoints)
    {
        return BuildContourElementByPoints(points, contourPoints, true);
    }
    /// <summary>
    /// Sweeps along Vector3.up, with no inverted axes, no colours and no rings returned to the
    /// caller.
    /// </summary>
    public static Mesh BuildContourElementByPoints(List<Vector3> points, List<Vector2> contourPoints, bool closed)
    {
        List<List<Vector3>> debug = null;
        return BuildContourElementByPoints(points, contourPoints, Vector3.up, false, null, ref debug, closed, true);
    }
    /// <summary>
    /// Forwards with normalBySegment, flipUV and autosmoth all set to false.
    /// </summary>
    public static Mesh BuildContourElementByPoints(List<Vector3> points, List<Vector2> contourPoints, Vector3 up, bool invertAB, Color[] vColors, ref List<List<Vector3>> innerPoints,bool closed,bool addSeparatePoints = true)
    {
        return BuildContourElementByPoints(points, contourPoints, up, invertAB, vColors, ref innerPoints, closed, false, false, false, addSeparatePoints);
    }
    /// <summary>
    /// Sweeps the 2D profile contourPoints along the path points and returns the mesh built by a
    /// MeshCreator. First, one offset copy of the path, a ring, is built for each profile point.
    /// Each path point moves by -profile.x along the side normal Cross(segment, up) and by
    /// profile.y along up, with corners mitred. Consecutive rings are then joined by quads. Open or
    /// two-point paths are capped at both ends, and autosmoth smooths normals with a 45 degree
    /// threshold.
    /// </summary>
    public static Mesh BuildContourElementByPoints(List<Vector3> points, List<Vector2> contourPoints, Vector3 up, bool invertAB, Color[] vColors, ref List<List<Vector3>> innerPoints, bool closed,bool normalBySegment,bool flipUV,bool autosmoth = false, bool addSeparatePoints = true)
    {
        

        // Fewer than two points in either list gives null.
        if (points == null || contourPoints == null || contourPoints.Count < 2 || points.Count < 2)
        {
            
            return null;
        }
        MeshCreator mc = new MeshCreator();
        mc.StartNew();
        // innerPoints is replaced, never appended to, so the caller receives exactly the rings
        // built by this call.
        innerPoints = new List<List<Vector3>>();

        // i runs from 0 to Count inclusive, so there is one more ring than profile points. The
        // profile point of the last ring is looked up through GetCircleIndex(Count, Count).
        for (int i = 0; i <= contourPoints.Count; i++) //контуры
        {
            Vector2 kc = contourPoints[TriangulatorD.GetCircleIndex(i, contourPoints.Count)];
            // invertAB turns the profile a quarter turn: x comes from kc.y and y from -kc.x.
            // Example: (1,2) normally offsets by -1 sideways and 2 up; inverted, it offsets by 2
            // sideways and -1 up.
            float xCord = -kc.x, yCord = kc.y;
            if (invertAB)
            {
                xCord = kc.y;
                yCord = -kc.x;
            }
            List<Vector3> kPts = new List<Vector3>();
            if (points.Count > 2)
            {
                for (int j = 0; j < points.Count; j++)
                {
                    Vector3 p0 = points[TriangulatorD.GetCircleIndex(j - 1, points.Count)];
                    Vector3 p1 = points[j]; //current
                    Vector3 p2 = points[TriangulatorD.GetCircleIndex(j + 1, points.Count)];
                    // n0 and n1 are the side normals of the incoming and outgoing segments,
                    // perpendicular to both the segment and up. Example: a segment along +X with
                    // up = +Y gives +Z, so a positive profile x moves the ring toward -Z.
                    Vector3 n0 = Vector3.Cross(p1 - p0, up).normalized;
                    Vector3 n1 = Vector3.Cross(p2 - p1, up).normalized;
                    float dt = Vector3.Dot(n0, n1);
                    // The ends of an open path have only one adjacent segment, so they use its
                    // normal without a mitre.
                    if (!closed && j == 0)
                    {
                        kPts.Add(p1 + n1 * xCord + up * yCord);
                    }
                    else if (!closed && j == points.Count - 1)
                    {
                        kPts.Add(p1 + n0 * xCord + up * yCord);
                    }
                    else
                    {
                        // These are exact compares. Parallel normals (a straight run) and opposite
                        // ones (the path reversing) fall back to n0 because there is no corner to
                        // mitre.
                        if (dt == 1.0f)
                        {
                            kPts.Add(p1 + n0 * xCord + up * yCord);
                        }
                        else if (dt == -1.0f)
                        {
                            kPts.Add(p1 + n0 * xCord + up * yCord);
                        }
                        else
                        {
                            Vector3 midNormal = (n0 + n1).normalized;
                            float angle = Vector3.Angle(n0, n1);
                            // Near a full reversal the mitre length grows without bound, so angles
                            // over 179 degrees also fall back to n0.
                            if (angle > 179.0f)
                            {
                                kPts.Add(p1 + n0 * xCord + up * yCord);
                            } else
                            {
                                angle *= Mathf.Deg2Rad;
                                // Mitre length: cos(a/2)·x + sin(a/2)·x / tan((pi - a)/2) equals x
                                // / cos(a/2), which keeps the offset segments at distance x from
                                // both path segments. Example: a 90 degree turn gives l = x / cos
                                // 45°, about 1.414·x, along the bisector.
                                float l = Mathf.Cos(angle * 0.5f) * xCord + Mathf.Sin(angle * 0.5f) * xCord / Mathf.Tan((Mathf.PI - angle) * 0.5f);
                                kPts.Add(p1 + midNormal * l + up * yCord);
                            }
                        }
                    }

                }
            } else
            {
                // A two-point path has a single segment, so both ends share its normal.
                Vector3 p0 = points[0];
                Vector3 p1 = points[1];
                Vector3 no = Vector3.Cross(p1 - p0, up).normalized;
                kPts.Add(p0 + no * xCord + up * yCord);
                kPts.Add(p1 + no * xCord + up * yCord);
            }
            innerPoints.Add(kPts);
        }

        Vector2 lastUV = Vector2.zero;
        Vector2 curUV = Vector2.zero;
        // Joins ring i to ring i+1. pCount is the number of path segments: N for a closed path of
        // N points, N-1 for an open one, and 1 for two points.
        for (int i = 0; i < innerPoints.Count - 1; i++)
        {
            int pCount = points.Count;
            if (pCount == 2) pCount = 1; else if (!closed) pCount--;
            Color c0, c1, c2, c3;
            c0 = c1 = Color.white; c2 = c3 = Color.white;
            // Colours are set per ring pair: c0 and c1 come from vColors[i], c2 and c3 from the
            // next entry. Pairs beyond the end of the array stay white.
            if (vColors != null && vColors.Length > 0 && i < vColors.Length)
            {
                c0 = c1 = vColors[i];
                c2 = c3 = vColors[TriangulatorD.GetCircleIndex(i + 1, vColors.Length)];
            }

            for (int j = 0; j < pCount; j++)
            {
                Vector3 p0 = innerPoints[i][j];
                Vector3 p1 = innerPoints[i][TriangulatorD.GetCircleIndex(j+1, innerPoints[i].Count)];
                Vector3 p2 = innerPoints[i + 1][j];
                Vector3 p3 = innerPoints[i + 1][TriangulatorD.GetCircleIndex(j + 1, innerPoints[i+1].Count)];

                // n0m is the face normal of the quad at the same path segment one ring pair back,
                // and n1p that of the quad one ring pair ahead. Both use ring indices passed
                // through GetCircleIndex, and both feed the 40 degree smoothing below.
                int ni = TriangulatorD.GetCircleIndex(i - 1, innerPoints.Count);
                Vector3 p0m = innerPoints[ni][j];
                Vector3 p1m = innerPoints[ni][TriangulatorD.GetCircleIndex(j + 1, innerPoints[ni].Count)];
                Vector3 p2m = innerPoints[TriangulatorD.GetCircleIndex(ni + 1, innerPoints.Count)][j];
                Vector3 n0m = Vector3.Cross(p1m - p0m, p2m - p0m).normalized;

                int ni_ = TriangulatorD.GetCircleIndex(i + 1, innerPoints.Count);
                Vector3 p0p = innerPoints[ni_][j];
                Vector3 p1p = innerPoints[ni_][TriangulatorD.GetCircleIndex(j + 1, innerPoints[ni_].Count)];
                Vector3 p2p = innerPoints[TriangulatorD.GetCircleIndex(ni_ + 1, innerPoints.Count)][j];
                Vector3 n1p = Vector3.Cross(p1p - p0p, p2p - p0p).normalized;


                // Two copies of this quad's face normal. n44 is blended toward the previous quad
                // for ring i's corners, and n44ff toward the next quad for ring i+1's corners.
                Vector3 n44 = Vector3.Cross(p1 - p0, p2 - p0).normalized;
                Vector3 n44ff = Vector3.Cross(p1 - p0, p2 - p0).normalized;

                Vector2 uv0, uv1, uv2, uv3;
                // UVs: u accumulates across rings, while v restarts at 0 on ring i for every path
                // segment. At j == 0, u advances by the part of p2 - p0 that is perpendicular to
                // edge p0-p1 within the face. For every j, ring i+1's v starts at the signed part
                // of p2 - p0 along its edge p2-p3, so skewed quads keep their slant. Example: an
                // unskewed quad with edge length 2 and ring spacing 0.5 gets uv0 (0,0), uv1 (0,2),
                // uv2 (0.5,0) and uv3 (0.5,2). The next ring pair then starts at u = 0.5.
                if(j==0)
                {
                    Vector3 n0x = Vector3.Cross(Vector3.Normalize(p1 - p0), n44);
                    Vector3 n1x = Vector3.Project(p2 - p0, n0x);
                    Vector3 n2x = Vector3.Project(p2 - p0, Vector3.Normalize(p3 - p2));
                    curUV = new Vector2(lastUV.x + n1x.magnitude, lastUV.y + n2x.magnitude * Mathf.Sign(Vector3.Dot(n2x, (p3 - p2))));
                }
                else
                {
                    Vector3 n2x = Vector3.Project(p2 - p0, Vector3.Normalize(p3 - p2));
                    curUV.y = lastUV.y + n2x.magnitude * Mathf.Sign(Vector3.Dot(n2x, (p3 - p2)));
                }
                uv0 = lastUV;
                uv1 = new Vector2(uv0.x, uv0.y + Vector3.Magnitude(p1 - p0));
                uv2 = curUV;
                uv3 = new Vector2(uv2.x, uv2.y + Vector3.Magnitude(p3 - p2));

                // Resetting y to 0 makes the next segment's ring-i corner start at v = 0 again,
                // while curUV keeps u for ring i+1.
                lastUV = uv1;
                lastUV.y = 0.0f;
                curUV = uv3;

                // flipUV swaps u and v at every corner.
                if (flipUV)
                {
                    uv0 = new Vector2(uv0.y, uv0.x);
                    uv1 = new Vector2(uv1.y, uv1.x);
                    uv2 = new Vector2(uv2.y, uv2.x);
                    uv3 = new Vector2(uv3.y, uv3.x);
                }

                Vector3 n44f = n44;
                // When neighbouring quads are within 40 degrees, they share the half-sum of their
                // normals at the common edge, which hides the crease. Sharper neighbours keep the
                // flat normal.
                if (Vector3.Angle(n44, n0m)<40.0f)
                {
                    n44f = (n44 + n0m) * 0.5f;
                } 
                Vector3 n44ffn = n44ff;
                if (Vector3.Angle(n44ff, n1p) < 40.0f)
                {
                    n44ffn = (n44ff + n1p) * 0.5f;
                }
                // Each quad is split into p0-p1-p3 and p0-p3-p2. Corners on ring i take n44f, and
                // corners on ring i+1 take n44ffn.
                mc.AddTriangle(p0, n44f, uv0,  p1, n44f, uv1,  p3, n44ffn, uv3,  c0,c1,c3);
                mc.AddTriangle(p0, n44f, uv0,  p3, n44ffn, uv3,  p2, n44ffn, uv2,  c0,c3,c2);
            }
            // u carries over to the next ring pair.
            lastUV.x = curUV.x;
        }
        // Caps: the first and the last point of every ring are gathered with
        // FUtilities.AddIfNotContains into the two end profiles. Each profile is passed to
        // AddPolyD together with the path direction at that end, but only when more than two
        // points were collected.
        if (points.Count == 2 || !closed)
        {
            List<Vector3> q = new List<Vector3>();
            List<Vector3> w = new List<Vector3>();
            for (int i = 0; i < innerPoints.Count; i++)
            {
                FUtilities.AddIfNotContains(q, innerPoints[i][0]);
                FUtilities.AddIfNotContains(w, innerPoints[i][points.Count - 1]);
            }
            if (q.Count > 2) mc.AddPolyD(q, Vector3.Normalize(points[0] - points[1]), Vector3.Normalize(q[0] - q[1]), null);
            if (w.Count > 2) mc.AddPolyD(w, Vector3.Normalize(points[points.Count - 1] - points[points.Count - 2]), Vector3.Normalize(w[0] - w[1]), null);


        }

        if(autosmoth)
        {
            mc.AutoSmoth(45.0f);
        }
        return mc.Export(false, null);
    }


    /// <summary>
    /// Builds a body of revolution by sweeping the profile along an arc of radius distance around
    /// up, through BuildContourElementByPoints with autosmoothing on. The arc lies in the plane of
    /// right and Cross(up, right), starts at right·distance and covers angle degrees. Angles above
    /// 359 close it into a ring. points receives the arc actually used.
    /// </summary>
    public static Mesh BuildBodyRotation(float angle, float distance, List<Vector2> profile, Vector3 up, Vector3 right, ref List<Vector3> points, float segmentsCount = 0)
    {
        

        if (profile == null || profile.Count < 2)
        {
            return null;
        }
        // maxX ends up holding the smallest profile x, or 0 if none is negative. A negative
        // minimum shifts a copy of the profile so that the minimum becomes 0, which keeps every
        // profile point on one side of the arc. The caller's list is untouched. Example: x values
        // from -0.2 to 0.5 become 0 to 0.7.
        float maxX = 0;
        for (int i = 0; i < profile.Count; i++)
        {
            if (profile[i].x < maxX)
                maxX = profile[i].x;
        }
        if (maxX < 0.0f)
        {
            profile = new List<Vector2>(profile);
            for (int i = 0; i < profile.Count; i++)
            {
                Vector2 k = profile[i];
                k.x -= maxX;
                profile[i] = k;
            }
        }

        // Inputs are clamped: distance to 0.001..100 and angle to 1..360.
        distance = Mathf.Clamp(distance, 0.001f, 100.0f);
        angle = Mathf.Clamp(angle, 1.0f, 360.0f);
        bool closed = angle > 359.0f;
        Vector2 pSize = TestWBuild.ProfileSize(profile.ToArray());
        // A segment count below 1 selects the default of 72. The result is clamped to 3..1000 for
        // a closed ring and to 1..1000 for an arc.
        if(segmentsCount<1.0f)
        {
            segmentsCount = 72.0f;
        }
        segmentsCount = Mathf.Clamp(segmentsCount, closed?3:1, 1000);
        float stepSegment = angle / segmentsCount;
        Vector3 forwardV = Vector3.Cross(up,right);
        List<Vector3> kPoints = new List<Vector3>();
        float currAngle = 0;
        // A closed ring skips the last step, which would land on the first point again. An open
        // arc keeps it, giving segmentsCount + 1 points. Example: angle 90 with 72 segments steps
        // 1.25 degrees and yields 73 points, from right·distance to Cross(up,right)·distance.
        for (int i=0;i<= segmentsCount; i++)
        {
            if(!closed || i!=segmentsCount)
            {
                Vector2 v = new Vector2(Mathf.Cos(currAngle*Mathf.Deg2Rad),Mathf.Sin(currAngle*Mathf.Deg2Rad)) * distance;
                kPoints.Add(forwardV * v.y + right * v.x);
                currAngle += stepSegment;
            }
            
        }
        // An open arc gets an extra point 0.001 along the tangent just inside each end, so its
        // first and last path segments are very short tangent steps.
        if (!closed)
        {
            kPoints.Insert(1, kPoints[0] + Vector3.Cross(up, kPoints[0])*0.001f);
            kPoints.Insert(kPoints.Count - 1, kPoints[kPoints.Count-1] - Vector3.Cross(up, kPoints[kPoints.Count - 1]) * 0.001f);
        }
        // Reversing the order reverses each segment direction and with it the side normal
        // Cross(segment, up), so the profile is offset to the other side.
        kPoints.Reverse();
        List<List<Vector3>> inner = null;
        points = kPoints;
        return BuildContourElementByPoints(kPoints, profile, up, false, null, ref inner, closed,false,false, true, true);
    }
    /// <summary>
    /// Subdivides segments longer than len into equal pieces. Each segment contributes its start
    /// point. A segment of length l is cut into ceil(l / len) - 1 pieces, which takes one fewer
    /// intermediate point. Segments that would yield one piece or fewer are left whole. Example: l
    /// = 10 and len = 3 give 3 pieces of 3.33, with points at 3.33 and 6.67. l = 5 and len = 3 give
    /// one piece and no extra point. A closed path includes the segment from the last point back to
    /// the first.
    /// </summary>
    static List<Vector3> AddSubPoints(List<Vector3> points, float len, bool closed)
    {
        List<Vector3> result = new List<Vector3>();
        for (int i = 0;i< (closed? points.Count:points.Count-1); i++)
        {
            result.Add(points[i]);
            Vector3 n = points[TriangulatorD.GetCircleIndex(i + 1, points.Count)];
            float l = (n - points[i]).magnitude;
            if (l < len)
            {
                // When a two-point path's only segment is not split, start and end are returned at
                // once. This happens before a closed path would walk back along the same segment.
                if(points.Count==2 && i==0)
                {
                    result.Add(points[i + 1]);
                    return result;
                }
                continue;
            }
            int countOfS = Mathf.CeilToInt(l / len) - 1;
            if(countOfS<=1)
            {
                if (points.Count == 2 && i == 0)
                {
                    result.Add(points[i + 1]);
                    return result;
                }
                continue;
            }
            float newLen = l / countOfS;
            Vector3 dir = (n - points[i]).normalized;
            for (int j = 0;j<countOfS-1;j++)
            {
                // Each intermediate point steps from the previous one, starting at the segment's
                // start.
                result.Add(result[result.Count - 1] + dir * newLen);
            }
        }
        // An open path ends with its last point, which the loop never adds as a segment start.
        if (!closed) result.Add(points[points.Count-1]);
        return result;
    }

    /// <summary>
    /// Builds vertex quads, four vertices each, that draw a polyline of the given width offset
    /// perpendicular to normal. Dashed and dotted lines first resample the path into pieces about 4
    /// · widthForCalcLength long. Dotted lines then become one disc per sample. Solid and dashed
    /// lines become a strip between two offset rails, and dashed lines draw only every second
    /// piece. lineShift centres the line on the path or puts it to either side, and addShift moves
    /// it a further addShift · width. Fewer than two points give null.
    /// </summary>
    public static Vector3[] GetQuadsForUILine(Vector3[] points, float width, float widthForCalcLength, Vector3 normal, bool closed,  UILineType lineType = UILineType.Solid, UILineShift lineShift = UILineShift.Middle, float addShift = 0.0f)
    {
        if (points == null || points.Length < 2) return null;
        if (lineType == UILineType.Dashed || lineType == UILineType.Dotted)
        {
            int dc = 0;
            // Example: widthForCalcLength 1 gives a step of 4, so a segment of length 10 becomes
            // floor(10/4) = 2 pieces of length 5.
            float ldStep = widthForCalcLength * 4.0f;
            List<Vector3> pts0 = new List<Vector3>();
            for (int i = 0; i < points.Length - (closed?0:1); i++)
            {
                bool isL;
                if (closed)
                {
                    isL = false;
                }
                else
                {
                    // isL marks the last segment of an open line. In this branch closed is false,
                    // so the test is i == Length - 2.
                    isL = (i == points.Length - (closed?1:2));
                }
                Vector3 p0 = points[i];
                Vector3 p1 = points[TriangulatorD.GetCircleIndex(i+1, points.Length)];
                float len = (p0 - p1).magnitude;
                int n = Mathf.Max(1,Mathf.FloorToInt( len / ldStep));
                dc += n;
                // The dashed loop below draws pieces at even positions. The last piece, at
                // position dc - 1, is therefore drawn only when dc is odd, so an even dc gets one
                // more piece so the line ends on a dash.
                if (isL && dc % 2 == 0) n++;//force fill last segment
                float stepS = len / n;
                Vector3 dir = (p1 - p0).normalized;
                if (isL)
                {
                    // The last segment also emits its end point, so the resampled line reaches the
                    // final vertex.
                    n++;
                }
                for (int j = 0; j < n; j++)
                {
                    pts0.Add(points[i] + j * dir * stepS);
                }
            }
            points = pts0.ToArray();
        }

        List <Vector3> vss = new List<Vector3>();
        if (lineType == UILineType.Dotted)
        {
            // Offset of the dot centres: 0 for Middle, -0.5·width for InLine and +0.5·width
            // otherwise, plus addShift·width. These are the midpoints of the rails used for solid
            // lines.
            float xx0 = -width * ((lineShift == UILineShift.Middle ? 0.0f : (lineShift == UILineShift.InLine? 0.5f : -0.5f))-addShift);
            Vector3[] res0 = GetInnerPoints( points, normal, closed, xx0, 0);
            // Dots are emitted only when the resampled path has more than two points. fwd, taken
            // from the first segment, fixes the start angle of every disc.
            if (res0.Length > 2)
            {
                Vector3 pv0 = res0[0];
                Vector3 fwd = Vector3.Cross(res0[1] - pv0,normal).normalized;
                for (int k = 0; k < res0.Length; k++)
                {
                    vss.AddRange(GetPointQuads(res0[k], width*0.5f,normal,fwd));
                }
            }
            return vss.ToArray();
        }

        // Rail offsets: Middle gives -width/2 and +width/2, InLine gives -width and 0, and the
        // remaining shift gives 0 and width. addShift moves both rails by addShift·width. Example:
        // width 2, Middle and addShift 0.5 give rails at 0 and 2.
        float ofx =
            -width * (((lineShift == UILineShift.Middle) ? 0.5f : (lineShift == UILineShift.InLine ? 1.0f : 0.0f))-addShift);
        float ofy = 
            width * (((lineShift == UILineShift.Middle) ? 0.5f : (lineShift == UILineShift.InLine ? 0.0f : 1.0f))+addShift);

        Vector3[][] res = new Vector3[2][];
        res[0] = GetInnerPoints(points, normal, closed, ofx, 0);
        res[1] = GetInnerPoints(points, normal, closed, ofy, 0);

        // fc is the number of segments, which is one fewer than the number of points for an open
        // line.
        int fc = points.Length;
        if (!closed) fc--;
        int step = lineType == UILineType.Dashed ? 2 : 1;
        for (int j = 0; j < fc; j += step)
        {
            // Quad vertices go around the outline: rail 0 at j and j+1, then rail 1 at j+1 and j.
            vss.Add(res[0][j]);
            vss.Add(res[0][TriangulatorD.GetCircleIndex(j + 1, res[0].Length)]);
            vss.Add(res[1][TriangulatorD.GetCircleIndex(j + 1, res[1].Length)]);
            
            vss.Add(res[1][j]);
        }

        return vss.ToArray();
    }
    /// <summary>
    /// Approximates a disc of the given radius with 16 rim points. The disc lies in the plane
    /// spanned by forward and right = Cross(normal, forward). The method returns 8 groups of four
    /// vertices: the centre followed by three consecutive rim points. Each group therefore covers
    /// two of the 16 rim steps, for 32 vertices in all.
    /// </summary>
    static Vector3[] GetPointQuads(Vector3 center, float radius, Vector3 normal, Vector3 forward)
    {
        int steps = 16;
        Vector3 right = Vector3.Cross(normal, forward);
        List<Vector3> pts = new List<Vector3>();
        for(int i=0;i<steps;i+=2)
        {
            float ang0 = 2.0f * Mathf.PI * (i + 0) / steps;
            float ang1 = 2.0f * Mathf.PI * (i + 1) / steps;
            float ang2 = 2.0f * Mathf.PI * (i + 2) / steps;
            Vector3 p0 = center + Mathf.Sin(ang0)* radius * forward + Mathf.Cos(ang0) * radius * right;
            Vector3 p1 = center + Mathf.Sin(ang1) * radius * forward + Mathf.Cos(ang1) * radius * right;
            Vector3 p2 = center + Mathf.Sin(ang2) * radius * forward + Mathf.Cos(ang2) * radius * right;
            pts.Add(center);
            pts.Add(p0);
            pts.Add(p1);
            pts.Add(p2);
        }
        return pts.ToArray();
    }
    /// <summary>
    /// Offsets a polyline sideways by xCord along Cross(segment, normal) and by yCord along normal.
    /// Corners are mitred as in BuildContourElementByPoints, so a 90 degree corner moves by xCord /
    /// cos 45° along the bisector. The result has one point per input point. With fewer than two
    /// points, the array keeps its default zero vectors.
    /// </summary>
    public static Vector3[] GetInnerPoints( Vector3[] points, Vector3 normal, bool closed, float xCord = 0f, float yCord = 0f)
    {
        Vector3[] kPts = new Vector3[points.Length];
        if (points.Length > 2)
        {
            for (int j = 0; j < points.Length; j++)
            {
                Vector3 p0 = points[TriangulatorD.GetCircleIndex(j - 1, points.Length)];
                Vector3 p1 = points[j]; //current
                Vector3 p2 = points[TriangulatorD.GetCircleIndex(j + 1, points.Length)];
                Vector3 n0 = Vector3.Cross(p1 - p0, normal).normalized;
                Vector3 n1 = Vector3.Cross(p2 - p1, normal).normalized;
                float dt = Vector3.Dot(n0, n1);
                if (!closed && j == 0)
                {
                    kPts[j] = p1 + n1 * xCord + normal * yCord;
                }
                else if (!closed && j == points.Length - 1)
                {
                    kPts[j] = p1 + n0 * xCord + normal * yCord;
                }
                else
                {
                    if (dt == 1.0f)
                    {
                        kPts[j] = p1 + n0 * xCord + normal * yCord;
                    }
                    else if (dt == -1.0f)
                    {
                        kPts[j] = p1 + n0 * xCord + normal * yCord;
                    }
                    else
                    {
                        Vector3 midNormal = (n0 + n1).normalized;
                        float angle = Vector3.Angle(n0, n1);
                        if (angle > 179.0f)
                        {
                            kPts[j] = p1 + n0 * xCord + normal * yCord;
                        }
                        else
                        {
                            angle *= Mathf.Deg2Rad;
                            float l = Mathf.Cos(angle * 0.5f) * xCord + Mathf.Sin(angle * 0.5f) * xCord / Mathf.Tan((Mathf.PI - angle) * 0.5f);
                            kPts[j] = p1 + midNormal * l + normal * yCord;
                        }
                    }
                }

            }
        }
        else if (points.Length > 1)
        {
            Vector3 p0 = points[0];
            Vector3 p1 = points[1];
            Vector3 no = Vector3.Cross(p1 - p0, normal).normalized;
            kPts[0] = p0 + no * xCord + normal * yCord;
            kPts[1] = p1 + no * xCord + normal * yCord;
        }
        return kPts;
    }

    /// <summary>
    /// Alternative sweep of a closed profile along the path, which builds one ring per path point
    /// containing every profile point. Each ring's up is the local plane normal from
    /// GetSegmentNormal, so the profile follows curves that leave a single plane. Successive rings
    /// are re-indexed so that matching points line up along the path. Quads get flat normals and
    /// UVs from a frame along the path. Fewer than two points in either list gives null.
    /// </summary>
    public static Mesh BuildContourElementByPointsN(List<Vector3> points, List<Vector2> contourPoints, bool closed)
    {

        if (points == null || contourPoints == null || contourPoints.Count < 2 || points.Count < 2)
        {
            return null;
        }
        List<Vector3[]> innerPoints = new List<Vector3[]>();
        MeshCreator mc = new MeshCreator();
        mc.StartNew();

        if (points.Count > 2)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 p0 = points[TriangulatorD.GetCircleIndex(i - 1, points.Count)];
                Vector3 p1 = points[i]; //current
                Vector3 p2 = points[TriangulatorD.GetCircleIndex(i + 1, points.Count)];

                // upp replaces the fixed up used by BuildContourElementByPoints; the side normals
                // and the vertical offset are taken relative to it.
                Vector3 upp = GetSegmentNormal(points, i);

                Vector3[] innerCont = new Vector3[contourPoints.Count];
                for (int j = 0; j < contourPoints.Count; j++) //контуры
                {
                    Vector2 kc = contourPoints[j];
                    float xCord = -kc.x, yCord = kc.y;

                    Vector3 n0 = Vector3.Cross(p1 - p0, upp).normalized;
                    Vector3 n1 = Vector3.Cross(p2 - p1, upp).normalized;
                    
                    float dt = Vector3.Dot(n0, n1);
                    if (!closed && i == 0)
                    {
                        innerCont[j] = p1 + n1 * xCord + upp * yCord;
                    }
                    else if (!closed && i == points.Count - 1)
                    {
                        innerCont[j] = p1 + n0 * xCord + upp * yCord;
                    }
                    else
                    {
                        if (dt == 1.0f)
                        {
                            innerCont[j] = p1 + n0 * xCord + upp * yCord;
                        }
                        else if (dt == -1.0f)
                        {
                            innerCont[j] = p1 + n0 * xCord + upp * yCord;
                        }
                        else
                        {
                            Vector3 midNormal = (n0 + n1).normalized;
                            float angle = Vector3.Angle(n0, n1);
                            if (angle > 179.0f)
                            {
                                innerCont[j] = p1 + n0 * xCord + upp * yCord;
                            }
                            else
                            {
                                angle *= Mathf.Deg2Rad;
                                float l = Mathf.Cos(angle * 0.5f) * xCord + Mathf.Sin(angle * 0.5f) * xCord / Mathf.Tan((Mathf.PI - angle) * 0.5f);
                                innerCont[j] = p1 + midNormal * l + upp * yCord;
                            }
                        }
                    }

                } //конец цикла по контурам

                innerPoints.Add(innerCont);

                // Alignment: find the pair, one point from the previous ring and one from this
                // ring, whose connecting line is most nearly parallel to segment p0-p1. This
                // ring's indices are then rotated by idxN - idx0 so that the pair gets the same
                // index. Example: a best pair of previous[2] and current[5] gives shift 3, so the
                // new current[2] is the old current[5].
                if (i > 0)
                {
                    Vector3[] lastCont = innerPoints[i - 1];
                    Vector3[] curCont = innerPoints[i];

                    Vector3 dv = Vector3.Normalize(p1 - p0);
                    int idx0 = 0;
                    int idxN = 0;
                    // maxDot starts at 0, so the shift stays 0 when no pair has a positive
                    // alignment.
                    float maxDot = 0.0f;
                    for (int j = 0; j < lastCont.Length; j++)
                    {
                        for (int k = 0; k < curCont.Length; k++)
                        {
                            float dot = Mathf.Abs(Vector3.Dot(dv, Vector3.Normalize(lastCont[j] - curCont[k])));
                            if (dot > maxDot)
                            {
                                maxDot = dot;
                                idxN = k;
                                idx0 = j;
                            }
                        }
                    }
                    int shift = idxN - idx0;
                    if (shift != 0) //смещение вершин
                    {
                        List<Vector3> nContour = new List<Vector3>();
                        for (int j = 0; j < curCont.Length; j++)
                        {
                            nContour.Add(curCont[TriangulatorD.GetCircleIndex(j + shift, curCont.Length)]);
                        }
                        innerPoints[i] = nContour.ToArray();
                        curCont = innerPoints[i];
                    }


                }

            }//конец цикла по точкам кривой

        }
        else //два сегмента профиля не циклично
        {
            // A two-point path has no corner to define a plane. Up is Vector3.forward, or
            // Vector3.right when the segment runs exactly along forward, and the side normal is
            // Cross(segment, up). Example: a segment along Z switches up to right.
            Vector3[] innerCont = new Vector3[contourPoints.Count];
            Vector3[] innerCont1 = new Vector3[contourPoints.Count];
            Vector3 p0 = points[0];
            Vector3 p1 = points[1];
            Vector3 tanp = Vector3.forward;
            if(Mathf.Abs(Vector3.Dot(Vector3.Normalize(p1-p0),tanp))==1.0f)
            {
                tanp = Vector3.right;
            }
            if (Mathf.Abs(Vector3.Dot(Vector3.Normalize(p1 - p0), tanp)) == 1.0f)
            {
                tanp = Vector3.up;
            }
            Vector3 no = Vector3.Cross(p1 - p0, tanp).normalized;
            for (int j = 0; j < contourPoints.Count; j++) //контуры
            {
                Vector2 kc = contourPoints[j];
                float xCord = -kc.x, yCord = kc.y;
                innerCont[j] = p0 + no * xCord + tanp * yCord;
                innerCont1[j] = p1 + no * xCord + tanp * yCord;
            }
            innerPoints.Add(innerCont);
            innerPoints.Add(innerCont1);
        }

        // Stitching: each profile edge from j to j+1 between ring i-1 and ring i forms a quad. The
        // quad is split into p0-p1-p2 and p0-p2-p3, with one flat normal and white colours.
        for (int i = 1; i < innerPoints.Count; i++)
        {
            Vector3[] cont0 = innerPoints[i - 1];
            Vector3[] cont1 = innerPoints[i];
            Color c0, c1, c2, c3;
            c0 = c1 = Color.white; c2 = c3 = Color.white;
            for (int j = 0; j < cont0.Length; j++)
            {
                Vector3 p0 = cont0[j];
                Vector3 p1 = cont0[TriangulatorD.GetCircleIndex(j + 1, cont0.Length)];
                Vector3 p2 = cont1[TriangulatorD.GetCircleIndex(j + 1, cont1.Length)] ;
                Vector3 p3 = cont1[j];
                Vector3 n = Vector3.Cross(p1 - p0, p2 - p1).normalized;

                // UVs come from a frame that looks from p0 to p3, along the path, with the segment
                // normal as up. The frame's inverse maps each corner into it, and (local z, local
                // x) becomes the UV, so u runs along the path. The frame has no translation, so
                // UVs are absolute coordinates in the rotated frame.
                Vector3 segmentNormal = GetSegmentNormal(points, i);
                Matrix4x4 m = Matrix4x4.TRS(Vector3.zero,Quaternion.LookRotation(Vector3.Normalize(p3-p0),segmentNormal),Vector3.one);
                m = m.inverse;
                Vector3 lp = m.MultiplyPoint(p0);
                Vector2 lu = new Vector2(lp.z, lp.x);
                
                lp = m.MultiplyPoint(p1);
                Vector2 lu1 = new Vector2(lp.z, lp.x);

                lp = m.MultiplyPoint(p2);
                Vector2 lu2 = new Vector2(lp.z, lp.x);
               
                lp = m.MultiplyPoint(p3);
                Vector2 lu3 = new Vector2(lp.z, lp.x);


                mc.AddTriangle(p0, n, lu, p1, n, lu1, p2, n, lu2,c0,c1,c2);
                mc.AddTriangle(p0, n, lu, p2, n, lu2, p3, n, lu3,c0,c2,c3);
            }
        }

        return mc.Export(false,null);
    }

    /// <summary>
    /// Decides whether UI under this transform can be interacted with, following CanvasGroup rules.
    /// Groups are read from this object upward, inactive ones included. Any non-interactable group
    /// returns false, and a group with ignoreParentGroups ends the walk with its own interactable
    /// value. Example: an interactable child group with ignoreParentGroups under a non-interactable
    /// parent gives true. No groups at all gives true.
    /// </summary>
    public static bool interactableInHierarchy(this Transform _t)
    {
        CanvasGroup[] csa = _t.GetComponentsInParent<CanvasGroup>(true);
        if (csa == null) return true;
        for (int i = 0; i < csa.Length; i++)
        {
            if (csa[i].ignoreParentGroups) return csa[i].interactable;
            if (!csa[i].interactable) return false;
        }
        return true;
    }

    /// <summary>
    /// Returns a vector perpendicular to v. For any v not exactly along ±Z, this is (-y, x, 0), a
    /// quarter turn in the XY plane, whose dot with v is -x·y + y·x = 0. Along Z that vector would
    /// be zero, so (-z, 0, x) is used instead. The result is not normalized: (1,1,1) gives (-0.577,
    /// 0.577, 0), of length about 0.816.
    /// </summary>
    public static Vector3 CrossVector(this Vector3 v)
    {
        v = Vector3.Normalize(v);

        if (Mathf.Abs(Vector3.Dot(v, Vector3.forward))<1.0f)
        {
            return new Vector3(-v.y, v.x, 0.0f);
        } else if (Mathf.Abs(Vector3.Dot(v, Vector3.up)) < 1.0f)
        {
            return new Vector3(-v.z, 0.0f, v.x);
        } else
        {
            return new Vector3(0.0f, -v.z, v.y);
        }
    }

    /// <summary>
    /// Returns the unit normal of the plane through points[idx], its predecessor and the first
    /// following point not collinear with them. Up to Count - 1 following points are tried, while
    /// the predecessor stays fixed. A path with no turn gives Vector3.up. Example: (0,0,0),
    /// (1,0,0), (1,0,1) at idx 1 give Cross((1,0,0), (0,0,1)) = (0,-1,0).
    /// </summary>
    public static Vector3 GetSegmentNormal(List<Vector3> points, int idx = 0)
    {
        Vector3 prev = points[TriangulatorD.GetCircleIndex(idx - 1, points.Count)];
        Vector3 pt = points[idx];
        Vector3 next;

        int j = 0;
        while (true)
        {
            next = points[TriangulatorD.GetCircleIndex(idx + j + 1, points.Count)];
            if (j >= points.Count - 1)
            {
                return Vector3.up;
            }

            if (Mathf.Abs(Vector3.Dot(Vector3.Normalize(pt - prev), Vector3.Normalize(next - pt))) < 1.0f)
            {
                return Vector3.Normalize(Vector3.Cross(pt - prev, next - pt));
            }

            j++;
        }
    }

    /// <summary>
    /// Projects x onto the plane through o with normal n. d is the plane constant -n·o, and dist =
    /// n·(o - x) is the signed distance from x to the plane along n, which is exact when n has unit
    /// length. Example: n = (0,1,0), o = (0,2,0) and x = (3,5,1) give dist -3 and the point
    /// (3,2,1).
    /// </summary>
    public static Vector3 ProjectPointOnPlane(Vector3 x, Vector3 n, Vector3 o)
    {
        float d = -(n.x * o.x + n.y * o.y + n.z * o.z);
        float dist = -Vector3.Dot(n, x) - d;
        return x + dist * n;
    }

    /// <summary>
    /// Coroutine, run through StartCoroutine, that writes cylindrical UVs around the up axis. It
    /// waits one frame before reading vertices and one after each vertex, logging each. A mesh of N
    /// vertices therefore takes N + 1 frames, and mesh.uv is set only after the last. u is the
    /// angle from right in radians times the radial distance, i.e. an arc length. v is the length
    /// of the projection on up, which is unsigned. A null mesh ends the coroutine at once.
    /// </summary>
    public static IEnumerator SetCilynderMapping (Mesh mesh, Vector3 up, Vector3 right, float radius)
    {
        if (mesh == null) yield break;
        Vector2[] uvs = new Vector2[mesh.vertexCount];
        Vector3 forw = Vector3.Cross(up, right);
        yield return null;
        Vector3[] vertices = mesh.vertices;
        for(int i=0;i<mesh.vertexCount;i++)
        {
            Vector3 vp = vertices[i];
            // hsign, the side of the forward axis, chooses between ang and 360 - ang so that u
            // covers the full turn.
            float hsign = Mathf.Sign(Vector3.Dot(vp, forw));
            Vector3 proj0 = Vector3.Project(vp, right);
            Vector3 proj1 = Vector3.Project(vp, forw);
            // pp0 stores the signed right and forward components as its x and z. Example: up
            // (0,1,0) and right (1,0,0) make forw (0,0,-1). Vertex (0,0,-2) then gives pp0
            // (0,0,2), ang 90 and u = 90 · 2 · Deg2Rad, about 3.14.
            Vector3 pp0 = new Vector3(proj0.magnitude * Mathf.Sign( Vector3.Dot(vp,right)), 0.0f, proj1.magnitude* hsign);

            float ang = Vector3.Angle(right, pp0);
            if(hsign<0.0f)
            {
                ang = 360.0f - ang;
            }
            float u = ang * pp0.magnitude * Mathf.Deg2Rad;
            float v = Vector3.Magnitude(Vector3.Project(vp,up));
            uvs[i] = new Vector2(u, v);
            Debug.LogFormat("an {0},        x {1}, v {2}, vp {3}",ang,proj0.magnitude,vp.ToString("f3"),pp0.ToString("f3"));
            Debug.LogFormat("uv {0}", uvs[i].ToString("f3"));
            yield return null;
        }
        mesh.uv = uvs;
    }

    /// <summary>
    /// Writes UVs per triangle. A TRS matrix built from the object's world position, a rotation
    /// looking along the triangle's face normal and its lossy scale transforms each corner, and the
    /// result's x and y become that corner's UV. Vertices shared by several triangles keep the UV
    /// of the last triangle visited, and vertices used by no triangle stay (0,0). The UVs go to
    /// sharedMesh, so every object using that mesh sees them.
    /// </summary>
    public static void SetWorldMapping(this MeshFilter mf)
    {
        Vector2[] uvs = new Vector2[mf.sharedMesh.vertices.Length];
        int[] ts = mf.sharedMesh.triangles;
        Vector3[] vs = mf.sharedMesh.vertices;

        Matrix4x4 m = new Matrix4x4();
        for (int i = 0; i < ts.Length; i += 3)
        {
            m.SetTRS(mf.transform.position, Quaternion.LookRotation(Vector3.Cross(vs[ts[i + 1]] - vs[ts[i]], vs[ts[i + 2]] - vs[ts[i + 1]]).normalized), mf.transform.lossyScale);
            Vector3 p0 = m.MultiplyPoint3x4(vs[ts[i]]);
            Vector3 p1 = m.MultiplyPoint3x4(vs[ts[i + 1]]);
            Vector3 p2 = m.MultiplyPoint3x4(vs[ts[i + 2]]);

            uvs[ts[i]] = new Vector2(p0.x, p0.y);
            uvs[ts[i + 1]] = new Vector2(p1.x, p1.y);
            uvs[ts[i + 2]] = new Vector2(p2.x, p2.y);
        }

        mf.sharedMesh.uv = uvs;
    }

    /// <summary>
    /// Applies SetWorldMapping when go has a MeshFilter; otherwise nothing happens.
    /// </summary>
    public static void SetWorldMapping(GameObject go)
    {
        MeshFilter mf = go.GetComponent<MeshFilter>();
        if (mf != null)
        {
            SetWorldMapping(mf);
        }
    }

    /// <summary>
    /// Maps a mesh-local vertex position to a UV.
    /// </summary>
    public delegate Vector2 MappingFunction(Vector3 v);

    /// <summary>
    /// Writes UVs to the shared mesh by passing every vertex through map. The default map returns
    /// (-x, y), so vertex (1,2,3) gives (-1,2). Objects without a MeshFilter or a mesh are skipped.
    /// </summary>
    public static void SetLocalXYPlaneMapping(GameObject go, MappingFunction map = null)
    {
        if(map==null)
        {
            map = new MappingFunction((Vector3 v) => { return new Vector2(-v.x, v.y); });
        }
        MeshFilter mf = go.GetComponent<MeshFilter>();
        if(mf!=null)
        {
            Mesh m = mf.sharedMesh;
            if(m!=null)
            {
                Vector3[] vs = m.vertices;
                Vector2[] uvs = new Vector2[vs.Length];
                for (int i = 0; i < vs.Length; i++)
                {
                    uvs[i] = map(vs[i]);
                }

                m.uv = uvs;
            }
        }
    }

    /// <summary>
    /// Planar UVs: each corner is transformed by a matrix with translation o and rotation
    /// LookRotation(n), and its x and y become the UV. Example: n = Vector3.forward and o = zero
    /// give the identity, so the UV is the local vertex's (x, y). Because vertices are visited by
    /// triangle, those used by no triangle stay (0,0). The result is written to the shared mesh.
    /// </summary>
    public static void SetPlaneMapping(GameObject go, Vector3 n, Vector3 o)
    {
        MeshFilter mf = go.GetComponent<MeshFilter>();
        if (mf != null)
        {
            Vector2[] uvs = new Vector2[mf.sharedMesh.vertices.Length];
            int[] ts = mf.sharedMesh.triangles;
            Vector3[] vs = mf.sharedMesh.vertices;

            Matrix4x4 m = new Matrix4x4();
            for (int i = 0; i < ts.Length; i += 3)
            {
                m.SetTRS(o,Quaternion.LookRotation(n),Vector3.one);
                Vector3 p0 = m.MultiplyPoint3x4(vs[ts[i]]);
                Vector3 p1 = m.MultiplyPoint3x4(vs[ts[i + 1]]);
                Vector3 p2 = m.MultiplyPoint3x4(vs[ts[i + 2]]);

                uvs[ts[i]] = new Vector2(p0.x, p0.y);
                uvs[ts[i + 1]] = new Vector2(p1.x, p1.y);
                uvs[ts[i + 2]] = new Vector2(p2.x, p2.y);
            }

            mf.sharedMesh.uv = uvs;
        }
    }

    /// <summary>
    /// Splits every multi-submesh MeshFilter in go and its active children into one child object
    /// per submesh, named sub_&lt;index&gt;_&lt;object&gt;. Each child gets its own extracted mesh
    /// and one material. Afterwards the original filter and renderer are destroyed, which is
    /// deferred to the end of the frame.
    /// </summary>
    public static void DropMultimaterials(GameObject go)
    {
        MeshFilter[] mfs = go.GetComponentsInChildren<MeshFilter>();
        foreach(MeshFilter mf in mfs)
        {
            MeshRenderer mr = mf.gameObject.GetComponent<MeshRenderer>();
            if (mf != null && mf.sharedMesh != null && mf.sharedMesh.subMeshCount>1)
            {
                for(int j=0;j< mf.sharedMesh.subMeshCount;j++)
                {
                    Mesh sub = GetSubMesh(mf.sharedMesh, j);
                    if(sub!=null)
                    {
                        Material mat = null;
                        // Material choice: the renderer's material at the submesh index, or its
                        // first material when it has fewer materials than that. With no renderer,
                        // a new material is created with a fixed custom shader.
                        if(mr!=null && mr.sharedMaterials!=null)
                        {
                            if (j < mr.sharedMaterials.Length)
                            {
                                mat = mr.sharedMaterials[j];
                            } else
                            {
                                mat = mr.sharedMaterial;
                            }
                        } else
                        {
                            mat = new Material(Shader.Find("Custom/Lightmapped_Diffuse_Rotation"));
                        }
                        GameObject nGO = new GameObject(string.Format("sub_{0}_{1}",j,mf.gameObject.name));
                        // The child sits at identity under the original object. The extracted mesh
                        // keeps its local vertex coordinates, so it stays where it was drawn.
                        nGO.transform.parent = mf.gameObject.transform;
                        nGO.transform.localPosition = Vector3.zero;
                        nGO.transform.localRotation = Quaternion.identity;
                        nGO.transform.localScale = Vector3.one;

                        MeshFilter nmf = nGO.AddComponent<MeshFilter>();
                        MeshRenderer nmr = nGO.AddComponent<MeshRenderer>();
                        nmf.sharedMesh = sub;
                        nmr.material = mat;
                    }
                }
                Object.Destroy(mf);
                Object.Destroy(mr);
            }
        }
    }

    /// <summary>
    /// Copies one submesh into a standalone mesh that holds only the vertices that submesh uses.
    /// The vertices are renumbered in order of first use through dd, which maps each old index to
    /// its new one. Example: triangles (5,7,9, 7,9,11) give vertices 5,7,9,11 and indices (0,1,2,
    /// 1,2,3). Returns null for a null mesh or an index past the last submesh.
    /// </summary>
    public static Mesh GetSubMesh(Mesh ms, int subIdx)
    {
        if (ms == null || subIdx >= ms.subMeshCount) return null;
        Mesh res = new Mesh();
        res.name = string.Format("sub_{0}_{1}", subIdx, ms.name);
        int[] tris = ms.GetTriangles(subIdx);

        Dictionary<int,int> dd = new Dictionary<int, int>();
        List<Vector3> vs = new List<Vector3>();
        List<Vector3> ns = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<Vector2> uv2 = new List<Vector2>();
        List<int> tlist = new List<int>();

        // Vertex attributes are read from a MeshContainer built from ms.
        MeshContainer mc = new MeshContainer(ms);

        for(int i=0;i<tris.Length;i+=3)
        {
            int idx0 = tris[i];
            int idx1 = tris[i+1];
            int idx2 = tris[i+2];

            if(dd.ContainsKey(idx0))
            {
                tlist.Add(dd[idx0]);
            } else
            {
                vs.Add(mc.vertices[idx0]);
                ns.Add(mc.normals[idx0]);
                // UV and UV2 are copied only when the source has an entry at that index, so a mesh
                // without UV2 yields an empty UV2 array.
                if(idx0< mc.uv.Length)
                    uv.Add(mc.uv[idx0]);
                if(idx0< mc.uv2.Length)
                    uv2.Add(mc.uv2[idx0]);

                int newidx = vs.Count - 1;
                tlist.Add(newidx);
                dd.Add(idx0, newidx);
            }

            if (dd.ContainsKey(idx1))
            {
                tlist.Add(dd[idx1]);
            }
            else
            {
                vs.Add(mc.vertices[idx1]);
                ns.Add(mc.normals[idx1]);
                if(idx1< mc.uv.Length)
                    uv.Add(mc.uv[idx1]);
                if(idx1 < mc.uv2.Length)
                    uv2.Add(mc.uv2[idx1]);

                int newidx = vs.Count - 1;
                tlist.Add(newidx);
                dd.Add(idx1, newidx);
            }

            if (dd.ContainsKey(idx2))
            {
                tlist.Add(dd[idx2]);
            }
            else
            {
                vs.Add(mc.vertices[idx2]);
                ns.Add(mc.normals[idx2]);
                if(idx2 < mc.uv.Length)
                    uv.Add(mc.uv[idx2]);
                if(idx2 < mc.uv2.Length)
                    uv2.Add(mc.uv2[idx2]);
                int newidx = vs.Count - 1;
                tlist.Add(newidx);
                dd.Add(idx2, newidx);
            }
        }

        res.vertices = vs.ToArray();
        res.normals = ns.ToArray();
        res.triangles = tlist.ToArray();
        res.uv = uv.ToArray();
        res.uv2 = uv2.ToArray();
        // The copied normals are replaced by normals recalculated from the new triangles.
        res.RecalculateNormals();
        res.RecalculateBounds();

        return res;

    }
}
