/// <summary>
/// Modifiers of window lots, named by the lot modifiers they stand for.
/// </summary>
public class Wmodifiers
{
    /// <summary>
    /// Modifier kinds a window lot can carry, one per lot modifier.
    /// </summary>
    public enum ModiferType
    {
        COverFloorControl,
        CHeightOption,
        ResizeOption,
        AddSill,
        AddPlatband,
        ShiftToOpenDirection,
        ShiftOnWall,
        BuiltInTop
    }
}
