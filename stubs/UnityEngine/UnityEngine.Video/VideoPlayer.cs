// Stand-in for Unity's VideoPlayer (UnityEngine.Video): holds the clip's url, target and play state; no video is decoded or shown.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public string url { get; set; }

        public RenderTexture targetTexture { get; set; }

        public long frame { get; set; } = -1;

        public bool isPrepared { get; private set; }

        bool playing;

        // Nothing to decode here, so a player with a url is ready at once.
        public void Prepare() => isPrepared = !string.IsNullOrEmpty(url);

        public void Play()
        {
            if (!isPrepared) Prepare();
            playing = isPrepared;
        }

        public void Stop()
        {
            playing = false;
            isPrepared = false;
            frame = -1;
        }
    }
}
