/*
 * Reuses FlatBufferBuilders: Fetch pops a free handle or makes one with a 1024-byte builder, and
 * Release clears the builder and pushes the handle back. Access to the free stack is locked, so
 * handles can be fetched and returned from several threads.
 */
using System.Collections.Generic;

namespace Google.FlatBuffers
{
    /// <summary>
    /// Pool of FlatBufferBuilders: Fetch() lends a cleared builder, AutoHandle.Release() gives it back.
    /// </summary>
    public class FlatBufferBuilderPool : Singleton<FlatBufferBuilderPool>
    {
        private const int kInitialBuilderSize = 1024;

        private readonly Stack<AutoHandle> m_free = new Stack<AutoHandle>();

        public AutoHandle Fetch()
        {
            lock (m_free)
            {
                AutoHandle handle = m_free.Count > 0 ? m_free.Pop() : new AutoHandle(this);
                // Marks the handle as lent, so its next Release is accepted.
                handle.inPool = false;
                return handle;
            }
        }

        private void Return(AutoHandle handle)
        {
            lock (m_free)
            {
                // A second Release of the same handle is ignored, so the stack never holds one
                // handle twice.
                if (handle.inPool)
                {
                    return;
                }
                handle.Value.Clear();
                handle.inPool = true;
                m_free.Push(handle);
            }
        }

        /// <summary>A builder lent by the pool.</summary>
        public class AutoHandle
        {
            private readonly FlatBufferBuilderPool m_pool;
            internal bool inPool;

            public FlatBufferBuilder Value { get; private set; }

            internal AutoHandle(FlatBufferBuilderPool pool)
            {
                m_pool = pool;
                Value = new FlatBufferBuilder(kInitialBuilderSize);
            }

            public void Release()
            {
                m_pool.Return(this);
            }
        }
    }
}
