/// <summary>
/// Where a loaded project comes from, as the number kept in ProjectSaverStatic.loadedProjectType.
/// </summary>
public static class ProjectType
{
    /// <summary>
    /// Stored as plain ints, so the existing numbers must stay as they are.
    /// </summary>
    public const int Server = 0;
    public const int Local = 1;
}
