using System;
using System.IO;

namespace Rendering
{
    // Where the render node finds its tools: LuxCore beside the node, ImageMagick, and the dotnet
    // that dotnet-install.sh installs (to ~/.dotnet by default).
    public static class Paths
    {
        /// <summary>
        /// Only NT-based Windows counts as Windows here; every other platform gets the Unix paths
        /// below.
        /// </summary>
        static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static string RootPath => AppDomain.CurrentDomain.BaseDirectory;

        public static string LuxcorePath => Path.Combine(RootPath, "luxcore", IsWindows ? "luxcoreconsole.exe" : "luxcoreconsole");

        /// <summary>
        /// Off Windows this and IMConverterPath both point to the same system convert binary; only
        /// Windows uses the copies beside the node.
        /// </summary>
        public static string ImageMagickPath => IsWindows ? Path.Combine(RootPath, "ImageMagick", "magick.exe") : "/usr/bin/convert";

        public static string IMConverterPath => IsWindows ? Path.Combine(RootPath, "ImageMagick", "convert.exe") : "/usr/bin/convert";

        public static string CompCureveTablePath => Path.Combine(RootPath, "comp_curve.txt");

        /// <summary>
        /// The result depends on the account running the node, since both branches resolve from
        /// that user's folders.
        /// </summary>
        public static string DotnetPath => IsWindows
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "dotnet", "dotnet.exe")
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet", "dotnet");
    }
}
