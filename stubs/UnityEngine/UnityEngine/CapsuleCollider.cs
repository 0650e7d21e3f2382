// Stand-in for Unity's CapsuleCollider (UnityEngine): a capsule along the X, Y or Z axis that Physics queries hit.
using System;

namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal void WorldSegment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            float ax = Math.Abs(s[direction]);
            float other = direction == 0 ? Math.Max(Math.Abs(s.y), Math.Abs(s.z)) : direction == 1 ? Math.Max(Math.Abs(s.x), Math.Abs(s.z)) : Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            r = radius * other;
            float halfLine = Math.Max(0f, height * ax * 0.5f - r);
            Vector3 axis = Vector3.zero; axis[direction] = 1f;
            Vector3 c = transform.TransformPoint(center);
            Vector3 dir = transform.TransformDirection(axis).normalized;
            a = c - dir * halfLine;
            b = c + dir * halfLine;
        }

        public override Bounds bounds
        {
            get
            {
                WorldSegment(out var a, out var b, out float r);
                var bb = new Bounds(a, Vector3.one * r * 2f);
                bb.Encapsulate(new Bounds(b, Vector3.one * r * 2f));
                return bb;
            }
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, float inflate, out RaycastHit hit)
        {
            WorldSegment(out var a, out var b, out float r);
            r += inflate;
            hit = default;
            bool found = false;
            float best = float.MaxValue;
            // the cylinder part
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 > 1e-12f)
            {
                Vector3 ao = ray.origin - a;
                Vector3 axis = ab / (float)Math.Sqrt(len2);
                Vector3 dPerp = ray.direction - axis * Vector3.Dot(ray.direction, axis);
                Vector3 oPerp = ao - axis * Vector3.Dot(ao, axis);
                float qa = Vector3.Dot(dPerp, dPerp), qb = 2f * Vector3.Dot(dPerp, oPerp), qc = Vector3.Dot(oPerp, oPerp) - r * r;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f && qc > 0f)
                {
                    float t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                    if (t >= 0f && t <= maxDistance)
                    {
                        Vector3 p = ray.GetPoint(t);
                        float proj = Vector3.Dot(p - a, axis);
                        if (proj >= 0f && proj * proj <= len2)
                        {
                            best = t; found = true;
                            hit.m_Distance = t; hit.m_Point = p; hit.m_Normal = (p - (a + axis * proj)).normalized;
                        }
                    }
                }
            }
            foreach (var c in new[] { a, b })
                if (RaycastSphere(ray, maxDistance, c, r, out var sh) && sh.m_Distance < best) { best = sh.m_Distance; hit = sh; found = true; }
            return found;
        }
        internal override Vector3 ClosestPointShape(Vector3 position)
        {
            WorldSegment(out var a, out var b, out float r);
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(position - a, ab) / ab.sqrMagnitude) : 0f;
            Vector3 c = a + ab * t, d = position - c;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }
    }
}
