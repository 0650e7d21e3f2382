// Stand-in for Unity's WWW (UnityEngine): a request started at once on a UnityWebRequest; real HTTP and file:// reads.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;
        AssetBundle bundle;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public WWW(string url, WWWForm form)
        {
            request = UnityWebRequest.Post(url, form);
            request.SendWebRequest();
        }

        public WWW(string url, byte[] postData)
        {
            request = Start(url, postData, null);
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            request = Start(url, postData, headers);
        }

        static UnityWebRequest Start(string url, byte[] postData, Dictionary<string, string> headers)
        {
            UnityWebRequest r = postData == null ? UnityWebRequest.Get(url) : UnityWebRequest.PostWwwForm(url, null);
            if (postData != null) r.uploadHandler = new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" };
            if (headers != null)
                foreach (var header in headers) r.SetRequestHeader(header.Key, header.Value);
            r.SendWebRequest();
            return r;
        }

        public override bool keepWaiting => !request.isDone;

        public string url => request.url;

        public bool isDone => request.isDone;

        // As Unity's WWW: "404 Not Found" for an HTTP error, the request's error otherwise.
        public string error
        {
            get
            {
                if (!request.isDone) return null;
                string e = request.error;
                return e != null && e.StartsWith("HTTP/") ? e.Substring(e.IndexOf(' ') + 1) : e;
            }
        }

        public byte[] bytes => request.isDone ? request.downloadHandler.data ?? new byte[0] : new byte[0];

        public string text => request.isDone ? request.downloadHandler.text ?? "" : "";

        public AssetBundle assetBundle => bundle ?? (bundle = AssetBundle.LoadFromMemory(bytes));

        public static string EscapeURL(string s) => WWWTranscoder.URLEncode(s);

        public static string UnEscapeURL(string s) => WWWTranscoder.URLDecode(s);

        public void Dispose() => request.Dispose();
    }
}
