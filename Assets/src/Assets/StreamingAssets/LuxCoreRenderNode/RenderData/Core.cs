using System;
using System.Globalization;
using System.IO;

namespace Rendering
{
    // The render node's runs of outside tools (ImageMagick, the dotnet installer).
    public static class Core
    {
        static readonly CultureInfo culture = new CultureInfo("en-US", false);

        public static string RunProc(string fileName, string args, string cap, int timeOut = 5, bool writeAllLog = false)
        {
            var task = new ProcessTask();
            task.RunProc(fileName, args, cap, timeOut, writeAllLog);
            return task.STDOut;
        }

        // Average red, green and blue of an image (HDR values are kept), or null when it can't be read.
        public static float[] GetAverageBrite(string imagePath)
        {
            if (!File.Exists(imagePath)) return null;
            // fx:mean prints each channel mean as a fraction of full range.
            string output = RunProc(Paths.IMConverterPath, "\"" + imagePath + "\" -format \"%[fx:mean.r] %[fx:mean.g] %[fx:mean.b]\" info:", "AverageBrite");
            if (string.IsNullOrEmpty(output)) return null;
            // Only the first three tokens are used.
            string[] parts = output.Trim().Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3) return null;
            float[] res = new float[3];
            for (int i = 0; i < 3; i++)
            {
                // One unreadable token discards the whole result.
                if (!float.TryParse(parts[i], NumberStyles.Float, culture, out res[i]))
                {
                    RenderLogger.Log($"Can't read average brite from '{output}'");
                    return null;
                }
            }
            return res;
        }

        // Runs the ImageMagick filters over the image; returns the filtered file, or the source when that failed.
        public static string ApplyFiltersTo(string srcPath, string ext, string outDir, string filters)
        {
            string target = TargetPath(srcPath, outDir, Path.GetFileNameWithoutExtension(srcPath) + "_filtered", ext);
            // filters is inserted unquoted, so it may hold several ImageMagick options.
            RunProc(Paths.IMConverterPath, "\"" + srcPath + "\" " + filters + " \"" + target + "\"", "ApplyFilters");
            // Success is judged only by the target file existing afterwards.
            return File.Exists(target) ? target : srcPath;
        }

        // Converts the image to the format of ext with the given quality; returns the new file, or the source when that failed.
        public static string ConvertTo(string srcPath, string outDir, string ext, string quality)
        {
            string target = TargetPath(srcPath, outDir, Path.GetFileNameWithoutExtension(srcPath) + "_conv", ext);
            // quality is passed as written after -quality, for example "90".
            RunProc(Paths.IMConverterPath, "\"" + srcPath + "\" -quality " + quality + " \"" + target + "\"", "ConvertTo");
            return File.Exists(target) ? target : srcPath;
        }

        static string TargetPath(string srcPath, string outDir, string name, string ext)
        {
            // An empty outDir writes next to the source. A leading dot on ext is dropped, so "jpg"
            // and ".jpg" both work: "C:\a\img.png" with "_conv" and ".jpg" gives
            // "C:\a\img_conv.jpg".
            string dir = string.IsNullOrEmpty(outDir) ? Path.GetDirectoryName(srcPath) : outDir;
            return Path.Combine(dir, name + "." + ext.TrimStart('.'));
        }
    }
}
