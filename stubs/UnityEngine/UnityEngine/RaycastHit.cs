// Stand-in for Unity's RaycastHit (UnityEngine): what a physics query hit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal int m_Triangle;
        internal Vector2 m_UV;

        public Collider collider => m_Collider;
        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public int triangleIndex => m_Triangle;
        public Vector2 textureCoord => m_UV;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }
}
