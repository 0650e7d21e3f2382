// Stand-in for Unity's MeshGenerationContext (UnityEngine.UIElements): hands out geometry buffers to an element's generateVisualContent; drawing is a no-op.
namespace UnityEngine.UIElements
{
    public class MeshGenerationContext
    {

        public MeshWriteData Allocate(int vertexCount, int indexCount, Texture texture = null)
        {
            return new MeshWriteData(vertexCount, indexCount);
        }
    }
}
