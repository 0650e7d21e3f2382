// Stand-in for Unity's Application (UnityEngine): paths under Player.HomePath (StreamingAssets: the project's Assets/StreamingAssets beside Resources, shipped with the player), quit handling through the player loop, log event, product info; OpenURL only logs.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static bool s_IsFocused = true;
        internal static string s_ProductName = "Telromex";
        internal static string s_CompanyName = "Telromex";
        internal static string s_Version = "1.0.0";

        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => s_IsFocused;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string productName => s_ProductName;
        public static string companyName => s_CompanyName;
        public static string version => s_Version;
        public static string absoluteURL => "";

        static string Dir(params string[] parts)
        {
            string p = Path.Combine(Player.HomePath, Path.Combine(parts));
            try { Directory.CreateDirectory(p); } catch (Exception) { }
            return p.Replace('\\', '/');
        }
        public static string persistentDataPath => Dir("persistent");
        public static string dataPath => Dir("Data");
        public static string streamingAssetsPath => string.IsNullOrEmpty(Player.ResourcesPath) ? Dir("Data", "StreamingAssets")
            : Path.GetFullPath(Path.Combine(Player.ResourcesPath, "..", "StreamingAssets")).Replace('\\', '/');

        public static void Quit() => Player.RequestQuit();

        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        [Obsolete("Application.ExternalCall is obsolete")]
        public static void ExternalCall(string functionName, params object[] args) => Debug.Log("Application.ExternalCall: " + functionName);

        internal static bool AskWantsToQuit()
        {
            var handlers = wantsToQuit;
            if (handlers == null) return true;
            foreach (Func<bool> h in handlers.GetInvocationList())
            {
                try { if (!h()) return false; }
                catch (Exception e) { Debug.LogException(e); }
            }
            return true;
        }
        internal static void RaiseQuitting()
        {
            try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }
        [ThreadStatic] static bool t_InLog;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (t_InLog) return;
            t_InLog = true;
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception) { }
            finally { t_InLog = false; }
        }
    }
}
