using System;
using System.Collections;
using UnityEngine;

namespace Chiji.Game.Data
{
    /// <summary>
    /// One download run as a coroutine: fetches a url with WWW and reports the bytes or the error to its callbacks.
    /// The task gives up with an error once its timeout has passed; Stop() abandons it without a callback.
    /// </summary>
    public class WWWTaskRoutine
    {
        public delegate void SuccessCallback(WWWTaskRoutine task, byte[] data);
        public delegate void FailureCallback(WWWTaskRoutine task, string err);

        /// <summary>Runs the tasks' coroutines; lives across scene loads.</summary>
        private class Runner : MonoBehaviour { }

        private static Runner s_runner;

        private readonly SuccessCallback m_onSuccess;
        private readonly FailureCallback m_onFailure;
        private readonly string m_requestUrl;
        private readonly int m_timeoutMs;
        private Coroutine m_coroutine;
        private WWW m_www;
        private bool m_stopped;

        /// <summary>The url asked for.</summary>
        public string url { get; private set; }

        /// <summary>Whatever the caller keeps with the task.</summary>
        public object userdata;

        private WWWTaskRoutine(string url, SuccessCallback onSuccess, FailureCallback onFailure, bool noCache, int timeoutMs)
        {
            this.url = url;
            m_onSuccess = onSuccess;
            m_onFailure = onFailure;
            m_timeoutMs = timeoutMs;
            m_requestUrl = url;
            if (noCache && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
            {
                // 跳过缓存：请求地址加上时间戳
                m_requestUrl = url + (url.IndexOf('?') < 0 ? "?" : "&") + "t=" + DateTime.UtcNow.Ticks;
            }
        }

        /// <summary>
        /// Starts downloading url. noCache: ask past any http cache. timeoutMs: give up after that many
        /// milliseconds (0 or less = no limit).
        /// </summary>
        public static WWWTaskRoutine StartTask(string url, SuccessCallback onSuccess, FailureCallback onFailure, bool noCache, int timeoutMs)
        {
            WWWTaskRoutine task = new WWWTaskRoutine(url, onSuccess, onFailure, noCache, timeoutMs);
            task.m_coroutine = GetRunner().StartCoroutine(task.Run());
            return task;
        }

        /// <summary>Abandons the download; no callback is called afterwards.</summary>
        public void Stop()
        {
            if (m_stopped)
            {
                return;
            }
            m_stopped = true;
            if (m_coroutine != null && s_runner != null)
            {
                s_runner.StopCoroutine(m_coroutine);
            }
            m_coroutine = null;
            if (m_www != null)
            {
                m_www.Dispose();
                m_www = null;
            }
        }

        private static Runner GetRunner()
        {
            if (s_runner == null)
            {
                GameObject go = new GameObject("WWWTaskRoutine");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<Runner>();
            }
            return s_runner;
        }

        private IEnumerator Run()
        {
            float deadline = m_timeoutMs > 0 ? Time.realtimeSinceStartup + m_timeoutMs / 1000f : float.MaxValue;
            m_www = new WWW(m_requestUrl);
            while (!m_www.isDone)
            {
                if (Time.realtimeSinceStartup >= deadline)
                {
                    Finish(null, "timeout: " + url);
                    yield break;
                }
                yield return null;
            }

            if (!string.IsNullOrEmpty(m_www.error))
            {
                Finish(null, m_www.error);
            }
            else
            {
                Finish(m_www.bytes, null);
            }
        }

        private void Finish(byte[] data, string err)
        {
            if (m_stopped)
            {
                return;
            }
            m_stopped = true;
            m_coroutine = null;
            if (m_www != null)
            {
                m_www.Dispose();
                m_www = null;
            }

            if (err == null)
            {
                if (m_onSuccess != null)
                {
                    m_onSuccess(this, data);
                }
            }
            else if (m_onFailure != null)
            {
                m_onFailure(this, err);
            }
        }
    }
}
