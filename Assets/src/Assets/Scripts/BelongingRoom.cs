/// <summary>
/// Which of the two rooms beside its wall a hole belongs to; stored in the option "i_belongRoom".
/// </summary>
public enum BelongingRoom
{
    /// <summary>
    /// Zero, the default for an unset value, means no room is chosen.
    /// </summary>
    None = 0,
    Room1 = 1,
    Room2 = 2
}
