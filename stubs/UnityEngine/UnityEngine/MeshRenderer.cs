// Stand-in for Unity's MeshRenderer (UnityEngine): renderer of the MeshFilter's mesh (nothing is drawn).
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
