using UnityEngine;

namespace ModelsEngine.Data
{
    /// <summary>
    /// Collider type
    /// </summary>
    public enum ColliderType
    {
        /// <summary>
        /// MeshCollider
        /// </summary>
        Mesh,

        /// <summary>
        /// BoxCollider
        /// </summary>
        Box,

        /// <summary>
        /// SphereCollider
        /// </summary>
        Sphere,

        /// <summary>
        /// CapsuleCollider
        /// </summary>
        Capsule
    }

    /// <summary>
    /// Full data of collider
    /// </summary>
    public struct ColliderData
    {
        /// <summary>
        /// Unique collider id
        /// </summary>
        public int id;

        /// <summary>
        /// Collider type
        /// </summary>
        public ColliderType type;

        /// <summary> 
        /// only <see cref="ColliderType.Box"/>, <see cref="ColliderType.Capsule"/> and <see cref="ColliderType.Sphere"/> 
        /// <para> Collider center </para>
        /// </summary>
        public Vector3 center;

        /// <summary> 
        /// only <see cref="ColliderType.Box"/> 
        /// <para> Collider size </para>
        /// </summary>
        public Vector3 size;

        /// <summary> 
        /// only <see cref="ColliderType.Capsule"/> and <see cref="ColliderType.Sphere"/> 
        /// <para> Collider radius </para>
        /// </summary>
        public float radius;

        /// <summary> 
        /// only <see cref="ColliderType.Capsule"/> 
        /// <para> Collider height</para>
        /// </summary>
        public float height;

        /// <summary> 
        /// only <see cref="ColliderType.Mesh"/> 
        /// <para> Related <see cref="MeshData"/> unique id</para>
        /// </summary>
        public int meshId;

        /// <summary> 
        /// only <see cref="ColliderType.Capsule"/> 
        /// <para> Collider direction</para>
        /// </summary>
        public int direction;
        
        /// <summary>
        /// Is collider trigger
        /// </summary>
        public bool isTrigger;

        /// <summary> 
        /// Collider is convex or not
        /// </summary>
        public bool convex;

        /// <summary>
        /// Every field is compared whatever the type, so fields that type does not use must also
        /// match for two colliders to be equal, such as size on a Sphere or meshId on a Box.
        /// </summary>
        public override bool Equals(object obj)
        {
            ColliderData other = (ColliderData)obj;
            if (!id.Equals(other.id))
            {
                return false;
            }
            if (!type.Equals(other.type))
            {
                return false;
            }
            // Vector3.Equals compares each component exactly. The == operator would allow a small
            // tolerance instead.
            if (!center.Equals(other.center))
            {
                return false;
            }
            if (!size.Equals(other.size))
            {
                return false;
            }
            // float.Equals is exact and counts NaN as equal to NaN, so a radius of 0.5f and one of
            // 0.50001f make different colliders.
            if (!radius.Equals(other.radius))
            {
                return false;
            }
            if (!height.Equals(other.height))
            {
                return false;
            }
            // meshId is matched against MeshData.id. ModelData.GetMeshDataById returns a default
            // MeshData when no id matches.
            if (!meshId.Equals(other.meshId))
            {
                return false;
            }
            // Compared as a raw int. For a Unity CapsuleCollider, 0, 1 and 2 mean the X, Y and Z
            // axis.
            if (!direction.Equals(other.direction))
            {
                return false;
            }
            if (!isTrigger.Equals(other.isTrigger))
            {
                return false;
            }
            if (!convex.Equals(other.convex))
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
