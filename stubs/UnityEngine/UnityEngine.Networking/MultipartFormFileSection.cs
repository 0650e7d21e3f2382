// Stand-in for Unity's MultipartFormFileSection (UnityEngine.Networking): a file uploaded in a multipart form.
using System;

namespace UnityEngine.Networking
{
    public class MultipartFormFileSection : IMultipartFormSection
    {
        readonly string name;
        readonly byte[] data;
        readonly string file;
        readonly string content;

        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            if (data == null || data.Length < 1) throw new ArgumentException("Cannot create a multipart form file section without body data");
            this.name = name;
            this.data = data;
            file = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName;
            content = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
        }

        public string sectionName => name;

        public byte[] sectionData => data;

        public string fileName => file;

        public string contentType => content;
    }
}
