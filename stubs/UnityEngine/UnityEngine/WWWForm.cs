// Stand-in for Unity's WWWForm (UnityEngine): builds a url-encoded form, or a multipart one once binary data is added.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> names = new List<string>();
        readonly List<byte[]> values = new List<byte[]>();
        readonly List<string> fileNames = new List<string>();
        readonly List<string> types = new List<string>();
        readonly string boundary;
        bool containsFiles;

        public WWWForm()
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var random = new System.Random();
            var sb = new StringBuilder();
            for (int i = 0; i < 40; i++) sb.Append(chars[random.Next(chars.Length)]);
            boundary = sb.ToString();
        }

        public void AddField(string fieldName, string value)
        {
            names.Add(fieldName);
            values.Add(Encoding.UTF8.GetBytes(value ?? ""));
            fileNames.Add(null);
            types.Add("text/plain; charset=\"utf-8\"");
        }

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            containsFiles = true;
            names.Add(fieldName);
            values.Add(contents ?? new byte[0]);
            fileNames.Add(fileName ?? fieldName + ".dat");
            types.Add(mimeType ?? "application/octet-stream");
        }

        // A new dictionary each time, with the form's Content-Type.
        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = containsFiles ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                using (var body = new MemoryStream())
                {
                    void Write(string s) { byte[] t = Encoding.UTF8.GetBytes(s); body.Write(t, 0, t.Length); }
                    if (containsFiles)
                    {
                        for (int i = 0; i < names.Count; i++)
                        {
                            Write("--" + boundary + "\r\n");
                            Write("Content-Type: " + types[i] + "\r\n");
                            Write("Content-disposition: form-data; name=\"" + names[i] + "\"");
                            if (fileNames[i] != null) Write("; filename=\"" + fileNames[i] + "\"");
                            Write("\r\n\r\n");
                            body.Write(values[i], 0, values[i].Length);
                            Write("\r\n");
                        }
                        Write("--" + boundary + "--\r\n");
                    }
                    else
                    {
                        for (int i = 0; i < names.Count; i++)
                        {
                            if (i > 0) Write("&");
                            Write(WWWTranscoder.URLEncode(names[i]) + "=" + WWWTranscoder.URLEncode(Encoding.UTF8.GetString(values[i])));
                        }
                    }
                    return body.ToArray();
                }
            }
        }
    }
}
