// Stand-in for Unity's SystemInfo (UnityEngine): facts about this machine from .NET; no graphics device.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;

        public static OperatingSystemFamily operatingSystemFamily =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OperatingSystemFamily.Windows :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OperatingSystemFamily.MacOSX :
            RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;

        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();

        public static int processorCount => Environment.ProcessorCount;

        // In megabytes, from /proc/meminfo where there is one.
        public static int systemMemorySize
        {
            get
            {
                try
                {
                    foreach (string line in System.IO.File.ReadLines("/proc/meminfo"))
                        if (line.StartsWith("MemTotal:"))
                            return (int)(long.Parse(line.Substring(9).Trim().Split(' ')[0]) / 1024);
                }
                catch (Exception) { }
                return 0;
            }
        }

        public static int graphicsMemorySize => 0;

        public static string graphicsDeviceName => "Null Device";

        public static string graphicsDeviceVendor => "";

        public static int graphicsDeviceID => 0;

        public static int graphicsDeviceVendorID => 0;

        public static string graphicsDeviceVersion => "Null";

        public static int graphicsShaderLevel => 0;

        public static bool supportsShadows => false;

        public static bool supportsRenderTextures => true;

        public static bool supportsImageEffects => false;

        public static int supportedRenderTargetCount => 1;

        public static int maxTextureSize => 16384;

        public static DeviceType deviceType => DeviceType.Desktop;

        public static string deviceName => Environment.MachineName;

        // The machine's product name where the firmware tells it.
        public static string deviceModel
        {
            get
            {
                try
                {
                    if (System.IO.File.Exists("/sys/class/dmi/id/product_name")) return System.IO.File.ReadAllText("/sys/class/dmi/id/product_name").Trim();
                }
                catch (Exception) { }
                return "PC";
            }
        }

        // A hex hash of the machine's id (/etc/machine-id where there is one, else its name), stable across runs.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Environment.MachineName;
                try
                {
                    if (System.IO.File.Exists("/etc/machine-id")) id = System.IO.File.ReadAllText("/etc/machine-id").Trim();
                }
                catch (Exception) { }
                using (var sha = System.Security.Cryptography.SHA1.Create())
                    return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(id))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
