// Stand-in for Unity's SphereCollider (UnityEngine): a sphere (radius scaled by the largest scale axis) that Physics queries hit.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * System.Math.Max(System.Math.Abs(s.x), System.Math.Max(System.Math.Abs(s.y), System.Math.Abs(s.z))); }
        }
        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * WorldRadius * 2f);

        internal override bool RaycastShape(Ray ray, float maxDistance, float inflate, out RaycastHit hit) =>
            RaycastSphere(ray, maxDistance, WorldCenter, WorldRadius + inflate, out hit);
        internal override Vector3 ClosestPointShape(Vector3 position)
        {
            Vector3 c = WorldCenter, d = position - c;
            float r = WorldRadius;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }
    }
}
