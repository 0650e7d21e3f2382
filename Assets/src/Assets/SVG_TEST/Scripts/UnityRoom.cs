/// <summary>
/// Room terms of the plan scanners: the kinds of their walls, in terms of the plan's WallType.
/// </summary>
public class UnityRoom
{
    /// <summary>
    /// Nested holder so callers can write UnityRoom.WallType.MAIN; global:: reaches the plan's own
    /// WallType past this nested name.
    /// </summary>
    public static class WallType
    {
        /// <summary>
        /// A main (structural, drawn) wall of the room: a simple wall, not a balcony or lot wall.
        /// </summary>
        public const global::WallType MAIN = global::WallType.Simple;
    }
}
