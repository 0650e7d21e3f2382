/// <summary>
/// Result of saving a project.
/// </summary>
public enum SaveProjectStatus
{
    Successfully,
    SuccessfullyLocal,
    NoChange,
    Canceled,
    Error,
    ErrorLicense
}
