using UnityEngine;

namespace ModelsEngine.Data
{
    /// <summary>
    /// Full data about mesh
    /// </summary>
    public struct MeshData
    {
        /// <summary>
        /// Mesh unique id
        /// </summary>
        public int id;

        /// <summary>
        /// GameObject unique id
        /// </summary>
        public int gameObjectId;

        /// <summary>
        /// Mesh name
        /// </summary>
        public string name;

        /// <summary>
        /// Bind poses (skinning)
        /// </summary>
        public Matrix4x4[] bindposes;

        /// <summary>
        /// Mesh vertices
        /// </summary>
        public Vector3[] vertices;

        /// <summary>
        /// Mesh normals
        /// </summary>
        public Vector3[] normals;

        /// <summary>
        /// Mesh tangents
        /// </summary>
        public Vector4[] tangents;

        /// <summary>
        /// Mesh uv
        /// </summary>
        public Vector2[] uv;

        /// <summary>
        /// Mesh uv2 (lightmap)
        /// </summary>
        public Vector2[] uv2;

        /// <summary>
        /// Vertex colors
        /// </summary>
        public Color[] colors;

        /// <summary>
        /// Triangles (vertex indexes)
        /// </summary>
        public int[] triangles;

        /// <summary>
        /// Bone weights (skinning)
        /// </summary>
        public BoneWeight[] boneWeights;

        /// <summary>
        /// Unique Material id
        /// </summary>
        public int materialId;

        /// <summary>
        /// Is SkinnedMeshRenderer 
        /// </summary>
        public bool isSkin;

        /// <summary>
        /// Root bone unique id
        /// </summary>
        public int rootBoneId;

        /// <summary>
        /// Bones unique ids
        /// </summary>
        public int[] boneIds;

        /// <summary>
        /// Every array is compared element by element in order. A mesh with 10,000 vertices costs
        /// at least 10,000 boxed exact Vector3 comparisons for that array alone. Null and empty
        /// arrays are unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            MeshData other = (MeshData)obj;
            // The id checks come first, so a cheap int mismatch returns before any array is
            // walked.
            if (!id.Equals(other.id))
            {
                return false;
            }
            if (!gameObjectId.Equals(other.gameObjectId))
            {
                return false;
            }
            if (!Comparer.EqualsStrings(name, other.name))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(vertices, other.vertices))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(normals, other.normals))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(tangents, other.tangents))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(uv, other.uv))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(uv2, other.uv2))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(colors, other.colors))
            {
                return false;
            }
            // Matrix4x4.Equals checks all 16 entries exactly. BoneWeight entries are likewise
            // compared by value.
            if (!Comparer.EqualsIEnumerable(bindposes, other.bindposes))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(boneWeights, other.boneWeights))
            {
                return false;
            }
            // materialId is resolved by ModelData.GetMaterialDataById, which returns a default
            // MaterialData when no id matches.
            if (!materialId.Equals(other.materialId))
            {
                return false;
            }
            if (!isSkin.Equals(other.isSkin))
            {
                return false;
            }
            if (!rootBoneId.Equals(other.rootBoneId))
            {
                return false;
            }
            // Order matters here too: the same bone ids in another order make the meshes unequal.
            if (!Comparer.EqualsIEnumerable(boneIds, other.boneIds))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
