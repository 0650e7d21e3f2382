/*
 * Holds one animation clip's settings, bounds and curves as a plain struct, with field-by-field
 * value equality; Equals passes the name to Comparer.EqualsStrings and the curves array to
 * Comparer.EqualsIEnumerable, which in turn calls AnimationCurveData.Equals on each curve.
 */
using UnityEngine;

namespace ModelsEngine.Data
{
    /// <summary>
    /// Full animation clip data
    /// </summary>
    public struct AnimationClipData
    {
        /// <summary>
        /// AnimationClip name
        /// </summary>
        public string name;

        /// <summary>
        ///  AnimationClip.legacy
        /// </summary>
        public bool legacy;

        /// <summary>
        /// AnimationClip.wrapMode
        /// </summary>
        public int wrapMode;

        /// <summary>
        /// AnimationClip.frameRate
        /// </summary>
        public float frameRate;

        /// <summary>
        /// AnimationClip.curves
        /// </summary>
        public AnimationCurveData[] curves;

        /// <summary>
        /// AnimationClip.localBounds.center
        /// </summary>
        public Vector3 localBoundsCenter;

        /// <summary>
        /// AnimationClip.localBounds.size
        /// </summary>
        public Vector3 localBoundsSize;

        public override bool Equals(object obj)
        {
            // The cast unboxes, so a null obj throws NullReferenceException and an object of
            // another type throws InvalidCastException; only another AnimationClipData can be
            // compared.
            AnimationClipData other = (AnimationClipData)obj;
            if (!Comparer.EqualsStrings(name, other.name))
            {
                return false;
            }
            if (!legacy.Equals(other.legacy))
            {
                return false;
            }
            if (!wrapMode.Equals(other.wrapMode))
            {
                return false;
            }
            if (!frameRate.Equals(other.frameRate))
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
            // Curves are compared last, by count and then in order, so a differing scalar field
            // returns before any curve or keyframe is walked; two null arrays count as equal.
            if (!Comparer.EqualsIEnumerable(curves, other.curves))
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
