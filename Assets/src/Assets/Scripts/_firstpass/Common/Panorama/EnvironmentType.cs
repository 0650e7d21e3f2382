/// <summary>
/// Shape of the environment (panorama) around the scene; stored in projects as a number (0, the default of a panorama, is the panorama).
/// common is the plain environment, also what a panorama counts as before it is first built.
/// </summary>
public enum EnvironmentType
{
    /// <summary>
    /// Projects store these numbers, so existing members must keep them and new ones go after
    /// common.
    /// </summary>
    panorama = 0,
    sphere = 1,
    hemisphere = 2,
    common = 3
}
