/// <summary>
/// Names of user settings kept on the server.
/// </summary>
public enum USetting_key
{
    lastReadedNotis
}
