// Stand-in for Unity Post Processing v2's PostProcessLayer: the camera component that runs the volumes' effects; it holds its settings, drawing is not rebuilt.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            SubpixelMorphologicalAntialiasing,
            TemporalAntialiasing
        }

        public Antialiasing antialiasingMode = Antialiasing.None;

        // Where volumes are sampled from, and the layers whose volumes apply.
        public Transform volumeTrigger;
        public LayerMask volumeLayer;

        PostProcessResources resources;

        public void Init(PostProcessResources resources)
        {
            if (resources != null)
                this.resources = resources;
        }
    }
}
