// Part of the Unity engine stand-in (no Unity API): the transfer behind WWW and UnityWebRequest. Local files
// (file:// URLs or plain paths) are read at once; http and https go through HttpClient on a worker thread, so
// that the request finishes whether or not frames are running.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class WebFetch
    {
        private static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        private volatile bool m_Done;
        public long responseCode;
        public byte[] data;
        public string error;

        public bool isDone { get { return m_Done; } }

        public static bool IsLocal(string url)
        {
            if (string.IsNullOrEmpty(url)) return false;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return true;
            return !url.Contains("://");
        }

        public static string LocalPath(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                try { return new Uri(url).LocalPath; }
                catch (UriFormatException) { return url.Substring("file://".Length); }
            }
            return url;
        }

        public static WebFetch Start(string url, string method, byte[] body, List<KeyValuePair<string, string>> headers)
        {
            var f = new WebFetch();
            if (IsLocal(url))
            {
                f.ReadFile(LocalPath(url));
                return f;
            }
            Task.Run(() => f.RunHttp(url, method ?? "GET", body, headers));
            return f;
        }

        private void ReadFile(string path)
        {
            try
            {
                data = File.ReadAllBytes(path);
                responseCode = 200;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                data = new byte[0];
                error = "Cannot read " + path + ": " + e.Message;
            }
            m_Done = true;
        }

        private async Task RunHttp(string url, string method, byte[] body, List<KeyValuePair<string, string>> headers)
        {
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (body != null) request.Content = new ByteArrayContent(body);
                    if (headers != null)
                    {
                        foreach (var h in headers)
                        {
                            if (request.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                            if (request.Content == null) request.Content = new ByteArrayContent(new byte[0]);
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                            else
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    using (var response = await s_Client.SendAsync(request).ConfigureAwait(false))
                    {
                        responseCode = (long)response.StatusCode;
                        data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                data = new byte[0];
                error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host: " + e.Message;
            }
            m_Done = true;
        }
    }
}
