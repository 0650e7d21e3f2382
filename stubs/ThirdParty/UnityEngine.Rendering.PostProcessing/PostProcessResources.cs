// Stand-in for Unity Post Processing v2's PostProcessResources: the shaders and textures the effects draw with; not drawn here.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessResources : ScriptableObject
    {
    }
}
