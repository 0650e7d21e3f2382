namespace ModelsEngine.Data
{
    /// <summary>
    /// KeyFrame data
    /// </summary>
    public struct KeyFrameData
    {
        /// <summary>
        /// Time of keyframe
        /// </summary>
        public float time;

        /// <summary>
        /// value of keyframe
        /// </summary>
        public float value;

        /// <summary>
        /// inTangeng of keyframe
        /// </summary>
        public float inTangent;

        /// <summary>
        /// outTangeng of keyframe
        /// </summary>
        public float outTangent;

        /// <summary> 
        /// <para> inWeight of keyframe</para>
        /// </summary>
        public float inWeight;

        /// <summary> 
        /// <para> outWeight of keyframe</para>
        /// </summary>
        public float outWeight;

        /// <summary>
        /// <para> keyframe weighted mode</para>
        /// </summary>
        public int weightedMode;

        /// <summary>
        /// <para> keyframe tangent mode</para>
        /// </summary>
        public int tangentMode;

        /// <summary>
        /// Keys compare exactly, field by field: 0.1f and 0.1000001f are different keys. As
        /// float.Equals does, NaN equals NaN and 0f equals -0f.
        /// </summary>
        public override bool Equals(object obj)
        {
            KeyFrameData other = (KeyFrameData)obj;
            if (!time.Equals(other.time))
            {
                return false;
            }
            if (!value.Equals(other.value))
            {
                return false;
            }
            if (!inTangent.Equals(other.inTangent))
            {
                return false;
            }
            if (!outTangent.Equals(other.outTangent))
            {
                return false;
            }
            if (!inWeight.Equals(other.inWeight))
            {
                return false;
            }
            if (!outWeight.Equals(other.outWeight))
            {
                return false;
            }
            // weightedMode is compared as a raw int. inWeight and outWeight are always compared,
            // even when the weighted mode leaves them unused.
            if (!weightedMode.Equals(other.weightedMode))
            {
                return false;
            }
            if (!tangentMode.Equals(other.tangentMode))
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
