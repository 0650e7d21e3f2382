/// <summary>
/// What resetting an object to its defaults resets.
/// </summary>
public enum ResetObjectType
{
    /// <summary>
    /// Widest option; the two values below each name a single part.
    /// </summary>
    All,
    Materials,
    Transformation
}
