/// <summary>
/// Publication state of a user lot. None and NONE are the same state under the two names the code uses.
/// </summary>
public enum PublishType
{
    None = 0,
    /// <summary>
    /// An alias of None, not a separate value, so both names compare equal.
    /// </summary>
    NONE = None,
    InProcess = 1,
    Published = 2,
    Rejected = 3,
    UnPublished = 4
}
