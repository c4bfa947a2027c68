// Stand-in for BestHTTP's BestHTTP.HTTPRequest / HTTPResponse / HTTPMethods / HTTPRequestStates,
// handing on to .NET's HttpClient; the finished callback runs on the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.Cookies;

namespace BestHTTP
{
    /// <summary>
    /// Stands in for BestHTTP's request and response on top of .NET's HttpClient, and posts the
    /// finished callback to the main thread. Only Get is defined here, whereas BestHTTP's
    /// HTTPMethods also has Post, Put, Delete and other verbs.
    /// </summary>
    public enum HTTPMethods
    {
        Get,
    }

    public enum HTTPRequestStates
    {
        Initial,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut,
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        internal HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data;
        }

        /// <summary>
        /// StatusCode is internal here, but public in BestHTTP, so callers outside this assembly
        /// see only IsSuccess and Message.
        /// </summary>
        internal int StatusCode { get; private set; }

        /// <summary>The server's status text.</summary>
        public string Message { get; private set; }

        /// <summary>The body.</summary>
        public byte[] Data { get; private set; }

        /// <summary>A 2xx answer (or 304 Not Modified).</summary>
        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }
    }

    public class HTTPRequest
    {
        readonly Uri m_uri;
        readonly HTTPMethods m_method;
        readonly OnRequestFinishedDelegate m_callback;
        readonly List<KeyValuePair<string, string>> m_headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            m_uri = uri;
            m_method = method;
            m_callback = callback;
            Cookies = new List<Cookie>();
            Timeout = TimeSpan.FromSeconds(60);
            ConnectTimeout = TimeSpan.FromSeconds(20);
            State = HTTPRequestStates.Initial;
        }

        public Uri Uri { get { return m_uri; } }

        /// <summary>There is no response cache here; the flag is kept for the callers.</summary>
        public bool DisableCache { get; set; }

        /// <summary>The whole request's time limit.</summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>The time limit for opening the connection.</summary>
        public TimeSpan ConnectTimeout { get; set; }

        public HTTPRequestStates State { get; internal set; }

        public List<Cookie> Cookies { get; private set; }

        public HTTPResponse Response { get; internal set; }

        public void AddHeader(string name, string value)
        {
            m_headers.Add(new KeyValuePair<string, string>(name, value));
        }

        internal string CookieHeader()
        {
            if (Cookies.Count == 0)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Cookies.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append("; ");
                }
                sb.Append(Cookies[i].Name).Append('=').Append(Cookies[i].Value);
            }
            return sb.ToString();
        }

        internal IEnumerable<KeyValuePair<string, string>> Headers { get { return m_headers; } }

        /// <summary>Starts the request; the callback runs on the main thread when it ends.</summary>
        public HTTPRequest Send()
        {
            MainThread.EnsurePump();
            State = HTTPRequestStates.Processing;
            Task.Run(Run);
            return this;
        }

        async Task Run()
        {
            HTTPRequestStates state;
            HTTPResponse response = null;
            using (CancellationTokenSource timeout = new CancellationTokenSource(Timeout))
            {
                try
                {
                    SocketsHttpHandler handler = new SocketsHttpHandler();
                    handler.ConnectTimeout = ConnectTimeout;
                    // With UseCookies off, only the request's Cookies list is sent, and cookies
                    // set by responses are not stored, unlike BestHTTP's cookie jar.
                    handler.UseCookies = false;
                    using (HttpClient client = new HttpClient(handler))
                    {
                        client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                        // The request is always sent as GET and m_method is ignored, whereas
                        // BestHTTP sends the request's own method.
                        HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, m_uri);
                        foreach (KeyValuePair<string, string> h in m_headers)
                        {
                            message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        string cookies = CookieHeader();
                        if (cookies != null)
                        {
                            message.Headers.TryAddWithoutValidation("Cookie", cookies);
                        }
                        using (HttpResponseMessage answer = await client.SendAsync(message, timeout.Token).ConfigureAwait(false))
                        {
                            byte[] body = await answer.Content.ReadAsByteArrayAsync(timeout.Token).ConfigureAwait(false);
                            response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, body);
                            state = HTTPRequestStates.Finished;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (timeout.IsCancellationRequested)
                    {
                        state = HTTPRequestStates.TimedOut;
                    }
                    else if (HasTimeout(e))
                    {
                        state = HTTPRequestStates.ConnectionTimedOut;
                    }
                    else
                    {
                        state = HTTPRequestStates.Error;
                    }
                }
            }

            MainThread.Post(() =>
            {
                State = state;
                Response = response;
                if (m_callback != null)
                {
                    m_callback(this, response);
                }
            });
        }

        static bool HasTimeout(Exception e)
        {
            for (; e != null; e = e.InnerException)
            {
                if (e is TimeoutException || e is TaskCanceledException)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
