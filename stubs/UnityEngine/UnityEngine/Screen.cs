// Stand-in for Unity's Screen (UnityEngine): the window's size, set by the host or by SetResolution.
namespace UnityEngine
{
    public static class Screen
    {
        static Resolution display = new Resolution { width = 1920, height = 1080 };

        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static float dpi { get; set; } = 96f;

        public static bool fullScreen { get; set; }

        // The monitor's resolution; the host may set it.
        public static Resolution currentResolution
        {
            get => display;
            set => display = value;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
