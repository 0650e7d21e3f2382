// Stand-in for Unity's RenderSettings (UnityEngine): holds the scene's lighting settings.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Material skybox { get; set; }

        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);

        public static Color ambientLight
        {
            get => ambientSkyColor;
            set => ambientSkyColor = value;
        }

        public static float ambientIntensity { get; set; } = 1f;
    }
}
