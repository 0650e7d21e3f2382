// Stand-in for Unity's Ray2D (UnityEngine): 2D origin and normalized direction.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Ray2D
    {
        Vector2 m_Origin;
        Vector2 m_Direction;
        public Ray2D(Vector2 origin, Vector2 direction) { m_Origin = origin; m_Direction = direction.normalized; }
        public Vector2 origin { get => m_Origin; set => m_Origin = value; }
        public Vector2 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector2 GetPoint(float distance) => m_Origin + m_Direction * distance;
        public override string ToString() => $"Origin: {m_Origin}, Dir: {m_Direction}";
    }
}
