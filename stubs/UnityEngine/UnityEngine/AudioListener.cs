// Stand-in for Unity's AudioListener (UnityEngine): the ears of the scene; nothing is heard here.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
    }
}
