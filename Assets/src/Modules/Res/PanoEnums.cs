/// <summary>
/// Holder of the panorama enums that CameraPosChecker imports with "using static"; none of them is in use now.
/// </summary>
public static class PanoEnums
{
}
