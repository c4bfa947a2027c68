// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent lists of listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        private readonly List<System.Delegate> m_Listeners = new List<System.Delegate>();

        protected void Add(System.Delegate call) { if (call != null) m_Listeners.Add(call); }

        protected void Remove(System.Delegate call)
        {
            // Only the most recently added matching listener is removed here, whereas Unity's
            // RemoveListener removes every listener with the same target and method.
            int i = m_Listeners.LastIndexOf(call);
            if (i >= 0) m_Listeners.RemoveAt(i);
        }

        public void RemoveAllListeners() { m_Listeners.Clear(); }

        // Listeners added or removed by a listener take effect from the next Invoke.
        protected System.Delegate[] Snapshot() { return m_Listeners.ToArray(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (System.Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (System.Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
