// Stand-in for the MeshExtrusion community script: makes a closed solid ("cap") by sweeping a flat outline or a flat mesh
// along a vector: the face at the start, the face at the end, and the side walls along the outline.
using System.Collections.Generic;
using UnityEngine;

public static class MeshExtrusion
{
    // Solid from a flat outline (world points, in order) swept by extrusion.
    public static GameObject CreateCapSimple(string name, List<Vector3> contour, Vector3 extrusion, Material material)
    {
        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        if (contour != null && contour.Count >= 3)
        {
            Vector3 normal = extrusion.sqrMagnitude > 0f ? extrusion.normalized : Vector3.up;
            Vector3 axisU = Vector3.Cross(normal, Mathf.Abs(normal.x) < 0.9f ? Vector3.right : Vector3.forward).normalized;
            Vector3 axisV = Vector3.Cross(normal, axisU);
            var flat = new Vector2[contour.Count];
            for (int i = 0; i < contour.Count; i++)
                flat[i] = new Vector2(Vector3.Dot(contour[i], axisU), Vector3.Dot(contour[i], axisV));
            int[] face = new Triangulator(flat).Triangulate();

            var faceTriangles = new List<int[]>();
            for (int i = 0; i + 2 < face.Length; i += 3)
                faceTriangles.Add(new[] { face[i], face[i + 1], face[i + 2] });
            Build(contour, faceTriangles, BoundaryOf(faceTriangles), extrusion, vertices, triangles);
        }
        return MakeObject(name, vertices, triangles, material);
    }

    // Solid from the mesh of a flat surface (in world space) swept by extrusion.
    public static GameObject CreateCap(string name, MeshFilter source, Vector3 extrusion, Material material)
    {
        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        Mesh mesh = source != null ? source.sharedMesh : null;
        if (mesh != null)
        {
            Matrix4x4 toWorld = source.transform.localToWorldMatrix;
            var points = new List<Vector3>();
            foreach (var v in mesh.vertices)
                points.Add(toWorld.MultiplyPoint3x4(v));
            int[] tris = mesh.triangles;
            var faceTriangles = new List<int[]>();
            for (int i = 0; i + 2 < tris.Length; i += 3)
                faceTriangles.Add(new[] { tris[i], tris[i + 1], tris[i + 2] });
            Build(points, faceTriangles, BoundaryOf(faceTriangles), extrusion, vertices, triangles);
        }
        return MakeObject(name, vertices, triangles, material);
    }

    // Edges used by one triangle only, in that triangle's direction.
    static List<KeyValuePair<int, int>> BoundaryOf(List<int[]> faceTriangles)
    {
        var count = new Dictionary<long, int>();
        long Key(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
        foreach (var t in faceTriangles)
            for (int e = 0; e < 3; e++)
            {
                long k = Key(t[e], t[(e + 1) % 3]);
                count[k] = count.TryGetValue(k, out int c) ? c + 1 : 1;
            }
        var boundary = new List<KeyValuePair<int, int>>();
        foreach (var t in faceTriangles)
            for (int e = 0; e < 3; e++)
            {
                int a = t[e], b = t[(e + 1) % 3];
                if (count[Key(a, b)] == 1)
                    boundary.Add(new KeyValuePair<int, int>(a, b));
            }
        return boundary;
    }

    static void Build(List<Vector3> points, List<int[]> faceTriangles, List<KeyValuePair<int, int>> boundary, Vector3 extrusion,
        List<Vector3> vertices, List<int> triangles)
    {
        // Unity's face normal of (a, b, c) is Cross(b - a, c - a); every face of the solid is wound so that it looks outward.
        Vector3 faceNormal = Vector3.zero;
        foreach (var t in faceTriangles)
            faceNormal += Vector3.Cross(points[t[1]] - points[t[0]], points[t[2]] - points[t[0]]);
        bool alongExtrusion = Vector3.Dot(faceNormal, extrusion) > 0f;

        int n = points.Count;
        foreach (var p in points) vertices.Add(p);
        foreach (var p in points) vertices.Add(p + extrusion);

        foreach (var t in faceTriangles)
        {
            // The start face looks against the extrusion, the end face along it.
            if (alongExtrusion)
            {
                triangles.AddRange(new[] { t[0], t[2], t[1] });
                triangles.AddRange(new[] { t[0] + n, t[1] + n, t[2] + n });
            }
            else
            {
                triangles.AddRange(new[] { t[0], t[1], t[2] });
                triangles.AddRange(new[] { t[0] + n, t[2] + n, t[1] + n });
            }
        }

        foreach (var edge in boundary)
        {
            int a = edge.Key, b = edge.Value;
            int start = vertices.Count;
            vertices.Add(points[a]);
            vertices.Add(points[b]);
            vertices.Add(points[b] + extrusion);
            vertices.Add(points[a] + extrusion);
            if (alongExtrusion)
                triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
            else
                triangles.AddRange(new[] { start, start + 2, start + 1, start, start + 3, start + 2 });
        }
    }

    static GameObject MakeObject(string name, List<Vector3> vertices, List<int> triangles, Material material)
    {
        var go = new GameObject(name);
        var mesh = new Mesh { name = name };
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = material;
        return go;
    }
}
