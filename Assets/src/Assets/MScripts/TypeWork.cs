/// <summary>
/// How the application runs.
/// </summary>
public enum TypeWork
{
    /// <summary>
    /// Members get implicit integer values in declaration order, starting at zero.
    /// </summary>
    StandaloneClient,
    WebClient,
    ShowRoomClient,
    BuildForRender
}
