/*
 * A lazily created singleton component on a scene-persistent GameObject that runs registered tick
 * callbacks and wraps Unity's ray, capsule and sphere casts. Add and remove requests are queued in
 * m_taskList and applied at the start of the next Update, so the callback lists are never changed
 * by the registration methods themselves. Frame callbacks run on every Update with Time.deltaTime.
 * Tickable callbacks run only when a caller invokes Simulate with its own time step. The casts
 * either forward to UnityEngine.Physics or report no hit, depending on useUnityPhysics.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Chiji.PhysX
{
    public class CtiPhysics : MonoBehaviour
    {
        private static CtiPhysics s_instance = null;

        /// <summary>
        /// The first call creates the host GameObject and marks it DontDestroyOnLoad so it survives
        /// scene loads. s_instance is assigned only here.
        /// </summary>
        public static CtiPhysics instance()
        {
            if (s_instance == null)
            {
                GameObject physObj = new GameObject("__external_physics");
                DontDestroyOnLoad(physObj);
                s_instance = physObj.AddComponent<CtiPhysics>();
            }
            return s_instance;
        }

        private enum ETickableObjRegMode
        {
            e_TOReg_Tickable_Add,
            e_TOReg_Tickable_Remove,
            e_TOReg_FrameTickable_Add,
            e_TOReg_FrameTickable_Remove,
        }

        /// <summary>
        /// One queued registration request: the callback and which list to add it to or remove it
        /// from.
        /// </summary>
        private class TickableObjContext
        {
            public TickCallback m_callback;
            public ETickableObjRegMode m_mode;
        }

        /// <summary>
        /// When false, every cast returns false with a default RaycastHit and does no physics
        /// query.
        /// </summary>
        public bool useUnityPhysics = true;

        //测试阶段，这里简单写一个回调方案
        List<TickableObjContext> m_taskList = new List<TickableObjContext>();
        /// <summary>
        /// Callbacks stepped by Simulate.
        /// </summary>
        List<TickCallback> m_tickableObjects = new List<TickCallback>();
        /// <summary>
        /// Callbacks stepped once per Update.
        /// </summary>
        List<TickCallback> m_frameTickObjects = new List<TickCallback>();

        public void AddTickableObj(TickCallback cb)
        {
            if (cb == null) return;
            // The queue check matches a pending request for cb of any mode. So cb is not queued if
            // any request for it is pending, even a removal from the other list.
            TickableObjContext old1 = m_taskList.Find(raw => raw.m_callback == cb);
            TickCallback old2 = m_tickableObjects.Find(raw => raw == cb);
            if (old1 == null && old2 == null)
            {
                TickableObjContext ctx = new TickableObjContext();
                ctx.m_callback = cb;
                ctx.m_mode = ETickableObjRegMode.e_TOReg_Tickable_Add;
                m_taskList.Add(ctx);
            }
        }

        public void AddFrameTickableObj(TickCallback cb)
        {
            if (cb == null) return;
            TickableObjContext old1 = m_taskList.Find(raw => raw.m_callback == cb);
            TickCallback old2 = m_frameTickObjects.Find(raw => raw == cb);
            if (old1 == null && old2 == null)
            {
                TickableObjContext ctx = new TickableObjContext();
                ctx.m_callback = cb;
                ctx.m_mode = ETickableObjRegMode.e_TOReg_FrameTickable_Add;
                m_taskList.Add(ctx);
            }
        }

        public void RemoveTickableObj(TickCallback cb)
        {
            if (cb == null) return;
            TickableObjContext old1 = m_taskList.Find(raw => raw.m_callback == cb);
            // With nothing pending, a removal is queued only if cb is already registered. A
            // pending add of the same kind is simply cancelled. A pending request of any other
            // mode leaves the call with no effect.
            if (old1 == null)
            {
                TickCallback old2 = m_tickableObjects.Find(raw => raw == cb);
                if (old2 != null)
                {
                    TickableObjContext ctx = new TickableObjContext();
                    ctx.m_callback = cb;
                    ctx.m_mode = ETickableObjRegMode.e_TOReg_Tickable_Remove;
                    m_taskList.Add(ctx);
                }
            }
            else if (old1.m_mode == ETickableObjRegMode.e_TOReg_Tickable_Add)
            {
                m_taskList.Remove(old1);
            }
        }

        public void RemoveFrameTickableObj(TickCallback cb)
        {
            if (cb == null) return;
            TickableObjContext old1 = m_taskList.Find(raw => raw.m_callback == cb);
            if (old1 == null)
            {
                TickCallback old2 = m_frameTickObjects.Find(raw => raw == cb);
                if (old2 != null)
                {
                    TickableObjContext ctx = new TickableObjContext();
                    ctx.m_callback = cb;
                    ctx.m_mode = ETickableObjRegMode.e_TOReg_FrameTickable_Remove;
                    m_taskList.Add(ctx);
                }
            }
            else if (old1.m_mode == ETickableObjRegMode.e_TOReg_FrameTickable_Add)
            {
                m_taskList.Remove(old1);
            }
        }

        /// <summary>
        /// Only callbacks already applied by Update run here; a callback added since the last
        /// Update waits for it. Null entries are skipped.
        /// </summary>
        public void Simulate(float deltaTime)
        {
            for (int i = 0; i < m_tickableObjects.Count; ++i)
            {
                if (m_tickableObjects[i] != null)
                    m_tickableObjects[i](deltaTime);
            }
        }

        void Update()
        {
            // Queued requests are applied in the order they were made, then the queue is emptied.
            // An add followed by a remove for the same callback cannot both be queued, because a
            // removal first cancels a pending add.
            if (m_taskList.Count > 0)
            {
                for (int i = 0; i < m_taskList.Count; ++i)
                {
                    TickableObjContext ctx = m_taskList[i];
                    if (ctx.m_mode == ETickableObjRegMode.e_TOReg_Tickable_Add)
                    {
                        m_tickableObjects.Add(ctx.m_callback);
                    }
                    else if (ctx.m_mode == ETickableObjRegMode.e_TOReg_FrameTickable_Add)
                    {
                        m_frameTickObjects.Add(ctx.m_callback);
                    }
                    else if (ctx.m_mode == ETickableObjRegMode.e_TOReg_Tickable_Remove)
                    {
                        // List.Remove drops the first matching entry and does nothing if cb is
                        // absent.
                        m_tickableObjects.Remove(ctx.m_callback);
                    }
                    else if (ctx.m_mode == ETickableObjRegMode.e_TOReg_FrameTickable_Remove)
                    {
                        m_frameTickObjects.Remove(ctx.m_callback);
                    }
                }
                m_taskList.Clear();
            }

            for (int i = 0; i < m_frameTickObjects.Count; ++i)
            {
                // There is no null check here; the add methods reject null, so entries are
                // non-null.
                m_frameTickObjects[i](Time.deltaTime);
            }
        }

        public bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit,
            float maxDistance = GlobalDefine.GLOBAL_RAYCAST_LEN, int layerMask = GlobalDefine.GLOBAL_RAYMASK)
        {
            // Without arguments, maxDistance and layerMask fall back to the GlobalDefine defaults.
            if (useUnityPhysics)
                return Physics.Raycast(origin, direction, out hit, maxDistance, layerMask);
            else
            {
                hit = new RaycastHit();
                return false;
            }
        }

        public bool CapsuleCast(Vector3 startPoint, Vector3 endPoint, float radius, Vector3 direction, out RaycastHit hit,
            float maxDistance = GlobalDefine.GLOBAL_RAYCAST_LEN, int layerMask = GlobalDefine.GLOBAL_RAYMASK)
        {
            if (useUnityPhysics)
                return Physics.CapsuleCast(startPoint, endPoint, radius, direction, out hit, maxDistance, layerMask);
            else
            {
                hit = new RaycastHit();
                return false;
            }
        }

        public bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit,
            float maxDistance = GlobalDefine.GLOBAL_RAYCAST_LEN, int layerMask = GlobalDefine.GLOBAL_RAYMASK)
        {
            if (useUnityPhysics)
                return Physics.SphereCast(origin, radius, direction, out hit, maxDistance, layerMask);
            else
            {
                hit = new RaycastHit();
                return false;
            }
        }

        public void ClearTickableCallbacks()
        {
            // This takes effect at once and also drops pending requests, so callbacks queued
            // before this call are never added.
            m_tickableObjects.Clear();
            m_frameTickObjects.Clear();
            m_taskList.Clear();
        }
    }
}
