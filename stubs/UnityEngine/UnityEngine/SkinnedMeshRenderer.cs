// Stand-in for Unity's SkinnedMeshRenderer (UnityEngine): holds a skinned mesh, its bones and root bone; BakeMesh applies the bone matrices on the CPU.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] m_Bones = new Transform[0];

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get => (Transform[])m_Bones.Clone(); set => m_Bones = value != null ? (Transform[])value.Clone() : new Transform[0]; }
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; } = SkinQuality.Auto;
        public bool skinnedMotionVectors { get; set; } = true;
        internal override Bounds? LocalBounds() => sharedMesh?.bounds;

        public float GetBlendShapeWeight(int index) => 0f;
        public void SetBlendShapeWeight(int index, float value) { }

        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            var src = sharedMesh;
            if (mesh == null || src == null) return;
            var verts = src.vertices;
            var norms = src.normals;
            var weights = src.boneWeights;
            var binds = src.bindposes;
            if (weights.Length == verts.Length && m_Bones.Length > 0)
            {
                var toLocal = transform.worldToLocalMatrix;
                var mats = new Matrix4x4[m_Bones.Length];
                for (int i = 0; i < mats.Length; i++)
                    mats[i] = m_Bones[i] != null && i < binds.Length ? toLocal * m_Bones[i].localToWorldMatrix * binds[i] : Matrix4x4.identity;
                for (int v = 0; v < verts.Length; v++)
                {
                    var w = weights[v];
                    Vector3 p = Vector3.zero, n = Vector3.zero;
                    void Add(int bi, float wt)
                    {
                        if (wt <= 0f || bi < 0 || bi >= mats.Length) return;
                        p += mats[bi].MultiplyPoint3x4(verts[v]) * wt;
                        if (v < norms.Length) n += mats[bi].MultiplyVector(norms[v]) * wt;
                    }
                    Add(w.boneIndex0, w.weight0); Add(w.boneIndex1, w.weight1); Add(w.boneIndex2, w.weight2); Add(w.boneIndex3, w.weight3);
                    verts[v] = p;
                    if (v < norms.Length) norms[v] = n.normalized;
                }
            }
            mesh.Clear();
            mesh.vertices = verts;
            mesh.normals = norms;
            mesh.uv = src.uv;
            mesh.colors = src.colors;
            mesh.subMeshCount = src.subMeshCount;
            for (int s = 0; s < src.subMeshCount; s++) mesh.SetIndices(src.GetIndices(s), src.GetTopology(s), s);
            mesh.RecalculateBounds();
        }
    }
}
