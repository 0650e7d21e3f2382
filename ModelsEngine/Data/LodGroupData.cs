/*
 * Describes a LOD group on the GameObjectData named by gameObjectId, with its fade settings and
 * LODData levels; equality checks the scalars, then each level through LODData.Equals.
 */
namespace ModelsEngine.Data
{
    /// <summary>
    /// Full LODGroup data
    /// </summary>
    public struct LODGroupData
    {
        /// <summary>
        /// Related <see cref="GameObjectData"/> id
        /// </summary>
        public int gameObjectId;

        /// <summary>
        /// <para> LODGroup.fadeMode</para>
        /// </summary>
        public int fadeMode;

        /// <summary>
        /// <para> LODGroup.animateCrossFading</para>
        /// </summary>
        public bool animateCrossFading;

        /// <summary>
        /// LODGroup lods
        /// </summary>
        public LODData[] lods;

        /// <summary>
        /// False for a null lods array as well as for an empty one.
        /// </summary>
        public bool HasLods => lods != null && lods.Length > 0;

        public override bool Equals(object obj)
        {
            // Throws rather than returning false when obj is null or not an LODGroupData, because
            // the cast unboxes.
            LODGroupData other = (LODGroupData)obj;
            if (!gameObjectId.Equals(other.gameObjectId))
            {
                return false;
            }
            if (!fadeMode.Equals(other.fadeMode))
            {
                return false;
            }
            if (!animateCrossFading.Equals(other.animateCrossFading))
            {
                return false;
            }
            // Levels are compared in order, so the same levels listed in another order are
            // unequal.
            if (!Comparer.EqualsIEnumerable(lods, other.lods))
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
