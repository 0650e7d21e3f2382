// Stand-in for Unity Post Processing v2's FloatParameter: a number setting of an effect.
namespace UnityEngine.Rendering.PostProcessing
{
    public class FloatParameter : ParameterOverride<float>
    {
    }
}
