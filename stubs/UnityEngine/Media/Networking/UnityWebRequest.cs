// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation: HTTP
// requests carried out by System.Net.Http.HttpClient (and file:// URLs read from disk) off the
// main thread. Everything the game reads back - the download handler's data, the result,
// responseCode, error, response headers, isDone - is set on the main loop: the HTTP work posts
// each received chunk and finally the completion through EngineLoop.Post, so code that polls
// isDone or awaits the operation resumes in the player loop, single-threaded as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        public override float progress => isDone ? 1f : webRequest.downloadProgress;

        internal void MarkDone() => Complete();
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4,
        }

        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.All,
        })
        {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        const int DefaultChunk = 64 * 1024;

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        UnityWebRequestAsyncOperation m_Operation;
        CancellationTokenSource m_Cancel;
        string m_Url;
        bool m_Done;
        bool m_Disposed;
        Result m_Result = Result.InProgress;
        string m_Error;
        long m_ResponseCode;
        ulong m_DownloadedBytes;
        // Written by the HTTP thread while the body arrives.
        long m_Received;
        long m_ContentLength = -1;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(Uri uri) : this()
        {
            this.uri = uri;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(Uri uri, string method)
        {
            this.uri = uri;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        // ---- factories ---------------------------------------------------------------------

        public static UnityWebRequest Get(string uri)
            => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Head(string uri)
            => new UnityWebRequest(uri, kHttpVerbHEAD);

        // A form POST: the fields url-encoded as the body.
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                var upload = new UploadHandlerRaw(formData.data);
                request.uploadHandler = upload;
                foreach (var header in formData.headers)
                {
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        upload.contentType = header.Value;
                    else
                        request.SetRequestHeader(header.Key, header.Value);
                }
            }
            return request;
        }

        // Form-style escaping: a space becomes '+', other reserved characters %XX.
        public static string EscapeURL(string s)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            return WebUtility.UrlEncode(s);
        }

        // ---- settings ----------------------------------------------------------------------

        public string url
        {
            get => m_Url;
            set
            {
                ThrowIfSent();
                m_Url = value;
            }
        }

        public Uri uri
        {
            get => string.IsNullOrEmpty(m_Url) ? null : new Uri(m_Url, UriKind.RelativeOrAbsolute);
            set
            {
                ThrowIfSent();
                m_Url = value?.OriginalString;
            }
        }

        /// <summary>
        /// method, timeout, redirectLimit and the two handler properties never refuse a change
        /// after SendWebRequest, though Unity throws once a request is sent. A late change takes
        /// effect only where the value is read again: method, timeout and the upload data are read
        /// once at send, redirectLimit at each redirect, and downloadHandler for every chunk and at
        /// the end.
        /// </summary>
        public string method { get; set; }

        // Seconds the whole request may take; 0 waits for ever.
        public int timeout { get; set; }

        // Redirects followed before the request fails; 0 follows none.
        public int redirectLimit { get; set; } = 32;

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        /// <summary>
        /// Any name is accepted here, whereas Unity throws for headers it sets itself, such as Host
        /// or Content-Length. At send, a name HttpClient will not take as a request header goes to
        /// the body's headers, replacing the upload handler's Content-Type there, and it is dropped
        /// when there is no body.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with a null or empty name.");
            if (value == null) throw new ArgumentException("Cannot set a request header with a null value.");
            ThrowIfSent();
            m_RequestHeaders[name] = value;
        }

        // ---- state -------------------------------------------------------------------------

        public bool isDone => m_Done;

        public Result result => m_Result;

        public string error => m_Error;

        public long responseCode => m_ResponseCode;

        public ulong downloadedBytes => m_Done ? m_DownloadedBytes : (ulong)Math.Max(0L, Interlocked.Read(ref m_Received));

        // 0..1 through the body; 0.5 while a body of unknown length is arriving.
        public float downloadProgress
        {
            get
            {
                if (m_Done) return 1f;
                long received = Interlocked.Read(ref m_Received);
                long total = Interlocked.Read(ref m_ContentLength);
                if (total > 0) return Math.Min(1f, (float)received / total);
                return received > 0 ? 0.5f : 0f;
            }
        }

        public string GetResponseHeader(string name)
        {
            if (name == null || m_ResponseHeaders == null) return null;
            return m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
            => m_ResponseHeaders == null ? null : new Dictionary<string, string>(m_ResponseHeaders, StringComparer.OrdinalIgnoreCase);

        // ---- running -----------------------------------------------------------------------

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; a request can only be sent once.");
            m_Operation = new UnityWebRequestAsyncOperation(this);

            if (!Uri.TryCreate(m_Url ?? string.Empty, UriKind.Absolute, out var target))
            {
                Finish(Result.ConnectionError, "Cannot resolve destination host", 0, null, 0);
                return m_Operation;
            }

            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var token = m_Cancel.Token;
            var headers = new Dictionary<string, string>(m_RequestHeaders, StringComparer.OrdinalIgnoreCase);
            var body = uploadHandler?.data;
            var contentType = uploadHandler?.contentType;
            var verb = string.IsNullOrEmpty(method) ? kHttpVerbGET : method;
            int chunk = downloadHandler is DownloadHandlerScript script && script.m_Buffer != null && script.m_Buffer.Length > 0
                ? script.m_Buffer.Length
                : DefaultChunk;
            bool keepBody = downloadHandler != null && !string.Equals(verb, kHttpVerbHEAD, StringComparison.OrdinalIgnoreCase);

            Task.Run(() => target.IsFile
                ? ReadFileAsync(target, chunk, keepBody, token)
                : SendHttpAsync(target, verb, headers, body, contentType, chunk, keepBody, token));
            return m_Operation;
        }

        // Stops the request: it ends now as a connection error ("Request aborted").
        public void Abort()
        {
            if (m_Operation == null || m_Done) return;
            try { m_Cancel?.Cancel(); }
            catch (ObjectDisposedException) { }
            Finish(Result.ConnectionError, "Request aborted", 0, null, m_Received);
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            Abort();
            m_Disposed = true;
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            m_Cancel?.Dispose();
            m_Cancel = null;
        }

        void ThrowIfSent()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request settings cannot change.");
        }

        async Task SendHttpAsync(Uri target, string verb, Dictionary<string, string> headers, byte[] body, string contentType,
            int chunk, bool keepBody, CancellationToken token)
        {
            var current = target;
            string currentVerb = verb;
            byte[] currentBody = body;
            int redirects = 0;
            try
            {
                while (true)
                {
                    using var message = new HttpRequestMessage(new HttpMethod(currentVerb), current);
                    if (currentBody != null)
                    {
                        message.Content = new ByteArrayContent(currentBody);
                        if (!string.IsNullOrEmpty(contentType))
                            message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    foreach (var h in headers)
                    {
                        if (message.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                        if (message.Content != null)
                        {
                            message.Content.Headers.Remove(h.Key);
                            message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }

                    using var response = await s_Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
                    int code = (int)response.StatusCode;
                    var location = response.Headers.Location;
                    if (code >= 300 && code < 400 && location != null && code != 304)
                    {
                        if (redirects >= redirectLimit)
                        {
                            PostFinish(Result.ConnectionError, "Redirect limit exceeded", code, ReadHeaders(response), 0);
                            return;
                        }
                        redirects++;
                        current = location.IsAbsoluteUri ? location : new Uri(current, location);
                        if (code == 303 || ((code == 301 || code == 302) && currentVerb == kHttpVerbPOST))
                        {
                            currentVerb = kHttpVerbGET;
                            currentBody = null;
                        }
                        continue;
                    }

                    var responseHeaders = ReadHeaders(response);
                    Interlocked.Exchange(ref m_ContentLength, response.Content.Headers.ContentLength ?? -1);
                    if (keepBody)
                    {
                        using var stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
                        await PumpAsync(stream, chunk, token).ConfigureAwait(false);
                    }
                    if (code >= 400)
                        PostFinish(Result.ProtocolError, "HTTP/" + response.Version.ToString(2) + " " + code + " " + response.ReasonPhrase, code, responseHeaders, m_Received);
                    else
                        PostFinish(Result.Success, null, code, responseHeaders, m_Received);
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                // Aborted (already finished on the loop) or timed out.
                PostFinish(Result.ConnectionError, "Request timeout", 0, null, m_Received);
            }
            catch (HttpRequestException e)
            {
                var msg = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                    ? "Cannot resolve destination host"
                    : "Cannot connect to destination host";
                PostFinish(Result.ConnectionError, msg, 0, null, m_Received);
            }
            catch (Exception e)
            {
                PostFinish(Result.ConnectionError, e.Message, 0, null, m_Received);
            }
        }

        async Task ReadFileAsync(Uri target, int chunk, bool keepBody, CancellationToken token)
        {
            try
            {
                var path = target.LocalPath;
                if (!File.Exists(path))
                {
                    PostFinish(Result.ConnectionError, "Cannot connect to destination host", 0, null, 0);
                    return;
                }
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true);
                Interlocked.Exchange(ref m_ContentLength, stream.Length);
                if (keepBody) await PumpAsync(stream, chunk, token).ConfigureAwait(false);
                PostFinish(Result.Success, null, 200, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), m_Received);
            }
            catch (OperationCanceledException)
            {
                PostFinish(Result.ConnectionError, "Request timeout", 0, null, m_Received);
            }
            catch (Exception e)
            {
                PostFinish(Result.ConnectionError, e.Message, 0, null, m_Received);
            }
        }

        // Reads the body and hands each chunk to the download handler on the main loop.
        async Task PumpAsync(Stream stream, int chunk, CancellationToken token)
        {
            var buffer = new byte[chunk];
            while (true)
            {
                int read = await stream.ReadAsync(buffer.AsMemory(0, buffer.Length), token).ConfigureAwait(false);
                if (read <= 0) break;
                var piece = new byte[read];
                Buffer.BlockCopy(buffer, 0, piece, 0, read);
                Interlocked.Add(ref m_Received, read);
                EngineLoop.Post(() => Deliver(piece));
            }
        }

        // Main loop: one chunk for the download handler; a handler that refuses it stops the request.
        void Deliver(byte[] piece)
        {
            if (m_Done) return;
            var handler = downloadHandler;
            if (handler == null) return;
            bool accepted;
            try { accepted = handler.Receive(piece, piece.Length); }
            catch (Exception e)
            {
                Debug.LogException(e);
                accepted = false;
            }
            if (accepted) return;
            try { m_Cancel?.Cancel(); }
            catch (ObjectDisposedException) { }
            Finish(Result.DataProcessingError, "Download handler rejected the received data", m_ResponseCode, null, m_Received);
        }

        void PostFinish(Result outcome, string message, long code, Dictionary<string, string> headers, long received)
            => EngineLoop.Post(() => Finish(outcome, message, code, headers, received));

        // Main loop: the request ends (once) and the operation completes.
        void Finish(Result outcome, string message, long code, Dictionary<string, string> headers, long received)
        {
            if (m_Done) return;
            m_Result = outcome;
            m_Error = message;
            m_ResponseCode = code;
            if (headers != null) m_ResponseHeaders = headers;
            m_DownloadedBytes = (ulong)Math.Max(0L, received);
            m_Done = true;
            if (outcome == Result.Success && downloadHandler != null)
            {
                try { downloadHandler.Complete(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            m_Operation?.MarkDone();
        }

        static Dictionary<string, string> ReadHeaders(HttpResponseMessage response)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var h in response.Headers) result[h.Key] = string.Join(", ", h.Value);
            foreach (var h in response.Content.Headers) result[h.Key] = string.Join(", ", h.Value);
            return result;
        }
    }
}
