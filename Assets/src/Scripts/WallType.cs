/// <summary>
/// Kind of a plan wall; stored in projects as a number ("type" of a wall).
/// </summary>
public enum WallType
{
    /// <summary>
    /// Values are stored in project files, so existing members must keep their numbers.
    /// </summary>
    Simple = 0,
    BalkonSimple = 1
}
