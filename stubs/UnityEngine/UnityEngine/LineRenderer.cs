// Stand-in for Unity's LineRenderer (UnityEngine): holds the line's world-space points and colours; its bounds are the points'.
namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => points.Length;
            set
            {
                var resized = new Vector3[Mathf.Max(0, value)];
                System.Array.Copy(points, resized, Mathf.Min(points.Length, resized.Length));
                points = resized;
            }
        }

        // Sets as many points as fit in positionCount.
        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, points, Mathf.Min(positions.Length, points.Length));
        }

        internal override Bounds? LocalBounds()
        {
            if (points.Length == 0) return null;
            var b = new Bounds(transform.InverseTransformPoint(points[0]), Vector3.zero);
            foreach (Vector3 p in points) b.Encapsulate(transform.InverseTransformPoint(p));
            return b;
        }
    }
}
