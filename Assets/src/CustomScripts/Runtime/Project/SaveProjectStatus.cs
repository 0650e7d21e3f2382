/// <summary>
/// Result of saving a project.
/// </summary>
public enum SaveProjectStatus
{
    NoChange,   // first: a project not saved yet (ProjectsManager.SaveProjectAnDestroy disposes it at once)
    Successfully,
    /// <summary>
    /// Saved locally only; ProjectSaver keeps retrying the server sync in this state.
    /// </summary>
    SuccessfullyLocal,
    Canceled,
    Error,
    ErrorLicense
}
