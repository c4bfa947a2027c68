using System;
using System.Collections.Generic;
using UnityEngine;

namespace Chiji.Game
{
    /// <summary>
    /// Calls a method once after a delay in seconds of game time, on the player loop (for objects that are not
    /// components themselves, such as the airdrop smoke).
    /// </summary>
    public static class Scheduler
    {
        private struct Task
        {
            public float dueTime;
            public Action callback;
        }

        private static readonly List<Task> s_tasks = new List<Task>();
        private static SchedulerRunner s_runner;

        public static void Schedule(float delay, Action callback)
        {
            if (callback == null)
            {
                return;
            }
            if (s_runner == null)
            {
                GameObject go = new GameObject("Scheduler");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<SchedulerRunner>();
            }
            s_tasks.Add(new Task { dueTime = Time.time + Mathf.Max(0f, delay), callback = callback });
        }

        /// <summary>Runs the tasks whose time has come; a task may schedule others.</summary>
        private static void Tick()
        {
            float now = Time.time;
            List<Action> due = null;
            for (int i = s_tasks.Count - 1; i >= 0; --i)
            {
                if (s_tasks[i].dueTime <= now)
                {
                    if (due == null)
                    {
                        due = new List<Action>();
                    }
                    due.Add(s_tasks[i].callback);
                    s_tasks.RemoveAt(i);
                }
            }
            if (due == null)
            {
                return;
            }
            for (int i = due.Count - 1; i >= 0; --i)
            {
                due[i]();
            }
        }

        private class SchedulerRunner : MonoBehaviour
        {
            void Update()
            {
                Tick();
            }
        }
    }
}
