// Stand-in for Unity Vector Graphics' BezierPathSegment: a cubic Bezier piece of a contour, from P0 with controls P1 and P2; it ends where the next segment starts.
using UnityEngine;

namespace Unity.VectorGraphics
{
    public struct BezierPathSegment
    {
        public Vector2 P0;
        public Vector2 P1;
        public Vector2 P2;
    }
}
