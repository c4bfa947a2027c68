// Stand-in for Unity's UnityEngine.Networking: UnityWebRequest (GET/POST over http(s), or a local file),
// DownloadHandler, DownloadHandlerBuffer, UploadHandler and UploadHandlerRaw.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Runs each request through WebFetch. Send starts one fetch, and the first read of isDone
    /// after the fetch ends copies the body, or an empty array, into the download handler.
    /// </summary>
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data { get { return m_Data; } }

        public string text { get { return m_Data == null ? null : Encoding.UTF8.GetString(m_Data); } }

        /// <summary>
        /// Dispose does nothing in this stub, while Unity's handler frees the native buffer it
        /// holds.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data { get { return m_Data; } }

        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();
        private WebFetch m_Fetch;
        private AsyncOperation m_Operation;

        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public string url { get; set; }

        public string method { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public void SetRequestHeader(string name, string value)
        {
            m_Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            m_Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        // Starts the request; the returned operation is done when the answer (or the failure) has come.
        public AsyncOperation Send()
        {
            if (m_Operation != null) return m_Operation;
            m_Fetch = WebFetch.Start(url, method, uploadHandler?.data, m_Headers);
            m_Operation = new AsyncOperation(() => isDone);
            return m_Operation;
        }

        public bool isDone
        {
            get
            {
                if (m_Fetch == null || !m_Fetch.isDone) return false;
                if (downloadHandler != null && downloadHandler.m_Data == null) downloadHandler.m_Data = m_Fetch.data ?? new byte[0];
                return true;
            }
        }

        // A transfer failure (no connection, timeout, unreadable file); an HTTP error status is not one.
        public bool isError { get { return isDone && m_Fetch.error != null; } }

        public string error { get { return isDone ? m_Fetch.error : null; } }

        public long responseCode { get { return isDone ? m_Fetch.responseCode : 0; } }

        public void Dispose() { }
    }
}
