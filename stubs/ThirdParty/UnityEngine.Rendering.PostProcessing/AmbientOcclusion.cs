// Stand-in for Unity Post Processing v2's AmbientOcclusion effect settings: held, not drawn.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
    }
}
