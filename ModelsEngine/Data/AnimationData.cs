/*
 * Describes an animation component attached to the GameObjectData given by gameObjectId: its
 * playback flags, culling type, bounds and the clips it holds. Equality compares every field and
 * descends through Comparer into each AnimationClipData, its curves and their keyframes, so a true
 * result means the whole clip tree matches in order.
 */
using UnityEngine;

namespace ModelsEngine.Data
{
    /// <summary>
    /// Full animation data
    /// </summary>
    public struct AnimationData
    {
        /// <summary>
        /// Related <see cref="GameObjectData"/> id
        /// </summary>
        public int gameObjectId;

        /// <summary>
        /// Animation.animatePhysics
        /// </summary>
        public bool animatePhysics;

        /// <summary>
        /// Animation.wrapMode
        /// </summary>
        public int wrapMode;

        /// <summary>
        /// Animation.playAutomatically
        /// </summary>
        public bool playAutomatically;

        /// <summary>
        /// Animation.clips
        /// </summary>
        public AnimationClipData[] clips;

        /// <summary>
        /// Animation.cullingType
        /// </summary>
        public int cullingType;

        /// <summary>
        /// Animation.localBounds.center
        /// </summary>
        public Vector3 localBoundsCenter;

        /// <summary>
        /// Animation.localBounds.size
        /// </summary>
        public Vector3 localBoundsSize;

        /// <summary>
        /// False both for a null clips array and for an empty one, so one check covers either case.
        /// </summary>
        public bool HasAnimation => clips != null && clips.Length > 0;

        public override bool Equals(object obj)
        {
            // The cast unboxes, so a null or differently typed obj throws instead of returning
            // false.
            AnimationData other = (AnimationData)obj;
            if (!gameObjectId.Equals(other.gameObjectId))
            {
                return false;
            }
            if (!animatePhysics.Equals(other.animatePhysics))
            {
                return false;
            }
            if (!wrapMode.Equals(other.wrapMode))
            {
                return false;
            }
            if (!playAutomatically.Equals(other.playAutomatically))
            {
                return false;
            }
            if (!cullingType.Equals(other.cullingType))
            {
                return false;
            }
            if (!localBoundsCenter.Equals(other.localBoundsCenter))
            {
                return false;
            }
            if (!localBoundsSize.Equals(other.localBoundsSize))
            {
                return false;
            }
            // Clips go last because each clip comparison can walk many curves and keys; a null
            // array equals only another null array.
            if (!Comparer.EqualsIEnumerable(clips, other.clips))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns the ValueType default, the struct's full type name, not its field values.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
