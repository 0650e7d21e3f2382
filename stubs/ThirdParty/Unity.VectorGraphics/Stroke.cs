// Stand-in for Unity Vector Graphics' Stroke: the colour and half width of a shape's outline.
using UnityEngine;

namespace Unity.VectorGraphics
{
    public class Stroke
    {
        public Color Color { get; set; }

        public float HalfThickness { get; set; }
    }
}
