// Stand-in for Unity's Debug (UnityEngine): log messages go to the console (errors to stderr), to Application.logMessageReceived and to a hook the host may set; drawing is a no-op.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Host hook: when set, receives every message instead of the console.</summary>
        public static Action<LogType, string> LogSink { get; set; }


        static string Text(object message) => message == null ? "Null" : (message is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : message.ToString());

        internal static void Write(LogType type, string text, string stackTrace = "")
        {
            if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) text = text + "\n" + stackTrace;
            var sink = LogSink;
            if (sink != null)
            {
                try { sink(type, text); } catch (Exception) { }
            }
            else
            {
                bool err = type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
                string line = (type == LogType.Log ? "" : "[" + type + "] ") + text;
                lock (typeof(Debug))
                {
                    if (err) Console.Error.WriteLine(line);
                    else Console.Out.WriteLine(line);
                }
            }
            Application.RaiseLog(text, stackTrace ?? "", type);
        }

        public static void Log(object message) => Write(LogType.Log, Text(message));
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, Text(message));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception == null ? "Null" : exception.GetType().FullName + ": " + exception.Message, exception?.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Break() { }
    }
}
