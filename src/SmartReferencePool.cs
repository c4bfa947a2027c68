using System;
using System.Collections.Generic;

/// <summary>
/// Typed object pools: one pool per class. Fetch hands out an object from the pool of T (made when the
/// pool is empty); the object's Release() brings it back for reuse.
/// </summary>
public class SmartReferencePool : Singleton<SmartReferencePool>
{
    internal interface IPool
    {
        void Return(AbstractSmartObj obj);
    }

    private sealed class Pool<T> : IPool where T : AbstractSmartObj, new()
    {
        private readonly Stack<T> m_free;
        private int m_growStep;

        public Pool(int capacity, int growStep)
        {
            m_free = new Stack<T>(Math.Max(capacity, 0));
            m_growStep = Math.Max(growStep, 1);
        }

        public T Fetch()
        {
            if (m_free.Count == 0)
            {
                // Grow by a step of fresh objects.
                for (int i = 0; i < m_growStep; ++i)
                {
                    T made = new T();
                    made.m_ownerPool = this;
                    made.m_inPool = true;
                    m_free.Push(made);
                }
            }
            T obj = m_free.Pop();
            obj.m_inPool = false;
            return obj;
        }

        public void Return(AbstractSmartObj obj)
        {
            m_free.Push((T)obj);
        }

        public int freeCount
        {
            get { return m_free.Count; }
        }
    }

    private readonly Dictionary<Type, IPool> m_pools = new Dictionary<Type, IPool>();

    /// <summary>
    /// An object of type T from its pool. The first fetch of a type makes its pool, with room for
    /// <paramref name="capacity"/> objects, growing <paramref name="growStep"/> objects at a time.
    /// </summary>
    public T Fetch<T>(int capacity = 32, int growStep = 4) where T : AbstractSmartObj, new()
    {
        IPool pool;
        if (!m_pools.TryGetValue(typeof(T), out pool))
        {
            pool = new Pool<T>(capacity, growStep);
            m_pools.Add(typeof(T), pool);
        }
        return ((Pool<T>)pool).Fetch();
    }

    public override void UnInit()
    {
        m_pools.Clear();
    }
}

/// <summary>Pool sizes of the memory groups (first argument of SmartReferencePool.Fetch).</summary>
public enum MemoryMgrGroupEnum
{
    Net = 32,
}

/// <summary>Growth steps of the pooled items (second argument of SmartReferencePool.Fetch).</summary>
public enum ProxyModelPoolItemEnum
{
    Snail = 4,
}

/// <summary>Pool sizes by use (first argument of SmartReferencePool.Fetch).</summary>
public static class SmartPoolKey
{
    public const int PROXY_MODEL_UPDATE_EVENT = 32;
}

/// <summary>Pool sizes of the pooled widget helpers (first argument of SmartReferencePool.Fetch).</summary>
public enum ESmartObjId
{
    kESO_PoolIdTimerMap = 32,
}
