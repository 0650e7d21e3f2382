// Stand-in for Unity's Collider (UnityEngine): base of the shapes that Physics queries hit; each shape does its own ray and overlap tests.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();
        bool m_Enabled = true;

        public Collider() { lock (s_All) s_All.Add(this); }

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal bool IsQueryable => m_Enabled && !m_Destroyed && m_GameObject != null && !m_GameObject.m_Destroyed && m_GameObject.activeInHierarchy;

        // ray in world space with normalized direction; fills hit (without collider) when it hits within maxDistance
        internal virtual bool RaycastShape(Ray ray, float maxDistance, float inflate, out RaycastHit hit)
        {
            hit = default;
            return false;
        }
        internal virtual Vector3 ClosestPointShape(Vector3 position) => bounds.ClosestPoint(position);

        public Vector3 ClosestPoint(Vector3 position) => ClosestPointShape(position);

        // ray against a box given by center and half sizes in the collider's local space
        internal bool RaycastLocalBox(Ray ray, float maxDistance, Vector3 center, Vector3 half, out RaycastHit hit)
        {
            hit = default;
            var toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
            Vector3 mn = center - half, mx = center + half;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmax < 0f || axis < 0) return false;
            if (tmin < 0f) return false; // starting inside: Unity's raycasts don't hit from inside a collider
            if (tmin > maxDistance) return false;
            Vector3 ln = Vector3.zero; ln[axis] = sign;
            hit.m_Distance = tmin;
            hit.m_Point = ray.origin + ray.direction * tmin;
            hit.m_Normal = transform.localToWorldMatrix.inverse.transpose.MultiplyVector(ln).normalized;
            return true;
        }

        // ray against a world-space sphere
        internal static bool RaycastSphere(Ray ray, float maxDistance, Vector3 c, float r, out RaycastHit hit)
        {
            hit = default;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction);
            float cc = Vector3.Dot(oc, oc) - r * r;
            if (cc < 0f) return false; // inside
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float t = -b - (float)System.Math.Sqrt(disc);
            if (t < 0f || t > maxDistance) return false;
            hit.m_Distance = t;
            hit.m_Point = ray.GetPoint(t);
            hit.m_Normal = (hit.m_Point - c).normalized;
            return true;
        }
    }
}
