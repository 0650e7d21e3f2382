// Stand-in for Unity's AudioSource (UnityEngine): no sound device here, so playing a clip is a no-op.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) { }
    }
}
