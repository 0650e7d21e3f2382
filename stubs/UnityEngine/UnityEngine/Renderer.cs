// Stand-in for Unity's Renderer (UnityEngine): holds materials and render settings; bounds come from the mesh and the transform; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool[] m_Instanced = new bool[0];
        bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// True whenever the renderer is enabled and its object active, unlike Unity, where it
        /// means some camera sees the renderer.
        /// </summary>
        public bool isVisible => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) { m_Materials = new Material[1]; m_Instanced = new bool[1]; }
                m_Materials[0] = value;
                m_Instanced[0] = false;
            }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                m_Instanced = new bool[m_Materials.Length];
            }
        }
        // as in Unity, material/materials give this renderer its own copies of the shared materials
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                Instance(0);
                return m_Materials[0];
            }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Instance(i);
                return (Material[])m_Materials.Clone();
            }
        }
        void Instance(int i)
        {
            if (m_Instanced[i] || m_Materials[i] == null) return;
            var copy = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            m_Materials[i] = copy;
            m_Instanced[i] = true;
        }

        // bounds in the renderer's own space, or null when it has nothing to draw
        internal virtual Bounds? LocalBounds() => GetComponent<MeshFilter>()?.sharedMesh?.bounds;

        public Bounds bounds
        {
            get
            {
                var lb = LocalBounds();
                if (lb == null || transform == null) return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
                return TransformBounds(lb.Value, transform.localToWorldMatrix);
            }
        }
        internal static Bounds TransformBounds(Bounds b, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center);
            Vector3 e = b.extents;
            var ext = new Vector3(
                System.Math.Abs(m.m00) * e.x + System.Math.Abs(m.m01) * e.y + System.Math.Abs(m.m02) * e.z,
                System.Math.Abs(m.m10) * e.x + System.Math.Abs(m.m11) * e.y + System.Math.Abs(m.m12) * e.z,
                System.Math.Abs(m.m20) * e.x + System.Math.Abs(m.m21) * e.y + System.Math.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }
    }
}
