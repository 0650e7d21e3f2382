// Stand-in for Unity's IndexFormat (UnityEngine.Rendering): the size of a mesh's triangle indices.
namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
