// Stand-in helper for Unity's built-in primitive meshes (UnityEngine): builds the meshes of GameObject.CreatePrimitive.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Primitives
    {
        internal static Mesh Create(PrimitiveType type)
        {
            var m = new Mesh { name = type.ToString() };
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                    {
                        Vector3 a = new Vector3(n.y, n.z, n.x), b = Vector3.Cross(n, a);
                        int s = v.Count;
                        v.Add((n - a - b) * 0.5f); v.Add((n - a + b) * 0.5f); v.Add((n + a + b) * 0.5f); v.Add((n + a - b) * 0.5f);
                        uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(1, 0));
                        t.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
                    }
                    break;
                case PrimitiveType.Quad:
                    v.AddRange(new[] { new Vector3(-0.5f, -0.5f), new Vector3(0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f) });
                    uv.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) });
                    t.AddRange(new[] { 0, 3, 1, 3, 0, 2 });
                    break;
                case PrimitiveType.Plane:
                    for (int z = 0; z <= 10; z++)
                        for (int x = 0; x <= 10; x++) { v.Add(new Vector3(5f - x, 0f, 5f - z)); uv.Add(new Vector2(x / 10f, z / 10f)); }
                    for (int z = 0; z < 10; z++)
                        for (int x = 0; x < 10; x++)
                        {
                            int i = z * 11 + x;
                            t.AddRange(new[] { i, i + 11, i + 1, i + 1, i + 11, i + 12 });
                        }
                    break;
                default:
                    // sphere, capsule and cylinder as a lat-long body
                    int rings = 16, segs = 24;
                    for (int r = 0; r <= rings; r++)
                    {
                        float phi = Mathf.PI * r / rings;
                        for (int s = 0; s <= segs; s++)
                        {
                            float th = 2f * Mathf.PI * s / segs;
                            float y = Mathf.Cos(phi), rad = Mathf.Sin(phi);
                            Vector3 p;
                            if (type == PrimitiveType.Sphere) p = new Vector3(rad * Mathf.Cos(th), y, rad * Mathf.Sin(th)) * 0.5f;
                            else if (type == PrimitiveType.Capsule) p = new Vector3(rad * Mathf.Cos(th) * 0.5f, y * 0.5f + (y > 0 ? 0.5f : -0.5f), rad * Mathf.Sin(th) * 0.5f);
                            else p = new Vector3(Mathf.Cos(th) * 0.5f * (r == 0 || r == rings ? 0f : 1f), y >= 0 ? 1f : -1f, Mathf.Sin(th) * 0.5f * (r == 0 || r == rings ? 0f : 1f));
                            v.Add(p); uv.Add(new Vector2((float)s / segs, 1f - (float)r / rings));
                        }
                    }
                    for (int r = 0; r < rings; r++)
                        for (int s = 0; s < segs; s++)
                        {
                            int i = r * (segs + 1) + s;
                            t.AddRange(new[] { i, i + 1, i + segs + 1, i + 1, i + segs + 2, i + segs + 1 });
                        }
                    break;
            }
            m.vertices = v.ToArray();
            m.uv = uv.ToArray();
            m.triangles = t.ToArray();
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
