// Stand-in for the Unity engine's UnityWebRequest: the request is sent by .NET's HttpClient (which honours http_proxy/https_proxy), and its outcome arrives in the frame loop.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly string m_Url;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        AsyncOperation m_Operation;

        // Seconds before the request gives up; 0 waits as long as it takes.
        public int timeout { get; set; }
        public bool isDone { get; private set; }
        // A system error: no answer came (refused, unreachable, timed out, aborted). An HTTP error status is an answer.
        public bool isError { get; private set; }

        UnityWebRequest(string url) { m_Url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        // Sends the request on a worker thread; it completes on the main thread (the frame loop).
        [Obsolete("Use SendWebRequest.")]
        public AsyncOperation Send()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            m_Operation = new AsyncOperation();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            CancellationToken token = m_Cancel.Token;
            Task.Run(async () =>
            {
                using var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
                using HttpResponseMessage response = await client.GetAsync(m_Url, token).ConfigureAwait(false);
                await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
            }).ContinueWith(t => EngineLoop.RunOnMainThread(() => Finish(t.Status != TaskStatus.RanToCompletion)), TaskScheduler.Default);
            return m_Operation;
        }

        void Finish(bool failed)
        {
            if (isDone) return;
            isDone = true;
            isError = failed;
            m_Operation.Complete();
        }

        // Aborts a request still in flight.
        public void Dispose() => m_Cancel.Cancel();
    }
}
