// Stand-in for Unity's Physics (UnityEngine): ray, line, sphere and box queries against the colliders of active GameObjects, honouring layer masks and triggers; there is no simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static bool queriesHitTriggers { get; set; } = true;

        static IEnumerable<Collider> Candidates(int layerMask)
        {
            bool triggers = queriesHitTriggers;
            Collider[] all;
            lock (Collider.s_All) all = Collider.s_All.ToArray();
            foreach (var c in all)
            {
                if (!c.IsQueryable) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !triggers) continue;
                yield return c;
            }
        }

        static List<RaycastHit> Cast(Ray ray, float maxDistance, float radius, int layerMask)
        {
            var hits = new List<RaycastHit>();
            if (ray.direction.sqrMagnitude < 1e-12f) return hits;
            if (float.IsInfinity(maxDistance) || float.IsNaN(maxDistance)) maxDistance = float.MaxValue;
            foreach (var c in Candidates(layerMask))
                if (c.RaycastShape(ray, maxDistance, radius, out var h))
                {
                    h.m_Collider = c;
                    if (radius > 0f) h.m_Point -= h.m_Normal * radius;
                    hits.Add(h);
                }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        // ---- Raycast ----
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray, out _, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hits = Cast(ray, maxDistance, 0f, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => Cast(ray, maxDistance, 0f, DefaultRaycastLayers).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => Cast(ray, maxDistance, 0f, layerMask).ToArray();
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Cast(new Ray(origin, direction), maxDistance, 0f, layerMask).ToArray();

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) => Fill(Cast(ray, maxDistance, 0f, layerMask), results);

        // ---- sphere casts ----
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(new Ray(origin, direction), radius, out hitInfo, maxDistance, layerMask);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hits = Cast(ray, maxDistance, Math.Max(0f, radius), layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) =>
            Cast(new Ray(origin, direction), maxDistance, Math.Max(0f, radius), layerMask).ToArray();
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance, int layerMask) =>
            Fill(Cast(ray, maxDistance, Math.Max(0f, radius), layerMask), results);

        // ---- box casts: the box is swept in steps and tested against each collider's bounds ----
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 1e-12f) return hits.ToArray();
            if (float.IsInfinity(maxDistance)) maxDistance = 10000f;
            var box = Renderer.TransformBounds(new Bounds(Vector3.zero, halfExtents * 2f), Matrix4x4.Rotate(orientation));
            float minHalf = Math.Max(0.01f, Math.Min(box.extents.x, Math.Min(box.extents.y, box.extents.z)));
            int steps = Mathf.Clamp(Mathf.CeilToInt(maxDistance / minHalf), 1, 200);
            foreach (var c in Candidates(layerMask))
            {
                var cb = c.bounds;
                for (int i = 0; i <= steps; i++)
                {
                    float d = maxDistance * i / steps;
                    var b = new Bounds(center + dir * d, box.size);
                    if (!b.Intersects(cb)) continue;
                    var h = new RaycastHit { m_Collider = c, m_Distance = d, m_Normal = -dir };
                    h.m_Point = i == 0 ? Vector3.zero : c.ClosestPoint(b.center);
                    hits.Add(h);
                    break;
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // ---- overlaps ----
        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Candidates(layerMask).Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
    }
}
