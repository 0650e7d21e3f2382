// Stand-in for Unity's AudioClip (UnityEngine): a sound asset; nothing is played here.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
    }
}
