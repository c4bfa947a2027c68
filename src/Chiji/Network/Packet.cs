/*
 * Keeps client-side frame synchronization state: a ring of the host player's own per-frame
 * snapshots, and for each player a ring of server snapshots plus the newest one. StartService
 * registers Tick and FrameTick with the physics loop, and both forward to the entity manager.
 * UpdateTail records the host snapshot for a frame, and ProcessServerSnapshot passes each server
 * entry through ExtractSnapshot into OnRecvSnapshot, which also updates the latest-snapshot table.
 * Both rings index by frame number modulo 900, so a slot is reused every 900 frames. Pooled event
 * and frame objects carry event arguments and per-frame data, and a comparison result holds a list
 * of snapshot differences.
 */
using System;
using System.Collections.Generic;
using Google.FlatBuffers;
using Chiji;
using Chiji.Network;
using Chiji.Util;
using Google.Protobuf;

namespace Chiji.Network
{
    public class CtiClientEvent : AbstractSmartObj
    {
        /// <summary>
        /// Argument bag keyed by name; values are boxed objects, so Get must ask for the exact
        /// stored type.
        /// </summary>
        private Dictionary<string, System.Object> m_args = new Dictionary<string, System.Object>();

        public long eventID;

        public CtiClientEvent()
        {
        }

        /// <summary>
        /// The clone comes from the reference pool and receives the same value references, not
        /// copies, so smart objects stored here end up in both argument bags.
        /// </summary>
        public CtiClientEvent Clone()
        {
            var clonedObj = Singleton<SmartReferencePool>.instance.Fetch<CtiClientEvent>();
            clonedObj.eventID = eventID;

            foreach (var i in m_args)
            {
                clonedObj.m_args.Add(i.Key, i.Value);
            }

            return clonedObj;
        }

        /// <summary>
        /// The event owns the smart objects stored in its arguments: each ISmartObj value is
        /// released, then the bag is emptied before the event is returned to the pool.
        /// </summary>
        public override void OnRelease()
        {
            foreach (var i in m_args)
            {
                if (i.Value is ISmartObj)
                    (i.Value as ISmartObj).Release();
            }

            m_args.Clear();
        }

        /// <summary>
        /// A missing key yields default(T), such as 0 or null; a present key of another type makes
        /// the cast throw InvalidCastException.
        /// </summary>
        public T Get<T>(string key)
        {
            if (m_args.ContainsKey(key))
            {
                return (T)m_args[key];
            }

            return default(T);
        }

        /// <summary>
        /// Adds a new key or overwrites an existing one, so setting the same key twice keeps only
        /// the last value.
        /// </summary>
        public void Set<T>(string key, T obj)
        {
            if (m_args.ContainsKey(key))
            {
                m_args[key] = obj;
            }
            else
            {
                m_args.Add(key, obj);
            }
        }

        public bool Contains(string key)
        {
            return m_args.ContainsKey(key);
        }
    }

    public class CtiClientFrame : AbstractSmartObj
    {
        public int frameID;
        public int clientTime;

        public CtiSnapShotData snapshotParams = new CtiSnapShotData();

        public CtiClientFrame()
        {
        }

        /// <summary>
        /// Only the frame number and time are reset; snapshotParams is kept and is overwritten the
        /// next time UpdateTail saves into it.
        /// </summary>
        public override void OnRelease()
        {
            clientTime = 0;
            frameID = 0;
        }
    }
    #region SnapshotSynchronizer
    public class CtiSnapshotSyncComparsionResult : AbstractSmartObj
    {
        public enum Difference
        {
            e_Difference_Lack,               //s处理快照对方快照缺失
            e_Difference_Context,           //上下文不一致
        }

        public struct CtiDifferenceItem
        {
            public Difference diff;
            public int entryName;
        }

        public List<CtiDifferenceItem> diffItems = new List<CtiDifferenceItem>();

        public CtiSnapshotSyncComparsionResult()
        {
        }

        /// <summary>
        /// True only when the difference list is empty, meaning the compared snapshots matched.
        /// </summary>
        public bool result
        {
            get
            {
                return diffItems.Count == 0;
            }
        }

        public override void OnRelease()
        {
            diffItems.Clear();
        }
    }
    #endregion

    #region Syncher
    public class CtiFrameSync : Singleton<CtiFrameSync>
    {
        ///////////////////////////////////////////////////////////////////////
        private class CtiCachedSnapshot
        {
            public int playerID;

            public CtiSnapShotData[] snapshotWindow = new CtiSnapShotData[c_recv_window_size];

            public CtiCachedSnapshot()
            {
                for (int i = 0; i < c_recv_window_size; i++)
                {
                    snapshotWindow[i] = new CtiSnapShotData();
                }
            }
        }
        ///////////////////////////////////////////////////////////////////////
        private const float c_dist_tolerate = 0.01f;
        private const int c_frame_window_size = 900;
        private bool m_started;
        private const int c_recv_window_size = 900;
        /// <summary>
        /// Ring of host-player frames indexed by frame modulo 900; frame 905 lands in slot 5 and
        /// replaces frame 5.
        /// </summary>
        private CtiClientFrame[] m_clientFrameWindow = new CtiClientFrame[c_frame_window_size];
        private Dictionary<int, CtiCachedSnapshot> m_snapshotCache = new Dictionary<int, CtiCachedSnapshot>();
        /// <summary>
        /// Newest server snapshot per player uid, kept separately from the ring so it survives slot
        /// reuse.
        /// </summary>
        private Dictionary<int, CtiSnapShotData/*LastSnapshot*/> m_latestSnapshot = new Dictionary<int, CtiSnapShotData>();
        private CtiSnapShotData m_xchangeParam = new CtiSnapShotData();

        public bool isStarted
        {
            get
            {
                return m_started;
            }
        }

        /// <summary>
        /// Idempotent: the flag stops a second call from registering the callbacks twice.
        /// </summary>
        public void StartService()
        {
            if (!m_started)
            {
                m_started = true;
                Chiji.PhysX.CtiPhysics.instance().AddTickableObj(Tick);
                Chiji.PhysX.CtiPhysics.instance().AddFrameTickableObj(FrameTick);
            }
        }

        /// <summary>
        /// Clears both server snapshot tables and unregisters the callbacks; the client frame ring
        /// is kept.
        /// </summary>
        public void StopService()
        {
            if (m_started)
            {
                m_started = false;
                m_snapshotCache.Clear();
                m_latestSnapshot.Clear();
                Chiji.PhysX.CtiPhysics.instance().RemoveTickableObj(Tick);
                Chiji.PhysX.CtiPhysics.instance().RemoveFrameTickableObj(FrameTick);
            }
        }

        /// <summary>
        /// Unlike Tick, this does not check the started flag before forwarding.
        /// </summary>
        private void FrameTick(float deltaTime)
        {
            Chiji.Game.Entity.CtiEntityManager.instance.FrameTick(deltaTime);
        }

        private void Tick(float deltaTime)
        {
            if (!m_started)
            {
                return;
            }

            Chiji.Game.Entity.CtiEntityManager.instance.Tick(deltaTime);
        }

        /// <summary>
        /// A slot counts only if its stored frameID equals frameNo; asking for frame 905 while slot
        /// 5 still holds frame 5 returns null.
        /// </summary>
        public CtiClientFrame GetClientSnapshot(int frameNo)//获取客户端指定帧快照
        {
            int slideOffset = frameNo % c_frame_window_size;
            if (m_clientFrameWindow[slideOffset] != null && m_clientFrameWindow[slideOffset].frameID == frameNo)
                return m_clientFrameWindow[slideOffset];
            return null;
        }

        /// <summary>
        /// Does nothing until StartService has run. The pooled frame in the slot is reused, and
        /// setting frameID is what lets GetClientSnapshot match it later.
        /// </summary>
        public void UpdateTail(int frameNo)                 //当前帧快照更新
        {
            if (!m_started)
            {
                return;
            }

            CtiClientFrame curFrame = null;
            int slideOffset = frameNo % c_frame_window_size;
            curFrame = m_clientFrameWindow[slideOffset];

            if (curFrame == null)
            {
                curFrame = Singleton<SmartReferencePool>.instance.Fetch<CtiClientFrame>();
                m_clientFrameWindow[slideOffset] = curFrame;
            }

            curFrame.frameID = frameNo;
            curFrame.clientTime = Chiji.Game.CtiGameplayFramework.instance.gameTime;
            var player = Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.HostPlayer;
            // Writes the host player's current state into the frame's snapshot object in place.
            player.playerEntity.SaveSnapshot(curFrame.snapshotParams);
        }

        public override void Init()
        {
        }

        public override void UnInit()
        {
            StopService();
        }

        /// <summary>
        /// Every non-null entry is stored under the packet's server frame number; if several
        /// entries carry the host uid, the last one is returned.
        /// </summary>
        private void ExtractSnapshot(z_SyncSnapShot obj, out z_ServerSnapShot hostplayerSnapshot)
        {
            hostplayerSnapshot = null;

            for (var i = 0; i < obj.SnapshotsLength; ++i)
            {
                var snapshot = obj.Snapshots[i];
                if (snapshot == null)
                {
                    continue;
                }

                if (snapshot.Uid == Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.HostPlayerID)
                {
                    hostplayerSnapshot = snapshot;
                }

                OnRecvSnapshot(obj.ServerFrameNo, snapshot);
            }
        }
        
        public void ProcessServerSnapshot(z_SyncSnapShot obj)
        {
            z_ServerSnapShot hostplayerSnapshot = null;
            ExtractSnapshot(obj, out hostplayerSnapshot);
        }

        private CtiClientFrame GetFrame(int frameNo)
        {
            int slideOffset = frameNo % c_frame_window_size;
            if (m_clientFrameWindow[slideOffset] != null && m_clientFrameWindow[slideOffset].frameID == frameNo)
                return m_clientFrameWindow[slideOffset];
            return null;
        }

        /// <summary>
        /// Keeps only the newest frame per player: with frame 120 stored, an entry for 118 is
        /// ignored, while a second entry for 120 rebuilds it.
        /// </summary>
        private void OnRecvLatestSnapshot(int frameNo, z_ServerSnapShot snapshot)
        {
            CtiSnapShotData outter_playerSnapshot = null;

            if (!m_latestSnapshot.TryGetValue(snapshot.Uid, out outter_playerSnapshot))
            {
                outter_playerSnapshot = new CtiSnapShotData();
                m_latestSnapshot.Add(snapshot.Uid, outter_playerSnapshot);
            }
            else if (outter_playerSnapshot.frame > frameNo)
            {
                return;
            }

            CtiSnapshotUtility.BuildSnapshot(snapshot, outter_playerSnapshot);
            outter_playerSnapshot.frame = frameNo;
        }

        /// <summary>
        /// Creates the player's ring on first sight of a uid, then overwrites the slot for frameNo
        /// % 900 whatever frame it held.
        /// </summary>
        private void OnRecvSnapshot(int frameNo, z_ServerSnapShot snapshot)
        {
            CtiCachedSnapshot cachedPlayer = null;

            if (m_snapshotCache.ContainsKey(snapshot.Uid))
            {
                cachedPlayer = m_snapshotCache[snapshot.Uid];
            }
            else
            {
                cachedPlayer = new CtiCachedSnapshot();
                cachedPlayer.playerID = snapshot.Uid;
                m_snapshotCache.Add(snapshot.Uid, cachedPlayer);
            }

            CtiSnapShotData cachedPlayerSnapshot = cachedPlayer.snapshotWindow[frameNo % c_recv_window_size];

            if (cachedPlayerSnapshot == null)
            {
                cachedPlayerSnapshot = new CtiSnapShotData();
                cachedPlayer.snapshotWindow[frameNo % c_recv_window_size] = cachedPlayerSnapshot;
            }

            CtiSnapshotUtility.BuildSnapshot(snapshot, cachedPlayerSnapshot);
            cachedPlayerSnapshot.frame = frameNo;

            // Runs after the ring is written, so the latest table sees every entry the ring does.
            OnRecvLatestSnapshot(frameNo, snapshot);
        }

        /// <summary>
        /// The slot's frame field is not compared with frameID, so frame 905 returns the slot last
        /// written for 5 or 905. A negative frameID such as -3 gives remainder -3 and returns null.
        /// </summary>
        public CtiSnapShotData GetCachedSnapshot(int playerID, int frameID)
        {
            if (m_snapshotCache.ContainsKey(playerID))
            {
                var cachedPlayer = m_snapshotCache[playerID];

                int slideOffset = frameID % c_recv_window_size;
                if (slideOffset >= 0)
                {
                    return cachedPlayer.snapshotWindow[slideOffset];
                }
            }

            return null;
        }

        public CtiSnapShotData GetLatestSnapshot(int playerID)
        {
            if (m_latestSnapshot.ContainsKey(playerID))
            {
                return m_latestSnapshot[playerID];
            }

            return null;
        }
    }
    #endregion
}
