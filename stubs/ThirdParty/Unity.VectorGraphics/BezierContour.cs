// Stand-in for Unity Vector Graphics' BezierContour: one run of Bezier segments of a shape, open or closed.
namespace Unity.VectorGraphics
{
    public struct BezierContour
    {
        public BezierPathSegment[] Segments;
        public bool Closed;
    }
}
