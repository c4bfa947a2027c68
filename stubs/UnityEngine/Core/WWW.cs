// Stand-in for Unity's UnityEngine.WWW: fetches a local file (file:// or a plain path) or an http(s) URL.
// A local file is read at once; a web request finishes on a worker thread (isDone turns true by itself, so a
// loop waiting on it ends); a coroutine can wait on it with "yield return www".
using System;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly string m_Url;
        private readonly WebFetch m_Fetch;

        public WWW(string url)
        {
            m_Url = url;
            m_Fetch = WebFetch.Start(url, "GET", null, null);
        }

        public string url { get { return m_Url; } }

        public bool isDone { get { return m_Fetch.isDone; } }

        public float progress { get { return isDone ? 1f : 0f; } }

        public override bool keepWaiting { get { return !isDone; } }

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (m_Fetch.error != null) return m_Fetch.error;
                if (m_Fetch.responseCode >= 400) return m_Fetch.responseCode + " " + (HttpStatusCode)m_Fetch.responseCode;
                return null;
            }
        }

        public byte[] bytes { get { return isDone && m_Fetch.data != null ? m_Fetch.data : new byte[0]; } }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public void Dispose() { }

        public static string EscapeURL(string s)
        {
            return s == null ? null : WebUtility.UrlEncode(s);
        }
    }
}
