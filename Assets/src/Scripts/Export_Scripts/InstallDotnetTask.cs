/*
 * Installs the .NET runtime by running a bash script with a fixed version on a background thread.
 * Run starts the thread, the worker sets IsDone after the script process call returns, and callers
 * poll it.
 */
using System.IO;
using System.Threading;
using UnityEngine;

namespace Rendering
{
    public class InstallDotnetTask
    {
        public const string dotnetVersion = "3.1.0";
        /// <summary>
        /// The first part of dotnetVersion, used as a version prefix.
        /// </summary>
        public const string dotnetVersionPartForCheck = "3.1.";

        Thread thisThread;
        // Path to sh script that will be used to download and install 
        string bashScriptPath = "";

        public InstallDotnetTask(string scriptPath)
        {
            bashScriptPath = scriptPath;                        
        }        

        public bool IsDone { get; private set; }

        public void Run()
        {
            thisThread = new Thread(Start);
            thisThread.Start();
            IsDone = false;
        }

        void Start()
        {                                   
            // Passes the version and the runtime name to the script as command-line options.
            Core.RunProc("/bin/bash", bashScriptPath + " --version " + InstallDotnetTask.dotnetVersion + " --runtime dotnet", "Install dotnet", 15, true);
            IsDone = true;            
        }        
    }
}
