// Stand-in for Unity Post Processing v2's KernelSize: how wide the depth-of-field blur samples.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum KernelSize
    {
        Small,
        Medium,
        Large,
        VeryLarge
    }
}
