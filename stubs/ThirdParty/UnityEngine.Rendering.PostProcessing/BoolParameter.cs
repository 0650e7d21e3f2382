// Stand-in for Unity Post Processing v2's BoolParameter: an on/off setting of an effect.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class BoolParameter : ParameterOverride<bool>
    {
    }
}
