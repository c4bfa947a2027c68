/*
 * Collects the entities hit by a shot and hands them out in batches of pooled CtiTargetContext
 * entries. Each UpdateTargets call moves the batch being built in m_targets into the queue
 * m_targetsSet, then fills a fresh batch from a RaycastAll along either a given shoot ray or the
 * battle camera's aim ray. Reading targets drains the queue oldest first and falls back to the
 * current batch, so each batch comes out once. Clear releases every context still held in the
 * queue or the current batch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Chiji;
using Chiji.Game;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Network;
using Chiji.Util;
using Chiji.Game.Weapon;

namespace Chiji.Game.Player
{
    public class CtiSimpleTargeting : CtiAbstractEntityTargeting
    {
        public CtiSimpleTargeting(IEntity masterEntity)
                    : base(masterEntity)
        {
        }

        /// <summary>
        /// Each read consumes what it returns: the oldest queued batch if any, otherwise the
        /// current batch copied to an array and emptied, and null when both are empty. Returned
        /// contexts are no longer seen by Clear.
        /// </summary>
        public override CtiTargetContext[] targets
        {
            get {
                CtiTargetContext[] result = null;
                if ( m_targetsSet.Count > 0 )
                {
                    result = m_targetsSet[0];
                    m_targetsSet.RemoveAt(0);
                }
                else if (m_targets.Count > 0)
                {
                    result = m_targets.ToArray();
                    m_targets.Clear();
                }

                return result;
            }
        }

        /// <summary>
        /// The current batch is queued first so that the one loop below releases it along with the
        /// older batches; null entries in the queue are skipped.
        /// </summary>
        public override void Clear()
        {
            if( m_targets.Count > 0 )
            {
                m_targetsSet.Add(m_targets.ToArray());
                m_targets.Clear();
            }
            for (int i = 0; i < m_targetsSet.Count; ++i)
            {
                CtiTargetContext[] targetList = m_targetsSet[i];
                if( targetList != null )
                {
                    for (int ti = 0; ti < targetList.Length; ++ti)
                        targetList[ti].Release();
                }
            }
            m_targetsSet.Clear();
        }

        /// <summary>
        /// Adds at most one context per entity uid to the current batch, so when several colliders
        /// of one entity are hit, the first in sort order decides the offset and hit part.
        /// </summary>
        private void AddTarget(CtiCollider collider)
        {
            if (collider != null)
            {
                CtiTargetContext targetCtx = m_targets.Find(raw => raw.targetUId == collider.Entity.entityUid);
                if (null == targetCtx)
                {
                    // The offset is the collider's position relative to the entity root, packed
                    // into a 32-bit value.
                    Vector3 offset = collider.transform.position - collider.Entity.cachedTrans.position;
                    targetCtx = Singleton<SmartReferencePool>.instance.Fetch<CtiTargetContext>(32, 4);
                    targetCtx.hitOffset = new compressed_32bit_delta_postion().VectorToI32(offset, 0);
                    // hitPart is 0 only when the collider's object name contains "Head" and Titan
                    // mode is off; every other hit gets 1.
                    targetCtx.hitPart = (byte)(collider.gameObject.name.Contains("Head") && !CtiUtility.IsTitanMode() ? 0 : 1);
                    targetCtx.targetUId = collider.Entity.entityUid;
                    m_targets.Add(targetCtx);
                }
            }
        }

        /// <summary>
        /// Same as the overload above, but the entity comes from the player manager's collider
        /// lookup; a collider that maps to no player adds nothing.
        /// </summary>
        private void AddTarget(Collider collider)
        {
            CtiPlayerHandle target = Singleton<CtiPlayerManager>.instance.GetPlayer(collider);
            if (target != null)
            {
                CtiTargetContext targetCtx = m_targets.Find(raw => raw.targetUId == target.playerEntity.entityUid);
                if (null == targetCtx)
                {
                    Vector3 offset = collider.transform.position - target.playerEntity.cachedTrans.position;
                    targetCtx = Singleton<SmartReferencePool>.instance.Fetch<CtiTargetContext>(32, 4);
                    targetCtx.hitOffset = new compressed_32bit_delta_postion().VectorToI32(offset, 0);
                    targetCtx.hitPart = (byte)(collider.gameObject.name.Contains("Head") && !CtiUtility.IsTitanMode() ? 0 : 1);
                    targetCtx.targetUId = target.playerEntity.entityUid;
                    m_targets.Add(targetCtx);
                }
            }
        }

        /// <summary>
        /// A null ray leaves all state untouched. Otherwise the current batch is queued before the
        /// new raycast, so the previous update's results stay readable through targets.
        /// </summary>
        public override void UpdateTargets(CtiShootRay ray)
        {
            if (null != ray)
            {
                if (m_targets.Count > 0)
                {
                    m_targetsSet.Add(m_targets.ToArray());
                }
                m_targets.Clear();

                float dis = ray.distance;

                int layerMask = LayerMaskCache.GetLayerMask(ELayerMaskType.CameraHit);
                hitArray = Physics.RaycastAll(ray.origin, ray.direction, dis, layerMask);

                List<RaycastHit> hits = new List<RaycastHit>(hitArray);
                hits.Sort(new RaycastHitOrder());

                // The ray is released once its origin, direction and distance have been read, so
                // it must not be used after this call.
                ray.Release();

                // Only the leading run of hits on layers 21 or 26 is collected; the first hit on
                // any other layer stops the scan. For sorted hits on layers 21, 26, 0, 21, the
                // first two are added and the last is ignored.
                for (int i = 0; i < hits.Count; ++i)
                {
                    if (hits[i].transform.gameObject.layer == 21
                        || hits[i].transform.gameObject.layer == 26)
                    {
                        AddTarget(hits[i].collider);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the ray overload, the current batch is always queued and cleared; the raycast
        /// only runs when the master's activity is a CtiAbstractActivity and the battle camera is
        /// valid, otherwise the new batch stays empty.
        /// </summary>
        public override void UpdateTargets()
        {
            if (m_targets.Count > 0)
            {
                m_targetsSet.Add(m_targets.ToArray());
            }
            m_targets.Clear();

            if (m_master.entityActivity is CtiAbstractActivity
                && Singleton<CameraSystem>.instance.IsBattleCameraValid())
            {
                CtiAbstractActivity activity = m_master.entityActivity as CtiAbstractActivity;

                Ray ray = CameraUtility.GetRay(master.playerController.cameraAttachRoot,
                    Singleton<CameraSystem>.instance.battleCamera.transform.rotation,
                    master.entityHandler.CameraStateType,
                    ECameraCalcType.Accurate);
                float dis = CameraUtility.GetCameraRaycastDistance(m_master);

                int layerMask = LayerMaskCache.GetLayerMask(ELayerMaskType.CameraHit);
                hitArray = Physics.RaycastAll(ray, dis, layerMask);

                List<RaycastHit> hits = new List<RaycastHit>(hitArray);
                hits.Sort(new RaycastHitOrder());
                for (int i = 0; i < hits.Count; ++i)
                {
                    if (hits[i].transform.gameObject.layer == 21
                        || hits[i].transform.gameObject.layer == 26)
                    {
                        AddTarget(hits[i].collider);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Tick, FrameTick and ProcessEvent do nothing here; ProcessEvent always returns false.
        /// </summary>
        public override void Tick(float deltaTime)
        {
        }

        public override void FrameTick(float deltaTime)
        {
        }

        public override bool ProcessEvent(CtiClientEvent e)
        {
            return false;
        }

        /// <summary>
        /// Overwritten by each raycast.
        /// </summary>
        RaycastHit[] hitArray;
        /// <summary>
        /// Finished batches, oldest at index 0, consumed by targets and released by Clear.
        /// </summary>
        protected List<CtiTargetContext[]> m_targetsSet = new List<CtiTargetContext[]>();
    }
}
