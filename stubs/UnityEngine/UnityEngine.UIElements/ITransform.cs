// Stand-in for Unity's ITransform (UnityEngine.UIElements): an element's translation, rotation and scale on top of its layout.
namespace UnityEngine.UIElements
{
    public interface ITransform
    {
        Vector3 position { get; set; }
        Quaternion rotation { get; set; }
    }
}
