// Stand-in for the engine's networking (WWWForm, UnityWebRequest) over real HTTP.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder body = new StringBuilder();

        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
        public byte[] data => Encoding.ASCII.GetBytes(body.ToString());

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(), Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e)
        {
            if (body.Length > 0) body.Append('&');
            body.Append(Escape(fieldName, e)).Append('=').Append(Escape(value ?? "", e));
        }

        static string Escape(string s, Encoding e)
        {
            var sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                char c = (char)b;
                if (c < 128 && (char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' || c == '~')) sb.Append(c);
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// Holds only decoded text, unlike Unity's DownloadHandler, which also gives the raw bytes
    /// through data.
    /// </summary>
    public class DownloadHandler
    {
        internal string body = "";
        public string text => body;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        /// <summary>
        /// The results reach responseCode, error and downloadHandler only when isDone is read; in
        /// Unity they fill in once the request completes, whether or not anything polls.
        /// </summary>
        public override bool isDone => webRequest.Poll();
    }

    /// <summary>
    /// Lacks Dispose, unlike Unity's UnityWebRequest, which implements IDisposable.
    /// </summary>
    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        sealed class Outcome { public long code; public string error, text = ""; public bool network; }

        public string url;
        string method = "GET";
        public int timeout;
        public DownloadHandler downloadHandler;
        byte[] upload;
        Dictionary<string, string> uploadHeaders;
        Task<Outcome> task;
        bool applied;

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => !isNetworkError && responseCode >= 400;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = Check(uri), downloadHandler = new DownloadHandler() };

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest
        {
            url = Check(uri), method = "POST", downloadHandler = new DownloadHandler(),
            upload = formData.data, uploadHeaders = formData.headers,
        };

        static string Check(string uri)
        {
            var u = new Uri(uri, UriKind.Absolute);
            return u.OriginalString;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            task = Task.Run(() => Run(url, method, upload, uploadHeaders, timeout));
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        // Copies the background result in on the caller's (main) thread once the task has ended.
        internal bool Poll()
        {
            if (task == null || !task.IsCompleted) return false;
            if (!applied)
            {
                applied = true;
                var o = task.Result;
                responseCode = o.code; error = o.error; isNetworkError = o.network;
                if (downloadHandler != null) downloadHandler.body = o.text;
            }
            return true;
        }

        static async Task<Outcome> Run(string url, string method, byte[] body, Dictionary<string, string> headers, int timeout)
        {
            var o = new Outcome();
            using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                using var req = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    req.Content = new ByteArrayContent(body);
                    foreach (var h in headers)
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using var resp = await client.SendAsync(req, cts.Token).ConfigureAwait(false);
                var bytes = await resp.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                o.code = (long)resp.StatusCode;
                o.text = Encoding.UTF8.GetString(bytes);
                if (o.code >= 400) o.error = "HTTP/" + resp.Version.ToString(2) + " " + o.code + " " + resp.ReasonPhrase;
            }
            catch (OperationCanceledException) { o.network = true; o.error = "Request timeout"; }
            catch (HttpRequestException e)
            {
                o.network = true;
                o.error = e.HttpRequestError switch
                {
                    HttpRequestError.NameResolutionError => "Cannot resolve destination host",
                    HttpRequestError.ConnectionError => "Cannot connect to destination host",
                    HttpRequestError.SecureConnectionError => "Unable to complete SSL connection",
                    _ => "Unknown Error",
                };
            }
            catch (NotSupportedException) { o.network = true; o.error = "Unsupported Protocol"; }
            if (o.network) { o.code = 0; o.text = ""; }
            return o;
        }
    }
}
