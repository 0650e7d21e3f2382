// One saved version of a project: on the server (projects/history) or a local save.
public class BackupFile
{
    public long ticks;
    public string file;
    public string thumb;
    public string caption;
    /// <summary>
    /// True for a local save, false for a server history version.
    /// </summary>
    public bool isLocal;
}
