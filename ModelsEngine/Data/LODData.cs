/*
 * Holds one LOD level, two float settings and the ids it lists, with field-by-field value
 * equality.
 */
namespace ModelsEngine.Data
{
    public struct LODData
    {
        public float fadeTransitionWidth;
        public float screenRelativeTransitionHeight;
        public int[] ids;

        public override bool Equals(object obj)
        {
            LODData other = (LODData)obj;
            if (!fadeTransitionWidth.Equals(other.fadeTransitionWidth))
            {
                return false;
            }
            if (!screenRelativeTransitionHeight.Equals(other.screenRelativeTransitionHeight))
            {
                return false;
            }
            // The ids match only with the same count and order, e.g. {3,4} against {4,3} is false;
            // two null arrays are equal.
            if (!Comparer.EqualsIEnumerable(ids, other.ids))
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
