/// <summary>
/// State of a render or import task; the server sends it as a number ("task_status"), -1 when there is none.
/// </summary>
public enum RenderTaskStatus
{
    /// <summary>
    /// Values must match the numbers the server sends, so never renumber them.
    /// </summary>
    None = -1,
    Waiting = 0,
    InProcess = 1,
    Complete = 2,
    Fail = 3,
    Cancel = 4,
    Reject = 5,
    InQuickImport = 6,
    READY = 7,
    NotGenerated = 8
}
