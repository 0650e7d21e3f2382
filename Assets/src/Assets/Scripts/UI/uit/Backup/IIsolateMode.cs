/// <summary>
/// A mode that isolates the UI (UITMain.ActivateIsolateMode); it may refuse to be left.
/// </summary>
public interface IIsolateMode
{
    /// <summary>
    /// While this mode is active, UITMain.DisableDeselect returns this value.
    /// </summary>
    bool DisbleDeselect { get; }
    bool TryExitFromMode();
}
