// Stand-in for Unity's LODGroup (UnityEngine): holds the levels of detail of a GameObject; ForceLOD enables only that level's renderers (nothing is drawn).
using System;

namespace UnityEngine
{
    public class LODGroup : Component
    {
        LOD[] m_LODs = new LOD[0];
        int m_Forced = -1;

        public bool animateCrossFading { get; set; }
        public LODFadeMode fadeMode { get; set; }
        public float size { get; set; } = 1f;

        public LOD[] GetLODs() => (LOD[])m_LODs.Clone();
        public void SetLODs(LOD[] lods)
        {
            m_LODs = lods != null ? (LOD[])lods.Clone() : new LOD[0];
            RecalculateBounds();
        }
        public void RecalculateBounds()
        {
            bool any = false;
            var b = new Bounds();
            foreach (var lod in m_LODs)
                if (lod.renderers != null)
                    foreach (var r in lod.renderers)
                    {
                        if (r == null) continue;
                        if (!any) { b = r.bounds; any = true; } else b.Encapsulate(r.bounds);
                    }
            if (!any) return;
            Vector3 s = b.size;
            size = Math.Max(s.x, Math.Max(s.y, s.z));
        }
        public void ForceLOD(int index)
        {
            m_Forced = index;
            if (index < 0) return;
            for (int i = 0; i < m_LODs.Length; i++)
                if (m_LODs[i].renderers != null)
                    foreach (var r in m_LODs[i].renderers)
                        if (r != null) r.enabled = i == index;
        }
    }
}
