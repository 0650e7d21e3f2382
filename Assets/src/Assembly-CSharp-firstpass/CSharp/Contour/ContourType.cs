/// <summary>
/// How a contour element is placed; stored in projects as a number ("type", 0 by default).
/// </summary>
public enum ContourType
{
    /// <summary>
    /// Projects store these as numbers, so never renumber existing members.
    /// </summary>
    OnRoom = 0,
    Free = 1,
    OnWall = 2
}
