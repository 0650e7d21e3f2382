// Stand-in for Unity's CanvasRenderer (UnityEngine): holds the colour a Graphic would be drawn with.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public void SetColor(Color color) { m_Color = color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
    }
}
