// Stand-in for Unity's Light (UnityEngine): holds a light's settings; nothing is lit.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public float spotAngle { get; set; } = 30f;

        public LightShadows shadows { get; set; } = LightShadows.None;

        public float shadowStrength { get; set; } = 1f;

        public float shadowBias { get; set; } = 0.05f;

        public Texture cookie { get; set; }

        public LightRenderMode renderMode { get; set; } = LightRenderMode.Auto;

        public int cullingMask { get; set; } = -1;
    }
}
