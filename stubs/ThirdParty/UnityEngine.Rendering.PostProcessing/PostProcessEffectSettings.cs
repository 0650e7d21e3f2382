// Stand-in for Unity Post Processing v2's PostProcessEffectSettings: the settings of one effect in a profile; drawing is not rebuilt.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true, overrideState = true };
    }
}
