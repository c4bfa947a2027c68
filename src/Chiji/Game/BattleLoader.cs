/*
 * Builds the client side of a battle scene once the fight data has arrived from the server.
 * StartLoad resets loading state, passes the scene id and magic position to the user-command
 * generator, and starts the Load coroutine. Load reads the fight scene and player proxy models and
 * spawns the scene in a fixed order spread across frames: players first, a bounded wait for the
 * host player, then vehicles and titans gathered into vehicleList and handed over in one event,
 * then UI, items, parcels, area objects, doors and, outside titan mode, the airplane. Incoming
 * network messages stay blocked for the whole of Load. After a successful load in a scene that is
 * not yet in battle, RequestSceneState polls the server until the scene reports START.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SA.Common;
using Google.FlatBuffers;
using EVP;
using Chiji.Util;
using Chiji.Network;
using Chiji.cache.proxy_model;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Game.Data;
using Chiji.Sound;
using Chiji.Gameplay;
using Chiji.Gameplay.Utilities;
using Chiji.Gameplay.UI;
using Chiji.Game.Entity;
using Vec3 = io.dranonix.chiji_protocol.Vec3;
using SceneState = io.dranonix.chiji_protocol.SceneState;
using Umeng;
using Io.Dranonix.ChijiProtocol.Pb;

namespace Chiji.Game
{
    /// <summary>
    /// Runs as a MonoSingleton because its loading steps are coroutines and need a live
    /// MonoBehaviour to run on.
    /// </summary>
    public class BattleLoader : MonoSingleton<BattleLoader>
    {
        /// <summary>
        /// Prefab names and resource paths used when filling spawn contexts. Vehicle and titan
        /// paths are fallbacks for when the static config gives no prefab.
        /// </summary>
        public static string LocalPlayer_pfb = "localplayer";
        public static string ooti_LocalPlayer_pfb = "ooti_localPlayer";
        public static string Remoteplayer_pfb = "remoteplayer";
        public static string titan_pfb = "ooti_robot01";
        public static string titan_path_pfb = "Exporter/Common/Vehicles/Prefab_Robot01";
        public static string vehicle_path_pfb = "Exporter/Common/Vehicles/default_vehicle";
        /// <summary>
        /// Its mbSceneStart flag is set here only when the scene is already in status 2 at the end
        /// of loading.
        /// </summary>
        public BattleState mState;
        /// <summary>
        /// Set only after a load that did not fail. RequestSceneState does nothing until this is
        /// true.
        /// </summary>
        public bool mbFinishLoad;

        /// <summary>
        /// Counts the frames spent waiting for the host player in Load. It is reset in StartLoad so
        /// that a new load gets the full 50 frames again.
        /// </summary>
        int mRetryCount;
        /// <summary>
        /// Progress steps passed to Next across StartLoad and Load are 20, 5, 10, 10, 15, 10, 10,
        /// 10 and 10, which add up to the 100 given to StartCount.
        /// </summary>
        private LoadProgress loadProgress = new LoadProgress();
        /// <summary>
        /// Shared decoder that turns the server's packed integer rotations into quaternions for
        /// players, titans and vehicles.
        /// </summary>
        private compressed_quaternion c_quat = new compressed_quaternion();
        /// <summary>
        /// Filled by SpawnVehicle and then SpawnTitan, in that order. Load clears it first and
        /// sends its contents as a single event, so titans follow vehicles in the array.
        /// </summary>
        private List<CtiPlayerManager.SpawnContext> vehicleList = new List<CtiPlayerManager.SpawnContext>();

        public void StartLoad()
        {
            // Entry point for a battle load. It must run after the fight scene proxy model exists.
            // If that model is missing, the method returns before the Load coroutine starts, so
            // nothing is spawned.
            WaitingPanel.TryClose(WaitingID.EnterLoading);

            // Switches the global game stage to loading. Load may later move it straight to battle
            // for a scene that is already running.
            CtiGameplayFramework.g_gameStage = CtiGameplayFramework.EGameStage.E_GAME_STAGE_LOADING;

            loadProgress.StartCount(100);
            Singleton<CtiFrameSync>.CreateInstance();

            mRetryCount = 0;

            FightScenePM fightScenePm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            if (fightScenePm == null)
                return;
            // sceneUUId is held as a string and parsed to long here, so a value that is not
            // numeric throws before loading starts.
            CtiUsercmdGenerator.instance.SetMagic(long.Parse(fightScenePm.sceneUUId), fightScenePm.magicPos);

            // 加载 frame_sync
            loadProgress.Next(20);

            // The first 20 progress steps are counted before any coroutine runs. Load then adds
            // the remaining 80.
            StartCoroutine(this.Load());
        }

        /// <summary>
        /// Polls the scene status until it is START. While waiting, it sends an empty packet with
        /// id 8054 and then waits 5 seconds of unscaled time, so it keeps polling even when
        /// timeScale is changed. The loop ends as soon as the proxy model reports START.
        /// </summary>
        IEnumerator RequestSceneState()
        {
            // This guard makes the coroutine a no-op if it is started before a successful load.
            if (mbFinishLoad)
            {
                // Starts at INIT so the loop body runs at least once and reads the real status.
                SceneState state = SceneState.INIT;
                while (state != SceneState.START)
                {
                    state = (SceneState)Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().sceneStatus;
                    if (state != SceneState.START)
                    {
                        Packet pkt = Packet.Empty(8054);
                        CtiBaseNetworkClient<CtiAsyncClient>.instance.Send(pkt, true);

                        yield return new WaitForSecondsRealtime(5);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the global jump and swim tuning before any player is spawned. A negative scene uid
        /// takes the values from the static fight config. Any other uid, zero included, takes them
        /// from the server's battleConf.
        /// </summary>
        void PrepareData()
        {
            // 非公平对战，场景的数据
            if ((int)CtiUtility.s_cur_fight_scene_uid < 0)
            {
                io.dranonix.chiji.fbs.FightConfig fconfig = Singleton<StaticDataManager>.instance.GetFightSceneConfig();
                // Swim speeds come from the nested player-initial-data table, while jump impulses
                // and swim height come from the fight config itself.
                io.dranonix.chiji.fbs.PlayerInitialData PlayerInitData = (io.dranonix.chiji.fbs.PlayerInitialData)fconfig.PlayerInitData;
                CtiUtility.c_anti_jump_impluse = fconfig.ClientAntiJumpImpluse;
                CtiUtility.c_jump_impluse = fconfig.ClientJumpImpluse;
                CtiUtility.c_sprint_jump_impluse = fconfig.ClientSprintJumpImpluse;

                CtiUtility.c_swim_forward_vel = PlayerInitData.CSwimForwardSpeed;
                CtiUtility.c_swim_backward_vel = PlayerInitData.CSwimBackwardSpeed;
                CtiUtility.c_swim_horizontal_vel = PlayerInitData.CSwimHorizontalSpeed;
                CtiUtility.c_swim_height = fconfig.SwimHeight;
            }
            else  //1v1 的时候配置
            {
                FightScenePM fightScenePm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
                // battleConf holds values in thousandths and the float division scales them. For
                // example, a CSwimHeight of 1500 becomes 1.5f.
                CtiUtility.c_swim_backward_vel = fightScenePm.battleConf.CSwimBackwardSpeed / 1000.0f;
                CtiUtility.c_swim_forward_vel = fightScenePm.battleConf.CSwimForwardSpeed / 1000.0f;
                CtiUtility.c_swim_horizontal_vel = fightScenePm.battleConf.CSwimHorizontalSpeed / 1000.0f;
                CtiUtility.c_swim_height = fightScenePm.battleConf.CSwimHeight / 1000.0f;
                CtiUtility.c_jump_impluse = fightScenePm.battleConf.CJumpImpluse / 1000.0f;
                CtiUtility.c_sprint_jump_impluse = fightScenePm.battleConf.CSprintJumpImpluse / 1000.0f;
                CtiUtility.c_anti_jump_impluse = fightScenePm.battleConf.CAntiJumpImpluse / 1000.0f;
            }
        }

        // 使用协程 分批加载 资源
        IEnumerator Load()
        {
            // Held true until the last line of Load, which is reached on both the success and the
            // failure path. Messages that arrive during spawning therefore do not act on
            // half-built scene objects.
            CtiBaseNetworkClient<CtiAsyncClient>.instance.blockIncomingMessage = true;

            // 加载 音效资源
            BattleSoundClipPreload.instance.Preload();

            // 加载 战斗资源
            BattlePrefabPreload.instance.Preload();

            // 加载 其他模式
            loadProgress.Next(5);

            // A plain value such as 1 makes Unity resume the coroutine on the next frame. This
            // spreads the preload work and the spawning over separate frames.
            yield return 1;

            // Must run before SpawnPlayer so the movement constants are in place when the player
            // entities are created.
            PrepareData();

            // Creates the ground material manager only if one does not already exist, so a second
            // load does not add a duplicate.
            if (!MonoSingleton<GroundMaterialManager>.HasInstance())
            {
                GameObject ground_material_mgr = ResourceManager.instance.GetPrefab("Exporter/Common/Vehicles/cti_Ground_Material_Manager");
                Object.Instantiate(ground_material_mgr);
            }
            // Titan mode uses its own footstep database. Either prefab is instantiated on every
            // load.
            string footstepStr = CtiUtility.IsTitanMode() ? "Exporter/Common/SceneDesign/FootstepDatabase_titan" :
                "Exporter/Common/SceneDesign/FootstepDatabase";
            GameObject footstep = ResourceManager.instance.GetPrefab(footstepStr);
            Object.Instantiate(footstep);

            // 加载 player
            yield return SpawnPlayer();

            // Yielding an IEnumerator runs SpawnPlayer to its end before this wait begins. The
            // host player is then given up to 50 end-of-frame checks to become valid.
            while (!CtiUtility.IsHostPlayerValid() && mRetryCount < 50)
            {
                mRetryCount++;
                yield return new WaitForEndOfFrame();
            }
            // Failure is decided by the counter alone. On failure, a confirm box offers a return
            // to the lobby and none of the later spawning runs.
            bool isFailure = mRetryCount >= 50;
            if (isFailure)
            {
                MessageBox.Show(19059, 18009, EMsgBtnType.Confirm, OnReturnToLobby);
            }
            else
            {
                // Cleared so vehicles from an earlier load are not sent again. SpawnVehicle and
                // SpawnTitan only append to this list.
                vehicleList.Clear();

                // 加载 vehicle
                yield return SpawnVehicle();

                loadProgress.Next(10);

                // 加载 robot
                if (CtiUtility.IsTitanMode())
                {
                    yield return SpawnTitan();
                }

                loadProgress.Next(10);

                // Vehicles and titans go to the gameplay framework as one event with id 101. No
                // event is sent when the list is empty.
                if (vehicleList.Count > 0)
                {
                    // The event is fetched from a reference pool and released right after
                    // ProcessEvent, so the framework must not keep this instance.
                    CtiClientEvent e = Singleton<SmartReferencePool>.instance.Fetch<CtiClientEvent>(32, 4);
                    e.eventID = 101;
                    e.Set("vehicles", vehicleList.ToArray());
                    CtiGameplayFramework.instance.ProcessEvent(e);
                    e.Release();
                }

                // UI is created after vehicles and titans are spawned and before items and
                // parcels.
                yield return SpawnBattleUI();
                loadProgress.Next(15);

                // 加载 spwanItems
                yield return SpawnItem();
                loadProgress.Next(10);

                // 加载 airDrop
                yield return SpawnParcel();
                loadProgress.Next(10);

                // 加载 3个unit剩余的
                yield return SpawnOthers();
                loadProgress.Next(10);

                // 加载 门
                ResetDoors();
                loadProgress.Next(10);

                // 加载 飞机
                if (!CtiUtility.IsTitanMode())
                {
                    yield return SpawnAirPlane();
                }

                // 观战状态
                if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().sceneStatus == 2)
                {
                    this.mState.mbSceneStart = true;
                    CtiGameplayFramework.g_gameStage = CtiGameplayFramework.EGameStage.E_GAME_STAGE_BATTLE;
                }
            }

            // Analytics events are sent only for a positive scene uid, and they are sent whether
            // or not loading failed.
            if ((int)CtiUtility.s_cur_fight_scene_uid > 0)
            {
                MonoSingleton<AdjustCtrl>.instance.TrackEvent("fgwj8k");
                MonoSingleton<AdjustCtrl>.instance.TrackEvent("neqlxi");
                Umeng.Analytics.Event("LoadingEnd");
            }

            if (!isFailure)
            {
                // Set before RequestSceneState is started, because that coroutine checks this flag
                // before doing anything.
                mbFinishLoad = true;
                if ((int)CtiUtility.s_cur_fight_scene_uid < 0)
                {
                    // Newbie-guide mode with a negative scene uid broadcasts the end-of-loading
                    // guide event, but only while the saved guide progress is still 0.
                    if (CtiDedicateServer.instance.g_fightMode == FightMode.NewbieGuide)
                    {
                        bool openGuide = Singleton<SettingManager>.instance.GetEnum(ESettingType.GuideProgress) == 0;
                        if (openGuide)
                            Singleton<EventManager>.instance.BroadCast(EventID.EVT_END_LOADING_NEWBIE_GUIDE);
                    }
                }
                else
                {
                    // Scenes with a non-negative uid that are not yet in battle poll the server
                    // until the scene starts.
                    if (CtiGameplayFramework.g_gameStage != CtiGameplayFramework.EGameStage.E_GAME_STAGE_BATTLE)
                        StartCoroutine(this.RequestSceneState());
                }
            }

            CtiBaseNetworkClient<CtiAsyncClient>.instance.blockIncomingMessage = false;
        }

        /// <summary>
        /// Confirm callback for the load-failure message box. It leaves the battle by moving the
        /// game state machine to the lobby state.
        /// </summary>
        void OnReturnToLobby()
        {
            MonoSingleton<GameManager>.instance.stateMachine.ChangeState(EStateType.LobbyState);
        }

        /// <summary>
        /// Builds spawn contexts for the local player and the remote players and sends them to the
        /// framework in one event with id 100. The local player always sits at index 0.
        /// UpdatePlayersAoi runs even when either proxy model is missing and no event is sent.
        /// </summary>
        IEnumerator SpawnPlayer()
        {
            CtiPlayerManager.SpawnContext actor;

            FightPlayerPM playerPm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();
            FightScenePM pm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            if (pm != null && playerPm != null)
            {
                CtiClientEvent ce = Singleton<SmartReferencePool>.instance.Fetch<CtiClientEvent>(32, 4);
                ce.eventID = 100;

                List<CtiPlayerManager.SpawnContext> players = new List<CtiPlayerManager.SpawnContext>();

                // Player Add Local playerPm first
                actor = new CtiPlayerManager.SpawnContext();
                actor.resPath = ooti_LocalPlayer_pfb;
                actor.entityType = CtiPlayerManager.e_ActorType.e_local_player;
                actor.uid = playerPm.uid;
                // Outside titan mode, the local player starts at the origin facing forward. In
                // titan mode, the loop below replaces these with the server position.
                actor.spawnPosition = Vector3.zero;
                actor.spawnViewDir = Vector3.forward;
                actor.rid = playerPm.rid;
                RemoteFightPlayerPM remotePlayerPm;
                if (pm.remotePlayers.TryGetValue(actor.uid, out remotePlayerPm))
                {
                    actor.name = remotePlayerPm.nickname;
                    actor.nation = remotePlayerPm.nation;
                    actor.entityState = remotePlayerPm.playerState;
                    // Any non-zero gameStatus is mapped to the give-up state. Only 0 maps to the
                    // null state.
                    actor.gameState = remotePlayerPm.gameStatus == 0 ? EPlayerGameState.e_PGAME_STATUS_NULL : EPlayerGameState.e_PGAME_STATUS_GIVEUP;
                    actor.motionState = remotePlayerPm.playerMotionState;
                    actor.clientAction = remotePlayerPm.clientAction;
                }
                players.Add(actor);

                // Player add remote player
                foreach (var item in pm.remotePlayers)
                {
                    RemoteFightPlayerPM rp = item.Value;

                    // remotePlayers also holds the local player's own entry. That entry is used to
                    // update actor instead of adding a duplicate remote player.
                    if (actor.uid == rp.uid)
                    {
                        if (CtiUtility.IsTitanMode())
                        {
                            // pos is a FlatBuffers-encoded Vec3 in a byte array, and quat is a
                            // packed integer decoded by c_quat. The view direction is the rotated
                            // forward vector.
                            Vec3 pos_data = Vec3.GetRootAsVec3(new ByteBuffer(rp.pos));
                            actor.spawnPosition = new Vector3(pos_data.X, pos_data.Y, pos_data.Z);
                            Quaternion q = c_quat.FromI32ToQuaternion(rp.quat);
                            actor.spawnViewDir = q * Vector3.forward;
                        }

                        // update master info
                        players[0] = actor;
                    }
                    else
                    {
                        // Outside titan mode, remote players whose playerState is 0 get no spawn
                        // context and are left out of the event.
                        if (!CtiUtility.IsTitanMode() && rp.playerState == 0)  //非钛使模式下状态为0则不加载
                            continue;

                        CtiPlayerManager.SpawnContext remoteActor = new CtiPlayerManager.SpawnContext();
                        remoteActor.resPath = Remoteplayer_pfb;
                        remoteActor.entityType = CtiPlayerManager.e_ActorType.e_remote_player;
                        remoteActor.uid = rp.uid;
                        remoteActor.rid = rp.rid;

                        if (CtiUtility.IsTitanMode())
                        {
                            Vec3 pos_data = Vec3.GetRootAsVec3(new ByteBuffer(rp.pos));
                            remoteActor.spawnPosition = new Vector3(pos_data.X, pos_data.Y, pos_data.Z);

                            Quaternion q = c_quat.FromI32ToQuaternion(rp.quat);
                            remoteActor.spawnViewDir = q * Vector3.forward;
                        }
                        else
                        {
                            // Outside titan mode, remote players also start at the origin facing
                            // forward.
                            remoteActor.spawnPosition = Vector3.zero;
                            remoteActor.spawnViewDir = Vector3.forward;
                        }

                        remoteActor.name = rp.nickname;
                        remoteActor.nation = rp.nation;
                        remoteActor.entityState = rp.playerState;
                        remoteActor.gameState = rp.gameStatus == 0 ? EPlayerGameState.e_PGAME_STATUS_NULL : EPlayerGameState.e_PGAME_STATUS_GIVEUP;
                        remoteActor.motionState = rp.playerMotionState;
                        remoteActor.clientAction = rp.clientAction;

                        players.Add(remoteActor);
                    }
                }

                ce.Set("players", players.ToArray());
                CtiGameplayFramework.instance.ProcessEvent(ce);
                ce.Release();
            }
            CtiPlayerManager.instance.UpdatePlayersAoi();
            yield return 1;
        }

        /// <summary>
        /// Adds one robot spawn context to vehicleList for each remote player, using that player's
        /// spawnTitan data. masterUid links the robot to its owner's uid.
        /// </summary>
        IEnumerator SpawnTitan()
        {
            FightScenePM pm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            if (pm != null && pm.remotePlayers != null)
            {
                foreach (var item in pm.remotePlayers)
                {
                    CtiPlayerManager.SpawnContext actor;
                    TitanPM t_pm = item.Value.spawnTitan;
                    actor = new CtiPlayerManager.SpawnContext();

                    io.dranonix.chiji.fbs.TitanInfo info = new io.dranonix.chiji.fbs.TitanInfo();
                    // Looks up static titan data by rid. The prefab path falls back to
                    // titan_path_pfb when no resource entry or game prefab name is given.
                    Singleton<StaticDataManager>.instance.getTitanInfo((int)t_pm.rid, out info);

                    string path_ = titan_path_pfb;
                    if (info.Res.HasValue && !string.IsNullOrEmpty(info.Res.Value.GamePrefab))
                    {
                        path_ = info.Res.Value.GamePrefab;
                    }
                    actor.resPath = path_;

                    actor.entityType = CtiPlayerManager.e_ActorType.e_actor_robot01;
                    actor.uid = t_pm.uid;
                    actor.rid = t_pm.rid;
                    actor.masterUid = item.Value.uid;
                    actor.weaponModules = new List<int>();
                    // Copies the weapon module ids into a fresh list, so the spawn context does
                    // not share the proxy model's list.
                    for (int i = 0; i < t_pm.weaponModules.Count; i++)
                    {
                        actor.weaponModules.Add(t_pm.weaponModules[i]);
                    }
                    // Position, direction and state are used only when the titan is active and
                    // also listed in pm.vehicles under its uid. The state then comes from that
                    // vehicle entry, while the position and rotation come from the titan data.
                    // Otherwise the robot gets state 0 at the origin facing forward.
                    if (t_pm.isActive)
                    {
                        FightVehiclePM v;
                        if (pm.vehicles.TryGetValue(t_pm.uid, out v))
                        {
                            actor.entityState = v.vehicleState;

                            Vec3 pos_data = Vec3.GetRootAsVec3(new ByteBuffer(t_pm.pos));
                            actor.spawnPosition = new Vector3(pos_data.X, pos_data.Y, pos_data.Z);

                            Quaternion q = c_quat.FromI32ToQuaternion(t_pm.quat);
                            actor.spawnViewDir = q * Vector3.forward;
                        }
                        else
                        {
                            actor.entityState = 0;
                            actor.spawnPosition = Vector3.zero;
                            actor.spawnViewDir = Vector3.forward;
                        }
                    }
                    else
                    {
                        actor.entityState = 0;
                        actor.spawnPosition = Vector3.zero;
                        actor.spawnViewDir = Vector3.forward;
                    }

                    vehicleList.Add(actor);
                }
            }

            yield return 1;
        }

        /// <summary>
        /// Adds one spawn context to vehicleList for each vehicle in the fight scene. A vehicle is
        /// skipped when its rid has no static VehicleInfo entry.
        /// </summary>
        IEnumerator SpawnVehicle()
        {
            FightScenePM pm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            if (pm != null && pm.vehicles != null)
            {
                foreach (var item in pm.vehicles)
                {
                    FightVehiclePM v = item.Value;
                    io.dranonix.chiji.fbs.VehicleInfo info = new io.dranonix.chiji.fbs.VehicleInfo();

                    if (Singleton<StaticDataManager>.instance.getVehicleInfo((int)v.rid,out info))
                    {
                        CtiPlayerManager.SpawnContext actor = new CtiPlayerManager.SpawnContext();
                        // An empty Path in the static data falls back to the default vehicle
                        // prefab. The rid is taken from the static entry rather than from the
                        // proxy model.
                        actor.resPath = string.IsNullOrEmpty(info.Path) ? vehicle_path_pfb : info.Path;
                        actor.entityType = CtiPlayerManager.e_ActorType.e_vehicle;
                        actor.uid = v.uid;
                        actor.entityState = v.vehicleState;
                        actor.rid = info.Rid;                        

                        Vec3 pos_data = Vec3.GetRootAsVec3(new ByteBuffer(v.pos));
                        actor.spawnPosition = new Vector3(pos_data.X, pos_data.Y, pos_data.Z);

                        // Vehicles store their rotation in dir. The decoded quaternion applied to
                        // forward gives the facing direction.
                        Quaternion q = c_quat.FromI32ToQuaternion(v.dir);
                        actor.spawnViewDir = q * Vector3.forward;

                        vehicleList.Add(actor);
                    }
                }
            }
            yield return 1;
        }

        /// <summary>
        /// Spawns the world items listed in the fight scene, then the bullets that belong to
        /// firearms, then, in titan mode, three fixed items.
        /// </summary>
        IEnumerator SpawnItem()
        {
            FightScenePM pm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
          
            var itemManager = Singleton<ItemDataManager>.instance;
            if (pm != null)
            {
                foreach (var kv in pm.spawnItems)
                {
                    int _Uid = kv.Key;
                    SpawnItemPM spawnPM = kv.Value;

                    // An item without position bytes is placed from its spawn context, found by
                    // uid. Its bullets are spawned at that context's position and transform when
                    // the context exists and bullet uids are present.
                    if (spawnPM.pos == null || spawnPM.pos.Length == 0)
                    {
                        var ctx = itemManager.GetSpawnItemCtx(_Uid);

                        // Items whose uid is zero or negative are not spawned on this path, though
                        // their bullets still can be.
                        if (_Uid > 0)
                            itemManager.SpawnItem(_Uid, spawnPM.rid, spawnPM.count);

                        if (ctx != null && spawnPM.bulletUIds != null && spawnPM.bulletUIds.Count > 0)
                            itemManager.SpawnBullet(spawnPM.bulletUIds, spawnPM.rid, ctx.pos, ctx.itemSpawnTrm);
                    }
                    else
                    {
                        // An item with position bytes is decoded as a FlatBuffers Vec3 and spawned
                        // at that exact world position.
                        Vec3 pos_data = Vec3.GetRootAsVec3(new ByteBuffer(spawnPM.pos));
                        Vector3 pos = new Vector3(pos_data.X, pos_data.Y, pos_data.Z);
                        itemManager.SpawnItem(_Uid, spawnPM.rid,spawnPM.count, pos);
                    }
                }

                if (pm.spawnBullets.Bullets != null)
                {
                    // The count is read once, into i, and the loop walks indices 0 to i-1.
                    for (int i = pm.spawnBullets.Bullets.Count, _ = 0; _ < i; _++)
                    {
                        Io.Dranonix.ChijiProtocol.Pb.BulletItemDTO bullet = pm.spawnBullets.Bullets[(int)_];
                        // Each bullet group is placed at its firearm's spawn context. If no
                        // context is found for the firearm uid, the error is logged and the group
                        // is skipped.
                        var ctx = itemManager.GetSpawnItemCtx(bullet.FirearmUId);
                        if (ctx == null)
                        {
                            Debug.LogError("Can't Find Firearms Uid when Spawn bullet: " + bullet.FirearmUId);
                        }
                        else if (bullet.BulletUIds != null && bullet.BulletUIds.Count > 0)
                            itemManager.SpawnBulletRid(bullet.BulletUIds, bullet.BulletRId, ctx.pos, ctx.itemSpawnTrm);
                    }
                }
            }
            if (CtiUtility.IsTitanMode())
            {
                // These fixed items use hard-coded uids and rids and are added in titan mode even
                // when the scene proxy model is missing.
                itemManager.SpawnItem(90001, 15007, 1);  //电容炸弹
                itemManager.SpawnItem(90002, 15008, 1);  //钛使切割器
                itemManager.SpawnItem(90003, 15009, 1);  //粒子炮
            }

            yield return 1;
        }

        /// <summary>
        /// Creates helper objects that every battle needs: the grenade trajectory object and the
        /// screen effect camera, plus area objects that depend on the mode.
        /// </summary>
        IEnumerator SpawnOthers()
        {
            // 手雷弹道
            GameObject grenedePathPrefab = ResourceManager.instance.GetPrefab("Exporter/Common/other/GrenedePath");
            GameObject grenedePath = Object.Instantiate(grenedePathPrefab);
            // The prefab is instantiated without this script, and the GrenedePath component is
            // added at runtime.
            GrenedePath grenedePathScript = grenedePath.AddComponent<GrenedePath>();

            // 震屏特效
            MonoSingleton<ScreenEffectCamera>.CreateInstance(false);

            // 钛使警戒区
            if (CtiUtility.IsTitanMode())
            {
                GameObject retreatAreaObj = new GameObject("retreatArea");
                retreatAreaObj.AddComponent<CtiRetreatArea>();
            }
            else
            {
                GameObject damageArea = new GameObject("damageArea");
                // Only the damage area is stored on the framework. The bomb area object exists in
                // the scene with no reference kept here.
                CtiGameplayFramework.instance.m_damageArea = damageArea.AddComponent<CtiDamageArea>();

                GameObject bombArea = new GameObject("bombArea");
                bombArea.AddComponent<CtiBombArea>();
            }

            yield return 1;
        }

        /// <summary>
        /// Spawns each parcel with count 1 at its decoded position. Airdrop parcels are moved onto
        /// the terrain first.
        /// </summary>
        IEnumerator SpawnParcel()
        {
            FightScenePM pm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            if (pm != null)
            {
                foreach (var kv in pm.spawnParcels)
                {
                    int _Uid = kv.Key;
                    SpawnParcelPM p = kv.Value;

                    Vec3 pos_data = Vec3.GetRootAsVec3(new ByteBuffer(p.pos));
                    Vector3 pos = new Vector3(pos_data.X, pos_data.Y, pos_data.Z);
                    if (p.rid == CtiPackageData.mAirDropRid)
                    {
                        // An airdrop is snapped to the terrain height and then raised by half its
                        // size, so the package rests on the ground instead of sinking into it.
                        pos = CommonUtility.GetTerrainPosition(pos, 3);
                        pos.y += CtiPackageBase.mfAirDropHalfSize;

                        ItemEntity item = Singleton<ItemDataManager>.instance.SpawnItem(_Uid, p.rid, 1, pos);

                        CtiPackageBase package = item as CtiPackageBase;
                        // OnCompleteAirSupply is called only when the spawned entity really is a
                        // CtiPackageBase. Other item types are left as spawned.
                        if (package != null)
                            package.OnCompleteAirSupply();
                    }
                    else
                    {
                        Singleton<ItemDataManager>.instance.SpawnItem(_Uid, p.rid, 1, pos);
                    }
                }
            }

            yield return 1;
        }

        /// <summary>
        /// Creates the battle panels in three batches with a frame between each, so window creation
        /// is spread over frames.
        /// </summary>
        IEnumerator SpawnBattleUI()
        {
            // 此处常用UI，需要预加载
            BattleMainPanel.CreateWindow();

            // The first-guide panel is created only in newbie-guide mode with a negative scene
            // uid, the same condition Load uses for the guide broadcast.
            if ((int)CtiUtility.s_cur_fight_scene_uid < 0 && CtiDedicateServer.instance.g_fightMode == FightMode.NewbieGuide)
                FirstGuidePanel.CreateWindow();

            yield return 1;

            PackPanel.CreateWindow();

            yield return 1;

            SettingPanel.CreateWindow(SettingPanel.EType.Battle);

            // 顶部UI
            BattleTopPanel.CreateWindow();

            if (!CtiUtility.IsTitanMode())
            {
                TeamNamePanel.CreateWindow();  // 显示小队名
            }

            // 新版支援标记
            BattleSupportPanel.CreateWindow();

            // 非常用UI，独立开来
            BattleInfoPanel.CreateWindow();
           
            yield return 1;
        }

        /// <summary>
        /// Applies the server's door states. Each door's status is recorded in the previous-status
        /// map the first time it is seen, and an existing entry is never overwritten. Every door
        /// with a non-zero status is opened.
        /// </summary>
        void ResetDoors()
        {
            FightScenePM pm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            foreach (var item in pm.doors)
            {
                if (!Singleton<CtiDoorManager>.instance.mDoorPrevStatusMap.ContainsKey(item.Key))
                    Singleton<CtiDoorManager>.instance.mDoorPrevStatusMap.Add(item.Key, item.Value);

                // Status 0 leaves the door as it is in the scene. Any other value is passed to
                // OpenDoor as the open state.
                if (item.Value != 0)
                {
                    Singleton<CtiDoorManager>.instance.OpenDoor(item.Key, item.Value, false);
                }
            }
        }
       
        /// <summary>
        /// Creates the airplane only for a positive scene uid and only while the host player has
        /// not yet spawned. The CtiAirPlane component is stored on the framework as m_airplane.
        /// </summary>
        IEnumerator SpawnAirPlane()
        {
            if ((int)CtiUtility.s_cur_fight_scene_uid > 0)
            {
                FightScenePM pm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
                if(!pm.isHostPlayerSpawned)
                {
                    // The prefab is loaded by path, instantiated and renamed to "airplane".
                    GameObject source = Object.Instantiate(ResourceManager.instance.GetPrefab("exporter/common/sharedprefab/feiji")) as GameObject;
                    source.name = "airplane";
                    CtiGameplayFramework.instance.m_airplane = source.AddComponent<CtiAirPlane>();
                }
            }
            yield return 1;
        }
    }
}
