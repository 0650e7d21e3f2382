/// <summary>
/// All four logging methods have empty bodies, so every message is discarded.
/// </summary>
public static class DevDebug
{
    public static void Log(object message)
    {
    }

    public static void LogWarning(object message)
    {
    }

    public static void LogError(object message)
    {
    }

    public static void LogPopDebug(object message)
    {
    }
}
