/*
 * Wraps one render job for one work directory. Run starts StartRender on a new thread, and IsDone
 * flips to true when it finishes or throws. Callers poll IsDone, then read the result through
 * HasResult and GetResultData, and finally remove the directory with Clear.
 */
using System;
using System.IO;
using System.Threading;

namespace Rendering
{
    public class RenderTask
    {
        Thread thisThread;
        string workDir = "";
        string resultPath = "";
        public RenderTask(string _workDir, string _resultPath)
        {
            workDir = _workDir;
            resultPath = _resultPath;
        }

        public bool IsDone { get; private set; }
        public bool HasResult { get { return File.Exists(resultPath); } }
        /// <summary>
        /// A new Thread is in the foreground by default, so it keeps the process alive until the
        /// render ends.
        /// </summary>
        public void Run()
        {
            IsDone = false;
            thisThread = new Thread(new ThreadStart(Start));
            thisThread.Start();
        }

        /// <summary>
        /// Uses StartRender's defaults: the upload-render action, jpg output and a 5-minute timeout
        /// per pass.
        /// </summary>
        private void Start()
        {
            try
            {
                LuxCoreEngine.StartRender(workDir, resultPath);
            }
            catch (Exception ex)
            {
                RenderLogger.Log($"Render ex: {ex.Message}");
            }
            finally
            {
                // Set even after an exception, so pollers never wait forever. A failed render
                // shows as IsDone with HasResult false.
                IsDone = true;
            }
        }

        /// <summary>
        /// Recursive delete. If resultPath lies inside workDir, read the result first.
        /// </summary>
        public void Clear()
        {
            try
            {
                Directory.Delete(workDir, true);
            }
            catch (Exception ex)
            {
                RenderLogger.Log($"Remove workDir {workDir}, ex: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns null on any read failure, including when no result was produced.
        /// </summary>
        public byte[] GetResultData()
        {
            try
            {
                return File.ReadAllBytes(resultPath);
            }
            catch (Exception ex)
            {
                RenderLogger.Log($"Read result ex: {ex.Message}");
                return null;
            }
        }
    }
}
