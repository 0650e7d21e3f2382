// Stand-in for Unity's GUIUtility (UnityEngine): holds the clipboard text.
namespace UnityEngine
{
    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
