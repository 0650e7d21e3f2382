// Stand-in for Unity's SendMessageOptions (UnityEngine): whether a missing receiver is an error.
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
