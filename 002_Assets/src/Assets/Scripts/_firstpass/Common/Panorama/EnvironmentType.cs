/// <summary>
/// Shape of the environment around the scene; stored in projects as a number.
/// </summary>
public enum EnvironmentType
{
    common = 0,
    panorama = 1,
    sphere = 2,
    hemisphere = 3
}
