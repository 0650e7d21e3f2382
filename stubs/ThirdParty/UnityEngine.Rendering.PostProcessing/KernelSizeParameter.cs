// Stand-in for Unity Post Processing v2's KernelSizeParameter: the depth-of-field blur size setting.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class KernelSizeParameter : ParameterOverride<KernelSize>
    {
    }
}
