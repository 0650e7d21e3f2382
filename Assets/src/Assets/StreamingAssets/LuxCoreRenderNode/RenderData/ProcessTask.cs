/*
 * Runs an external command line synchronously with a timeout in minutes, and keeps its standard
 * output in STDOut. Standard error is drained but discarded. Failures are logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Rendering
{
    public class ProcessTask
    {
        public string STDOut { get; private set; }

        public void RunProc(string fileName, string args, string cap, int timeOut = 5, bool writeAllLog = false)
        {
            var imp = new Process();
            try
            {
                imp.EnableRaisingEvents = false;
                imp.StartInfo.FileName = fileName;
                imp.StartInfo.Arguments = args;
                imp.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                imp.StartInfo.UseShellExecute = false;
                imp.StartInfo.RedirectStandardError = true;
                imp.StartInfo.RedirectStandardOutput = true;

                RenderLogger.Log($"Run: \"{imp.StartInfo.FileName}\" {imp.StartInfo.Arguments}");

                imp.Start();
                // Draining stderr asynchronously means the child does not block on a full error
                // pipe while stdout is read.
                imp.StandardError.ReadToEndAsync();
                StreamReader reader = imp.StandardOutput;
                var outTask = reader.ReadToEndAsync();
                // Example: timeOut 5 waits 300000 ms. If the process has not exited by then,
                // STDOut is empty.
                bool exited = imp.WaitForExit(timeOut * 60 * 1000);
                STDOut = exited ? outTask.Result : string.Empty;

                if (writeAllLog)
                {
                    RenderLogger.Log(STDOut);
                }
            }
            catch (Exception ex)
            {
                RenderLogger.Log($"Error run {cap}: {ex.Message}\n{ex.StackTrace}");
            }
        }
    }
}
