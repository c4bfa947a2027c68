/*
 * Keeps the registry of spawned player and vehicle handles keyed by uid, and copies server
 * proxy-model updates onto those entities. Register subscribes handlers to numbered update events.
 * Each handler takes the uid from the event's first cursor, looks up the handle, then copies one
 * field from the fight scene's remote-player or vehicle model. SpawnPlayer and SpawnVehicle create
 * entities through CtiEntityManager and record them in the uid table, the host slot and the
 * teammate list. A collider-to-uid table lets hit code resolve a player from a collider, and
 * Release unsubscribes the handlers and empties every table.
 */
using UnityEngine;
using System.Collections.Generic;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Entity;
using EVP;
using Chiji.Util;
using Chiji.Sound;

namespace Chiji.Game.Player
{
    /// <summary>
    /// Reached through Singleton&lt;T&gt;; other code and this class itself call it as
    /// CtiPlayerManager.instance.
    /// </summary>
    public class CtiPlayerManager : Singleton<CtiPlayerManager>
    {
        public CtiPlayerManager()
        {
        }

        /// <summary>
        /// Set only by SpawnPlayer for the local player; it is null before that and after Release
        /// or RemoveAllPlayers.
        /// </summary>
        CtiPlayerHandle m_hostPlayer;
        /// <summary>
        /// Holds every spawned player and vehicle by uid, the host included, so lookups by uid
        /// cover both kinds of entity.
        /// </summary>
        Dictionary<int, CtiPlayerHandle> m_entityTable = new Dictionary<int, CtiPlayerHandle>();
        List<CtiAbstractPlayer> m_localEnitity = new List<CtiAbstractPlayer>();
        /// <summary>
        /// Only remote teammates are added (see SpawnPlayer); the host is never put here even when
        /// it is in the team list.
        /// </summary>
        List<CtiPlayerHandle> m_teamPlayerList = new List<CtiPlayerHandle>();
        /// <summary>
        /// Maps a Collider instance ID to the owning player's uid; RegisterCollide fills it,
        /// GetPlayer(Collider) reads it, and only Release clears it.
        /// </summary>
        Dictionary<int, int> m_collideQueryTable = new Dictionary<int, int>();

        public CtiPlayerHandle HostPlayer { get { return m_hostPlayer; } }
        /// <summary>
        /// Read from the fight player proxy model on every access rather than from m_hostPlayer, so
        /// it has a value even before the host entity is spawned.
        /// </summary>
        public int HostPlayerID { get { return ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().uid; } }

        /// <summary>
        /// Each += adds another delegate, so calling Register twice without Release in between
        /// would run every handler twice per event.
        /// </summary>
        public void Register()
        {
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22005].BubbleEventHandler += OnReceiveAOI;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22075].BubbleEventHandler += OnReceiveHit;

            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23014].BubbleEventHandler += OnReceiveHpChange;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23013].BubbleEventHandler += OnReceiveEpChange;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23015].BubbleEventHandler += OnReceiveSpeedChange;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22033].BubbleEventHandler += OnRemotePlayerGameStatusChanged;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler += OnRemotePlayerStateChanged;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22009].BubbleEventHandler += OnRemotePlayerMotionStateChanged;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22034].BubbleEventHandler += OnRemotePlayerClientActionChanged;

            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22120].BubbleEventHandler += OnEnititySyncStateChanged;
            // Shares the handler with the earlier state event; that handler branches on whether
            // the entity is a remote player or a vehicle.
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22111].BubbleEventHandler += OnRemotePlayerStateChanged;

            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22110].BubbleEventHandler += OnRemoteVehicleHpChange;

            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22036].BubbleEventHandler += OnRemotePlayerBuffChanged;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22038].BubbleEventHandler += OnRemotePlayerVolumeChanged;
        }

        /// <summary>
        /// Unsubscribes exactly the handlers Register added. Unlike RemoveAllPlayers, it drops the
        /// handles without asking CtiEntityManager to remove the entities.
        /// </summary>
        public void Release()
        {
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22005].BubbleEventHandler -= OnReceiveAOI;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22075].BubbleEventHandler -= OnReceiveHit;

            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23014].BubbleEventHandler -= OnReceiveHpChange;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23013].BubbleEventHandler -= OnReceiveEpChange;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23015].BubbleEventHandler -= OnReceiveSpeedChange;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22033].BubbleEventHandler -= OnRemotePlayerGameStatusChanged;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler -= OnRemotePlayerStateChanged;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22009].BubbleEventHandler -= OnRemotePlayerMotionStateChanged;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22034].BubbleEventHandler -= OnRemotePlayerClientActionChanged;

            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22120].BubbleEventHandler -= OnEnititySyncStateChanged;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22111].BubbleEventHandler -= OnRemotePlayerStateChanged;

            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22110].BubbleEventHandler -= OnRemoteVehicleHpChange;

            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22036].BubbleEventHandler -= OnRemotePlayerBuffChanged;
            ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22038].BubbleEventHandler -= OnRemotePlayerVolumeChanged;

            m_collideQueryTable.Clear();
            m_entityTable.Clear();
            m_teamPlayerList.Clear();
            m_localEnitity.Clear();
            m_hostPlayer = null;
        }

        /// <summary>
        /// Marks the vehicle as locally driven when the host is its recent owner and as remote
        /// otherwise, so ownership can move both ways on each update.
        /// </summary>
        void OnEnititySyncStateChanged(ProxyModelUpdateEvent e)
        {
            FightVehiclePM fightVehicle = (e.updateObj as FightVehiclePM);
            int recentOwnerUId = fightVehicle.recentOwnerUId;
            CtiPlayerHandle handle = GetPlayer(e.curs[0]);

            if (handle != null && handle.playerEntity != null)
            {
                if (HostPlayerID == recentOwnerUId)
                {
                    handle.playerEntity.syncState = SyncEntityState.e_Local_Entity;
                }
                else
                {
                    handle.playerEntity.syncState = SyncEntityState.e_Remote_Entity;
                }
            }
        }

        /// <summary>
        /// Any nonzero gameStatus maps to GIVEUP and zero maps to NULL; for example a status of 3
        /// also becomes GIVEUP.
        /// </summary>
        void OnRemotePlayerGameStatusChanged(ProxyModelUpdateEvent e)
        {
            CtiPlayerHandle handle = GetPlayer(e.curs[0]);
            if (handle != null && handle.playerEntity != null)
            {
                RemoteFightPlayerPM remotePlayer = null;
                if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(e.curs[0], out remotePlayer))
                {
                    handle.playerEntity.gameState = remotePlayer.gameStatus != 0 ? EPlayerGameState.e_PGAME_STATUS_GIVEUP : EPlayerGameState.e_PGAME_STATUS_NULL;
                }
            }
        }

        /// <summary>
        /// Reads from the remote-player model for CtiRemotePlayer entities and from the vehicle
        /// model for CtiVehicle entities; an entity of any other type is left unchanged.
        /// </summary>
        void OnRemotePlayerStateChanged(ProxyModelUpdateEvent e)
        {
            CtiPlayerHandle handle = GetPlayer(e.curs[0]);
            if (handle != null && handle.playerEntity != null)
            {
                if (handle.playerEntity is CtiRemotePlayer)
                {
                    RemoteFightPlayerPM remotePlayer = null;
                    if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(e.curs[0], out remotePlayer))
                    {
                        handle.playerEntity.playerState = (EPlayerState)remotePlayer.playerState;
                    }
                }
                else if (handle.playerEntity is CtiVehicle)
                {
                    FightVehiclePM vehicle = null;
                    if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().vehicles.TryGetValue(e.curs[0], out vehicle))
                    {
                        handle.playerEntity.vehicleState = (EVehicleState)vehicle.vehicleState;
                    }
                }
            }
        }

        /// <summary>
        /// The integer from the proxy model is cast straight to the protocol's ClientAction enum,
        /// with no range check.
        /// </summary>
        void OnRemotePlayerClientActionChanged(ProxyModelUpdateEvent obj)
        {
            CtiPlayerHandle handle = GetPlayer(obj.curs[0]);
            if (handle != null && handle.playerEntity != null)
            {
                RemoteFightPlayerPM remotePlayer = null;
                if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(obj.curs[0], out remotePlayer))
                {
                    handle.playerEntity.entityHandler.ClientAction = (io.dranonix.chiji_protocol.ClientAction)remotePlayer.clientAction;
                }
            }
        }


        void OnRemotePlayerMotionStateChanged(ProxyModelUpdateEvent obj)
        {
            // The host's own motion state is never taken from the remote model; only other players
            // are updated here.
            if (obj.curs[0] == HostPlayerID)
            {
                return;
            }
            CtiPlayerHandle handle = GetPlayer(obj.curs[0]);
            if (handle != null && handle.playerEntity != null)
            {
                RemoteFightPlayerPM remotePlayer = null;
                if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(obj.curs[0], out remotePlayer))
                {
                    handle.playerEntity.entityActivity.motionState = remotePlayer.playerMotionState;
                }
            }
        }

        // 远端车辆血量更新,百分二十以下起火
        void OnRemoteVehicleHpChange(ProxyModelUpdateEvent obj)
        {
            CtiPlayerHandle handle = GetPlayer(obj.curs[0]);
            if (handle != null && handle.playerEntity != null)
            {
                if (handle.playerEntity is CtiVehicle)
                {
                    FightVehiclePM remotePlayer = null;
                    if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().vehicles.TryGetValue(obj.curs[0], out remotePlayer))
                    {
                        // Runs on every hp update, so BurningCar is called again on each update
                        // while the vehicle stays under the threshold. With MaxHp 1000 the
                        // threshold is 200: hp 199 triggers it, hp 200 does not.
                        if (remotePlayer.hp < handle.playerEntity.entityData.MaxHp * 0.2f)
                        {
                            (handle.entityActivity as CtiVehicleActivity).BurningCar();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks every vehicle in the fight scene model, re-seats each passenger on the ActionPoint
        /// whose action type equals the seat key, then marks host-owned vehicles as local.
        /// </summary>
        public void ForceSyncVehicle()
        {
            FightScenePM fightSenceRemoteData = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();

            Dictionary<int, FightVehiclePM>.Enumerator frIt = fightSenceRemoteData.vehicles.GetEnumerator();
            while (frIt.MoveNext())
            {
                int uid = frIt.Current.Key;
                FightVehiclePM vehicle = frIt.Current.Value;
                CtiPlayerHandle handle = this.GetPlayer(uid);
                if (handle != null && handle.playerEntity is CtiVehicle)
                {
                    VehicleController playerController = handle.playerEntity.playerController as VehicleController;
                    ActionPoint[] seats = playerController.LinkPoints;
                    Dictionary<int, FightVehicleSeatPM>.Enumerator seatIt = vehicle.passengers.GetEnumerator();
                    while (seatIt.MoveNext())
                    {
                        // The null check sits in the loop condition, so a controller without link
                        // points just skips seating.
                        for (int i = 0; seats != null && i < seats.Length; i++)
                        {
                            ActionPoint ap = seats[i];
                            if ((int)ap.m_ActionType == seatIt.Current.Key)
                            {
                                // If the seat owner has no handle, OnEnter gets null for that
                                // seat.
                                CtiPlayerHandle passener = CtiPlayerManager.instance.GetPlayer(seatIt.Current.Value.ownerUId);
                                ap.OnEnter(passener == null ? null : passener.playerEntity.playerController);
                                break;
                            }
                        }
                    }

                    // This only promotes a vehicle to local; unlike OnEnititySyncStateChanged it
                    // never sets a vehicle back to remote.
                    int currentOwnerUId = vehicle.recentOwnerUId;
                    if (HostPlayerID == currentOwnerUId)
                    {
                        handle.playerEntity.syncState = SyncEntityState.e_Local_Entity;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the spawn context into the data attached to a vehicle entity. weaponModules keeps
        /// its default when the context list is null or empty; otherwise the list is copied into a
        /// new array.
        /// </summary>
        protected EntityAttachableData buildAttachableData(SpawnContext ctx)
        {
            EntityAttachableData data = new EntityAttachableData();
            data.rid = ctx.rid;
            data.bodyModules = ctx.bodyModules;
            if (ctx.weaponModules != null && ctx.weaponModules.Count > 0)
            {
                data.weaponModules = ctx.weaponModules.ToArray();
            }

            return data;
        }

        public CtiPlayerHandle SpawnVehicle(SpawnContext ctx)
        {
            // Spawning is idempotent per uid: a second request for a known uid returns the
            // existing handle and creates nothing.
            if (m_entityTable.ContainsKey(ctx.uid))
            {
                return m_entityTable[ctx.uid];
            }

            if (ctx.entityType == e_ActorType.e_local_player && m_hostPlayer != null)
            {
                return m_hostPlayer;
            }
            CtiAbstractPlayer spawnEntity = null;
            spawnEntity = (CtiAbstractPlayer)CtiEntityManager.instance.SpawnEX<CtiVehicle>(ctx.resPath, ctx.uid, ctx.spawnPosition, ctx.spawnViewDir, buildAttachableData(ctx));
            if (spawnEntity != null)
            {
                // For vehicles the context's entityState is read as an EVehicleState, whereas
                // SpawnPlayer reads the same field as an EPlayerState.
                spawnEntity.vehicleState = (EVehicleState)ctx.entityState;

                // Vehicle handles are created as neither host nor teammate, so UpdatePlayersAoi
                // treats them by the AOI list alone.
                CtiPlayerHandle ret = new CtiPlayerHandle(spawnEntity, false, false);
                m_entityTable.Add(ctx.uid, ret);

                if (CtiUtility.IsTitanMode())
                {
                    if (ctx.masterUid == HostPlayerID)
                    {
                        // Breadth-first walk that uses the list as a queue: the root goes first,
                        // then each child is appended, so every object in the hierarchy gets layer
                        // 31 and not just the root.
                        List<Transform> trList = new List<Transform>();
                        trList.Add(spawnEntity.cachedTrans);
                        while (trList.Count > 0)
                        {
                            Transform tr = trList[0];
                            trList.RemoveAt(0);
                            for (int i = 0; i < tr.childCount; i++)
                            {
                                trList.Add(tr.GetChild(i));
                            }

                            tr.gameObject.layer = 31;
                        }
                    }


                    TitanFootsteps titanFootsteps = ret.playerEntity.cachedTrans.GetComponent<TitanFootsteps>();
                    if (titanFootsteps != null)
                    {
                        titanFootsteps.SetPlayer(ret.playerEntity);
                    }

                    // Team membership of a vehicle follows its owner (masterUid), not the
                    // vehicle's own uid.
                    bool isMyTeam = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains(ctx.masterUid);
                    if (!isMyTeam)
                    {
                        CtiMaterialChange mtlChange = ret.playerEntity.cachedTrans.GetComponent<CtiMaterialChange>();
                        if (mtlChange != null)
                        {
                            mtlChange.ChangeMaterial(CtiMaterialChange.E_STATE.E_ONHAND);
                        }
                    }
                }
                // Broadcast after the table insert so that listeners can already resolve the uid
                // through GetPlayer.
                EventManager.instance.BroadCast(EventID.Actor_Initialized, (int)ctx.uid);
                return ret;
            }
            return null;
        }

        public CtiPlayerHandle SpawnPlayer(SpawnContext ctx)
        {
            // Same early returns as SpawnVehicle. An entityType other than local or remote player
            // leaves spawnEntity null, so the method returns null.
            if (m_entityTable.ContainsKey(ctx.uid))
            {
                return m_entityTable[ctx.uid];
            }

            if (ctx.entityType == e_ActorType.e_local_player && m_hostPlayer != null)
            {
                return m_hostPlayer;
            }
            CtiAbstractPlayer spawnEntity = null;
            if (ctx.entityType == e_ActorType.e_local_player)
            {
                spawnEntity = (CtiAbstractPlayer)CtiEntityManager.instance.Spawn<CtiLocalPlayer>(ctx.resPath, ctx.uid, ctx.spawnPosition, ctx.spawnViewDir);
            }
            else if (ctx.entityType == e_ActorType.e_remote_player)
            {
                spawnEntity = (CtiAbstractPlayer)CtiEntityManager.instance.Spawn<CtiRemotePlayer>(ctx.resPath, ctx.uid, ctx.spawnPosition, ctx.spawnViewDir);
            }

            if (spawnEntity != null)
            {
                CtiPlayerData entityData = spawnEntity.entityData as CtiPlayerData;
                // ctx.hp is applied first; for the host it is overwritten a few lines below with
                // the value from the fight player model.
                entityData.Hp = ctx.hp;

                bool isMyTeam = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains((int)ctx.uid);

                CtiPlayerHandle ret = new CtiPlayerHandle(spawnEntity, (ctx.entityType == e_ActorType.e_local_player) ? true : false, isMyTeam);

                //same frequent setting as local
                float updateFrequant = 30;

                if (ctx.entityType == e_ActorType.e_local_player)
                {
                    m_hostPlayer = ret;
                    entityData.Hp = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().hp;
                    entityData.Ep = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().energy;
                    entityData.SpeedRate = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().moveVelocityPlus;
                    // MaxEp is set only for the host; remote players keep whatever default their
                    // data has.
                    entityData.MaxEp = StaticDataManager.instance.GetFightSceneConfig().PlayerInitData.Value.CMaxEnergy;
                }
                else
                {
                    updateFrequant = 20;
                    spawnEntity.entityHandler.ClientAction = (io.dranonix.chiji_protocol.ClientAction)ctx.clientAction;
                }

                //泰坦模式修改玩家血量
                if (CtiUtility.IsTitanMode())
                {
                    // MaxHp depends on the mode, not on the actor type, so host and remote players
                    // get the same maximum.
                    entityData.MaxHp = StaticDataManager.instance.GetTitanFightConfig().PlayerInitData.Value.CInitHp;
                }
                else
                {
                    entityData.MaxHp = StaticDataManager.instance.GetFightSceneConfig().PlayerInitData.Value.CMaxHp;
                }

                spawnEntity.playerState = (EPlayerState)ctx.entityState;
                spawnEntity.gameState = ctx.gameState;
                spawnEntity.entityActivity.motionState = ctx.motionState;

                // Same test as isMyTeam; combined with the actor-type check, only remote teammates
                // enter the team list.
                bool needJudge = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains((int)ctx.uid);
                if (needJudge && ctx.entityType != e_ActorType.e_local_player)
                {
                    m_teamPlayerList.Add(ret);
                }


                ret.name = ctx.name;
                ret.nation = ctx.nation;
                // Added to the table before the broadcast so that Actor_Initialized listeners can
                // look the player up.
                m_entityTable.Add(ctx.uid, ret);

                EventManager.instance.BroadCast(EventID.Actor_Initialized, (int)ctx.uid);
                DynamicBone[] dynBones = ret.playerEntity.cachedTrans.GetComponentsInChildren<DynamicBone>();
                for (int i = 0, cnt = dynBones.Length; i < cnt; i++)
                {
                    DynamicBone dyBone = dynBones[i];
                    dyBone.m_UpdateRate = updateFrequant;
                }

                // In titan mode only players outside the host's team get the enemy body-part
                // setting.
                if (CtiUtility.IsTitanMode() && !isMyTeam)
                {
                    CtiEffectBodyPart bodyParts = ret.playerEntity.cachedTrans.GetComponentInChildren<CtiEffectBodyPart>();
                    if (bodyParts != null)
                    {
                        bodyParts.SetTitanEnemy();
                    }
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Bit flags for GetPlayers. e_IF_ALL has every bit set, so ~filter == 0 holds exactly when
        /// the caller passes e_IF_ALL.
        /// </summary>
        public enum InquireFiliter : uint
        {
            e_IF_ALL = 0xffffffff,
            e_IF_OtherPlayers = 1 << 0,
            e_IF_HostPlayer = 1 << 1,
            e_IF_OnlyAlive = 1 << 2,
        }

        public struct SpawnContext
        {
            public int rid;
            public string resPath;
            public int uid;
            public Vector3 spawnPosition;
            public Vector3 spawnViewDir;
            public int hp;
            public e_ActorType entityType;
            public string name;
            public int nation;
            public bool isBot;
            public int entityState;
            public EPlayerGameState gameState;
            public int motionState;
            public int clientAction;
            public string bodyModules;
            public List<int> weaponModules;
            /// <summary>
            /// Read only by SpawnVehicle, where it decides the titan-mode layer change and the team
            /// check.
            /// </summary>
            public int masterUid; // 车辆的所属玩家
        }

        public enum e_ActorType : int
        {
            e_local_player = 0,
            e_remote_player,
            e_vehicle,
            e_actor_robot01,
            e_actor_robot02,
        }

        /// <summary>
        /// Returns null for an unknown uid rather than throwing, so every caller null-checks the
        /// result.
        /// </summary>
        public CtiPlayerHandle GetPlayer(int uid)
        {
            if (m_entityTable.ContainsKey(uid))
            {
                return m_entityTable[uid];
            }
            return null;
        }

        /// <summary>
        /// Two lookups: collider instance ID to uid, then uid to handle. The result is null for a
        /// null or unregistered collider, or when that uid is no longer in the entity table.
        /// </summary>
        public CtiPlayerHandle GetPlayer(Collider col)
        {
            if (col != null)
            {
                int key = col.GetInstanceID();
                int uid = 0;
                if (m_collideQueryTable.TryGetValue(key, out uid))
                {
                    return GetPlayer(uid);
                }
            }
            return null;
        }

        /// <summary>
        /// Hands out the live dictionary rather than a copy, so adding or removing entries through
        /// it changes the manager's state directly.
        /// </summary>
        public Dictionary<int, CtiPlayerHandle> GetEnitityTable() { return m_entityTable; }
        public List<CtiPlayerHandle> TeamMemberList { get { return m_teamPlayerList; } }

        public delegate void ForeachCallback(CtiPlayerHandle handle);
        /// <summary>
        /// The callback must not spawn or remove players, because changing the dictionary while it
        /// is being enumerated makes the enumerator throw.
        /// </summary>
        public void Foreach(ForeachCallback cb)
        {
            if (cb != null)
            {
                Dictionary<int, CtiPlayerHandle>.Enumerator it = m_entityTable.GetEnumerator();
                while (it.MoveNext())
                {
                    cb(it.Current.Value);
                }
            }
        }

        /// <summary>
        /// With e_IF_ALL every entry is returned, host included, and the host step at the end is
        /// skipped. Otherwise the loop adds only non-host entries, including vehicles, and only
        /// when e_IF_OtherPlayers is set. The host is appended last when e_IF_HostPlayer is set.
        /// For example, filter 5 (other players, only alive) returns living non-host entries, and
        /// filter 2 returns just the host.
        /// </summary>
        public CtiPlayerHandle[] GetPlayers(uint filter = (uint)InquireFiliter.e_IF_ALL)
        {
            List<CtiPlayerHandle> ret = new List<CtiPlayerHandle>();
            Dictionary<int, CtiPlayerHandle>.Enumerator it = m_entityTable.GetEnumerator();
            while (it.MoveNext())
            {
                if (~filter == 0)
                    ret.Add(it.Current.Value);
                else
                {
                    if ((filter & (uint)InquireFiliter.e_IF_OtherPlayers) != 0 && it.Current.Key != HostPlayerID)
                    {
                        if ((filter & (uint)InquireFiliter.e_IF_OnlyAlive) != 0 && it.Current.Value.playerEntity.playerState == EPlayerState.E_PLAYER_ST_DEAD)
                            continue;
                        ret.Add(it.Current.Value);
                    }
                }
            }

            if (~filter != 0 && (filter & (uint)InquireFiliter.e_IF_HostPlayer) != 0 && HostPlayer != null)
            {
                // A host that is dead is left out only when e_IF_OnlyAlive is also set.
                if ((filter & (uint)InquireFiliter.e_IF_OnlyAlive) == 0 ||
                     HostPlayer.playerEntity.playerState != EPlayerState.E_PLAYER_ST_DEAD)
                    ret.Add(HostPlayer);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Delivers the event to every entity that has a playerEntity, then releases it; callers
        /// must not touch the event after this returns.
        /// </summary>
        public void ProcessEvent(CtiClientEvent e)
        {
            Dictionary<int, CtiPlayerHandle>.Enumerator it = m_entityTable.GetEnumerator();
            while (it.MoveNext())
            {
                CtiPlayerHandle handle = it.Current.Value;
                if (handle.playerEntity != null)
                {
                    handle.playerEntity.ProcessEvent(e);
                }
            }
            e.Release();
        }

        public void RemovePlayer(int playerUid)
        {
            if (m_entityTable.ContainsKey(playerUid))
            {
                CtiPlayerHandle tobeDelete = m_entityTable[playerUid];
                // The entity is removed by the handle's own uid, while the table is keyed by the
                // argument.
                CtiEntityManager.instance.RemoveEntity(tobeDelete.uid);
                m_entityTable.Remove(playerUid);
                m_teamPlayerList.Remove(tobeDelete);
            }
        }

        /// <summary>
        /// Destroys every entity through CtiEntityManager and clears the host slot. The collider
        /// table is left intact; only Release clears it.
        /// </summary>
        public void RemoveAllPlayers()
        {
            Dictionary<int, CtiPlayerHandle>.Enumerator it = m_entityTable.GetEnumerator();
            while (it.MoveNext())
            {
                CtiEntityManager.instance.RemoveEntity(it.Current.Value.uid);
            }
            m_teamPlayerList.Clear();
            m_entityTable.Clear();
            m_hostPlayer = null;
        }

        /// <summary>
        /// Bulk form of the per-field handlers: for each remote-player model that has a handle, it
        /// applies game status, player state and motion state. Client action is skipped for the
        /// host handle, but motion state is not, unlike OnRemotePlayerMotionStateChanged.
        /// </summary>
        public void SyncRemotePlayers()
        {
            Dictionary<int, RemoteFightPlayerPM>.Enumerator it = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.GetEnumerator();
            while (it.MoveNext())
            {
                RemoteFightPlayerPM rpd = it.Current.Value;
                CtiPlayerHandle handle = GetPlayer(rpd.uid);

                if (handle != null && handle.playerEntity != null)
                {
                    handle.playerEntity.gameState = rpd.gameStatus != 0 ? EPlayerGameState.e_PGAME_STATUS_GIVEUP : EPlayerGameState.e_PGAME_STATUS_NULL;
                    handle.playerEntity.playerState = (EPlayerState)rpd.playerState;
                    handle.playerEntity.entityActivity.motionState = rpd.playerMotionState;
                    if (!handle.isHost)
                    {
                        handle.playerEntity.entityHandler.ClientAction = (io.dranonix.chiji_protocol.ClientAction)rpd.clientAction;
                    }
                }
            }
        }

        void OnReceiveAOI(ProxyModelUpdateEvent e)
        {
            UpdatePlayersAoi();
        }

        /// <summary>
        /// Teammates are always flagged in AOI; any other entity is in AOI only if its uid appears
        /// in the scene's AOI list. For example, with aoi = [5, 9] an enemy with uid 9 is visible
        /// and one with uid 7 is not. The cost is the entity count times the AOI list length.
        /// </summary>
        public void UpdatePlayersAoi()
        {
            Google.Protobuf.Collections.RepeatedField<int> aoiset = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().aoi;
            Dictionary<int, CtiPlayerHandle>.Enumerator it = m_entityTable.GetEnumerator();
            while (it.MoveNext())
            {
                int uid = it.Current.Key;
                bool inAoi = false;
                if (it.Current.Value.IsHostTeam)
                {
                    inAoi = true;
                }
                else
                {
                    for (int i = 0; i < aoiset.Count; i++)
                    {
                        if (aoiset[i] == uid)
                        {
                            inAoi = true;
                            break;
                        }
                    }
                }

                CtiPlayerHandle handle = it.Current.Value;
                handle.playerEntity.InAOI = inAoi;
            }
        }

        /// <summary>
        /// Plays the hit effect on the target and passes it the attacker's distance. Both uids must
        /// resolve to handles, and the target must have a controller.
        /// </summary>
        void OnReceiveHit(ProxyModelUpdateEvent e)
        {
            Io.Dranonix.ChijiProtocol.Pb.HitDTO hitReport = (Io.Dranonix.ChijiProtocol.Pb.HitDTO)e.updateObj;
            Vector3 barWarningPos = Vector3.zero;
            // When c_client_trusted is set, the warning direction is unpacked from a 32-bit packed
            // value. Otherwise only y is filled from HitY, and x and z stay at zero.
            if (CtiAsyncClient.c_client_trusted)
            {
                var decompressor = new compressed_32bit_delta_postion();
                barWarningPos = decompressor.FromI32ToVector(hitReport.WarnDir);
            }
            else
            {
                barWarningPos.y = hitReport.HitY;
            }

            int uidOfDamageReciver = hitReport.Target;

            CtiPlayerHandle reciver = GetPlayer(uidOfDamageReciver);
            int uidOfDamageAttacker = hitReport.Attack;
            CtiPlayerHandle attacker = GetPlayer(uidOfDamageAttacker);
            if (reciver != null && attacker != null && reciver.playerEntity != null && reciver.playerEntity.playerController != null && attacker.playerEntity != null)
            {
                float distance = Vector3.Distance(attacker.playerEntity.cachedTrans.position, reciver.playerEntity.cachedTrans.position);
                reciver.playerEntity.playerController.PlayHitEffect(barWarningPos, distance);
            }
        }

        /// <summary>
        /// Compares the cached host hp with the new value from the model, then always stores the
        /// new value so the next comparison starts from it. A drop plays the blood effect; a drop
        /// of more than 200 also plays a hurt sound chosen by the agent's gender; and reaching zero
        /// or below clears targeting. For example, 1000 to 750 gives a delta of 250 and plays the
        /// sound, while 1000 to 900 plays only the blood effect.
        /// </summary>
        void OnReceiveHpChange(ProxyModelUpdateEvent e)
        {
            if (HostPlayer == null || HostPlayer.playerEntity == null)
            {
                return;
            }
            CtiPlayerData playerData = HostPlayer.playerEntity.entityData as CtiPlayerData;
            int curHp = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().hp;
            if (playerData.Hp > curHp)
            {
                MonoSingleton<ScreenEffectCamera>.instance.PlayBloodEffect();
                int deltaValue = playerData.Hp - curHp;

                RemoteFightPlayerPM remotePlayer = null;
                // The hurt sound needs the host's rid, which comes from the host's entry in
                // remotePlayers; if there is no entry, the sound is skipped.
                if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.ContainsKey(HostPlayerID))
                {
                    remotePlayer = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[HostPlayerID];
                }

                if (deltaValue > 200 && remotePlayer != null)
                {
                    if (StaticDataManager.instance.GetAgent(remotePlayer.rid).Gender == (int)Chiji.Role.ERoleGender.e_Male)
                    {
                        BattleSoundClipPreload.instance.PlayHurtSE(true);
                    }
                    else
                    {
                        BattleSoundClipPreload.instance.PlayHurtSE(false);
                    }
                }
                if (curHp <= 0)
                {
                    HostPlayer.playerEntity.entityTargeting.Clear();
                }
            }
            else
            {
                // Reached on any increase and also when hp is unchanged.
                EventManager.instance.BroadCast(EventID.EVT_SUCCESSFULLY_USE_MEDIC);
            }
            playerData.Hp = curHp;
        }

        /// <summary>
        /// Copies the host's energy into its data and broadcasts the medic event on every energy
        /// update, whether energy went up or down.
        /// </summary>
        void OnReceiveEpChange(ProxyModelUpdateEvent bubbleevent)
        {
            if (HostPlayer == null || HostPlayer.playerEntity == null)
            {
                return;
            }
            CtiPlayerData playerData = HostPlayer.playerEntity.entityData as CtiPlayerData;
            int curEp = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().energy;
            playerData.Ep = curEp;
            EventManager.instance.BroadCast(EventID.EVT_SUCCESSFULLY_USE_MEDIC);
        }

        /// <summary>
        /// Copies the host's moveVelocityPlus into SpeedRate; updates are ignored until the host
        /// entity exists.
        /// </summary>
        void OnReceiveSpeedChange(ProxyModelUpdateEvent bubbleevent)
        {
            if (HostPlayer == null || HostPlayer.playerEntity == null)
            {
                return;
            }
            CtiPlayerData playerData = HostPlayer.playerEntity.entityData as CtiPlayerData;
            float speed = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().moveVelocityPlus;
            playerData.SpeedRate = speed;
        }

        /// <summary>
        /// Passes the remote player's attached buff list to the entity's buff module; an entity
        /// without a buff module is skipped.
        /// </summary>
        void OnRemotePlayerBuffChanged(ProxyModelUpdateEvent e)
        {
            CtiPlayerHandle handle = GetPlayer(e.curs[0]);
            if (handle != null && handle.playerEntity != null)
            {
                RemoteFightPlayerPM remotePlayer = null;
                if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(e.curs[0], out remotePlayer))
                {
                    CtiBuffModule buffModule = handle.playerEntity.buffModule;
                    if (buffModule != null)
                    {
                        buffModule.UpdateBuffs(remotePlayer.attachedBuffEffects);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the footstep volume modifier onto the entity's actionVolume.
        /// </summary>
        void OnRemotePlayerVolumeChanged(ProxyModelUpdateEvent e)
        {
            CtiPlayerHandle handle = GetPlayer(e.curs[0]);
            if (handle != null && handle.playerEntity != null)
            {
                RemoteFightPlayerPM remotePlayer = null;
                if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(e.curs[0], out remotePlayer))
                {
                    handle.playerEntity.actionVolume = remotePlayer.footstep_VolumeModifier;
                }
            }
        }
        /// <summary>
        /// The first registration for a collider wins, and a later call with another uid for the
        /// same collider is ignored. A null collider is ignored too.
        /// </summary>
        public void RegisterCollide(Collider col, int playerUId)
        {
            if (col != null)
            {
                int key = col.GetInstanceID();
                if (!m_collideQueryTable.ContainsKey(key))
                {
                    m_collideQueryTable.Add(key, playerUId);
                }
            }
        }
    }
}
