// Stand-in for Unity's Space (UnityEngine): world or self coordinate space.
namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }
}
