// Stand-in for Unity's LogType (UnityEngine): kind of a log message.
namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }
}
