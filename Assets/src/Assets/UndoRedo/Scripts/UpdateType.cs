/// <summary>
/// What has to be rebuilt after a command runs.
/// </summary>
public enum UpdateType
{
    /// <summary>
    /// Numbered by order from 0, so a member inserted in the middle renumbers every member after
    /// it.
    /// </summary>
    UpdateAll,
    RebuildAll,
    UpdateWalls,
    UpdateWindows,
    UpdateDoors
}
