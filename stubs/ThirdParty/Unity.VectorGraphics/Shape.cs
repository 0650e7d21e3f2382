// Stand-in for Unity Vector Graphics' Shape: a filled and/or stroked figure made of Bezier contours.
using UnityEngine;

namespace Unity.VectorGraphics
{
    public class Shape
    {
        public BezierContour[] Contours { get; set; } = new BezierContour[0];

        public PathProperties PathProps { get; set; }

        // The solid fill colour, or none; holes follow the even-odd rule.
        internal Color? FillColor;
    }
}
