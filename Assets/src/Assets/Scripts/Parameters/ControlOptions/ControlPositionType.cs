/// <summary>
/// Where a resize or width control sits around an object.
/// </summary>
public enum ControlPositionType
{
    /// <summary>
    /// Each value keys at most one shared controller per dictionary.
    /// </summary>
    Top,
    Bottom,
    Left,
    Right,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
    UpForward
}
