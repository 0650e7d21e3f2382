// Stand-in for Unity's SkinnedMeshRenderer (UnityEngine): holds a skinned mesh, its bones and root bone; BakeMesh applies the bone matrices on the CPU.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] m_Bones = new Transform[0];

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get => (Transform[])m_Bones.Clone(); set => m_Bones = value != null ? (Transform[])value.Clone() : new Transform[0]; }
        internal override Bounds? LocalBounds() => sharedMesh?.bounds;


    }
}
