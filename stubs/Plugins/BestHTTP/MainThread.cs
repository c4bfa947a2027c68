// Stand-in for BestHTTP's delivery of request and WebSocket callbacks on Unity's main thread:
// the network tasks queue their callbacks here, and a hidden MonoBehaviour runs them from its Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BestHTTP
{
    internal static class MainThread
    {
        static readonly Queue<Action> s_queue = new Queue<Action>();
        static MainThreadPump s_pump;

        /// <summary>Called on the main thread (by Send/Open): makes sure the pump object exists.</summary>
        internal static void EnsurePump()
        {
            if (s_pump == null)
            {
                GameObject go = new GameObject("BestHTTP");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_pump = go.AddComponent<MainThreadPump>();
            }
        }

        /// <summary>Called from any thread: runs the action on the main thread at the next Update.</summary>
        internal static void Post(Action action)
        {
            lock (s_queue)
            {
                s_queue.Enqueue(action);
            }
        }

        internal static void Drain()
        {
            while (true)
            {
                Action action;
                lock (s_queue)
                {
                    if (s_queue.Count == 0)
                    {
                        return;
                    }
                    action = s_queue.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal class MainThreadPump : MonoBehaviour
    {
        void Update()
        {
            MainThread.Drain();
        }
    }
}
