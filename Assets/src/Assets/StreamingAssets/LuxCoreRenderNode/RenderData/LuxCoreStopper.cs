/*
 * Decides from a LuxCore process's console output when a render can be stopped. OutputDataReceiver
 * is attached to both output streams and updates flags and timestamps as status lines arrive. The
 * RenderDone getter is polled from another thread and combines those flags with the modification
 * times of the output files listed in the cfg. Targets and output file names are read from the cfg
 * once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Rendering
{
    public class LuxCoreStopper
    {
        /// <summary>
        /// Starts high (1000) so a target below it is not met before the first reported value.
        /// </summary>
        public float NoiseEstimationErrorMean { get; private set; } = 1000;
        private bool targetErrorMeanAchieved = false;
        private bool targetConverganceTestAchieved = false;

        /// <summary>
        /// Taken from the cfg if present, otherwise from the constructor argument.
        /// </summary>
        private float targetErrorMean = 1000;
        /// <summary>
        /// Stays -1 when the cfg has no halt threshold, so the convergence test can then be met
        /// only by a parsed value below -1.
        /// </summary>
        private float targetConvergenceTest = -1;

        private bool render100PercentDone = false;
        private string[] outputsFilenames;
        System.Globalization.CultureInfo culture;

        /// <summary>
        /// Set far in the future so TargetEstimationGoalAchieved stays false until the first
        /// "Outputting film:" line after the target is met.
        /// </summary>
        private DateTime dtRenderSave;
        private DateTime outputFilesSaveTime;
        private DateTime targetErrorMeanAchievedTime;
        private DateTime targetConverganceTestAchievedTime;
        /// <summary>
        /// Replaced in the constructor by any non-empty caller text.
        /// </summary>
        private string render100PersentDoneText = "Time 100%, rendering done";

        public LuxCoreStopper(Process proc, string cfgFile, float _targetErrorMean = 0.005f, string _render100PersentDoneText = null)
        {
            culture = new System.Globalization.CultureInfo("en-US", false);

            if (!String.IsNullOrEmpty(_render100PersentDoneText))
            {
                render100PersentDoneText = _render100PersentDoneText;
            }

            RenderLogger.Log("Render 100% done text wait:'" + render100PersentDoneText + "'");

            // A value in the cfg overrides the caller's target. The caller's target is used only
            // when the key is absent or unreadable.
            targetErrorMean = GetNoiseEstimationErrorMeanTargetFromConfig(cfgFile, _targetErrorMean);
            RenderLogger.Log("Target error mean = " + targetErrorMean.ToString(culture));

            targetConvergenceTest = GetHaltNoiseThresholdFromConfig(cfgFile, -1);
            RenderLogger.Log("Target convergance test = " + targetConvergenceTest.ToString(culture));

            dtRenderSave = DateTime.Now.AddDays(1000);
            outputFilesSaveTime = DateTime.MinValue;
            targetErrorMeanAchievedTime = DateTime.MinValue;
            targetConverganceTestAchievedTime = DateTime.MinValue;

            // Every non-comment line containing ".filename" contributes its unquoted value. Paths
            // are checked as written, so relative ones resolve against the current directory.
            outputsFilenames = GetStringValuesFromConfig(cfgFile, ".filename", true);
        }

        /// <summary>
        /// True once the completion text is seen, or more than 5 seconds after the last film output
        /// that followed reaching the noise target.
        /// </summary>
        public bool TargetEstimationGoalAchieved
        {
            get
            {
                if (render100PercentDone)
                {
                    return true;
                }

                if (targetErrorMeanAchieved)
                {
                    return ((DateTime.Now - dtRenderSave).TotalSeconds > 5);
                }

                return false;
            }
        }

        /// <summary>
        /// Done if the completion text was seen, or if the noise target was met and every listed
        /// output was modified after that moment. With no listed files, the earliest time stays
        /// DateTime.MinValue, so only the completion text can finish.
        /// </summary>
        public bool RenderDone
        {
            get
            {
                if (render100PercentDone)
                {
                    return true;
                }

                // Keeps the last time all files existed, using the oldest of their modification
                // times.
                if (IsAllFilesSaved(outputsFilenames, out DateTime earlyModifyTime))
                {
                    outputFilesSaveTime = earlyModifyTime;
                }

                if (targetErrorMeanAchieved && outputFilesSaveTime > targetErrorMeanAchievedTime)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Runs on reader threads for each line. Null or empty lines (end of stream) are ignored.
        /// </summary>
        public void OutputDataReceiver(object sender, DataReceivedEventArgs e)
        {
            if (String.IsNullOrEmpty(e.Data))
            {
                return;
            }

            if (e.Data.Contains("Noise estimation: Error mean"))
            {
                // Parses the text after the first '='. Example: "... Error mean = 0.004" gives
                // 0.004. An unparsable value falls back to 1000.
                var repSplit = e.Data.Split('=');
                if (repSplit.Length > 1)
                {
                    NoiseEstimationErrorMean = CUtility.ToFloat(repSplit[1], 1000);
                }

                if (NoiseEstimationErrorMean < targetErrorMean)
                {
                    if (!targetErrorMeanAchieved)
                    {
                        // Records only the first time the target is reached, so later lines do not
                        // move it.
                        targetErrorMeanAchievedTime = DateTime.Now;
                    }

                    targetErrorMeanAchieved = true;
                    RenderLogger.Log($"Target Noise estimation {targetErrorMean} achieved.\n{e.Data}");
                }
                else
                {
                    RenderLogger.Log($"Wait for target Noise estimation: {targetErrorMean}");
                }
            }

            // This check comes first, so a convergence line never reaches the film-output or
            // completion-text branches below.
            if (e.Data.Contains("Convergence test:"))
            {
                float convStats = 1000;
                var repSplit = e.Data.Split('=');
                // Needs at least two '=' signs. It takes the first space-separated token after the
                // second one. Example: "a = b = 0.02 x" gives 0.02.
                if (repSplit.Length > 2)
                {
                    repSplit = repSplit[2].Trim().Split(' ');
                    if (repSplit.Length > 0)
                    {
                        convStats = CUtility.ToFloat(repSplit[0], 10000);
                    }
                }

                if (convStats < targetConvergenceTest)
                {
                    if (!targetConverganceTestAchieved)
                    {
                        targetConverganceTestAchievedTime = DateTime.Now;
                    }

                    targetConverganceTestAchieved = true;
                    RenderLogger.Log($"Target Convergence test {targetConvergenceTest} achieved.\n{e.Data}");
                }
            }
            else if (e.Data.Contains("Outputting film:") && targetErrorMeanAchieved)
            {
                dtRenderSave = DateTime.Now;
            }
            else if (e.Data.Contains(render100PersentDoneText))
            {
                render100PercentDone = true;
                RenderLogger.Log($"Render 100% done: " + e.Data);
            }

            RenderLogger.Log("LUX-> " + e.Data);
        }

        DateTime GetFileModify(string file)
        {
            var fi = new FileInfo(file);
            return fi.LastWriteTime;
        }

        /// <summary>
        /// Returns false at the first missing file. An empty list returns true with
        /// DateTime.MinValue.
        /// </summary>
        private bool IsAllFilesSaved(string[] files, out DateTime earlyModifyTime)
        {
            earlyModifyTime = DateTime.MinValue;

            for (int i = 0; i < files.Length; i++)
            {
                if (!File.Exists(files[i]))
                {
                    return false;
                }

                var fileModTime = GetFileModify(files[i]);
                if (i == 0)
                {
                    earlyModifyTime = fileModTime;
                }
                else if (earlyModifyTime > fileModTime)
                {
                    earlyModifyTime = fileModTime;
                }
            }

            return true;
        }

        private float GetNoiseEstimationErrorMeanTargetFromConfig(string cfgFile, float def)
        {
            return GetFloatValueFromConfig(cfgFile, "film.noiseestimation.error.target", def);
        }

        private float GetHaltNoiseThresholdFromConfig(string cfgFile, float def)
        {
            return GetFloatValueFromConfig(cfgFile, "batch.haltnoisethreshold", def);
        }

        /// <summary>
        /// Takes the text after the first '=' on each matching line. A matching line without '='
        /// throws, and the values gathered up to that point are returned.
        /// </summary>
        private string[] GetStringValuesFromConfig(string cfgFile, string key, bool skipComents = false)
        {
            List<string> res = new List<string>();
            try
            {
                string[] lines = File.ReadAllLines(cfgFile);
                for (int i = 0; i < lines.Length; i++)
                {
                    if (skipComents && lines[i].StartsWith("#"))
                    {
                        continue;
                    }

                    if (lines[i].Contains(key))
                    {
                        var repSplit = lines[i].Split('=');
                        res.Add(repSplit[1].Trim().Replace("\"", ""));
                    }
                }
            }
            catch (Exception ex)
            {
                RenderLogger.Log($"Read {key} error: " + ex.Message);
            }

            return res.ToArray();
        }

        /// <summary>
        /// Returns the value from the first line containing the key, comment lines included, or def
        /// on no match or on error.
        /// </summary>
        private float GetFloatValueFromConfig(string cfgFile, string key, float def)
        {
            try
            {
                string[] lines = File.ReadAllLines(cfgFile);
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Contains(key))
                    {
                        return CUtility.ToFloat(lines[i].Split('=')[1], def);
                    }
                }
            }
            catch (Exception ex)
            {
                RenderLogger.Log($"Read {key} error: " + ex.Message);
            }

            return def;
        }
    }
}
