using UnityEngine;

namespace ModelsEngine.Data
{

    /// <summary>
    /// Full data of GameObject
    /// </summary>
    public struct GameObjectData
    {
        /// <summary>
        /// GameObject unique id
        /// </summary>
        public int id;

        /// <summary>
        /// GameObject name
        /// </summary>
        public string name;

        /// <summary>
        /// GameObject position
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// GameObject rotation angles
        /// </summary>
        public Vector3 rotation;

        /// <summary>
        /// GameObject scale
        /// </summary>
        public Vector3 scale;

        /// <summary>
        /// GameObject unique parent id
        /// </summary>
        public int parentId;

        /// <summary>
        /// GameObject unique children Ids
        /// </summary>
        public int[] children;

        /// <summary>
        /// GameObject unique mesh id
        /// </summary>
        public int meshId;

        /// <summary>
        /// GameObject unique collider id
        /// </summary>
        public int colliderId;

        /// <summary>
        /// Is GameObject root Object
        /// </summary>
        /// <value></value>
        public bool IsRoot => parentId == 0;

        /// <summary>
        /// Equality covers the node's links as well as its transform, so a different parent, mesh
        /// or collider id makes two objects unequal. Rotation is compared as Euler angles, so 360
        /// and 0 degrees differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            GameObjectData other = (GameObjectData)obj;
            if (!id.Equals(other.id))
            {
                return false;
            }
            if (!Comparer.EqualsStrings(name, other.name))
            {
                return false;
            }
            if (!position.Equals(other.position))
            {
                return false;
            }
            if (!rotation.Equals(other.rotation))
            {
                return false;
            }
            if (!scale.Equals(other.scale))
            {
                return false;
            }
            // parentId 0 is what IsRoot treats as having no parent. A default instance therefore
            // counts as a root.
            if (!parentId.Equals(other.parentId))
            {
                return false;
            }
            if (!meshId.Equals(other.meshId))
            {
                return false;
            }
            if (!colliderId.Equals(other.colliderId))
            {
                return false;
            }
            // Children order matters: {3, 4} and {4, 3} are different, and a null array does not
            // equal an empty one. This is checked last because it is the only array.
            if (!Comparer.EqualsIEnumerable(children, other.children))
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
