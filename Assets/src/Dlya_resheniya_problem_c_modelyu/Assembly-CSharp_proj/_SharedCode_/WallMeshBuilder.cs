/// <summary>
/// Wall mesh building terms: the use of a wall, in terms of the plan's WallType.
/// </summary>
public static class WallMeshBuilder
{
    /// <summary>
    /// Groups the wall use types, each named by its plan WallType.
    /// </summary>
    public static class USE_TYPE
    {
        /// <summary>
        /// A wall proper (simple wall), as opposed to balcony and lot walls.
        /// </summary>
        public const WallType WALL = WallType.Simple;
    }
}
