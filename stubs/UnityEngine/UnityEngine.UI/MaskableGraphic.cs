// Stand-in for Unity's MaskableGraphic (UnityEngine.UI): a Graphic that masks could clip (no clipping here).
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
