// Stand-in for UnityEngine.Networking.UnityWebRequest (the Unity engine is not here): a GET request
// handed on to .NET: a local path or file URI is read from disk, an http(s) URL goes through
// HttpClient. It completes when sent.
using System;
using System.IO;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient s_client = new HttpClient();

        public UnityWebRequest(string url, string method = "GET", DownloadHandler downloadHandler = null)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler ?? new DownloadHandler();
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => result != Result.InProgress;

        /// <summary>
        /// In this stub the whole transfer runs before this returns, blocking the caller, and it is
        /// always a GET whatever method holds. Unity's returns at once and completes the request
        /// over later frames.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                byte[] data;
                if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    using (var response = s_client.GetAsync(uri).GetAwaiter().GetResult())
                    {
                        responseCode = (long)response.StatusCode;
                        data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        if (!response.IsSuccessStatusCode) Fail(Result.ProtocolError, "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase);
                    }
                }
                else
                {
                    data = File.ReadAllBytes(uri != null && uri.IsFile ? uri.LocalPath : url);
                }
                if (result == Result.InProgress)
                {
                    string problem = downloadHandler.Receive(data);
                    if (problem != null) Fail(Result.DataProcessingError, problem);
                    else result = Result.Success;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is HttpRequestException || e is ArgumentException || e is NotSupportedException)
            {
                Fail(Result.ConnectionError, e.Message);
            }
            return new UnityWebRequestAsyncOperation(this);
        }

        private void Fail(Result failure, string message) { result = failure; error = message; }

        /// <summary>
        /// Unlike Unity's, this releases nothing and leaves the download handler undisposed.
        /// </summary>
        public void Dispose() { }
    }
}
