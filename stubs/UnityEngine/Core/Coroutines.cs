// Stand-in for Unity's coroutine types: YieldInstruction, Coroutine, WaitForSeconds, WaitForSecondsRealtime,
// WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction and AsyncOperation, with the scheduler that
// steps coroutines and Invoke/InvokeRepeating calls inside the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal List<Coroutine> m_Waiters;

        // What the coroutine waits for.
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Coroutine, Async, Custom }
        internal Wait m_Wait;
        internal int m_Frame;
        internal double m_Until;
        internal object m_Target;
        internal int m_FixedStep;

        internal Coroutine() { }

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            m_Stack.Clear();
            Coroutines.Finished(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
        public WaitForEndOfFrame() { }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
        public WaitForFixedUpdate() { }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    // Waits for the given number of seconds of unscaled time.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_WaitUntil;

        public WaitForSecondsRealtime(float time) { m_WaitUntil = Time.realtimeSinceStartup + time; }

        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_WaitUntil; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;
        private float m_Progress;
        private readonly Func<bool> m_DoneCheck;

        public AsyncOperation() { }

        internal AsyncOperation(Func<bool> doneCheck) { m_DoneCheck = doneCheck; }

        public bool isDone
        {
            get
            {
                if (!m_IsDone && m_DoneCheck != null && m_DoneCheck()) m_IsDone = true;
                return m_IsDone;
            }
        }

        public float progress
        {
            get { return isDone ? 1f : m_Progress; }
        }

        /// <summary>
        /// In this stub priority is only stored and read back, while in Unity it sets the order in
        /// which pending asynchronous loads are processed.
        /// </summary>
        public int priority { get; set; }

        /// <summary>
        /// In this stub the flag is only stored, and neither isDone nor progress reads it; in
        /// Unity, setting it to false on a scene load holds progress at 0.9 and keeps the operation
        /// from finishing until the flag is set to true again.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        internal void SetProgress(float value) { m_Progress = value; }

        internal void SetDone()
        {
            m_Progress = 1f;
            m_IsDone = true;
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static int Count { get { return s_Running.Count; } }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        // Runs the coroutine until its next yield, then records what it waits for.
        private static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0)
                {
                    co.m_Done = true;
                    Finished(co);
                    return;
                }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    co.m_Stack.Clear();
                    Finished(co);
                    return;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                co.m_Target = null;
                co.m_Frame = Time.frameCount;
                switch (y)
                {
                    case null:
                        co.m_Wait = Coroutine.Wait.NextFrame;
                        return;
                    case WaitForSeconds w:
                        co.m_Wait = Coroutine.Wait.Seconds;
                        co.m_Until = Time.s_Time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_Wait = Coroutine.Wait.EndOfFrame;
                        co.m_Frame = PlayerLoopCore.InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                        return;
                    case WaitForFixedUpdate _:
                        co.m_Wait = Coroutine.Wait.FixedUpdate;
                        co.m_FixedStep = PlayerLoopCore.FixedStepCount;
                        return;
                    case Coroutine inner:
                        if (inner.m_Done)
                        {
                            co.m_Wait = Coroutine.Wait.NextFrame;
                            return;
                        }
                        co.m_Wait = Coroutine.Wait.Coroutine;
                        co.m_Target = inner;
                        if (inner.m_Waiters == null) inner.m_Waiters = new List<Coroutine>();
                        inner.m_Waiters.Add(co);
                        return;
                    case AsyncOperation op:
                        co.m_Wait = Coroutine.Wait.Async;
                        co.m_Target = op;
                        return;
                    case CustomYieldInstruction custom:
                        co.m_Wait = Coroutine.Wait.Custom;
                        co.m_Target = custom;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        co.m_Wait = Coroutine.Wait.NextFrame;
                        return;
                }
            }
        }

        internal static void Finished(Coroutine co)
        {
            var waiters = co.m_Waiters;
            co.m_Waiters = null;
            if (waiters == null) return;
            foreach (var w in waiters)
            {
                if (!w.m_Done && w.m_Wait == Coroutine.Wait.Coroutine && w.m_Target == co) Advance(w);
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.m_Wait)
            {
                case Coroutine.Wait.NextFrame:
                    return Time.frameCount > co.m_Frame;
                case Coroutine.Wait.Seconds:
                    return Time.frameCount > co.m_Frame && Time.s_Time >= co.m_Until - 1e-6;
                case Coroutine.Wait.Async:
                    return ((AsyncOperation)co.m_Target).isDone;
                case Coroutine.Wait.Custom:
                    return !((CustomYieldInstruction)co.m_Target).keepWaiting;
                default:
                    return false;
            }
        }

        // Steps every coroutine whose wait (next frame, seconds, async operation, custom instruction) is over.
        internal static void StepFrame()
        {
            Run(co => Ready(co));
        }

        internal static void StepEndOfFrame()
        {
            Run(co => co.m_Wait == Coroutine.Wait.EndOfFrame && co.m_Frame <= Time.frameCount);
        }

        internal static void StepFixedUpdate()
        {
            Run(co => co.m_Wait == Coroutine.Wait.FixedUpdate && co.m_FixedStep < PlayerLoopCore.FixedStepCount);
        }

        private static void Run(Func<Coroutine, bool> ready)
        {
            if (s_Running.Count == 0) return;
            var snapshot = s_Running.ToArray();
            foreach (var co in snapshot)
            {
                if (co.m_Done) continue;
                if (Object.IsNull(co.m_Owner) || !co.m_Owner.m_GameObject.activeInHierarchy)
                {
                    co.Stop();
                    continue;
                }
                if (ready(co)) Advance(co);
            }
            s_Running.RemoveAll(c => c.m_Done);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_Running.ToArray())
                if (co.m_Owner == (object)owner) co.Stop();
        }

        internal static void StopByRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_Running.ToArray())
                if (co.m_Owner == (object)owner && co.m_Routine == routine) co.Stop();
        }

        internal static void Clear()
        {
            foreach (var co in s_Running) co.m_Done = true;
            s_Running.Clear();
        }
    }

    internal static class Invokes
    {
        private sealed class Entry
        {
            public MonoBehaviour target;
            public string method;
            public double time;
            public float repeat;
            public bool cancelled;
        }

        private static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour target, string method, float time, float repeatRate)
        {
            s_Entries.Add(new Entry { target = target, method = method, time = Time.s_Time + Math.Max(0f, time), repeat = repeatRate });
        }

        internal static void Cancel(MonoBehaviour target, string method)
        {
            foreach (var e in s_Entries)
                if (e.target == (object)target && (method == null || e.method == method)) e.cancelled = true;
            s_Entries.RemoveAll(e => e.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            foreach (var e in s_Entries)
                if (!e.cancelled && e.target == (object)target && (method == null || e.method == method)) return true;
            return false;
        }

        // Calls every Invoke whose time has come (once per frame at most for a repeating one).
        internal static void Step()
        {
            if (s_Entries.Count == 0) return;
            foreach (var e in s_Entries.ToArray())
            {
                if (e.cancelled) continue;
                if (Object.IsNull(e.target))
                {
                    e.cancelled = true;
                    continue;
                }
                if (Time.s_Time + 1e-6 < e.time) continue;
                if (e.repeat > 0f)
                {
                    e.time += e.repeat;
                    if (e.time < Time.s_Time) e.time = Time.s_Time;
                }
                else
                {
                    e.cancelled = true;
                }
                if (!ScriptMethods.InvokeByName(e.target, e.method, null))
                    Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
            }
            s_Entries.RemoveAll(e => e.cancelled);
        }

        internal static void Clear() { s_Entries.Clear(); }
    }
}
