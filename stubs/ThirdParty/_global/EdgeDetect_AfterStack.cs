// Stand-in for the EdgeDetect_AfterStack post-processing effect (outlines object edges after the effect stack): its settings are held, not drawn.
using UnityEngine.Rendering.PostProcessing;

public sealed class EdgeDetect_AfterStack : PostProcessEffectSettings
{
}
