/// <summary>
/// Mode of the 3D edit controls; the index of the move/rotate/scale toggle.
/// </summary>
public enum Edite3DMode
{
    /// <summary>
    /// Values are toggle indices, so keep them zero-based and contiguous.
    /// </summary>
    Move = 0,
    Rotate = 1,
    Scale = 2
}
