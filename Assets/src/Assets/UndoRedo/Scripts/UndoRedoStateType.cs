/// <summary>
/// Views a command's state lives in: only the 2D plan, both 2D and 3D, or only 3D.
/// </summary>
public enum UndoRedoStateType
{
    /// <summary>
    /// Member order fixes the numbers: o2d is 0, b2d3d is 1 and o3d is 2.
    /// </summary>
    o2d,
    b2d3d,
    o3d
}
