/*
 * Pairs the dedicated server singleton with a local async client to run a local match, and loads
 * tutorial data into lookup tables. EnterGame configures the server, optionally loads the tutorial
 * tables, hooks the connection callbacks and connects. The connected callback sets m_gameEntered,
 * which gates both Update and the handling of the loading-complete event. Each Update processes
 * timed triggers first, then ticks the client, then the server. Trigger additions and removals are
 * queued and applied at the start of the next trigger pass. The Utility_ methods either turn table
 * entries into GM command strings sent to the server or spawn area-trigger prefabs directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Network;
using Chiji.Util;
using io.dranonix.chiji.fbs;
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using io.dranonix.chiji_protocol;
using Chiji.Game.Player;
using SA.Common;

namespace Chiji.Gameplay
{
    /// <summary>
    /// Implements Chiji local test environment.
    /// </summary>
    public class CtiBaseLocalGameplay : ILocalGameplay
    {
        /// <summary>
        /// Lookup tables keyed by each entry's Rid. They are filled only in InitTutorial and read
        /// by the Utility_ methods.
        /// </summary>
        protected Dictionary<int, TResAreaTrigger> m_areaTriggerTable = new Dictionary<int, TResAreaTrigger>();
        protected Dictionary<int, TResBot> m_botTable = new Dictionary<int, TResBot>();
        protected Dictionary<int, TResSpawnItem> m_spawnItemTable = new Dictionary<int, TResSpawnItem>();
        protected Dictionary<int, TResDamageArea> m_damageAreaTable = new Dictionary<int, TResDamageArea>();
        protected Dictionary<int, TResText> m_textTable = new Dictionary<int, TResText>();
        /// <summary>
        /// Stage intervals in the order the tutorial lists them, indexed by stage level in
        /// Utility_GetStageInterval.
        /// </summary>
        protected List<int> m_stageIntervalList = new List<int>();

        /// <summary>
        /// Both references are taken from singletons in EnterGame and nulled in LeaveGame; the time
        /// properties and Update check them for null.
        /// </summary>
        protected CtiDedicateServer m_dedicateServer;
        CtiAsyncClientLocal m_clientLocal;

        Vector3 playerSpawnPos;
        Vector3 playerSpawnViewDir;

        /// <summary>
        /// Set only when the local client reports a connection, and cleared on disconnect or
        /// LeaveGame.
        /// </summary>
        protected bool m_gameEntered;

        /// <summary>
        /// Gets the no timescale game time.
        /// </summary>
        /// <value>The game time.</value>
        public int gameTime
        {
            // Returns 0 while no client is held, that is before EnterGame or after LeaveGame.
            get { return (null != m_clientLocal)? m_clientLocal.gameTime : 0; }
        }
        /// <summary>
        /// Gets the game time.
        /// </summary>
        /// <value>The real game time.</value>
        public int realGameTime
        {
            get { return (null != m_clientLocal) ? m_clientLocal.realGameTime : 0; }
        }

        /// <summary>
        /// Loads tutorial settings only when id is positive and returns whether it did, so
        /// EnterGame knows whether to apply its own HP values. Spawn position and direction are
        /// overwritten only when the tutorial supplies them; otherwise the context values set in
        /// EnterGame remain.
        /// </summary>
        private bool InitTutorial(int id)
        {
            if (id > 0) //tutorial
            {
                var info = Singleton<StaticDataManager>.instance.getTutorialInfo(id);

                var pos = info.PlayerSpawnPoint;
                if (pos.HasValue)
                {
                    playerSpawnPos.Set(pos.Value.X, pos.Value.Y, pos.Value.Z);
                }

                pos = info.PlayerSpawnDir;
                if (pos.HasValue)
                {
                    // The Euler angles become a facing vector by rotating world forward; for
                    // example, (0, 90, 0) yields (1, 0, 0).
                    playerSpawnViewDir = Quaternion.Euler(pos.Value.X, pos.Value.Y, pos.Value.Z) * Vector3.forward;
                }

                // These values replace the context HP values that the non-tutorial path would use,
                // and they are set before EnterGame connects.
                m_dedicateServer.g_botInitalHP = info.BotInitialHP;
                m_dedicateServer.g_playerInitalHP = info.PlayerInitialHP;
                m_dedicateServer.g_damageFromGasZone = info.DamageFromGasZone;

                if (info.AreaTriggerListLength > 0)
                {
                    for (int i = 0; i < info.AreaTriggerListLength; ++i)
                    {
                        var trigger = info.AreaTriggerList(i);
                        if (null != trigger)
                        {
                            // A repeated area-trigger Rid is skipped, and the first entry is kept.
                            if (!m_areaTriggerTable.ContainsKey(trigger.Value.Rid))
                            {
                                m_areaTriggerTable.Add(trigger.Value.Rid, trigger.Value);
                            }
                        }
                    }

                }

                if (info.BotSpawnListLength > 0)
                {
                    for (int i = 0; i < info.BotSpawnListLength; ++i)
                    {
                        var bot = info.BotSpawnList(i);
                        if (null != bot)
                        {
                            // Dictionary.Add throws ArgumentException on a repeated Rid, so bot,
                            // item and damage-area lists need unique Rids, unlike the area-trigger
                            // and text lists.
                            m_botTable.Add(bot.Value.Rid, bot.Value);
                        }
                    }
                }

                if (info.ItemSpawnListLength > 0)
                {
                    for (int i = 0; i < info.ItemSpawnListLength; ++i)
                    {
                        var item = info.ItemSpawnList(i);
                        if (null != item)
                        {
                            m_spawnItemTable.Add(item.Value.Rid, item.Value);
                        }
                    }
                }

                if (info.DamageAreaListLength > 0)
                {
                    for (int i = 0; i < info.DamageAreaListLength; ++i)
                    {
                        var damageArea = info.DamageAreaList(i);
                        if (null != damageArea)
                        {
                            m_damageAreaTable.Add(damageArea.Value.Rid, damageArea.Value);
                        }
                    }
                }

                if (info.TextListLength > 0)
                {
                    for (int i = 0; i < info.TextListLength; ++i)
                    {
                        var textInfo = info.TextList(i);
                        if (null != textInfo)
                        {
                            // A repeated text Rid is logged as an error, and the first entry is
                            // kept.
                            if (m_textTable.ContainsKey(textInfo.Value.Rid))
                            {
                                Debug.LogError(textInfo.Value.Rid);
                            }
                            else
                            {
                                m_textTable.Add(textInfo.Value.Rid, textInfo.Value);
                            }
                        }
                    }
                }

                if (info.StageIntervalListLength > 0)
                {
                    for (int i = 0; i < info.StageIntervalListLength; ++i)
                    {
                        m_stageIntervalList.Add(info.StageIntervalList(i));
                    }
                }
                return true;
            }
            return false;
        }

        #region Trigger

        /// <summary>Trigger context
        /// </summary>
        private class CtiTriggerHandle
        {
            private CtiTriggerContext m_ctx;
            private int m_handleUid = -1;
            private CtiStopWatch m_timer;

            private bool m_started;

            /// <summary>
            /// Shared by all handles in all gameplay instances; the first handle gets 0, and each
            /// new handle takes the next value.
            /// </summary>
            private static int s_handleUidGen = 0;

            public CtiTriggerHandle(CtiTriggerContext ctx)
            {
                this.m_ctx.mode = ctx.mode;
                this.m_ctx.priority = ctx.priority;
                this.m_ctx.triggerInterval = ctx.triggerInterval;
                this.m_ctx.delayStartTime = ctx.delayStartTime;
                this.m_ctx.conditionCb = ctx.conditionCb;
                this.m_ctx.invokeCb = ctx.invokeCb;
                this.m_handleUid = s_handleUidGen++;

                // The stopwatch starts here, so the start delay counts from the moment AddTrigger
                // creates the handle, not from when the handle joins the active list.
                m_timer.Start();

                if (ctx.delayStartTime <= 0)
                    m_started = true;
            }

            public int handleUid
            {
                get { return m_handleUid; }
            }

            public int priority
            {
                get { return m_ctx.priority; }
            }

            /// <summary>
            /// Returns true when the handle should be removed. A handle without a condition
            /// callback finishes on its first tick without ever invoking. Example with delay 1000
            /// and interval 500: the first tick past 1000 only marks the handle started and
            /// restarts the timer, so the condition is first checked about 1500 after creation.
            /// </summary>
            public bool Tick()
            {
                if (null == m_ctx.conditionCb) return true;

                if (!m_started)
                {
                    if (m_timer.ElapsedTime() >= m_ctx.delayStartTime)
                    {
                        m_started = true;
                        m_timer.Reset();
                        m_timer.Start();
                    }
                }
                else
                {
                    // When the condition is false the timer is not reset, so once the interval has
                    // passed the condition is rechecked on every tick until it holds.
                    if (m_timer.ElapsedTime() >= m_ctx.triggerInterval)
                    {
                        if (m_ctx.conditionCb())
                        {
                            if (m_ctx.invokeCb != null) m_ctx.invokeCb();
                            // A one-shot handle returns true right after invoking; a looping
                            // handle restarts the timer, so its next check waits a full interval.
                            if (m_ctx.mode == CtiTriggerContext.ETriggerMode.E_TM_ONCE) return true;
                            m_timer.Reset();
                            m_timer.Start();
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Fires the action at once, skipping the start delay and the condition. It returns
            /// true for one-shot handles so the caller can remove them, and restarts the interval
            /// for looping ones.
            /// </summary>
            public bool InvokeTrigger()
            {
                if (null != m_ctx.invokeCb)
                    m_ctx.invokeCb();
                
                if (m_ctx.mode == CtiTriggerContext.ETriggerMode.E_TM_ONCE) return true;
                m_timer.Reset();
                m_timer.Start();
                
                return false;
            }
        }

        private class CtiTriggerHandleComparer : IComparer<CtiTriggerHandle>
        {
            public CtiTriggerHandleComparer()
            { }

            /// <summary>
            /// Orders by ascending priority, so smaller values tick first. List.Sort is not stable,
            /// so handles with equal priority may tick in any order.
            /// </summary>
            public int Compare(CtiTriggerHandle x, CtiTriggerHandle y)
            {
                if (x.priority > y.priority)
                    return 1;
                else if (x.priority < y.priority)
                    return -1;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Holds the active handles, the handles waiting to join and the uids waiting to leave. The
        /// two pending lists are applied at the start of UpdateTrigger rather than inside its tick
        /// loop.
        /// </summary>
        List<CtiTriggerHandle> m_triggerList = new List<CtiTriggerHandle>();
        List<CtiTriggerHandle> m_triggerAddList = new List<CtiTriggerHandle>();
        List<int> m_triggerRemoveList = new List<int>();

        /// <summary>
        /// Returns the handle uid used by RemoveTrigger and InvokeTrigger. By default the handle
        /// joins on the next UpdateTrigger; with immediate set, it is inserted now and the active
        /// list is re-sorted.
        /// </summary>
        public int AddTrigger(CtiTriggerContext ctx, bool immediate = false)
        {
            CtiTriggerHandle trigger = new CtiTriggerHandle(ctx);
            if (!immediate)
            {
                m_triggerAddList.Add(trigger);
            }
            else
            {
                m_triggerList.Add(trigger);
                m_triggerList.Sort(new CtiTriggerHandleComparer());
            }

            return trigger.handleUid;
        }

        /// <summary>
        /// An active handle is only queued and leaves at the start of the next UpdateTrigger. A
        /// pending handle is dropped from the add list directly. An unknown uid does nothing.
        /// </summary>
        public void RemoveTrigger(int uid)
        {
            for (int i = 0; i < m_triggerList.Count; ++i)
            {
                if (m_triggerList[i].handleUid == uid)
                {
                    m_triggerRemoveList.Add(uid);
                    return;
                }
            }

            for (int i = 0; i < m_triggerAddList.Count; ++i)
            {
                if (m_triggerAddList[i].handleUid == uid)
                {
                    m_triggerAddList.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Searches only the active handles, so a trigger still waiting in the add list cannot be
        /// invoked yet.
        /// </summary>
        public void InvokeTrigger(int uid)
        {
            for (int i = 0; i < m_triggerList.Count; ++i)
            {
                if (m_triggerList[i].handleUid == uid)
                {
                    if (m_triggerList[i].InvokeTrigger())
                        RemoveTrigger(uid);
                    break;
                }
            }
        }
        #endregion

        #region Client handle
        /// <summary>
        /// The context spawn values are set before InitTutorial so that a tutorial can override
        /// them. The callbacks are hooked and OnCustomEnterGame runs before Connect is called.
        /// </summary>
        public void EnterGame(CtiLocalGameplayContext ctx)
        {
            m_dedicateServer = CtiDedicateServer.instance;
            m_clientLocal = Singleton<CtiAsyncClientLocal>.instance;

            playerSpawnPos = ctx.playerSpawnPosition;
            playerSpawnViewDir = Quaternion.Euler(ctx.playerSpawnViewEuler) * Vector3.forward;

            m_dedicateServer.g_botSpawnRadius = ctx.initalBotSpawnRadius;

            if (!InitTutorial(ctx.tutorialInfoID)) //not tutiorial
            {
                m_dedicateServer.g_playerInitalHP = ctx.initalPlayerHP;
                m_dedicateServer.g_botInitalHP = ctx.initalBotHP;

            }

            m_clientLocal.onConnectedCallback += onLocalServerConnected;
            m_clientLocal.onDisconnectedCallback += onLocalServerDisconnected;

            OnCustomEnterGame(ctx);

            m_clientLocal.Connect(m_dedicateServer);
        }

        /// <summary>
        /// Default subclass hook. It runs after the HP and tutorial setup and before Connect, so
        /// overrides can change server settings such as the fight mode.
        /// </summary>
        protected virtual void OnCustomEnterGame(CtiLocalGameplayContext ctx)
        {
            m_dedicateServer.g_fightMode = FightMode.LocalTestscene;
        }

        public virtual void LeaveGame()
        {
            // Ensure Local client destroy
            Singleton<CtiAsyncClientLocal>.DestroyInstance();

            // The handlers are removed from the client object that the field still refers to after
            // DestroyInstance. Both references are then dropped and the gate cleared, so Update
            // does nothing and the time properties return 0.
            m_clientLocal.onConnectedCallback -= onLocalServerConnected;
            m_clientLocal.onDisconnectedCallback -= onLocalServerDisconnected;

            m_dedicateServer = null;
            m_clientLocal = null;
            m_gameEntered = false;
        }

        /// <summary>
        /// Runs in a fixed order: apply queued removals, merge pending additions, re-sort by
        /// priority, then tick. Handles whose Tick returns true are queued and removed at the start
        /// of the next call.
        /// </summary>
        private void UpdateTrigger()
        {
            for (int i = 0; i < m_triggerRemoveList.Count; ++i)
            {
                for (int j = 0; j < m_triggerList.Count; ++j)
                {
                    if (m_triggerList[j].handleUid == m_triggerRemoveList[i])
                    {
                        m_triggerList.RemoveAt(j);
                        break;
                    }
                }
            }
            m_triggerRemoveList.Clear();

            for (int i = 0; i < m_triggerAddList.Count; ++i)
            {
                m_triggerList.Add(m_triggerAddList[i]);
            }
            m_triggerList.Sort(new CtiTriggerHandleComparer());
            m_triggerAddList.Clear();

            for (int i = 0; i < m_triggerList.Count; ++i)
            {
                if (m_triggerList[i].Tick()) m_triggerRemoveList.Add(m_triggerList[i].handleUid);
            }
        }

        /// <summary>
        /// Does nothing until the connected callback has fired. Triggers run before the client
        /// tick, and the client ticks before the server.
        /// </summary>
        public virtual void Update()
        {
            if (!m_gameEntered) return;

            UpdateTrigger();

            if (null != m_clientLocal)
            {
                m_clientLocal.Tick();
            }

            if (m_dedicateServer != null)
            {
                m_dedicateServer.Tick();
            }
        }

        /// <summary>
        /// Marks both command generators as local, resets the current fight scene uid and sends the
        /// EvExtraPlay event with an empty body. Only after these steps does it open the gate for
        /// Update.
        /// </summary>
        void onLocalServerConnected()
        {
            Singleton<Chiji.Game.Entity.CtiUsercmdGenerator>.instance.isLocal = true;
            Singleton<CtiCommoncmd>.instance.isLocal = true;

            Chiji.Util.CtiUtility.s_cur_fight_scene_uid = -1;
            
            m_clientLocal.Send(Packet.Empty((int)ServiceType.EvExtraPlay));

            m_gameEntered = true;
        }

        void onLocalServerDisconnected()
        {
            // Change state 
            m_gameEntered = false;
        }
        #endregion


        /// <summary>
        /// Only the loading-completed event is handled, and only after connecting and while a host
        /// entity exists; any other event is ignored.
        /// </summary>
        public void ProcessClientEvent(CtiClientEvent e)
        {
            if (m_gameEntered && e.eventID == (int)ClientEventType.E_LoadingCompleted)
            {
                if (Singleton<CtiPlayerManager>.instance.HostPlayer != null && Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity != null)
                {
                    m_clientLocal.GameInit();

                    CtiAbstractPlayer host = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;

                    // Places the host at the stored spawn point and turns it along the spawn view
                    // direction, on both the entity and its cached transform, then sends the
                    // standing state.
                    host.playerController.footPosition = this.playerSpawnPos;
                    host.entityActivity.SetEntityRotation(Quaternion.LookRotation(playerSpawnViewDir));
                    host.playerState = EPlayerState.E_PLAYER_ST_STAND;
                    host.gameState = EPlayerGameState.E_PLAYER_GS_IN_GAME;

                    host.cachedTrans.rotation = Quaternion.LookRotation(playerSpawnViewDir);
                    Singleton<CtiCommoncmd>.instance.SendStand();

                    Singleton<CameraSystem>.instance.battleCamera.ChangeState(ECameraStateType.Default);
                    Singleton<CameraSystem>.instance.battleCamera.Attach(host.playerController, false);
                    Singleton<CameraSystem>.instance.battleCamera.SetCameraFarNear(false);

                    Camera.main.gameObject.AddComponent<UnderWaterEffect>();
                }
            }
        }
        /// <summary>
        /// Returns null when the Rid is unknown or when the prefab asset or its content fails to
        /// load. Pos and Dir must be present because their Value is read directly; Dir holds Euler
        /// angles.
        /// </summary>
        public GameObject Utility_SpawnAreaTrigger(int rid)
        {
            if (m_areaTriggerTable.ContainsKey(rid))
            {
                var areaTrigger = m_areaTriggerTable[rid];
                Resource_t res = Singleton<ResourceManager>.instance.GetAsset(areaTrigger.ResPath, typeof(GameObject), eResourceType.E_Prefab, false, false);
                if (null != res && null != res.m_content)
                {

                    GameObject goTrigger = GameObject.Instantiate(res.m_content) as GameObject;
                    goTrigger.transform.position = new Vector3(areaTrigger.Pos.Value.X, areaTrigger.Pos.Value.Y, areaTrigger.Pos.Value.Z);
                    goTrigger.transform.rotation = Quaternion.Euler(areaTrigger.Dir.Value.X, areaTrigger.Dir.Value.Y, areaTrigger.Dir.Value.Z);

                    // If the prefab lacks a CtiAreaTrigger, one is added; either way the component
                    // gets the Rid as its triggerID.
                    CtiAreaTrigger trigger = goTrigger.GetComponent<CtiAreaTrigger>();
                    if (null == trigger) trigger = goTrigger.AddComponent<CtiAreaTrigger>();

                    if (null != trigger)
                    {
                        trigger.triggerID = rid;
                    }

                    return goTrigger;
                }
            }

            return null;
        }

        /// <summary>
        /// Unknown Rids are ignored. The command is colon-separated; for example, id 12 with count
        /// 3 at (1.5, 0, 2) sends item:12:3:1.5:0:2.
        /// </summary>
        public void Utility_SpawnItem(int rid)
        {
            if (m_spawnItemTable.ContainsKey(rid))
            {
                var item = m_spawnItemTable[rid];
                string cmd = string.Format("item:{0}:{1}:{2}:{3}:{4}", item.Id, item.Count, item.Pos.Value.X, item.Pos.Value.Y, item.Pos.Value.Z);
                m_clientLocal.Send(BuildGMCommandPacket(cmd));
            }
        }

        public void Utility_SpawnAllItem()
        {
            var tor = m_spawnItemTable.GetEnumerator();
            while (tor.MoveNext())
            {
                Utility_SpawnItem(tor.Current.Key);
            }
        }

        /// <summary>
        /// Sends the bot command with position then direction as six colon-separated values. Pack
        /// items and weapons then go to whatever uid the server holds in lasSpawnBotUid at that
        /// point.
        /// </summary>
        public void Utility_SpawnBot(int rid)
        {
            if (m_botTable.ContainsKey(rid))
            {
                var bot = m_botTable[rid];
                string cmd = string.Format("bot:{0}:{1}:{2}:{3}:{4}:{5}",
                    bot.Pos.Value.X, bot.Pos.Value.Y, bot.Pos.Value.Z,
                    bot.Dir.Value.X, bot.Dir.Value.Y, bot.Dir.Value.Z);
                m_clientLocal.Send(BuildGMCommandPacket(cmd));

                if (bot.PackLength > 0)
                {
                    for (int i = 0; i < bot.PackLength; ++i)
                    {
                        var item = bot.Pack(i);
                        if (null != item)
                        {
                            m_dedicateServer.AddPackItemsForPlayer(m_dedicateServer.lasSpawnBotUid, item.Value.Rid, item.Value.Count);
                        }
                    }
                }

                if (bot.WeaponLength > 0)
                {
                    for (int i = 0; i < bot.WeaponLength; ++i)
                    {
                        var item = bot.Weapon(i);
                        if (null != item)
                        {
                            // The weapon slot is the list index plus one, so the first weapon goes
                            // to slot value 1 and the second to slot value 2.
                            m_dedicateServer.AddWeaponForPlayer(m_dedicateServer.lasSpawnBotUid, item.Value.Rid, (WeaponSlotType)(i + 1));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the X and Z of each centre are sent, comma-separated after the dm: prefix. For
        /// example, safe (10, 0, 20), poison (0, 0, 0), radii 50 and 100 and speed 2 give
        /// dm:10,20,0,0,50,100,2.
        /// </summary>
        public void Utility_SpawnDamageArea(int rid)
        {
            if (m_damageAreaTable.ContainsKey(rid))
            {
                var area = m_damageAreaTable[rid];
                string cmd = string.Format("dm:{0},{1},{2},{3},{4},{5},{6}",
                    area.SafeZone.Value.X, area.SafeZone.Value.Z, area.PoisonZone.Value.X, area.PoisonZone.Value.Z,
                    area.SafeZoneRadius, area.PoisonZoneRadius,area.Speed);
                m_clientLocal.Send(BuildGMCommandPacket(cmd));
            }
        }

        public void Utility_ShrinkDamageArea()
        {
            string cmd = string.Format("dm_start");
            m_clientLocal.Send(BuildGMCommandPacket(cmd));
        }

        /// <summary>
        /// Returns 0 for negative or out-of-range levels; with intervals [30, 60], level 1 gives 60
        /// and level 2 gives 0.
        /// </summary>
        public int Utility_GetStageInterval(int stageLevel)
        {
            if (stageLevel >= 0 && stageLevel < m_stageIntervalList.Count) return m_stageIntervalList[stageLevel];

            return 0;
        }

        /// <summary>
        /// A missing Rid yields a default-constructed TResText rather than null.
        /// </summary>
        public TResText Utility_GetText(int rid)
        {
            if (m_textTable.ContainsKey(rid))
                return m_textTable[rid];

            return new TResText();
        }

        /// <summary>
        /// Sends the remote player uid and the damage, for example shoot_from:7:25.
        /// </summary>
        public void Utility_ShootHostFromRemoteplayer(int remoteplayerUid, int damage)
        {
            string cmd = string.Format("shoot_from:{0}:{1}", remoteplayerUid, damage);
            m_clientLocal.Send(BuildGMCommandPacket(cmd));
        }

        /// <summary>
        /// Serialises the command string into a GM_CMD_Data FlatBuffer, copies its sized bytes into
        /// a shared buffer and wraps them in a GM_CMD packet.
        /// </summary>
        private Packet BuildGMCommandPacket(string cmd)
        {
            var autoHnd = Singleton<FlatBufferBuilderPool>.instance.Fetch();
            var fbb = autoHnd.Value;

            var offset = fbb.CreateString(cmd);
            var offfsetCmdData = GM_CMD_Data.CreateGM_CMD_Data(fbb, offset);
            fbb.Finish(offfsetCmdData.Value);

            var tmpSB = Chiji.Util.CtiUtility.FetchSharedBuffer(fbb.SizedArrayLength);
            FlatBuffers.ByteBuffer.FormalizeData(ref tmpSB.buffer, out tmpSB.offset);
            fbb.SizedByteArray(ref tmpSB.buffer, tmpSB.offset);

            // The shared buffer and the pooled builder are released only after BuildPacket
            // returns.
            var packet = CtiCommoncmd.BuildPacket(CMDType.GM_CMD, tmpSB, fbb.SizedArrayLength);
            tmpSB.Release();

            autoHnd.Release();

            return packet;
        }
    }
}
