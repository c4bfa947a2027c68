/*
 * Collects the local player's input events into pooled user commands each frame, serializes them
 * with FlatBuffers into one CMDMessage per flush, and sends it to the network client, timing each
 * sent packet until it is acknowledged. Calls run in this order: BeginFrame, then
 * ParseCmdFromClientEvent and FillMovementCmd, then EndFrame, which clones the frame's commands
 * into m_merged_collector. Flush later hands that merged set to PostCollectionsOfNetworkCommand
 * and releases it. Commands are keyed by CMDType, so a newer command of the same type replaces the
 * older one, except unmergable ones such as shots and hits, which are all kept in order. Each sent
 * packet is registered under the client frame number, and the Acknownledge methods turn its
 * elapsed time into the average lag and a smoothed RTT.
 */
namespace Chiji.Game.Entity
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Google.FlatBuffers;
    using io.dranonix.chiji_protocol;
    using Chiji.Gameplay.Utilities;
    using Chiji.Network;
    using Chiji.Util;
    using Chiji.Game.Player;
    using Chiji.Game.Data;
    using UnityEngine;
    using Calrorel.Network;
    using Chiji.UI;
    using RakNet;

    /// <summary>
    /// Used through Singleton&lt;CtiUsercmdGenerator&gt;. Init must start the memory-check timer
    /// before PackClientSnapshot reads it, and UnInit returns pooled state and re-arms RTT seeding.
    /// </summary>
    public class CtiUsercmdGenerator : Singleton<CtiUsercmdGenerator>
    {
        /// <summary>
        /// Started by Init and used only to space out the static-data CRC attached to snapshots;
        /// its readings are compared against 60000, so they are treated as milliseconds.
        /// </summary>
        private CtiStopWatch m_memory_check_timer;
        /// <summary>
        /// Timer reading at the last CRC attachment. Init sets it to 0, so the first CRC goes out
        /// once the timer passes 60000.
        /// </summary>
        private int m_last_memory_check_time;

        /// <summary>
        /// Pooled set of commands for one frame, or for several merged frames; it owns every
        /// command it holds and returns them to the pool on reset or release.
        /// </summary>
        private class CtiUsercmdWrap : AbstractSmartObj
        {
            /// <summary>
            /// Commands keyed by integer CMDType value, plus kMovementCmdID for the single movement
            /// command; each value is a pooled command that is released in Reset or when it is
            /// replaced.
            /// </summary>
            public Dictionary<int, CtiUserCommand> usercmd = new Dictionary<int, CtiUserCommand>();
            /// <summary>
            /// Set when ParseCmdFromClientEvent has created the kMovementCmdID entry, so later
            /// movement events in the same frame reuse it instead of adding the key again.
            /// </summary>
            public bool hasMovementCommand = false;
            /// <summary>
            /// Commands that must all be sent, in arrival order, rather than being replaced by a
            /// later command of the same type.
            /// </summary>
            public List<CtiUserCommand> unmergableCmds = new List<CtiUserCommand>();
            /// <summary>
            /// Written by PackClientSnapshot from the host's playerState; mergeFrom doesn't copy
            /// it.
            /// </summary>
            public sbyte playerState;

            public CtiUsercmdWrap()
            {
            }

            /// <summary>
            /// Returning the wrap to the pool also returns every command it holds.
            /// </summary>
            public override void OnRelease()
            {
                Reset();
            }

            /// <summary>
            /// Releases every owned command before clearing, so pooled commands go back to the
            /// pool; null entries in unmergableCmds are skipped.
            /// </summary>
            public override void Reset()
            {
                var it = usercmd.GetEnumerator();
                while (it.MoveNext())
                {
                    PoolHandleExtension.Release(it.Current.Value);
                }

                for (int i = 0; i < unmergableCmds.Count; ++i)
                {
                    if (unmergableCmds[i] != null)
                    {
                        PoolHandleExtension.Release(unmergableCmds[i]);
                    }
                }
                unmergableCmds.Clear();
                usercmd.Clear();
                hasMovementCommand = false;
            }

            /// <summary>
            /// Folds one frame's commands into this accumulated set. Keyed commands overwrite: the
            /// older entry under the same key is released and replaced by a clone of the newer one,
            /// so a reload in frame 1 and another in frame 2 leave one reload. Unmergable commands
            /// are appended, so two shots stay two. Cloning lets the caller release collector
            /// afterwards without affecting anything held here.
            /// </summary>
            public void mergeFrom(CtiUsercmdWrap collector)
            {
                var it = collector.usercmd.GetEnumerator();
                while (it.MoveNext())
                {
                    if (usercmd.ContainsKey(it.Current.Key))
                    {
                        PoolHandleExtension.Release(usercmd[it.Current.Key]);
                        usercmd[it.Current.Key] = it.Current.Value.Clone();
                    }
                    else
                    {
                        usercmd.Add(it.Current.Key, it.Current.Value.Clone());
                    }
                }

                for (int i = 0; i < collector.unmergableCmds.Count; ++i)
                {
                    unmergableCmds.Add(collector.unmergableCmds[i].Clone());
                }
            }
        }

        /// <summary>
        /// Per-frame command set created by BeginFrame. It is null outside a frame, which makes
        /// ParseCmdFromClientEvent and FillMovementCmd do nothing; Flush points it at the merged
        /// set for the duration of the send.
        /// </summary>
        private CtiUsercmdWrap m_collector;

        //Fast Compress.
        private compressed_quaternion c_quat = new compressed_quaternion();
        /// <summary>
        /// Reusable compressors: c_vel and c_quat pack movement state into ints, and c_pos packs
        /// positions into 64-bit values for snapshots and explosion points.
        /// </summary>
        private compressed_linear_velocity c_vel = new compressed_linear_velocity();
        private compressed_64bit_postion c_pos = new compressed_64bit_postion();

        private sbyte[] m_swapBuffer;
        /// <summary>
        /// Send options for the remote client, built once on the first post with unreliable
        /// delivery.
        /// </summary>
        private Hashtable m_netconf;
        /// <summary>
        /// Offsets of the commands built during one post; cleared and reused on every post.
        /// </summary>
        private List<Offset<CMDData>> m_cmdPackedList = new List<Offset<CMDData>>();




        /// <summary>
        /// Times one sent packet from OnSend to OnReceive. Instances are pooled and stored by frame
        /// in m_unacknownledgedPkts.
        /// </summary>
        private class UnackknowlegedPktContext : AbstractSmartObj
        {
            private CtiStopWatch m_timer;          
            /// <summary>
            /// Round trip captured by the last OnReceive, in the timer's units, which pingpongTime
            /// treats as milliseconds.
            /// </summary>
            private int m_pingpongTime;

            /// <summary>
            /// Seconds, e.g. 250 stored becomes 0.25.
            /// </summary>
            public float pingpongTime { get { return m_pingpongTime * 0.001f; } }

            public UnackknowlegedPktContext()
            {
            }

            public override void OnRelease()
            {
                m_timer.Stop();
            }

            public void OnSend()   
            {
                // Zeroing baseTicks before Start makes a reused pooled instance measure from this
                // send instead of continuing an old count.
                m_timer.baseTicks = 0;
                m_timer.Start();
            }

            public void OnReceive()
            {
                // The elapsed time is read before stopping, so it spans from send to
                // acknowledgement.
                m_pingpongTime = m_timer.ElapsedTime();
                m_timer.Stop();
            }
        }


        /// <summary>
        /// Pending packets keyed by client frame number, with at most one context per frame; each
        /// context is pooled and must be released when it is removed.
        /// </summary>
        private Dictionary<int, UnackknowlegedPktContext> m_unacknownledgedPkts = new Dictionary<int, UnackknowlegedPktContext>();
        /// <summary>
        /// Count and sum in seconds of acknowledged or expired packets, feeding
        /// GetAvgAcknownledgeLag until ResetLagStats.
        /// </summary>
        private int m_ackedPacketCount;
        private float m_totalReceiveDeltaTime;
        /// <summary>
        /// CMDType of the movement command in the previous post; an unchanged type lets the next
        /// post leave the movement command out.
        /// </summary>
        private CMDType m_lastMovementCommandT;
        /// <summary>
        /// Value XORed into outgoing packet bytes by MagicData; set by SetMagic.
        /// </summary>
        private long m_magic;
        /// <summary>
        /// Selects the local client instead of the remote one for frame numbers, game time and
        /// sending, and skips MagicData.
        /// </summary>
        private bool m_isLocal;
        /// <summary>
        /// The m_RTT value from before the latest update; it is blended into the next one.
        /// </summary>
        private int m_lastRTT;
        /// <summary>
        /// Smoothed round trip in milliseconds, updated by AcknownledgeReceivedPacket.
        /// </summary>
        private int m_RTT;

        /// <summary>
        /// Unsmoothed round trip in milliseconds of the most recent packet acknowledged by frame
        /// id.
        /// </summary>
        public int m_ackTime;

        public bool isLocal
        {
            get { return m_isLocal; }
            set { m_isLocal = value; }
        }



        public int CountOfAckedPackets { get { return m_ackedPacketCount; } }

        public int Rtt { get { return m_RTT; } }
        /// <summary>
        /// Average lag in milliseconds: 3 packets totalling 0.3 s give 0.1 s, reported as 100.
        /// </summary>
        public int avgRTT { get { return Mathf.RoundToInt(GetAvgAcknownledgeLag() * 1000); } }

        /// <summary>
        /// Registers a timer for every frame in the inclusive range that isn't already pending.
        /// Frames 5 to 7 add three contexts, and a frame that is already pending keeps its earlier
        /// send time.
        /// </summary>
        public void AddSimulatedPacket(int frameFromInclusive, int frameToInclusive)
        {
            for (int frame = frameFromInclusive; frame <= frameToInclusive; ++frame)
            {
                if (!m_unacknownledgedPkts.ContainsKey(frame))
                {
                    UnackknowlegedPktContext ctx = Singleton<SmartReferencePool>.instance.Fetch<UnackknowlegedPktContext>();
                    ctx.OnSend();
                    m_unacknownledgedPkts.Add(frame, ctx);
                }
            }
        }

        /// <summary>
        /// Matches an acknowledgement to its pending frame, records the round trip, updates the lag
        /// average and the smoothed RTT, then releases and forgets the context. It returns false
        /// for unknown or already handled frames, and then no statistic changes.
        /// </summary>
        public bool AcknownledgeReceivedPacket(int frameId)
        {
            if (m_unacknownledgedPkts.ContainsKey(frameId))
            {
                UnackknowlegedPktContext ctx = m_unacknownledgedPkts[frameId];
                ctx.OnReceive();
                m_ackTime = Mathf.RoundToInt(ctx.pingpongTime * 1000);

                // The lag total accumulates in seconds; only m_ackTime and the RTT fields are in
                // milliseconds.
                m_totalReceiveDeltaTime += ctx.pingpongTime;
                int newJudgedRTT = Mathf.RoundToInt(ctx.pingpongTime * 1000);
                // The first sample seeds both RTT fields directly, so the blend below starts from
                // a real value instead of zero.
                if (m_firstRTT)
                {
                    m_firstRTT = false;
                    m_RTT = newJudgedRTT;
                    m_lastRTT = newJudgedRTT;
                }
                else
                {
                    // Blends the new sample at 82.5 percent with m_lastRTT, which holds m_RTT from
                    // before the previous update. Example: a first ack of 100 ms sets both fields
                    // to 100; a second ack of 140 gives 0.825*140 + 0.175*100 = 115.5 + 17.5 =
                    // 133, leaving m_RTT at 133 and m_lastRTT at 100.
                    int temp = m_lastRTT;
                    m_lastRTT = m_RTT;
                    m_RTT = Mathf.RoundToInt(0.825f * newJudgedRTT + 0.175f * temp);
                }


                m_ackedPacketCount++;
                // The context goes back to the pool before its key is removed; it must not be used
                // after this.
                PoolHandleExtension.Release(ctx);
                m_unacknownledgedPkts.Remove(frameId);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Treats every pending frame up to and including frameId as acknowledged. Each elapsed
        /// time enters the average lag and the acked count, but the RTT fields and m_ackTime are
        /// not touched.
        /// </summary>
        public void AcknownledgeExpiredPackets(int frameId)
        {
            var it = m_unacknownledgedPkts.GetEnumerator();
            // Keys are collected and removed after the loop, because removing from a Dictionary
            // while enumerating it throws InvalidOperationException.
            List<int> expiredPktCounter = new List<int>();
            while (it.MoveNext())
            {
                if (it.Current.Key <= frameId)
                {
                    UnackknowlegedPktContext ctx = it.Current.Value;
                    ctx.OnReceive();
                    m_totalReceiveDeltaTime += ctx.pingpongTime;

                    m_ackedPacketCount++;
                    PoolHandleExtension.Release(ctx);
                    expiredPktCounter.Add(it.Current.Key);
                }
            }

            for (int i = 0; i < expiredPktCounter.Count; ++i)
                m_unacknownledgedPkts.Remove(expiredPktCounter[i]);
        }

        /// <summary>
        /// Releases every pending context and empties the map without touching the lag statistics.
        /// </summary>
        public void CleanUpAllUnackedPackets()
        {
            var it = m_unacknownledgedPkts.GetEnumerator();
            while (it.MoveNext())
            {
                PoolHandleExtension.Release(it.Current.Value);
            }
            m_unacknownledgedPkts.Clear();
        }

        /// <summary>
        /// Drops pending frames strictly below currentFrame and leaves them out of the lag
        /// statistics, unlike AcknownledgeExpiredPackets, which also includes frameId itself and
        /// counts each packet.
        /// </summary>
        public void CleanUnacknownledgedPackets(int currentFrame)
        {
            List<int> tempPacketCounter = new List<int>();
            var it = m_unacknownledgedPkts.GetEnumerator();
            while (it.MoveNext())
            {
                if (it.Current.Key < currentFrame)
                {
                    tempPacketCounter.Add(it.Current.Key);
                }
            }

            for (int i = 0; i < tempPacketCounter.Count; ++i)
            {
                PoolHandleExtension.Release(m_unacknownledgedPkts[tempPacketCounter[i]]);
                m_unacknownledgedPkts.Remove(tempPacketCounter[i]);
            }
        }


        /// <summary>
        /// Mean round trip in seconds per acked packet; returns 0 before any ack, which avoids a
        /// division by zero.
        /// </summary>
        public float GetAvgAcknownledgeLag()
        {
            if (m_ackedPacketCount > 0)
            {
                return m_totalReceiveDeltaTime / (m_ackedPacketCount * 1f);
            }
            return 0;
        }

        public void ResetLagStats()
        {
            m_totalReceiveDeltaTime = 0;
            m_ackedPacketCount = 0;
        }

        public void SetMagic(long seed, int pos)
        {
            // Only bits set in both seed and pos survive into m_magic.
            m_magic = seed & pos;
        }

        /// <summary>
        /// XORs each of the first length bytes in place with the low 8 bits of m_magic shifted left
        /// by the byte's position modulo 32, so the pattern repeats every 32 bytes. Applying it
        /// twice with the same m_magic restores the data.
        /// </summary>
        public void MagicData(byte[] data, int length)
        {
            int offset = 0;
            for (int i = 0; i < length; ++i)
            {
                long magic_byte = m_magic << offset;
                data[i] ^= (byte)magic_byte;
                offset = (offset + 1) % 32;
            }
        }

        /// <summary>
        /// Opens a frame's collection. A collector that is already open is kept, so repeated calls
        /// share it.
        /// </summary>
        public void BeginFrame()
        {
            if (m_collector == null)
                m_collector = Singleton<SmartReferencePool>.instance.Fetch<CtiUsercmdWrap>();
        }

        /// <summary>
        /// Closes the frame: clones its commands into the merged set, creating that set on first
        /// use, then releases the frame collector. Several frames can be merged before one Flush,
        /// and only the latest command per key survives.
        /// </summary>
        public void EndFrame()
        {
            if (m_collector != null)
            {
                if (m_merged_collector == null)
                    m_merged_collector = Singleton<SmartReferencePool>.instance.Fetch<CtiUsercmdWrap>();
                m_merged_collector.mergeFrom(m_collector);

                // Released only after the merge, since mergeFrom clones from it.
                PoolHandleExtension.Release(m_collector);
                m_collector = null;
            }
        }

        /// <summary>
        /// Sends everything merged since the last Flush as one packet.
        /// PostCollectionsOfNetworkCommand reads m_collector, so the merged set is placed there for
        /// the call and released afterwards, and both fields end null. Calling this between
        /// BeginFrame and EndFrame would replace the open collector, so it belongs after EndFrame.
        /// </summary>
        public void Flush()
        {
            if (m_merged_collector != null)
            {
                m_collector = m_merged_collector;
                PostCollectionsOfNetworkCommand();
                PoolHandleExtension.Release(m_collector);

                m_collector = null;
                m_merged_collector = null;
            }
        }

        /// <summary>
        /// Discards the merged set and the open frame's commands, returning them to the pool
        /// without sending.
        /// </summary>
        public void Clear()
        {
            if (m_merged_collector != null)
            {
                PoolHandleExtension.Release(m_merged_collector);
                m_merged_collector = null;
            }

            if (m_collector != null)
            {
                PoolHandleExtension.Release(m_collector);
                m_collector = null;
            }

        }

        /// <summary>
        /// Turns one client event into a command in the open frame's collector. Movement-type
        /// events all share the single kMovementCmdID command, which is refreshed on each event.
        /// Other events get a new pooled command, which is filled according to the event type and
        /// stored at the end. Nothing happens when no frame is open.
        /// </summary>
        public void ParseCmdFromClientEvent(CtiClientEvent e)
        {
            if (m_collector != null)
            {
                // UI lock events produce no command.
                if (e.eventID == (int)EventID.EVT_UI_LOCK_UNLOCK)
                    return;

                bool movementEvt =
                    e.eventID == (int)EventID.EVT_MOVE || e.eventID == (int)EventID.EVT_MOVE_SLOW || e.eventID == (int)EventID.EVT_CROUCH ||
                    e.eventID == (int)EventID.EVT_JUMP || e.eventID == (int)EventID.EVT_NETWORKMESSAGE || e.eventID == (int)EventID.EVT_GROVEL ||
                    e.eventID == (int)EClientEventType.EVT_ELAPSED_TIME_CMD_MOVE_WALK || e.eventID == (int)EClientEventType.EVT_ELAPSED_TIME_CMD_MOVE_RUN || e.eventID == (int)EClientEventType.EVT_ELAPSED_TIME_CMD_MOVE_SPRINT;

                CtiUserCommand cmd = null;
                // Stays true for non-movement events, meaning the command built below still has to
                // be stored; the shared movement command is already in the map.
                bool needMoveCommand = true;
                if (movementEvt)
                {
                    if (!m_collector.hasMovementCommand)
                    {
                        m_collector.hasMovementCommand = true;
                        // The first movement event of the frame creates the shared entry and sets
                        // the flag.
                        cmd = Singleton<SmartReferencePool>.instance.Fetch<CtiUserCommand>();
                        m_collector.usercmd.Add(kMovementCmdID, cmd);
                    }
                    else
                    {
                        // Later movement events reuse and rewrite the same command.
                        cmd = m_collector.usercmd[kMovementCmdID];
                    }
                    needMoveCommand = false;
                }
                else
                {
                    cmd = Singleton<SmartReferencePool>.instance.Fetch<CtiUserCommand>();
                }

                // Clears the buttons and action on every event, including the reused movement
                // command, so the command reflects only the latest event plus the stance set
                // below.
                cmd.buttonState = 0;
                cmd.actionButton = (int)ActionButton.e_Action_Button_None;

                // The host player must exist; shots read its current targeting state.
                IEntity player = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;
                IEntityActivity activity = player.entityActivity;


                // Every command, not only movement, carries the current velocity, rotation, view
                // direction and stance.
                BuildLocalPlayerMovementCommand(ref cmd);


                if (e.eventID == (int)EventID.EVT_SHOOT)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Shoot;
                    Vector3 shootDir = e.Get<Vector3>("shootDir");
                    cmd.shootDir = new CtiCryptValue[] { (CtiCryptValue)shootDir.x, (CtiCryptValue)shootDir.y, (CtiCryptValue)shootDir.z };
                    cmd.isOpenScope = e.Get<bool>("openScope");
                    // Shots go into the unmergable list, so each one is sent even when several
                    // happen before a flush.
                    cmd.unmergable = true;


                    // A target already listed on the command, matched by targetUId, is not added
                    // twice.
                    CtiTargetContext[] targets = player.entityTargeting.targets;
                    if (targets != null && targets.Length > 0)
                    {
                        for (int i = 0; i < targets.Length; ++i)
                        {
                            bool newValue = true;
                            for (int j = 0; j < cmd.targetList.Count; ++j)
                            {
                                if (cmd.targetList[j].targetUId == targets[i].targetUId)
                                {
                                    newValue = false;
                                    break;
                                }
                            }

                            if (newValue)
                            {
                                CtiShootTarget shootTarget = Singleton<SmartReferencePool>.instance.Fetch<CtiShootTarget>();
                                shootTarget.targetUId = targets[i].targetUId;
                                shootTarget.hitOffset = targets[i].hitOffset;
                                shootTarget.hitPart = (CtiCryptValue)(int)targets[i].hitPart;
                                cmd.targetList.Add(shootTarget);
                            }
                        }
                    }

                    // When CtiAsyncClient.c_client_trusted is false, the shot also carries how
                    // late it is being sent and the first target's foot position. Game times are
                    // treated as milliseconds: a real time of 10250 for a shot fired at 10000
                    // gives 0.25 s.
                    if (!CtiAsyncClient.c_client_trusted)
                    {
                        cmd.shootLerpDeltaTime = (CtiGameplayFramework.instance.realGameTime - e.Get<int>("gameTime")) * 0.001f;
                        if (targets != null && targets.Length > 0)
                        {
                            CtiPlayerHandle target = Singleton<CtiPlayerManager>.instance.GetPlayer(targets[0].targetUId);
                            if (target != null && target.playerEntity != null)
                            {
                                CtiAbstractPlayer ap = target.playerEntity;
                                Vector3 position = ap.playerController.footPosition;
                                cmd.position = new CtiCryptValue[] { position.x, position.y, position.z };
                            }
                        }
                    }
                }
                else if (e.eventID == (int)EventID.EVT_VEHICLE_WEAPON_SHOOT)
                {
                    cmd.unmergable = true;
                    cmd.weaponSlotIndex = (CtiCryptValue)e.Get<int>("slotIndex");
                    cmd.vehicleShootDir = (CtiCryptValue)e.Get<int>("shootDir");
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Vehicle_WeaponShoot;
                }
                else if (e.eventID == (int)EventID.EVT_BULLET_HIT)
                {
                    cmd.unmergable = true;

                    cmd.weaponSlotIndex = (CtiCryptValue)e.Get<int>("slotIndex");
                    cmd.actionButton = (int)ActionButton.e_Action_Button_BulletHit;

                    // powerLevel and explodePos fall back to 0 when the event omits them, so the
                    // command always carries a defined value.
                    if (e.Contains("powerLevel"))
                    {
                        cmd.powerLevel = (int)e.Get<int>("powerLevel");
                    }
                    else
                    {
                        cmd.powerLevel = 0;
                    }

                    if (e.Contains("explodePos"))
                    {
                        Vector3 explodePos = e.Get<Vector3>("explodePos");
                        // The explosion point is packed into 64 bits by the same compressor used
                        // for snapshot positions.
                        cmd.explodePos = c_pos.VectorToI64(explodePos);
                    }
                    else
                    {
                        cmd.explodePos = 0;
                    }

                    // Bullet hits take their targets from the event's targetList rather than from
                    // the player's targeting; duplicates are skipped the same way.
                    CtiTargetContext[] targets = e.Get<CtiTargetContext[]>("targetList");
                    if (targets != null && targets.Length > 0)
                    {
                        for (int i = 0; i < targets.Length; ++i)
                        {
                            bool newValue = true;
                            for (int j = 0; j < cmd.targetList.Count; ++j)
                            {
                                if (cmd.targetList[j].targetUId == targets[i].targetUId)
                                {
                                    newValue = false;
                                    break;
                                }
                            }

                            if (newValue)
                            {
                                CtiShootTarget shootTarget = Singleton<SmartReferencePool>.instance.Fetch<CtiShootTarget>();
                                shootTarget.targetUId = targets[i].targetUId;
                                shootTarget.hitOffset = targets[i].hitOffset;
                                shootTarget.hitPart = (CtiCryptValue)(int)targets[i].hitPart;
                                cmd.targetList.Add(shootTarget);
                            }
                        }
                    }
                }
                else if (e.eventID == (int)EventID.EVT_RELOAD)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Reload;
                }
                else if (e.eventID == (int)EventID.EVT_CHANGE_WEAPON)
                {
                    // Index 0 to 3 maps to ChangeWeapon_0 to _3 (values 6 to 9), e.g. 2 gives 8;
                    // any other index leaves actionButton at None.
                    int index = e.Get<int>("index");
                    int cmdIndex = (int)ActionButton.e_Action_Button_ChangeWeapon_0 + index;
                    if (cmdIndex >= (int)ActionButton.e_Action_Button_ChangeWeapon_0 && cmdIndex <= (int)ActionButton.e_Action_Button_ChangeWeapon_3)
                        cmd.actionButton = cmdIndex;
                }
                else if (e.eventID == (int)EventID.EVT_NEXTWEAPON)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Suicide;
                }
                else if (e.eventID == (int)EventID.EVT_PREVWEAPON)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Revive;
                }
                else if (e.eventID == (int)EventID.EVT_EQUIP_WEAPON_COMPONENT)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_PickParcel_Item;
                    cmd.weaponSlot = e.Get<int>("weaponSlot");
                    cmd.equipmentSlot = e.Get<int>("equipmentSlot");
                    cmd.uid = e.Get<int>("uid");
                    cmd.packageUid = e.Get<int>("packageUid");
                    cmd.count = e.Get<int>("count");

                }
                else if (e.eventID == (int)EventID.EVT_PICK_PARCEL_ITEM)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Pick_Item;
                    cmd.uid = e.Get<int>("uid");
                    cmd.weaponSlot = e.Get<int>("weaponSlot");
                    cmd.equipmentSlot = e.Get<int>("equipmentSlot");
                }
                else if (e.eventID == (int)EventID.EVT_USE_ITEM)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_UseItem;
                    cmd.uid = e.Get<int>("rid");
                }
                else if (e.eventID == (int)EventID.EVT_DROP_ITEM)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Drop_Item;
                    cmd.rid = e.Get<int>("rid");
                    cmd.count = e.Get<int>("count");
                }
                else if (e.eventID == (int)EventID.EVT_JUMP)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Jump;
                }
                else if (e.eventID == (int)EventID.EVT_TOGGLE_DOOR)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Door;
                    cmd.uid = e.Get<int>("uid");
                }
                else if (e.eventID == (int)EventID.EVT_PARCHUTE)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Parachute;
                    cmd.parachuteMode = e.Get<int>("mode");
                }
                else if (e.eventID == (int)EventID.EVT_EQUIP_WEAPON_ATTACHMENTS)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_EquipWeaponComponent;
                    cmd.rid = e.Get<int>("rid");
                    cmd.weaponSlot = e.Get<int>("weaponSlot");
                    cmd.typeIndex = e.Get<int>("type");
                }
                else if (e.eventID == (int)EventID.EVT_THROW_GRENADE)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Throw_Grenade;

                    Vector3 pos = e.Get<Vector3>("position");
                    // Existing position and direction arrays are overwritten in place; missing
                    // ones are created.
                    if (cmd.position != null)
                    {
                        cmd.position[0] = pos.x;
                        cmd.position[1] = pos.y;
                        cmd.position[2] = pos.z;
                    }
                    else
                    {
                        cmd.position = new CtiCryptValue[] { pos.x, pos.y, pos.z };
                    }

                    pos = e.Get<Vector3>("dir");
                    if (cmd.direction != null)
                    {
                        cmd.direction[0] = pos.x;
                        cmd.direction[1] = pos.y;
                        cmd.direction[2] = pos.z;
                    }
                    else
                    {
                        cmd.direction = new CtiCryptValue[] { pos.x, pos.y, pos.z };
                    }


                    cmd.spawnSeq = (CtiCryptValue)e.Get<int>("seq");
                }
                else if (e.eventID == (int)EventID.EVT_SYNC_GRENADE)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_Sync_Grenade;
                    cmd.uid = e.Get<int>("uid");
                    Vector3 pos = e.Get<Vector3>("position");
                    if (cmd.position != null)
                    {
                        cmd.position[0] = pos.x;
                        cmd.position[1] = pos.y;
                        cmd.position[2] = pos.z;
                    }
                    else
                    {
                        cmd.position = new CtiCryptValue[] { pos.x, pos.y, pos.z };
                    }
                }
                else if (e.eventID == (int)EventID.EVT_VEHICLE_HIT)
                {
                    cmd.actionButton = (int)ActionButton.e_Action_Button_VehicleHit;
                    cmd.unmergable = true;

                    cmd.vehicleUid = e.Get<int>("uid");
                    cmd.vehicleImpactVel = (CtiCryptValue)e.Get<float>("impactVel");

                    // The event must carry a non-null targets array, because List.AddRange throws
                    // ArgumentNullException on null. The command's target list is replaced only
                    // when the array has entries.
                    List<int> hitTargetList = new List<int>();
                    hitTargetList.AddRange(e.Get<int[]>("targets"));

                    if (hitTargetList.Count > 0)
                    {
                        cmd.vehicleHitTargetList.Clear();
                        for (int i = 0; i < hitTargetList.Count; ++i)
                        {
                            cmd.vehicleHitTargetList.Add((CtiCryptValue)hitTargetList[i]);
                        }
                    }
                }

                // Stores the freshly built command. Unmergable ones are appended; others go under
                // their CMDType value, and any older command of that type is released so the
                // latest one wins.
                if (needMoveCommand)
                {
                    CMDType t = GetCmdT(cmd);

                    if (cmd.unmergable)
                    {
                        m_collector.unmergableCmds.Add(cmd);
                    }
                    else
                    {
                        if (!m_collector.usercmd.ContainsKey((int)t))
                            m_collector.usercmd.Add((int)t, cmd);
                        else
                        {
                            PoolHandleExtension.Release(m_collector.usercmd[(int)t]);
                            m_collector.usercmd[(int)t] = cmd;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// New pooled command with no action and no buttons, then filled with the current movement
        /// state. GetCmdT gives STAND, CROUCH or GROVEL for it, depending on the stance bits.
        /// </summary>
        private CtiUserCommand BuildEmptyMovementCmd()
        {
            CtiUserCommand cmd = Singleton<SmartReferencePool>.instance.Fetch<CtiUserCommand>();
            cmd.actionButton = (int)ActionButton.e_Action_Button_None;
            cmd.buttonState = 0;
            BuildLocalPlayerMovementCommand(ref cmd);
            return cmd;
        }

        /// <summary>
        /// Returns early unless the host's activity is a CtiTPCPlayerActivity, then delegates to
        /// BuildLocalPlayerMovementCommand, which repeats the same check.
        /// </summary>
        private void BuildLocalMovementCommand(ref CtiUserCommand cmd)
        {
            CtiAbstractPlayer ap = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;

            CtiTPCPlayerActivity cta = ap.entityActivity as CtiTPCPlayerActivity;
            if (cta == null)
                return;

            BuildLocalPlayerMovementCommand(ref cmd);
        }

        /// <summary>
        /// Copies the host's movement state into cmd: compressed velocity and rotation, yaw and
        /// pitch packed into one int, the motion state, and crouch and grovel bits set or cleared
        /// to match. Other bits and actionButton are left as they are. cmd is unchanged when the
        /// activity isn't a CtiTPCPlayerActivity.
        /// </summary>
        private void BuildLocalPlayerMovementCommand(ref CtiUserCommand cmd)
        {
            CtiAbstractPlayer ap = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;

            CtiTPCPlayerActivity cta = ap.entityActivity as CtiTPCPlayerActivity;
            if (cta == null)
                return;

            cmd.velocity = c_vel.VectorToI32(cta.currentVelocity);
            cmd.quat = c_quat.QuaternionToI32(cta.entityRotation);
            short viewYaw = 0;
            short viewPitch = 0;
            CtiUtility.Vec3ToYawPitch(cta.viewDir, out viewYaw, out viewPitch);
            cmd.viewDir = CtiBitUtility.PackShort2Int(viewYaw, viewPitch);
            cmd.motionState = (short)cta.motionState;

            if (cta.IsCrouch)
            {
                cmd.buttonState |= (int)ButtonState.e_Button_State_Crouch;
            }
            else
            {
                cmd.buttonState &= ~(int)ButtonState.e_Button_State_Crouch;
            }

            if (cta.IsGrovel)
            {
                cmd.buttonState |= (int)ButtonState.e_Button_State_Grovel;
            }
            else
            {
                cmd.buttonState &= ~(int)ButtonState.e_Button_State_Grovel;
            }
        }

        /// <summary>
        /// Makes sure the open frame has a movement command of type STAND, CROUCH or GROVEL. Any
        /// other type, such as one left with an action by a movement event, is released and
        /// replaced by an empty movement command. hasMovementCommand is not set here, so a movement
        /// event parsed after this call in the same frame would Add kMovementCmdID again, which
        /// Dictionary.Add rejects. Call it after the frame's events.
        /// </summary>
        public void FillMovementCmd()
        {
            if (m_collector != null)
            {
                if (!m_collector.usercmd.ContainsKey(kMovementCmdID))
                {
                    m_collector.usercmd.Add(kMovementCmdID, BuildEmptyMovementCmd());
                }
                else
                {
                    CtiUserCommand cmd = m_collector.usercmd[kMovementCmdID];
                    CMDType t = GetCmdT(cmd);
                    if (t != CMDType.STAND && t != CMDType.CROUCH && t != CMDType.GROVEL)
                    {
                        PoolHandleExtension.Release(cmd);
                        m_collector.usercmd[kMovementCmdID] = BuildEmptyMovementCmd();
                    }
                }
            }
        }

        /// <summary>
        /// True only for a vehicle whose syncState marks it as a local entity.
        /// </summary>
        private bool LocalOwnedVehicle(IEntity ent)
        {
            if (ent is CtiAbstractPlayer)
            {
                CtiAbstractPlayer ap = ent as CtiAbstractPlayer;
                if (ap is CtiVehicle && ap.syncState == SyncEntityState.e_Local_Entity)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Predicate for CtiEntityManager.GetEntities: selects vehicles that report they need a
        /// snapshot saved.
        /// </summary>
        private bool NeedSaveSnapshot(IEntity ent)
        {
            if (ent is CtiAbstractPlayer)
            {
                CtiAbstractPlayer ap = ent as CtiAbstractPlayer;
                if (ap is CtiVehicle && ap.NeedSaveSnapshot())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Serializes the client snapshot embedded in each CMDMessage: the host's position, the
        /// movement fields of cmd, optional vehicle states and an occasional static-data CRC. flag
        /// is a bitmask, 1 for vehicle data and 2 for the CRC, so both together give 3. Returns a
        /// copy sized to exactly the bytes written, or null when nothing was written.
        /// </summary>
        private sbyte[] PackClientSnapshot(CtiUserCommand cmd)
        {
            CtiAbstractPlayer host = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;
            CtiAbstractActivity cta = host.entityActivity as CtiAbstractActivity;
            z_ClientSyncSnapshot syncData = new z_ClientSyncSnapshot();

            List<IEntity> entList = new List<IEntity>();
            Singleton<CtiEntityManager>.instance.GetEntities(NeedSaveSnapshot, ref entList);

            if (entList.Count > 0)
            {
                syncData.flag = 1;
                syncData.vehicleData = new z_VehicleData[entList.Count];
                for (int i = 0; i < entList.Count; ++i)
                {
                    CtiVehicle cv = entList[i] as CtiVehicle;
                    z_VehicleData data = new z_VehicleData();
                    CtiSnapShotData snapShotData = new CtiSnapShotData();
                    // Each vehicle's state comes from a fresh CtiSnapShotData filled through
                    // SaveSnapshot.
                    cv.SaveSnapshot(snapShotData);

                    data.uid = cv.entityUid;
                    data.pos = snapShotData.position;
                    data.velocity = snapShotData.LinearVel;
                    data.quat = snapShotData.rotation;
                    data.param0 = snapShotData.param0;
                    data.param1 = snapShotData.param1;

                    syncData.vehicleData[i] = data;
                }
            }

            if (!CtiAsyncClient.c_client_trusted)
            {
                // At most one CRC per 60000 timer units. With the last check at 0, a reading of
                // 59999 adds nothing, while 60000 adds a CRC and moves the mark to 60000.
                if (m_memory_check_timer.ElapsedTime() - m_last_memory_check_time >= 60000)
                {
                    m_last_memory_check_time = m_memory_check_timer.ElapsedTime();
                    syncData.flag |= 2;
                    syncData.crcData = Singleton<StaticDataManager>.instance.CalculateCRC();
                }
            }


            // playerState is stored on m_collector, which during Flush is the merged set being
            // sent.
            this.m_collector.playerState = (sbyte)host.playerState;



            Vector3 position = host.entityActivity.entityPosition;
            // While the game state is e_Start_Approach, the position comes from the airplane's
            // transform when an airplane exists.
            if (host.gameState == CtiGameState.e_Start_Approach)
            {
                CtiAirPlane ap = CtiGameplayFramework.instance.m_airplane;
                if (ap != null)
                {
                    position = ap.transform.position;
                }
            }

            // The player state is passed to the position compressor along with the vector.
            syncData.pos = c_pos.VectorToI64(position, (int)host.playerState);


            // Rotation, velocity, view and motion state are reused from cmd, already compressed,
            // rather than computed again.
            syncData.quat = cmd.quat;
            syncData.velocity = cmd.velocity;
            syncData.view = cmd.viewDir;
            syncData.playerMotionState = (short)cmd.motionState;




            // Writes through a pooled 512-byte buffer; the result is copied out because the buffer
            // goes back to the pool.
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(512);
            int offset = 0;
            syncData.write(buffer.buffer, ref offset);
            sbyte[] pendingSailBuffer = null;
            if (offset > 0)
            {
                pendingSailBuffer = new sbyte[offset];
                Buffer.BlockCopy(buffer.buffer, 0, pendingSailBuffer, 0, offset);
            }
            PoolHandleExtension.Release(buffer);
            return pendingSailBuffer;
        }


        /// <summary>
        /// Builds and sends one CMDMessage from m_collector: every keyed command except an
        /// unchanged movement command, then every unmergable command in order, then the snapshot.
        /// It then registers the packet for acknowledgement timing under the current client frame.
        /// m_collector must hold a kMovementCmdID entry, because it is read with the Dictionary
        /// indexer, which throws KeyNotFoundException when the key is absent.
        /// </summary>
        private void PostCollectionsOfNetworkCommand()
        {
            if (m_collector != null)
            {

                if (m_netconf == null)
                {
                    m_netconf = new Hashtable
                    {
                        { "packet_reliability", PacketReliability.UNRELIABLE },
                    };
                }



                FlatBufferBuilderPool.AutoHandle autoHandleForMyBuilder = FlatBufferBuilderPool.instance.Fetch();
                // Without a pooled builder nothing is sent this time; the caller still releases
                // the commands.
                if (autoHandleForMyBuilder == null)
                    return;
                FlatBufferBuilder builder = autoHandleForMyBuilder.Value;

                CMDType currentMovementCommandType = GetCmdT(m_collector.usercmd[kMovementCmdID]);
                bool shouldRemoveMovementCommandType;
                // The movement command is left out when its CMDType matches the last post's, e.g.
                // STAND twice in a row is sent only the first time; the snapshot still carries the
                // movement state.
                if (m_lastMovementCommandT == currentMovementCommandType)
                    shouldRemoveMovementCommandType = true;
                else
                    shouldRemoveMovementCommandType = false;
                m_lastMovementCommandT = currentMovementCommandType;

                m_cmdPackedList.Clear();

                var it = m_collector.usercmd.GetEnumerator();
                while (it.MoveNext())
                {
                    if (it.Current.Key == kMovementCmdID)
                    {
                        if (shouldRemoveMovementCommandType)
                        {
                            continue;
                        }
                    }
                    m_cmdPackedList.Add(FB_BuildCommand(builder, it.Current.Value));
                }

                // Unmergable commands follow the keyed ones, in arrival order.
                for (int i = 0; i < m_collector.unmergableCmds.Count; ++i)
                {
                    m_cmdPackedList.Add(FB_BuildCommand(builder, m_collector.unmergableCmds[i]));
                }

                // FlatBuffers builds vectors back to front, so offsets are added in reverse to
                // keep the list in insertion order; each element is a 4-byte offset aligned to 4.
                builder.StartVector(4, m_cmdPackedList.Count, 4);
                for (int j = m_cmdPackedList.Count - 1; j >= 0; j--)
                {
                    builder.AddOffset(m_cmdPackedList[j].Value);
                }

                VectorOffset cmdOffset = builder.EndVector();

                // The movement command is refreshed in place with the latest state before its
                // fields feed the snapshot.
                CtiUserCommand lastCmd = m_collector.usercmd[kMovementCmdID];
                BuildLocalPlayerMovementCommand(ref lastCmd);

                VectorOffset snapshotVectorOffset = new VectorOffset();
                {
                    sbyte[] snapShotData = PackClientSnapshot(lastCmd);
                    snapshotVectorOffset = CMDMessage.CreateSnapshotVector(builder, snapShotData);
                }

                // Header values come from the local or the remote client, according to m_isLocal.
                Offset<CMDMessage> message = CMDMessage.CreateCMDMessage(builder,
                     m_isLocal ? CtiAsyncClientLocal.instance.snapshotSequence : CtiBaseNetworkClient<CtiAsyncClient>.instance.snapshotSequence,
                     m_isLocal ? CtiAsyncClientLocal.instance.clientFrame : CtiBaseNetworkClient<CtiAsyncClient>.instance.clientFrame,
                     m_isLocal ? CtiAsyncClientLocal.instance.realGameTime : CtiBaseNetworkClient<CtiAsyncClient>.instance.realGameTime,
                     cmdOffset, snapshotVectorOffset);

                builder.Finish(message.Value);




                // The finished bytes go into a pooled buffer sized to the message; only remote
                // sends pass through MagicData.
                SharedBuffer data = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
                builder.SizedByteArray(ref data.buffer);
                if (!isLocal)
                    MagicData(data.buffer, builder.SizedArrayLength);
                Packet pkt = Packet.New((ushort)CtiNetworkCommand.CTI_MSG_USER_DATA_C2S, data.buffer, 0, builder.SizedArrayLength);
                PoolHandleExtension.Release(data);


                // The builder is returned to its pool once its bytes have been copied into data.
                autoHandleForMyBuilder.Release();

                // Timing starts here, before the send call. If this frame already has a pending
                // context, the new one is released and the earlier send time stays.
                UnackknowlegedPktContext pc = Singleton<SmartReferencePool>.instance.Fetch<UnackknowlegedPktContext>();
                pc.OnSend();
                // Packets are keyed by the same client frame number that is written into the
                // message header.
                int pktId = m_isLocal ? CtiAsyncClientLocal.instance.clientFrame : CtiBaseNetworkClient<CtiAsyncClient>.instance.clientFrame;
                if (!m_unacknownledgedPkts.ContainsKey(pktId))
                {
                    m_unacknownledgedPkts.Add(pktId, pc);
                }
                else
                {
                    PoolHandleExtension.Release(pc);
                }

                // Remote sends use m_netconf's unreliable setting.
                if (!m_isLocal)
                    CtiAsyncClient.instance.Send(pkt, false, m_netconf);
                else
                    CtiAsyncClientLocal.instance.Send(pkt, true);
            }
        }

        /// <summary>
        /// Classifies a command for keying and serialization. The chain tests most action buttons
        /// before the crouch and grovel bits, and the first match wins, so a reload while crouched
        /// is RELOAD_WEAPON and a crouched command with no action is CROUCH. Anything unmatched is
        /// UNKNOWN.
        /// </summary>
        private CMDType GetCmdT(CtiUserCommand cmd)
        {
            CMDType setCmd = CMDType.UNKNOWN;
            if (cmd.actionButton == (int)ActionButton.e_Action_Button_Door)
                setCmd = CMDType.TOGGLE_DOOR;
            else if (cmd.actionButton >= (int)ActionButton.e_Action_Button_ChangeWeapon_0 && cmd.actionButton <= (int)ActionButton.e_Action_Button_ChangeWeapon_3)
                setCmd = CMDType.CHANGE_WEAPON;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_PickParcel_Item)
                setCmd = CMDType.PICK_PARCEL;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_Pick_Item)
                setCmd = CMDType.PICK_ITEM;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_Drop_Item)
                setCmd = CMDType.DROP_ITEM;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_Shoot)
                setCmd = CMDType.SHOOT;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_Reload)
                setCmd = CMDType.RELOAD_WEAPON;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_Parachute)
                setCmd = CMDType.PARACHUTING;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_UseItem)
                setCmd = CMDType.USE_ITEM;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_EquipWeaponComponent)
                setCmd = CMDType.EQUIPMENT_ACCESSORIES;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_Throw_Grenade)
                setCmd = CMDType.THROW_GRENADE;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_Sync_Grenade)
                setCmd = CMDType.SYNC_GRENADE;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_OpenScope)
                setCmd = CMDType.SCOPE_TRIGGER;
            else if ((cmd.buttonState & (int)ButtonState.e_Button_State_Crouch) != 0)
                setCmd = CMDType.CROUCH;
            else if ((cmd.buttonState & (int)ButtonState.e_Button_State_Grovel) != 0)
                setCmd = CMDType.GROVEL;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_Aim)
                setCmd = CMDType.AIM;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_VehicleHit)
                setCmd = CMDType.VEHICLE_HIT;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_Vehicle_WeaponShoot)
                setCmd = CMDType.VEHICLE_WEAPON_SHOOT;
            else if (cmd.actionButton == (int)ActionButton.e_Action_Button_BulletHit)
                setCmd = CMDType.BULLET_HIT;

            // Overrides the chain only when nothing is pressed, turning an idle command into
            // STAND.
            if (cmd.buttonState == 0 && cmd.actionButton == (int)ActionButton.e_Action_Button_None)
            {
                setCmd = CMDType.STAND;
            }

            return setCmd;
        }

        /// <summary>
        /// Serializes one command as CMDData: its CMDType plus, for shoot, vehicle shoot, bullet
        /// hit, grenade throw, grenade sync and vehicle hit, an extData byte vector. That vector
        /// holds a separately finished FlatBuffer built in a pooled temporary builder. Other types
        /// get an empty extData. Shots also broadcast a local shoot or hit event, scoped or not,
        /// when they are serialized.
        /// </summary>
        private Offset<CMDData> FB_BuildCommand(FlatBufferBuilder builder, CtiUserCommand cmd)
        {
            CMDType cmdType = GetCmdT(cmd);

            sbyte cmdDataButtonAction = (sbyte)cmd.actionButton;
            VectorOffset extData = new VectorOffset();

            if (cmdType == CMDType.SHOOT)
            {
                IEntity player = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;

                if (player == null)
                {
                    return new Offset<CMDData>();
                }

                // Target details are serialized only when the shot hit something; a miss sends
                // only its type.
                if (cmd.targetList.Count > 0)
                {
                    if (cmd.isOpenScope)
                        Singleton<EventManager>.instance.BroadCast(EventID.EVT_SHOOT_WITH_SCOPE_AND_HIT);
                    else
                        Singleton<EventManager>.instance.BroadCast(EventID.EVT_SHOOT_HIT);

                    FlatBufferBuilderPool.AutoHandle autoHandleForMyBuilder = FlatBufferBuilderPool.instance.Fetch();
                    FlatBufferBuilder tempBuilder = autoHandleForMyBuilder.Value;
                    VectorOffset targetListVector = new VectorOffset();
                    // There are two layouts. When c_client_trusted is false, a plain int vector of
                    // target uids goes inside CMD_SHOOT_Data together with direction and lag.
                    // Otherwise full per-target records go inside CMD_SHOOT_Data_1.
                    if (!CtiAsyncClient.c_client_trusted)
                    {
                        List<int> targetList = new List<int>();
                        for (int i = 0; i < cmd.targetList.Count; ++i)
                        {
                            targetList.Add(cmd.targetList[i].targetUId);
                        }
                        tempBuilder.StartVector(4, targetList.Count, 4);
                        // Reverse order, because FlatBuffers vectors are filled back to front.
                        for (int j = targetList.Count - 1; j >= 0; j--)
                        {
                            tempBuilder.AddInt(targetList[j]);
                        }

                        targetListVector = tempBuilder.EndVector();
                    }
                    else
                    {

                        List<Offset<SHOOT_HIT_TARGET_Data>> targetList = new List<Offset<SHOOT_HIT_TARGET_Data>>();
                        for (int i = 0; i < cmd.targetList.Count; ++i)
                        {
                            targetList.Add(SHOOT_HIT_TARGET_Data.CreateSHOOT_HIT_TARGET_Data(tempBuilder, cmd.targetList[i].targetUId, cmd.targetList[i].hitOffset, (sbyte)cmd.targetList[i].hitPart));
                        }

                        targetListVector = CMD_SHOOT_Data_1.CreateTargetListVector(tempBuilder, targetList.ToArray());
                    }

                    if (!CtiAsyncClient.c_client_trusted)
                    {
                        short shootYaw = 0;
                        short shootPitch = 0;
                        CtiUtility.Vec3ToYawPitch(cmd.shootDir[0], cmd.shootDir[1], cmd.shootDir[2], out shootYaw, out shootPitch);
                        // Lag in hundredths of a second: 0.25 s becomes 25. An sbyte holds up to
                        // 127, i.e. 1.27 s.
                        sbyte shootLerpDeltaTime = (sbyte)(cmd.shootLerpDeltaTime * 100f);
                        // Pitch goes in the high 16 bits and yaw in the low 16. Masking the yaw
                        // stops a negative yaw's sign extension from overwriting the pitch: yaw -1
                        // (0xFFFF) with pitch 2 packs to 0x0002FFFF.
                        Offset<CMD_SHOOT_Data> data = CMD_SHOOT_Data.CreateCMD_SHOOT_Data(tempBuilder, targetListVector, shootPitch << 16 | (shootYaw & 0xFFFF), shootLerpDeltaTime);
                        tempBuilder.Finish(data.Value);
                    }
                    else
                    {
                        Offset<CMD_SHOOT_Data_1> data1 = CMD_SHOOT_Data_1.CreateCMD_SHOOT_Data_1(tempBuilder, targetListVector);
                        tempBuilder.Finish(data1.Value);
                    }

                    SharedBuffer subData = CtiUtility.FetchSharedBuffer(tempBuilder.SizedArrayLength);
                    tempBuilder.SizedByteArray(ref subData.buffer);

                    // Copies the finished inner buffer into the outer builder as a byte vector,
                    // last byte first, so the vector ends up in the original byte order.
                    builder.StartVector(1, tempBuilder.SizedArrayLength, 1);
                    for (int i = tempBuilder.SizedArrayLength - 1; i >= 0; --i)
                    {
                        builder.AddSbyte((sbyte)subData.buffer[i]);
                    }
                    extData = builder.EndVector();

                    PoolHandleExtension.Release(subData);
                    autoHandleForMyBuilder.Release();
                }
                else
                {
                    // A miss still broadcasts the local shoot event, scoped or not.
                    if (cmd.isOpenScope)
                        Singleton<EventManager>.instance.BroadCast(EventID.EVT_SHOOT_WITH_SCOPE);
                    else
                        Singleton<EventManager>.instance.BroadCast(EventID.EVT_SHOOT);
                }
            }
            else if (cmdType == CMDType.VEHICLE_WEAPON_SHOOT)
            {
                // Same nested-buffer pattern as the shot: build, finish, copy in as bytes, then
                // release both pooled objects.
                FlatBufferBuilderPool.AutoHandle autoHandleForMyBuilder = FlatBufferBuilderPool.instance.Fetch();
                FlatBufferBuilder tempBuilder = autoHandleForMyBuilder.Value;

                Offset<CMD_VEHICLE_Shoot> data = CMD_VEHICLE_Shoot.CreateCMD_VEHICLE_Shoot(tempBuilder, (sbyte)cmd.weaponSlotIndex, cmd.vehicleShootDir);
                tempBuilder.Finish(data.Value);

                SharedBuffer subData = CtiUtility.FetchSharedBuffer(tempBuilder.SizedArrayLength);
                tempBuilder.SizedByteArray(ref subData.buffer);
                builder.StartVector(1, tempBuilder.SizedArrayLength, 1);
                for (int i = tempBuilder.SizedArrayLength - 1; i >= 0; --i)
                {
                    builder.AddSbyte((sbyte)subData.buffer[i]);
                }
                extData = builder.EndVector();

                PoolHandleExtension.Release(subData);
                autoHandleForMyBuilder.Release();
            }
            else if (cmdType == CMDType.BULLET_HIT)
            {
                FlatBufferBuilderPool.AutoHandle autoHandleForMyBuilder = FlatBufferBuilderPool.instance.Fetch();
                FlatBufferBuilder tempBuilder = autoHandleForMyBuilder.Value;

                // Bullet hits always send full per-target records, whatever c_client_trusted says.
                List<Offset<SHOOT_HIT_TARGET_Data>> targetList = new List<Offset<SHOOT_HIT_TARGET_Data>>();
                for (int i = 0; i < cmd.targetList.Count; ++i)
                {
                    CtiShootTarget target = cmd.targetList[i];
                    targetList.Add(SHOOT_HIT_TARGET_Data.CreateSHOOT_HIT_TARGET_Data(tempBuilder, target.targetUId, target.hitOffset, (sbyte)target.hitPart));
                }

                VectorOffset targetListVector = CMD_BULLET_HIT_Data.CreateTargetListVector(tempBuilder, targetList.ToArray());

                Offset<CMD_BULLET_HIT_Data> data = CMD_BULLET_HIT_Data.CreateCMD_BULLET_HIT_Data(tempBuilder, targetListVector, (sbyte)cmd.weaponSlotIndex, (sbyte)cmd.powerLevel, cmd.explodePos);
                tempBuilder.Finish(data.Value);

                SharedBuffer subData = CtiUtility.FetchSharedBuffer(tempBuilder.SizedArrayLength);
                tempBuilder.SizedByteArray(ref subData.buffer);

                builder.StartVector(1, tempBuilder.SizedArrayLength, 1);
                for (int i = tempBuilder.SizedArrayLength - 1; i >= 0; --i)
                {
                    builder.AddSbyte((sbyte)subData.buffer[i]);
                }
                extData = builder.EndVector();

                PoolHandleExtension.Release(subData);
                autoHandleForMyBuilder.Release();
            }
            else if (cmdType == CMDType.THROW_GRENADE)
            {
                FlatBufferBuilderPool.AutoHandle autoHandleForMyBuilder = FlatBufferBuilderPool.instance.Fetch();
                FlatBufferBuilder tempBuilder = autoHandleForMyBuilder.Value;

                // Requires position and direction arrays of three entries each, which
                // ParseCmdFromClientEvent creates for grenade throws.
                Offset<CMD_THROW_GRENADE_Data> data = CMD_THROW_GRENADE_Data.CreateCMD_THROW_GRENADE_Data(tempBuilder, (sbyte)cmd.spawnSeq,
                    cmd.position[0], cmd.position[1], cmd.position[2],
                    cmd.direction[0], cmd.direction[1], cmd.direction[2]);
                tempBuilder.Finish(data.Value);

                SharedBuffer subData = CtiUtility.FetchSharedBuffer(tempBuilder.SizedArrayLength);
                tempBuilder.SizedByteArray(ref subData.buffer);

                builder.StartVector(1, tempBuilder.SizedArrayLength, 1);
                for (int i = tempBuilder.SizedArrayLength - 1; i >= 0; --i)
                {
                    builder.AddSbyte((sbyte)subData.buffer[i]);
                }
                extData = builder.EndVector();

                PoolHandleExtension.Release(subData);
                autoHandleForMyBuilder.Release();
            }
            else if (cmdType == CMDType.SYNC_GRENADE)
            {
                FlatBufferBuilderPool.AutoHandle autoHandleForMyBuilder = FlatBufferBuilderPool.instance.Fetch();
                FlatBufferBuilder tempBuilder = autoHandleForMyBuilder.Value;

                // Requires a three-entry position array, set for the grenade sync event.
                Offset<CMD_SYNC_GRENADE_Data> data = CMD_SYNC_GRENADE_Data.CreateCMD_SYNC_GRENADE_Data(tempBuilder, cmd.uid,
                    cmd.position[0], cmd.position[1], cmd.position[2]);
                tempBuilder.Finish(data.Value);

                SharedBuffer subData = CtiUtility.FetchSharedBuffer(tempBuilder.SizedArrayLength);
                tempBuilder.SizedByteArray(ref subData.buffer);

                builder.StartVector(1, tempBuilder.SizedArrayLength, 1);
                for (int i = tempBuilder.SizedArrayLength - 1; i >= 0; --i)
                {
                    builder.AddSbyte((sbyte)subData.buffer[i]);
                }
                extData = builder.EndVector();

                PoolHandleExtension.Release(subData);
                autoHandleForMyBuilder.Release();
            }
            else if (cmdType == CMDType.VEHICLE_HIT)
            {
                FlatBufferBuilderPool.AutoHandle autoHandleForMyBuilder = FlatBufferBuilderPool.instance.Fetch();
                FlatBufferBuilder tempBuilder = autoHandleForMyBuilder.Value;

                VectorOffset targetListVector = new VectorOffset();
                // With no hit targets the vector offset stays at its default, which leaves the
                // target list field unset.
                if (cmd.vehicleHitTargetList.Count > 0)
                {
                    List<int> targetList = new List<int>();
                    for (int i = 0; i < cmd.vehicleHitTargetList.Count; ++i)
                    {
                        targetList.Add(cmd.vehicleHitTargetList[i]);
                    }

                    targetListVector = CMD_VEHICLE_HIT_Data.CreateTargetListVector(tempBuilder, targetList.ToArray());
                }

                Offset<CMD_VEHICLE_HIT_Data> data = CMD_VEHICLE_HIT_Data.CreateCMD_VEHICLE_HIT_Data(tempBuilder, targetListVector, cmd.vehicleImpactVel);
                tempBuilder.Finish(data.Value);

                SharedBuffer subData = CtiUtility.FetchSharedBuffer(tempBuilder.SizedArrayLength);
                tempBuilder.SizedByteArray(ref subData.buffer);

                builder.StartVector(1, tempBuilder.SizedArrayLength, 1);
                for (int i = tempBuilder.SizedArrayLength - 1; i >= 0; --i)
                {
                    builder.AddSbyte((sbyte)subData.buffer[i]);
                }
                extData = builder.EndVector();

                PoolHandleExtension.Release(subData);
                autoHandleForMyBuilder.Release();
            }



            // extData stays at the default offset for types without extra data, so the field is
            // left out.
            return CMDData.CreateCMDData(builder, cmdType, extData);
        }

        /// <summary>
        /// Releases pending packet timers and the open frame collector, re-arms first-sample RTT
        /// seeding and stops the CRC timer.
        /// </summary>
        public override void UnInit()
        {
            CleanUpAllUnackedPackets();

            if (m_collector != null)
            {
                PoolHandleExtension.Release(m_collector);
                m_collector = null;
            }

            m_firstRTT = true;
            m_memory_check_timer.Stop();
        }

        /// <summary>
        /// Starts the timer that PackClientSnapshot reads for CRC spacing and resets the last-check
        /// mark.
        /// </summary>
        public override void Init()
        {
            m_memory_check_timer.Start();
            m_last_memory_check_time = 0;
        }


        private bool m_firstRTT = true;
        /// <summary>
        /// Map key for the movement command; GetCmdT results key the other mergeable commands.
        /// </summary>
        private const int kMovementCmdID = 1000;
        /// <summary>
        /// Accumulates cloned commands across EndFrame calls until Flush sends them or Clear
        /// discards them.
        /// </summary>
        private CtiUsercmdWrap m_merged_collector;

        /// <summary>
        /// Values are narrowed to sbyte when serialized, with None as -1. ChangeWeapon_0 to _3 must
        /// stay consecutive (6 to 9), because ParseCmdFromClientEvent and GetCmdT both test them as
        /// a range.
        /// </summary>
        public enum ActionButton
        {
            e_Action_Button_None = -1,
            e_Action_Button_Jump = 1,
            e_Action_Button_Action,
            e_Action_Button_Pick_Item,
            e_Action_Button_Drop_Item,
            e_Action_Button_OpenInventory,
            e_Action_Button_ChangeWeapon_0,
            e_Action_Button_ChangeWeapon_1,
            e_Action_Button_ChangeWeapon_2,
            e_Action_Button_ChangeWeapon_3,
            e_Action_Button_Reload,
            e_Action_Button_WeaponNext,
            e_Action_Button_WeaponPrev,
            e_Action_Button_Suicide,
            e_Action_Button_Revive,
            e_Action_Button_UseItem,
            e_Action_Button_Shoot,
            e_Action_Button_Door,
            e_Action_Button_Parachute,
            e_Action_Button_EquipWeaponComponent,
            e_Action_Button_PickParcel_Item,
            e_Action_Button_Throw_Grenade,
            e_Action_Button_Sync_Grenade,
            e_Action_Button_Aim,
            e_Action_Button_OpenScope,
            e_Action_Button_VehicleHit,
            e_Action_Button_Vehicle_WeaponShoot,
            e_Action_Button_BulletHit,
            e_Action_Button_Vehicle_WeaponReload
        }

        /// <summary>
        /// Single-bit flags combined in buttonState; in this class only Crouch and Grovel are set,
        /// through BuildLocalPlayerMovementCommand.
        /// </summary>
        enum ButtonState
        {
            e_Button_State_Crouch = 0x1,
            e_Button_State_Shoot = 0x2,
            e_Button_State_Grovel = 0x4,
            e_Button_State_Jump = 0x8,
            e_Button_State_Aim = 0x10
        }

    }
}
