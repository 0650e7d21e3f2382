// Stand-in for Unity's QualitySettings (UnityEngine): holds the quality settings; nothing is drawn.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int level = 3;

        public static int antiAliasing { get; set; }

        public static int vSyncCount { get; set; } = 1;

        public static void SetQualityLevel(int index) => level = index;

        public static void IncreaseLevel(bool applyExpensiveChanges) => level++;
    }
}
