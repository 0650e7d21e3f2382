// Stand-in for Unity Vector Graphics' PathProperties: how a shape's outline is drawn (its stroke, or none).
namespace Unity.VectorGraphics
{
    public struct PathProperties
    {
        public Stroke Stroke { get; set; }
    }
}
