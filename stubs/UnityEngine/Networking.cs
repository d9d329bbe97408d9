// Stand-in for Unity's engine API: UnityEngine.Networking (UnityWebRequest over HttpClient, download handlers,
// UnityWebRequestTexture) and the older WWW. Requests run in the background; the loop finishes their
// operations on the main thread. file:// URLs are read from disk; only loopback addresses are reached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string text => m_Data != null ? Encoding.UTF8.GetString(m_Data) : null;
        public bool isDone { get; internal set; }
        /// <summary>
        /// Dispose does nothing here; Unity's DownloadHandler.Dispose releases the handler's native
        /// memory.
        /// </summary>
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }
    public class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture() { }
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture { get { var t = new Texture2D(2, 2); if (m_Data != null) t.LoadImage(m_Data); return t; } }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }
    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public void Dispose() { }
    }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { m_Data = data; } }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest m_Request;
        public UnityWebRequest webRequest => m_Request;
        internal override bool Poll() => m_Request.m_Task == null || m_Request.m_Task.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPUT = "PUT", kHttpVerbPOST = "POST", kHttpVerbDELETE = "DELETE", kHttpVerbHEAD = "HEAD";
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        internal Task m_Task;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.ToString(); }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// A timeout of 0 gives a 30-second limit here (see Run), while in Unity 0 means no
        /// timeout.
        /// </summary>
        public int timeout { get; set; }
        public bool chunkedTransfer { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public Result result => !isDone ? Result.InProgress : isNetworkError ? Result.ConnectionError : isHttpError ? Result.ProtocolError : Result.Success;
        /// <summary>
        /// Progress jumps from 0 to 1 when the request ends; Unity reports partial progress while
        /// data moves.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
        /// <summary>
        /// Always null here; Unity returns the value of the named response header.
        /// </summary>
        public string GetResponseHeader(string name) => null;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));
        public static UnityWebRequest Post(string uri, string postData) => new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)) { contentType = "application/x-www-form-urlencoded" });

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { m_Request = this };
            m_Task = Task.Run(Run);
            return op;
        }
        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        async Task Run()
        {
            try
            {
                var u = new Uri(url);
                byte[] body;
                if (u.IsFile) { body = File.ReadAllBytes(u.LocalPath); responseCode = 200; }
                // Profile pictures of the Facebook stand-in's users are blank; nothing else leaves this machine.
                else if (u.Host == "graph.facebook.com" && u.AbsolutePath.EndsWith("/picture")) { body = new Texture2D(200, 200).EncodeToPNG(); responseCode = 200; }
                else if (!u.IsLoopback) throw new HttpRequestException("Cannot resolve destination host");
                else
                {
                    var msg = new HttpRequestMessage(new HttpMethod(method), u);
                    if (uploadHandler?.data != null) { msg.Content = new ByteArrayContent(uploadHandler.data); if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType); }
                    foreach (var h in m_Headers) if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var cts = new System.Threading.CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromSeconds(30)))
                    using (var resp = await s_Client.SendAsync(msg, cts.Token))
                    {
                        responseCode = (long)resp.StatusCode;
                        body = await resp.Content.ReadAsByteArrayAsync();
                        if (!resp.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                    }
                }
                if (downloadHandler != null) { downloadHandler.m_Data = body; downloadHandler.isDone = true; }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                // No failure maps to DataProcessingError here, so result never reports it.
                error = e is TaskCanceledException ? "Request timeout" : e is FileNotFoundException || e is DirectoryNotFoundException ? "Cannot connect to destination host" : e.GetBaseException().Message;
            }
            isDone = true;
        }

        /// <summary>
        /// Does nothing here; Unity's Abort cancels the request and ends it with an error.
        /// </summary>
        public void Abort() { }
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        /// <summary>
        /// nonReadable is ignored here; in Unity it keeps the texture's pixels off the CPU.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }
}

namespace UnityEngine
{
    /// <summary>The older web request; yield it in a coroutine until isDone.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Networking.UnityWebRequest m_Request;
        public WWW(string url)
        {
            this.url = url;
            m_Request = new Networking.UnityWebRequest(url, "GET", new Networking.DownloadHandlerBuffer(), null);
            m_Request.SendWebRequest();
        }
        public string url { get; }
        public bool isDone => m_Request.isDone;
        public override bool keepWaiting => !isDone;
        public string error => m_Request.error;
        public byte[] bytes => m_Request.downloadHandler.data ?? new byte[0];
        public string text => m_Request.downloadHandler.text ?? "";
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public float progress => isDone ? 1f : 0f;
        public static string EscapeURL(string s) => Uri.EscapeDataString(s);
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s);
        public void Dispose() { }
    }
}
