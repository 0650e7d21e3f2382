// Stand-in for Unity's MultipartFormDataSection (UnityEngine.Networking): a named text field of a multipart form.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class MultipartFormDataSection : IMultipartFormSection
    {
        readonly string name;
        readonly byte[] data;
        readonly string content;

        public MultipartFormDataSection(string name, string data)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("name", "Must provide a name for a multipart form section");
            this.name = name;
            // Accepts null or empty data, which Unity rejects.
            this.data = Encoding.UTF8.GetBytes(data ?? "");
            content = "text/plain; charset=\"utf-8\"";
        }

        public string sectionName => name;

        public byte[] sectionData => data;

        public string fileName => null;

        public string contentType => content;
    }
}
