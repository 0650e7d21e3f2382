namespace VrayScene
{
    /// <summary>
    /// Kind of light a vLight holds in obj.
    /// </summary>
    public enum vLightType
    {
        /// <summary>
        /// Members take 0, 1, 2 in order; reordering changes any stored integer.
        /// </summary>
        SunLight,
        LightRectangle,
        LightSphere
    }
}
