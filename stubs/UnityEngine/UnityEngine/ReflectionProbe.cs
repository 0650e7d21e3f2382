// Stand-in for Unity's ReflectionProbe (UnityEngine): holds the probe's settings; rendering it is a no-op.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class ReflectionProbe : Behaviour
    {
        public ReflectionProbeMode mode { get; set; } = ReflectionProbeMode.Baked;

        public ReflectionProbeRefreshMode refreshMode { get; set; } = ReflectionProbeRefreshMode.OnAwake;

        public bool boxProjection { get; set; }

        public int resolution { get; set; } = 128;

        public float nearClipPlane { get; set; } = 0.3f;

        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);

        // Returns the render id; nothing is rendered.
        public int RenderProbe() => 0;
    }
}
