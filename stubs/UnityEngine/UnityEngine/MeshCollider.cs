// Stand-in for Unity's MeshCollider (UnityEngine): the triangles of a mesh that Physics queries hit (front faces, as Unity does by default).
using System;

namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        Mesh mesh;
        public Mesh sharedMesh { get => mesh ??= GetComponent<MeshFilter>()?.sharedMesh; set => mesh = value; }   // added beside a MeshFilter, it takes its mesh
        public bool convex { get; set; }

        public override Bounds bounds => sharedMesh != null ? Renderer.TransformBounds(sharedMesh.bounds, transform.localToWorldMatrix) : new Bounds(transform.position, Vector3.zero);

        internal override bool RaycastShape(Ray ray, float maxDistance, float inflate, out RaycastHit hit)
        {
            hit = default;
            var mesh = sharedMesh;
            if (mesh == null) return false;
            var m = transform.localToWorldMatrix;
            if (convex)
            {
                // convex colliders: the mesh's box (a fair stand-in for the hull)
                var b = mesh.bounds;
                return RaycastLocalBox(ray, maxDistance, b.center, b.extents + Vector3.one * inflate, out hit);
            }
            // sphere sweeps against triangles: the centre ray (the radius is left out)
            var wb = bounds;
            wb.Expand(0.001f);
            if (!wb.IntersectRay(ray, out float bd) || bd > maxDistance) return false;
            var verts = mesh.vertices;
            var wv = new Vector3[verts.Length];
            for (int i = 0; i < verts.Length; i++) wv[i] = m.MultiplyPoint3x4(verts[i]);
            var uv = mesh.uv;
            float best = maxDistance;
            bool found = false;
            int triBase = 0;
            for (int s = 0; s < mesh.subMeshCount; s++)
            {
                var tri = mesh.GetTriangles(s);
                for (int i = 0; i + 2 < tri.Length; i += 3)
                {
                    Vector3 a = wv[tri[i]], b = wv[tri[i + 1]], c = wv[tri[i + 2]];
                    if (IntersectTriangle(ray, a, b, c, out float t, out float u, out float v) && t <= best)
                    {
                        best = t; found = true;
                        hit.m_Distance = t;
                        hit.m_Point = ray.GetPoint(t);
                        hit.m_Normal = Vector3.Cross(b - a, c - a).normalized;
                        hit.m_Triangle = (triBase + i) / 3;
                        if (uv.Length == verts.Length) hit.m_UV = uv[tri[i]] * (1f - u - v) + uv[tri[i + 1]] * u + uv[tri[i + 2]] * v;
                    }
                }
                triBase += tri.Length;
            }
            return found;
        }

        // Möller–Trumbore, front faces only (Unity's winding: clockwise seen from the front)
        static bool IntersectTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float t, out float u, out float v)
        {
            t = u = v = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            // Unity's front face normal is Cross(b-a, c-a); the ray must come against it
            if (det < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = ray.origin - a;
            u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            v = Vector3.Dot(ray.direction, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }
    }
}
