// Stand-in for the Unity engine's UnityWebRequest: there is no network here, so every request completes on the next frame with a network error and response code 0.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        const string k_NoNetwork = "Cannot resolve destination host";
        internal static readonly List<UnityWebRequest> s_InFlight = new List<UnityWebRequest>();

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>();
        UnityWebRequestAsyncOperation m_Operation;
        bool m_Sent, m_Done, m_Aborted, m_Disposed;

        public string url { get; set; }
        public Uri uri { get => url == null ? null : new Uri(url); set => url = value?.ToString(); }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public string error { get; private set; }
        public bool isDone => m_Done;
        public bool isNetworkError { get; private set; }
        public bool isError => isNetworkError;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed) throw new ObjectDisposedException("UnityWebRequest");
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            m_Sent = true;
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Loopback.Hook();
            s_InFlight.Add(this);
            return m_Operation;
        }

        [Obsolete("Use SendWebRequest.")]
        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        public void Abort()
        {
            if (m_Done) return;
            m_Aborted = true;
            Finish("Request aborted");
        }

        void Finish(string message)
        {
            s_InFlight.Remove(this);
            m_Done = true;
            isNetworkError = true;
            error = message;
            if (downloadHandler != null) downloadHandler.m_Done = true;
            m_Operation?.Complete();
        }

        // Runs in the frame loop: the requests sent last frame fail, as without a network.
        internal static void Tick()
        {
            if (s_InFlight.Count == 0) return;
            foreach (var r in s_InFlight.ToArray()) r.Finish(k_NoNetwork);
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            s_InFlight.Remove(this);
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler : IDisposable
    {
        internal bool m_Done;

        public bool isDone => m_Done;
        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData() => null;
        protected virtual string GetText() => string.Empty;
        protected virtual float GetProgress() => m_Done ? 1f : 0f;

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly List<byte> m_Received = new List<byte>();

        protected override byte[] GetData() => m_Received.ToArray();
        protected override string GetText() => System.Text.Encoding.UTF8.GetString(m_Received.ToArray());

    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public float progress => 0f;
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
