// Stand-in for Unity's IMultipartFormSection (UnityEngine.Networking): one section of a multipart form.
namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }
}
