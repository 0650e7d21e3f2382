// Stand-in for Unity's Display (UnityEngine): the one display the host shows.
namespace UnityEngine
{
    public class Display
    {
        public static Display[] displays { get; } = { new Display() };

        public void Activate() { }
    }
}
