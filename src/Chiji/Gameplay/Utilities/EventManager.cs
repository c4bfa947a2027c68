/*
 * Keeps a list of delegates for each EventID and calls them synchronously when that id is
 * broadcast. Every Register and Remove overload funnels into one private Add and Remove pair. Each
 * BroadCast overload copies the list first and rechecks membership before every call. A broadcast
 * with N arguments calls the listeners whose runtime delegate type casts to the Action of those
 * argument types, plus the parameterless ones, and skips the rest without notice.
 */
using System;
using System.Collections.Generic;
using Chiji.Gameplay.UI;

namespace Chiji.Gameplay.Utilities
{
    /// <summary>
    /// Synchronous event bus keyed by EventID. A listener takes 0 to 4 arguments; a broadcast reaches the
    /// listeners of its id whose argument types match, and the listeners that take no argument.
    /// </summary>
    public class EventManager : Singleton<EventManager>
    {
        /// <summary>
        /// Each list holds distinct delegates in registration order, which is also the call order;
        /// Remove drops a list once it is empty, so an id with no listeners has no entry.
        /// </summary>
        private readonly Dictionary<EventID, List<Delegate>> m_listeners = new Dictionary<EventID, List<Delegate>>();

        public override void UnInit()
        {
            // If a listener calls this during a broadcast, StillListening finds every later
            // listener missing and skips it.
            m_listeners.Clear();
        }

        // ---------------------------------------------------------------- register

        public void RegisterListener(EventID id, Action callback) { Add(id, callback); }

        /// <summary>A widget-event handler (UIEventListener broadcasts a UIEvent).</summary>
        public void RegisterListener(EventID id, Action<UIEvent> callback) { Add(id, callback); }

        /// <summary>
        /// Matching goes by the delegate's type, not the argument's. An Action&lt;object&gt;
        /// listener also gets BroadCast&lt;string&gt; through delegate variance, but an
        /// Action&lt;long&gt; gets nothing from BroadCast&lt;int&gt;, because variance does not
        /// apply to value types.
        /// </summary>
        public void RegisterListener<T1>(EventID id, Action<T1> callback) { Add(id, callback); }

        public void RegisterListener<T1, T2>(EventID id, Action<T1, T2> callback) { Add(id, callback); }

        public void RegisterListener<T1, T2, T3>(EventID id, Action<T1, T2, T3> callback) { Add(id, callback); }

        public void RegisterListener<T1, T2, T3, T4>(EventID id, Action<T1, T2, T3, T4> callback) { Add(id, callback); }

        // ---------------------------------------------------------------- remove

        public void RemoveListener(EventID id, Action callback) { Remove(id, callback); }

        /// <summary>
        /// Removal matches by delegate equality, meaning the same method on the same target, so a
        /// fresh lambda removes nothing; keep the delegate that was registered.
        /// </summary>
        public void RemoveListener(EventID id, Action<UIEvent> callback) { Remove(id, callback); }

        public void RemoveListener<T1>(EventID id, Action<T1> callback) { Remove(id, callback); }

        public void RemoveListener<T1, T2>(EventID id, Action<T1, T2> callback) { Remove(id, callback); }

        public void RemoveListener<T1, T2, T3>(EventID id, Action<T1, T2, T3> callback) { Remove(id, callback); }

        public void RemoveListener<T1, T2, T3, T4>(EventID id, Action<T1, T2, T3, T4> callback) { Remove(id, callback); }

        // ---------------------------------------------------------------- broadcast

        public void BroadCast(EventID id)
        {
            Delegate[] targets = Snapshot(id);
            if (targets == null) return;
            for (int i = 0; i < targets.Length; ++i)
            {
                // Only parameterless listeners run here; typed listeners on this id are skipped
                // rather than given default arguments.
                Action a = targets[i] as Action;
                if (a != null && StillListening(id, targets[i])) a();
            }
        }

        public void BroadCast<T1>(EventID id, T1 arg1)
        {
            Delegate[] targets = Snapshot(id);
            if (targets == null) return;
            for (int i = 0; i < targets.Length; ++i)
            {
                Delegate d = targets[i];
                // No try/catch surrounds the calls, so an exception from one listener ends the
                // broadcast and the later listeners in the snapshot are not called.
                if (!StillListening(id, d)) continue;
                Action<T1> a1 = d as Action<T1>;
                // The continue keeps a typed listener from also being tried as parameterless, so
                // each listener runs at most once per broadcast.
                if (a1 != null) { a1(arg1); continue; }
                Action a0 = d as Action;
                if (a0 != null) a0();
            }
        }

        public void BroadCast<T1, T2>(EventID id, T1 arg1, T2 arg2)
        {
            Delegate[] targets = Snapshot(id);
            if (targets == null) return;
            for (int i = 0; i < targets.Length; ++i)
            {
                Delegate d = targets[i];
                if (!StillListening(id, d)) continue;
                Action<T1, T2> a2 = d as Action<T1, T2>;
                if (a2 != null) { a2(arg1, arg2); continue; }
                Action a0 = d as Action;
                if (a0 != null) a0();
            }
        }

        public void BroadCast<T1, T2, T3>(EventID id, T1 arg1, T2 arg2, T3 arg3)
        {
            Delegate[] targets = Snapshot(id);
            if (targets == null) return;
            for (int i = 0; i < targets.Length; ++i)
            {
                Delegate d = targets[i];
                if (!StillListening(id, d)) continue;
                Action<T1, T2, T3> a3 = d as Action<T1, T2, T3>;
                if (a3 != null) { a3(arg1, arg2, arg3); continue; }
                Action a0 = d as Action;
                if (a0 != null) a0();
            }
        }

        public void BroadCast<T1, T2, T3, T4>(EventID id, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            Delegate[] targets = Snapshot(id);
            if (targets == null) return;
            for (int i = 0; i < targets.Length; ++i)
            {
                Delegate d = targets[i];
                if (!StillListening(id, d)) continue;
                Action<T1, T2, T3, T4> a4 = d as Action<T1, T2, T3, T4>;
                if (a4 != null) { a4(arg1, arg2, arg3, arg4); continue; }
                Action a0 = d as Action;
                if (a0 != null) a0();
            }
        }

        // ---------------------------------------------------------------- internals

        private void Add(EventID id, Delegate callback)
        {
            if (callback == null) return;
            List<Delegate> list;
            if (!m_listeners.TryGetValue(id, out list))
            {
                list = new List<Delegate>();
                m_listeners.Add(id, list);
            }
            // A listener registered twice is called once.
            if (!list.Contains(callback))
            {
                list.Add(callback);
            }
        }

        private void Remove(EventID id, Delegate callback)
        {
            if (callback == null) return;
            List<Delegate> list;
            if (m_listeners.TryGetValue(id, out list))
            {
                list.Remove(callback);
                // Dropping the emptied entry lets Snapshot return null at once for this id; a
                // later Add creates a fresh list.
                if (list.Count == 0)
                {
                    m_listeners.Remove(id);
                }
            }
        }

        // Listeners may register or remove listeners while a broadcast runs: the broadcast walks a copy,
        // and skips those removed meanwhile.
        private Delegate[] Snapshot(EventID id)
        {
            List<Delegate> list;
            if (!m_listeners.TryGetValue(id, out list) || list.Count == 0) return null;
            // A listener added during the walk is not in this copy and first runs on the next
            // broadcast.
            return list.ToArray();
        }

        private bool StillListening(EventID id, Delegate d)
        {
            List<Delegate> list;
            // Contains is a linear scan, so a broadcast over n listeners does about n squared
            // comparisons. A listener removed and re-added during the walk counts as still
            // listening and is called.
            return m_listeners.TryGetValue(id, out list) && list.Contains(d);
        }
    }
}
