using System.IO;
using System.Threading;

namespace Rendering
{
    // Looks in a thread whether the dotnet runtime of InstallDotnetTask.dotnetVersion is installed.
    public class CheckDotnetTask
    {
        Thread thisThread;

        public bool IsDone { get; private set; }

        public bool TargetVersionInstalled { get; private set; }

        public void Run()
        {
            IsDone = false;
            thisThread = new Thread(Start);
            thisThread.Start();
        }

        /// <summary>
        /// Runs on the worker thread. TargetVersionInstalled stays false when the dotnet executable
        /// is missing or the runtime listing is empty.
        /// </summary>
        void Start()
        {
            if (File.Exists(Paths.DotnetPath))
            {
                string runtimes = Core.RunProc(Paths.DotnetPath, "--list-runtimes", "Check dotnet", 1);
                TargetVersionInstalled = !string.IsNullOrEmpty(runtimes) && runtimes.Contains("Microsoft.NETCore.App " + InstallDotnetTask.dotnetVersionPartForCheck);
            }
            // Set last, so a caller polling IsDone reads the final TargetVersionInstalled.
            IsDone = true;
        }
    }
}
