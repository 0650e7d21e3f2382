/*
 * Runs the LuxCore render for one work directory and leaves the finished image at a caller-given
 * path. StartRender runs up to three LuxCore passes in order, each only if its cfg file exists: a
 * background albedo pass, an exposure/white-balance pass and the final pass. The exposure pass
 * measures average brightness and writes per-channel factors into render_final.cfg before the
 * final pass reads it. The final image then goes through an ImageMagick tone-mapping chain,
 * filters and format conversion. RunLuxcore starts each render process and polls it, ending it on
 * timeout or when a LuxCoreStopper reports the output is ready.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Globalization;
using System.Diagnostics;
using System.Threading;


namespace Rendering
{
    public class LuxCoreEngine
    {
        /// <summary>
        /// Returns early without output on any unsupported action or failed prerequisite. Callers
        /// detect success only by whether resultPath exists afterwards. renderTime is in minutes
        /// and feeds the RunLuxcore timeout.
        /// </summary>
        public static void StartRender(string workDir, string resultPath, string action = "uploadrender", string extensiton = "jpg", int renderTime = 5,
            float targetNoiseEstimationErrorMean = 0.1f)
        {
            // Any other action is logged and ignored, so nothing is rendered.
            if (action != "uploadrender")
            {
                RenderLogger.Log($"Unsupported for luxcore action {action}");
                return;
            }

            // Passed to each LuxCoreStopper as the completion text. It replaces the stopper's
            // default text, so the stopper stops on noise and saved files rather than waiting for
            // that default line.
            const string waitCloseText = "do not wait for 100% render done, wait close";

            // This cfg is both patched by the exposure pass and rendered by the final pass.
            string sceneFilePath = Path.Combine(workDir, "render_final.cfg");

            // Elapsed milliseconds are added to these two counters: render time and postprocess
            // time.
            long render = 0;
            long proc = 0;
            Stopwatch sw = new Stopwatch();

            RenderLogger.Log("Start Luxcore render..., workDir " + workDir);

            // Reassigned to the final pass output before it is used.
            string resultFilePath = Path.Combine(workDir, "output." + extensiton);
            sw.Restart();

            #region Run prerender background cfg
            const string bckgrnd = "prerender_bckgrnd.cfg";
            const string bckgrndOut = "bckgrnd_Albedo_raw.exr";

            string bckgrndCfgPath = Path.Combine(workDir, bckgrnd);
            // The background pass is optional. When its cfg is present, a missing or unprocessed
            // output aborts the whole render.
            if (File.Exists(bckgrndCfgPath))
            {
                var bckgrndOutPath = Path.Combine(workDir, bckgrndOut);
                RunLuxcore(Paths.LuxcorePath, bckgrndCfgPath, renderTime, bckgrndOutPath, true, targetNoiseEstimationErrorMean, waitCloseText);

                if (!File.Exists(bckgrndOutPath))
                {
                    RenderLogger.Log($"Error render background pass, file {bckgrndOutPath} not exist.");
                    return;
                }

                string bckgrndOutPath2 = Path.Combine(workDir, "bckgrnd_Albedo.exr");
                // Brightens the raw albedo (multiply 1.5, gamma 1.1) into a 32-bit copy. The next
                // check confirms the copy was written.
                Core.RunProc(Paths.ImageMagickPath, "\"" + bckgrndOutPath + "\" -evaluate multiply 1.5 -gamma 1.1 -depth 32 \"" + bckgrndOutPath2 + "\"",
                    "Backgrnd_Exp", 5, false);

                if (!File.Exists(bckgrndOutPath2))
                {
                    RenderLogger.Log($"Error postprocess background pass, file {bckgrndOutPath2} not exist.");
                    return;
                }
            }
			#endregion

			#region WB exposition pass
			const string expPassName = "prerender_exp_wb.cfg";

            string expPassCfgPath = Path.Combine(workDir, expPassName);
            // The exposure pass is optional too. Without it, render_final.cfg is rendered as
            // shipped.
            if (File.Exists(expPassCfgPath))
            {
                var expPassOutPath = Path.Combine(workDir, "rawLight_RGB.exr");

                RunLuxcore(Paths.LuxcorePath, expPassCfgPath, renderTime, expPassOutPath, true, targetNoiseEstimationErrorMean, waitCloseText);

                float rawLightK = 1;
                bool isSingleObject = false;

                // builder.out is JSON. Missing keys, an unreadable file or a parse error leave
                // exposureMultiplier at 1.
                var rawLightBuilderDataPath = Path.Combine(workDir, "builder.out");
                if (File.Exists(rawLightBuilderDataPath))
                {
                    try
                    {
                        Hashtable builderOut = JSON.JsonDecodeH(File.ReadAllText(rawLightBuilderDataPath));
                        if (builderOut != null)
                        {
                            rawLightK = CUtility.TryGetFloat(builderOut, "exposureMultiplier", 1);
                            isSingleObject = CUtility.TryGetBool(builderOut, "isSphereView", isSingleObject);
                        }
                    }
                    catch (Exception ex)
                    {
                        RenderLogger.Log($"Error then try read builder out data: {ex.Message}");
                    }
                }

                if (File.Exists(expPassOutPath))
                {
                    float res = 1;
                    float rcK = 1;

                    // Per-channel average brightness of the exposure pass. A null result aborts
                    // before the final pass runs.
                    var averBrite = Core.GetAverageBrite(expPassOutPath);
                    if (averBrite == null)
                    {
                        RenderLogger.Log("Error get average brite.");
                        return;
                    }

                    // ww is the first channel that is not near zero, or 1 if all are. Example: (0,
                    // 0.2, 0.4) gives ww = 0.2, so the array becomes (0.2, 0.2, 0.4). This keeps
                    // the divisions below finite.
                    float ww = !Extensions.Approximately(averBrite[0], 0f, 1e-06f) ? averBrite[0]
                        : (!Extensions.Approximately(averBrite[1], 0f, 1e-06f) ? averBrite[1]
                        : (!Extensions.Approximately(averBrite[2], 0f, 1e-06f) ? averBrite[2] : 1f));
                    if (Extensions.Approximately(averBrite[0], 0f, 1e-06f))
                    {
                        averBrite[0] = ww;
                    }
                    if (Extensions.Approximately(averBrite[1], 0f, 1e-06f))
                    {
                        averBrite[1] = ww;
                    }
                    if (Extensions.Approximately(averBrite[2], 0f, 1e-06f))
                    {
                        averBrite[2] = ww;
                    }

                    // Example continued: (0.2 + 0.2 + 0.4) / 3 ≈ 0.2667.
                    float averAver = (averBrite[0] + averBrite[1] + averBrite[2]) / 3;

                    BaseCurve curve = new BaseCurve(Paths.CompCureveTablePath);

                    const float minThres = 0.000186f;
                    // The curve maps the mean brightness to a compensation factor. rcK (1) is
                    // passed as the fallback value.
                    rcK = curve.Eval(averAver, rcK);

                    // Example: if the curve yields 1 and exposureMultiplier is 1, then res = 1 /
                    // 0.2667 = 3.75.
                    res = rcK * rawLightK / averAver;

                    // Each channel gets its own gain. Example: 1/0.2 = 5, 5, and 1/0.4 = 2.5.
                    float[] setWB = new float[3]
                    {
                        rcK * rawLightK / averBrite[0],
                        rcK * rawLightK / averBrite[1],
                        rcK * rawLightK / averBrite[2]
                    };

                    // Keeps the unblended gains for the report before they are overwritten.
                    var texts = $"({setWB[0]}, {setWB[1]}, {setWB[2]})\n";
                    // Each gain is moved halfway toward the common gain. Example: (5 + 3.75) / 2 =
                    // 4.375, 4.375, (2.5 + 3.75) / 2 = 3.125.
                    setWB[0] = (setWB[0] + res) * 0.5f;
                    setWB[1] = (setWB[1] + res) * 0.5f;
                    setWB[2] = (setWB[2] + res) * 0.5f;

                    // Below this mean brightness, all gains become neutral (1), including the
                    // reported text.
                    if (averAver < minThres)
                    {
                        res = 1;
                        setWB = new float[3] { 1, 1, 1 };
                        texts = "(1, 1, 1)\n";
                    }

                    // en-US formatting writes '.' as the decimal separator whatever the machine's
                    // culture. If a placeholder is absent from the cfg, that Replace changes
                    // nothing.
                    CultureInfo culture = new CultureInfo("en-US", false);
                    File.WriteAllText(sceneFilePath
                        , File.ReadAllText(sceneFilePath)
                        .Replace("%SCM.EXP.R%", setWB[0].ToString(culture))
                        .Replace("%SCM.EXP.G%", setWB[1].ToString(culture))
                        .Replace("%SCM.EXP.B%", setWB[2].ToString(culture))
                        );

                    // Writes a plain-text report of every intermediate value to average_render.txt
                    // in the work directory.
                    StringBuilder sbOut = new StringBuilder();

                    sbOut.AppendFormat("avrgRGB:\t({0}, {1}, {2})\n", averBrite[0], averBrite[1], averBrite[2]);
                    sbOut.AppendFormat("averg:\t{0}\n", averAver);
                    sbOut.AppendFormat("compKof:\t{0}\n", rcK);
                    sbOut.AppendFormat("exposureMultiplier:\t{0}\n", rawLightK);
                    sbOut.AppendFormat("result aver:\t{0}\n", res);
                    sbOut.AppendFormat("eRGB:\t{0}", texts);
                    sbOut.AppendFormat("eAverRGB:\t({0}, {1}, {2})\n", setWB[0], setWB[1], setWB[2]);

                    File.WriteAllText(Path.Combine(workDir, "average_render.txt"), sbOut.ToString());
                }
                else
                {
                    RenderLogger.Log("Error in calculating the average brightness value, file " + expPassOutPath + " not exists.");
                }
			}
            #endregion

            #region Run single render pass final.cfg
            // RunLuxcore treats the existence of this file as part of its stop condition.
            resultFilePath = Path.Combine(workDir, "finOutput_RGBA_dns_effects.exr");

            RunLuxcore(Paths.LuxcorePath, sceneFilePath, renderTime, resultFilePath, true, targetNoiseEstimationErrorMean, waitCloseText);

            sw.Stop();
            // The stopwatch was started before the prepasses, so this figure includes them.
            render += (long)sw.Elapsed.TotalMilliseconds;
            sw.Restart();
			#endregion
			#region Run postprocess - ImageMagick TM
			if (File.Exists(resultFilePath))
            {
                // Both TIFFs are written next to the EXR, in the same directory with fixed names.
                string resFileOpaque = resultFilePath.Replace(Path.GetFileName(resultFilePath), "finOutput_RGBA_dns_effects_TM_Alpha_Opaque.tif");
                string resFileA = resultFilePath.Replace(Path.GetFileName(resultFilePath), "finOutput_RGBA_dns_effects_TM_Alpha_Set.tif");

                // Image 1 is the colour without alpha. Images 2–4 and 5–8 build two quadratic
                // expressions of it, the second offset by 36.2%. Image 8 is composited with image
                // 4 by division, and the result is separated into channels. The original alpha is
                // then extracted and recombined as RGBA. Deleting 0–12 leaves only that
                // combination, which is written with alpha and then again opaque.
                Core.RunProc(Paths.IMConverterPath, "\"" + resultFilePath + "\"" +
                    " -limit memory 16GB -limit map 16GB -limit area 16GB " +
                    "( +clone -alpha off ) " +
                    "( +clone -evaluate pow 2 -evaluate multiply 5.3 ) " +
                    "( -clone 1 -evaluate multiply 0.104 ) " +
                    "( -clone 2,3 -define compose:clamp=off -compose plus -composite ) " +
                    "( -clone 1 -evaluate pow 2 -evaluate multiply 5.184 ) " +
                    "( -clone 1 -evaluate multiply 4.052 )  " +
                    "( -clone 5,6 -define compose:clamp=off -compose plus -composite ) " +
                    "( +clone -define compose:clamp=off -evaluate add 36.2% ) " +
                    "( -clone 8,4 -define compose:clamp=off -compose divide -composite -separate ) " +
                    "( -clone 0 -alpha extract ) " +
                    "( -clone 9,10,11,12 -channel RGBA -combine ) " +
                    " -delete 0-12 " +
                    "-depth 32 " +
                    "-write \"" + resFileA + "\" " +
                    "-alpha off -depth 32 " +
                    "\"" + resFileOpaque + "\"",
                    "IM_TM_Alpha_Set", 5);

                // Any extension containing "png" keeps the alpha version. All other extensions use
                // the opaque one.
                resultFilePath = extensiton.Contains("png") ? resFileA : resFileOpaque;

                sw.Stop();
                proc += (long)sw.Elapsed.TotalMilliseconds;
            }
            else
                RenderLogger.Log($"Render server don't save output.");
			#endregion

			// If neither pass produced this file, resultPath is never written.
			if (File.Exists(resultFilePath))
            {
                sw.Restart();
                // Adds light uniform noise and sigmoidal contrast, then two unsharp passes. The
                // returned path replaces resultPath.
                resultFilePath = Core.ApplyFiltersTo(resultFilePath, extensiton, "",
                    "-attenuate 0.4 +noise uniform -sigmoidal-contrast 2.5x50%" +
                    " -unsharp 20x20+0.15+0.01 -unsharp 1x1+0.5+0.01"
                );
                
                resultFilePath = Core.ConvertTo(resultFilePath, "", extensiton, "90");
                sw.Stop();

                // File.Copy without overwrite throws if resultPath already exists. In RenderTask
                // that exception is caught and logged.
                File.Copy(resultFilePath, resultPath);
            }
            else
                RenderLogger.Log($"Out file[ {resultFilePath} ] not exists!");
        }

        /// <summary>
        /// Returns nothing. Callers check for the files themselves. With waitNoiseEstimation false,
        /// no stopper exists and the loop ends only when the process exits or times out.
        /// </summary>
        public static void RunLuxcore(string luxcoreRenderConcolePath, string fileScene, int renderTime, string targetFilePath,
            bool waitNoiseEstimation = true, float targetNoiseEstimateError = 0.005f, string render100PersentDoneText = null)
        {
            RenderLogger.Log($"Try run: \"{luxcoreRenderConcolePath}\" -o {fileScene}");

            try
            {
                // Stays null unless output is redirected, and the polling loop checks for null.
                LuxCoreStopper stopper = null;
                var run = new System.Diagnostics.Process();
                try
                {
                    run.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    run.StartInfo.CreateNoWindow = true;
                    run.EnableRaisingEvents = false;
                    run.StartInfo.FileName = luxcoreRenderConcolePath;
                    run.StartInfo.Arguments = $" -o \"{fileScene}\"";

                    if (waitNoiseEstimation)
                    {
                        // Output redirection requires UseShellExecute to be false.
                        run.StartInfo.UseShellExecute = false;
                        run.StartInfo.RedirectStandardOutput = true;
                        run.StartInfo.RedirectStandardError = true;

                        stopper = new LuxCoreStopper(run, fileScene, targetNoiseEstimateError, render100PersentDoneText);
                        // stdout and stderr both feed the same receiver, so a status line is seen
                        // on either stream.
                        run.OutputDataReceived += new DataReceivedEventHandler(stopper.OutputDataReceiver);
                        run.ErrorDataReceived += new DataReceivedEventHandler(stopper.OutputDataReceiver);
                    }

                    run.Start();
                    RenderLogger.Log($"Run: \"{run.StartInfo.FileName}\" {run.StartInfo.Arguments}");

                    if (waitNoiseEstimation)
                    {
                        // Asynchronous reading can begin only after Start.
                        run.BeginOutputReadLine();
                        run.BeginErrorReadLine();
                    }
                }
                catch (Exception e)
                {
                    RenderLogger.Log("Error run Luxcore render: " + e.Message);
                    return;
                }

                // Timeout in minutes. A renderTime of 0 or 1 gives 60 minutes; 5 gives 5.
                int byTime = 60;
                if (renderTime > 1)
                {
                    byTime = renderTime;
                }

                var run_dt = new TimeSpan(DateTime.Now.Ticks);
                while (!run.HasExited)
                {
                    Thread.Sleep(1000);
                    // On timeout the process is killed, and return skips the final one-second
                    // wait.
                    if ((new TimeSpan(DateTime.Now.Ticks) - run_dt).TotalMinutes > byTime)
                    {
                        run.CancelErrorRead();
                        run.CancelOutputRead();
                        run.Kill();
                        run = null;

                        RenderLogger.Log($"Time out of render project. Kill process.");
                        return;
                    }

                    // The stopper's signal is accepted only once the target file is on disk. The
                    // process is then killed instead of waiting for it to exit.
                    if (stopper != null && stopper.RenderDone)//exist output file & mean constance & done
                    {
                        if (File.Exists(targetFilePath))
                        {
                            run.CancelErrorRead();
                            run.CancelOutputRead();
                            RenderLogger.Log($"Luxcore render done. Kill process.");
                            run.Kill();
                            run = null;
                            break;
                        }
                    }
                }

                // run is null after a kill, so this logs only a natural exit.
                if (run != null && run.HasExited)
                {
                    RenderLogger.Log($"Luxcore render done. Process exited.");
                }

                // Both the natural-exit and the stopper-kill paths wait one more second before
                // returning.
                System.Threading.Thread.Sleep(1000);
                run = null;
            }
            catch (Exception e)
            {
                RenderLogger.Log("Error wait Luxcore render: " + e.Message);
                return;
            }
        }
    }
}
