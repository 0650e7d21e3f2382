/// <summary>
/// What the mouse does on the plan; stored as a number in UserSettings.mouseMode.
/// </summary>
public enum MouseMode
{
    /// <summary>
    /// Stored as an int, so renumbering these reinterprets settings saved earlier.
    /// </summary>
    SelectAndMove = 0,
    Creator = 1,
    Ruler = 2,
    MoveCam = 3
}
