// Stand-in for the trigger events of Unity's physics step (UnityEngine): after each fixed step's FixedUpdate, OnTriggerEnter
// and OnTriggerExit go to the scripts of both objects of each pair of active colliders that began or stopped overlapping,
// where one of the two is a trigger and one has a Rigidbody (Unity's rule; every layer collides with every other).
// Overlap: the bounds meet and the shapes share a point (alternate closest points; a mesh collider by its triangles).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class PhysicsTriggers
    {
        static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        internal static void Step()
        {
            Collider[] all;
            lock (Collider.s_All) all = Collider.s_All.Where(c => c.IsQueryable).ToArray();
            var bodies = all.Select(c => c.GetComponentInParent<Rigidbody>()).ToArray();
            var bounds = all.Select(c => c.bounds).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            {
                if (bodies[i] == null) continue;
                for (int j = 0; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (i == j || !(a.isTrigger || b.isTrigger) || bodies[j] == bodies[i]) continue;
                    if (bodies[j] != null && j < i) continue;   // each pair of bodies once
                    if (bounds[i].Intersects(bounds[j]) && Overlap(a, b)) now.Add((a, b));
                }
            }
            foreach (var pair in now)
                if (!s_Touching.Contains(pair)) Send(pair, "OnTriggerEnter");
            foreach (var pair in s_Touching)
                if (!now.Contains(pair) && pair.Item1.IsQueryable && pair.Item2.IsQueryable) Send(pair, "OnTriggerExit");
            s_Touching = now;
            s_Triangles.Clear();
        }

        static void Send((Collider a, Collider b) pair, string message)
        {
            Messages.Send(pair.a.gameObject, message, pair.b);
            if (pair.b.IsQueryable) Messages.Send(pair.b.gameObject, message, pair.a);
        }

        static bool Overlap(Collider a, Collider b)
        {
            Vector3 x = a.bounds.center;
            float gap = float.MaxValue;
            for (int i = 0; i < 16; i++)
            {
                Vector3 y = Closest(b, x), next = Closest(a, y);
                float d = (next - y).sqrMagnitude;
                if (d < 1e-8f) return true;
                if (d > gap * 0.98f) return false;   // no longer nearing: apart
                gap = d;
                x = next;
            }
            return false;
        }

        // a mesh collider's triangles in world space, for this step
        static readonly Dictionary<Collider, Vector3[]> s_Triangles = new Dictionary<Collider, Vector3[]>();

        static Vector3 Closest(Collider c, Vector3 p)
        {
            if (!(c is MeshCollider mc) || mc.convex || mc.sharedMesh == null) return c.ClosestPoint(p);
            if (!s_Triangles.TryGetValue(c, out var t))
            {
                var mesh = mc.sharedMesh;
                var m = c.transform.localToWorldMatrix;
                var v = mesh.vertices;
                var list = new List<Vector3>();
                for (int s = 0; s < mesh.subMeshCount; s++)
                    foreach (int i in mesh.GetTriangles(s)) list.Add(m.MultiplyPoint3x4(v[i]));
                s_Triangles[c] = t = list.ToArray();
            }
            Vector3 best = c.transform.position;
            float bestD = float.MaxValue;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 q = OnTriangle(p, t[i], t[i + 1], t[i + 2]);
                float d = (q - p).sqrMagnitude;
                if (d < bestD) { bestD = d; best = q; }
            }
            return best;
        }

        // the point of triangle abc nearest to p (Ericson, Real-Time Collision Detection 5.1.5)
        static Vector3 OnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }
}
