// Stand-in for Unity's MeshWriteData (UnityEngine.UIElements): receives generated UI geometry; it is kept, not drawn.
namespace UnityEngine.UIElements
{
    public class MeshWriteData
    {
        internal Vertex[] vertices;
        internal ushort[] indices;

        internal MeshWriteData(int vertexCount, int indexCount)
        {
            vertices = new Vertex[vertexCount];
            indices = new ushort[indexCount];
        }

        public void SetAllVertices(Vertex[] v) { if (v != null) System.Array.Copy(v, vertices, System.Math.Min(v.Length, vertices.Length)); }
        public void SetAllIndices(ushort[] i) { if (i != null) System.Array.Copy(i, indices, System.Math.Min(i.Length, indices.Length)); }
    }
}
