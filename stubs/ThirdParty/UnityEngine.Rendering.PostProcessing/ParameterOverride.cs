// Stand-in for Unity Post Processing v2's ParameterOverride<T>: one setting of an effect, with whether it overrides the default.
namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;

    }
}
