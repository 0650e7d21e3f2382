// Stand-in for Unity's BoxCollider (UnityEngine): an oriented box that Physics queries hit.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => Renderer.TransformBounds(new Bounds(center, size), transform.localToWorldMatrix);

        internal override bool RaycastShape(Ray ray, float maxDistance, float inflate, out RaycastHit hit)
        {
            Vector3 half = size * 0.5f;
            if (inflate > 0f)
            {
                Vector3 s = transform.lossyScale;
                half += new Vector3(inflate / System.Math.Max(System.Math.Abs(s.x), 1e-6f), inflate / System.Math.Max(System.Math.Abs(s.y), 1e-6f), inflate / System.Math.Max(System.Math.Abs(s.z), 1e-6f));
            }
            return RaycastLocalBox(ray, maxDistance, center, half, out hit);
        }
        internal override Vector3 ClosestPointShape(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            Vector3 h = size * 0.5f;
            Vector3 q = Vector3.Max(center - h, Vector3.Min(center + h, p));
            return transform.TransformPoint(q);
        }
    }
}
