/*
 * Holds one curve's keyframes, wrap modes and the path, property name and type strings that
 * identify what it animates, with value equality that compares every field and, through Comparer,
 * each KeyFrameData in order.
 */
namespace ModelsEngine.Data
{
    /// <summary>
    /// Full animation curve data
    /// </summary>
    public struct AnimationCurveData
    {
        /// <summary>
        /// AnimationCurve keys
        /// </summary>
        public KeyFrameData[] keys;

        /// <summary>
        /// AnimationCurve postWrapMode
        /// </summary>
        public int postWrapMode;

        /// <summary>
        /// AnimationCurve preWrapMode
        /// </summary>
        public int preWrapMode;

        /// <summary>
        /// AnimationCurve propertyName
        /// </summary>
        public string propertyName;

        /// <summary>
        /// AnimationCurve path
        /// </summary>
        public string path;

        /// <summary>
        /// AnimationCurve type
        /// </summary>
        public string type;

        public override bool Equals(object obj)
        {
            // Throws on a null obj or an object of another type, since the cast unboxes.
            AnimationCurveData other = (AnimationCurveData)obj;
            if (!postWrapMode.Equals(other.postWrapMode))
            {
                return false;
            }
            if (!preWrapMode.Equals(other.preWrapMode))
            {
                return false;
            }
            // Strings go through Comparer.EqualsStrings: null matches only null, and non-null
            // strings compare with ordinal string.Equals.
            if (!Comparer.EqualsStrings(path, other.path))
            {
                return false;
            }
            if (!Comparer.EqualsStrings(propertyName, other.propertyName))
            {
                return false;
            }
            if (!Comparer.EqualsStrings(type, other.type))
            {
                return false;
            }
            // Keys must match in count and order: [k0,k1] against [k1,k0] returns false at the
            // first key.
            if (!Comparer.EqualsIEnumerable(keys, other.keys))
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
