// Stand-in for Unity's PlayMode (UnityEngine): which animations Animation.Play stops.
namespace UnityEngine
{
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }
}
