/// <summary>
/// File extensions of lot files sent to the server (by name).
/// </summary>
public enum FileType
{
    /// <summary>
    /// Members are used through nameof as extension strings, so renaming one changes the value
    /// sent.
    /// </summary>
    fbx,
    jpg
}
