/// <summary>
/// Result of saving a project.
/// </summary>
public enum SaveProjectStatus
{
    SPS_OK,
    Successfully,
    SuccessfullyLocal,
    NoChange,
    Canceled,
    Error,
    ErrorLicense
}
