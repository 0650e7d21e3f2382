/// <summary>
/// Format a project file is saved in; parsed by name from settings.
/// </summary>
public enum ProjectFileFormat
{
    /// <summary>
    /// On load, the actual format is detected from the content of the data.
    /// </summary>
    Binary,
    JSON,
    XML
}
