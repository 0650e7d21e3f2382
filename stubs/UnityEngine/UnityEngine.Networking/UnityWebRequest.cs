// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking): real HTTP through HttpClient (the product's host names go where
// ServerRedirect points them), and file:// URLs read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        const string kHttpVerbGET = "GET";
        const string kHttpVerbHEAD = "HEAD";
        const string kHttpVerbPOST = "POST";

        static readonly object clientLock = new object();
        static HttpClient client;

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly object stateLock = new object();
        Dictionary<string, string> responseHeaders;
        CancellationTokenSource cancel;
        UnityWebRequestAsyncOperation operation;
        SynchronizationContext mainThread;
        volatile bool done;
        bool sent;
        string errorText;
        Result state = Result.InProgress;
        long code;
        long received;
        long expected = -1;
        long sentBytes;
        long toSend;

        UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; } = kHttpVerbGET;

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        // Seconds; 0 waits as long as the connection lives.
        public int timeout { get; set; }

        public int redirectLimit { get; set; } = 32;

        public bool isDone => done;

        public Result result { get { lock (stateLock) return state; } }

        public bool isNetworkError => result == Result.ConnectionError;

        public bool isHttpError => result == Result.ProtocolError;

        public string error { get { lock (stateLock) return errorText; } }

        public long responseCode { get { lock (stateLock) return code; } }

        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);

        public ulong uploadedBytes => (ulong)Interlocked.Read(ref sentBytes);

        public float downloadProgress
        {
            get
            {
                if (done) return 1f;
                if (!sent) return -1f;
                long total = Interlocked.Read(ref expected);
                return total > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref received) / total) : 0f;
            }
        }

        public float uploadProgress
        {
            get
            {
                if (done) return 1f;
                if (!sent) return -1f;
                long total = Interlocked.Read(ref toSend);
                return total > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref sentBytes) / total) : (received > 0 ? 1f : 0f);
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out string v) ? v : null;

        public Dictionary<string, string> GetResponseHeaders()
        {
            lock (stateLock) return responseHeaders == null ? null : new Dictionary<string, string>(responseHeaders);
        }

        // Starts the request in the background; the operation is done when the response has been read.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            sent = true;
            operation = new UnityWebRequestAsyncOperation(this);
            mainThread = SynchronizationContext.Current;
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(() => Run(cancel.Token));
            return operation;
        }

        public void Abort()
        {
            if (!sent || done) return;
            lock (stateLock)
            {
                if (state == Result.InProgress) { state = Result.ConnectionError; errorText = "Request aborted"; }
            }
            cancel?.Cancel();
        }

        async Task Run(CancellationToken token)
        {
            try
            {
                Uri uri = new Uri(url, UriKind.Absolute);
                if (uri.IsFile) ReadFile(uri);
                else await Send(uri, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Fail(Result.ConnectionError, token.IsCancellationRequested && errorText == null ? "Request timeout" : "Request aborted");
            }
            catch (UriFormatException)
            {
                Fail(Result.ConnectionError, "Cannot resolve destination host");
            }
            catch (HttpRequestException e)
            {
                bool unknownHost = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound;
                Fail(Result.ConnectionError, unknownHost ? "Cannot resolve destination host" : "Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Fail(Result.ConnectionError, e.Message);
            }
            finally
            {
                done = true;
                // completed callbacks run on the player's thread
                mainThread?.Post(_ => operation.MarkDone(), null);
            }
        }

        void Fail(Result r, string message)
        {
            lock (stateLock)
            {
                if (state != Result.InProgress) return;
                state = r;
                errorText = message;
            }
        }

        void ReadFile(Uri uri)
        {
            string path = uri.LocalPath;
            if (!File.Exists(path))
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host");
                return;
            }
            byte[] bytes = File.ReadAllBytes(path);
            Interlocked.Exchange(ref expected, bytes.Length);
            downloadHandler?.Receive(bytes, bytes.Length);
            Interlocked.Exchange(ref received, bytes.Length);
            string message = downloadHandler?.Complete();
            lock (stateLock)
            {
                state = message == null ? Result.Success : Result.DataProcessingError;
                errorText = message;
            }
        }

        HttpRequestMessage BuildMessage(string verb, Uri uri, bool withBody)
        {
            var message = ServerRedirect.Request(new HttpMethod(verb), uri);
            if (withBody && uploadHandler != null && uploadHandler.data != null)
            {
                byte[] body = uploadHandler.data;
                Interlocked.Exchange(ref toSend, body.Length);
                message.Content = new ByteArrayContent(body);
                string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
                if (!string.IsNullOrEmpty(type)) message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
            }
            foreach (var header in requestHeaders)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return message;
        }

        // Sends, following up to redirectLimit redirects, then streams the body into the download handler.
        async Task Send(Uri uri, CancellationToken token)
        {
            string verb = method;
            bool withBody = true;
            int redirects = 0;
            while (true)
            {
                using (HttpRequestMessage message = BuildMessage(verb, uri, withBody))
                using (HttpResponseMessage response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                {
                    if (withBody) Interlocked.Exchange(ref sentBytes, Interlocked.Read(ref toSend));
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                        headers[h.Key] = string.Join(h.Key.Equals("Set-Cookie", StringComparison.OrdinalIgnoreCase) ? "," : ", ", h.Value);
                    int status = (int)response.StatusCode;
                    lock (stateLock)
                    {
                        code = status;
                        responseHeaders = headers;
                    }

                    Uri location = response.Headers.Location;
                    if (status >= 300 && status < 400 && status != 304 && location != null)
                    {
                        if (redirects >= redirectLimit)
                        {
                            Fail(Result.ConnectionError, "Redirect limit exceeded");
                            return;
                        }
                        redirects++;
                        uri = location.IsAbsoluteUri ? location : new Uri(uri, location);
                        if (status == 303 || ((status == 301 || status == 302) && verb == kHttpVerbPOST))
                        {
                            verb = kHttpVerbGET;
                            withBody = false;
                        }
                        continue;
                    }

                    if (response.Content.Headers.ContentLength.HasValue)
                        Interlocked.Exchange(ref expected, response.Content.Headers.ContentLength.Value);
                    if (verb != kHttpVerbHEAD)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            byte[] buffer = new byte[81920];
                            int n;
                            while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                            {
                                downloadHandler?.Receive(buffer, n);
                                Interlocked.Add(ref received, n);
                            }
                        }
                    }
                    string failure = downloadHandler?.Complete();

                    if (status >= 400)
                        Fail(Result.ProtocolError, "HTTP/" + response.Version.ToString(2) + " " + status + " " + response.ReasonPhrase);
                    else if (failure != null)
                        Fail(Result.DataProcessingError, failure);
                    else
                        lock (stateLock) if (state == Result.InProgress) state = Result.Success;
                    return;
                }
            }
        }

        static HttpClient Client
        {
            get
            {
                lock (clientLock)
                {
                    if (client == null)
                    {
                        var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), UseCookies = true, AllowAutoRedirect = false, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
                        client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
                    }
                    return client;
                }
            }
        }

        // Forgets every cookie that earlier requests received.
        public static void ClearCookieCache()
        {
            lock (clientLock)
            {
                client = null;
            }
        }

        public void Dispose()
        {
            if (sent && !done) Abort();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        // A url-encoded form body, sent as given.
        public static UnityWebRequest PostWwwForm(string uri, string form)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(form))
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(form)) { contentType = "application/x-www-form-urlencoded" };
            return request;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                byte[] body = formData.data;
                if (body.Length > 0) request.uploadHandler = new UploadHandlerRaw(body);
                foreach (var header in formData.headers) request.SetRequestHeader(header.Key, header.Value);
            }
            return request;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            byte[] body = SerializeSimpleForm(formFields);
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (body.Length > 0) request.uploadHandler = new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" };
            return request;
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            byte[] boundary = GenerateBoundary();
            byte[] body = SerializeFormSections(multipartFormSections, boundary);
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            request.uploadHandler = new UploadHandlerRaw(body) { contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary) };
            return request;
        }

        static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
        {
            if (formFields == null) return new byte[0];
            string text = string.Join("&", formFields.Select(f => EscapeURL(f.Key) + "=" + EscapeURL(f.Value ?? "")));
            return Encoding.UTF8.GetBytes(text);
        }

        static byte[] GenerateBoundary()
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var random = new System.Random();
            byte[] boundary = new byte[40];
            for (int i = 0; i < boundary.Length; i++) boundary[i] = (byte)chars[random.Next(chars.Length)];
            return boundary;
        }

        static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            string b = Encoding.UTF8.GetString(boundary);
            using (var body = new MemoryStream())
            {
                void Write(string s) { byte[] t = Encoding.UTF8.GetBytes(s); body.Write(t, 0, t.Length); }
                foreach (IMultipartFormSection section in multipartFormSections ?? new List<IMultipartFormSection>())
                {
                    Write("\r\n--" + b + "\r\n");
                    string disposition = "form-data";
                    if (!string.IsNullOrEmpty(section.sectionName)) disposition += "; name=\"" + section.sectionName + "\"";
                    if (!string.IsNullOrEmpty(section.fileName)) disposition += "; filename=\"" + section.fileName + "\"";
                    Write("Content-Disposition: " + disposition + "\r\n");
                    if (!string.IsNullOrEmpty(section.contentType)) Write("Content-Type: " + section.contentType + "\r\n");
                    Write("\r\n");
                    byte[] data = section.sectionData ?? new byte[0];
                    body.Write(data, 0, data.Length);
                }
                Write("\r\n--" + b + "--");
                return body.ToArray();
            }
        }

        public static string EscapeURL(string s) => WWWTranscoder.URLEncode(s);

        public static string UnEscapeURL(string s) => WWWTranscoder.URLDecode(s);
    }
}
