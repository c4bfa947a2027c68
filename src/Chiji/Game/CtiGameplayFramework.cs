/*
 * Bridges server-side proxy-model updates and local game modes to the in-scene battle objects:
 * players, vehicles, items, parcels, air drops, grenades, titans and bullets. A single persistent
 * instance is created in Awake, caches manager singletons in Init, and only subscribes its
 * proxy-model handlers when an initial-game event reaches ProcessEvent; Uninit removes those
 * subscriptions again. Proxy-model callbacks either act directly on item and player managers or
 * wrap their data in pooled CtiClientEvent objects and feed them back through ProcessEvent, so
 * room changes and scripted events share one dispatch path. Update ticks statistics, dead-player
 * checks, bullets and a delayed player-removal queue, while FixedUpdate drives an offline local
 * gameplay if one is active.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using SA.Common.Pattern;
using SA.Common;
using System.Collections.Generic;
using io.dranonix.chiji_protocol;
using Chiji.Network;
using Chiji.Util;
using Chiji.Game.Data;
using Io.Dranonix.CommonProtocol.Pb;
using Io.Dranonix.ChijiProtocol.Pb;
using Vec3 = io.dranonix.chiji_protocol.Vec3;

namespace Chiji.Game {

    /// <summary>
    /// Game-wide singleton component; the static instance, the static game stage and the
    /// delayed-removal lists are the state shared by the event handlers below.
    /// </summary>
    public class CtiGameplayFramework : MonoBehaviour {
        /// <summary>
        /// Event IDs carried by CtiClientEvent.eventID; ProcessEvent compares them after casting to
        /// long, so the numeric values must stay in sync with whatever raises these events.
        /// </summary>
        public enum EClientGameplayEvent {
            e_ClientGameplayEvt_SpawnPlayers = 100,
            e_ClientGameplayEvt_SpawnVehicles = 101,
            e_ClientGameplayEvt_InitalGame = 102,
            e_ClientGameplayEvt_PlayerEnterRoom = 103,
            e_ClientGameplayEvt_PlayerLeaveRoom = 104,
            e_ClientGameplayEvt_EndGame = 105,
            e_ClientGameplayEvt_SyncReconnectionData = 106,
            e_ClientGameplayEvt_AddBullet = 107,
        }
        /// <summary>
        /// Client-side stage of the whole app; UNKNOWN is pinned to -1 so the remaining stages
        /// count up from 0.
        /// </summary>
        public enum EGameStage
        {
            E_GAME_STAGE_UNKNOWN = -1,
            E_GAME_STAGE_LOGIN,
            E_GAME_STAGE_CHARACTER_CREATION,
            E_GAME_STAGE_LOBBY,
            E_GAME_STAGE_MATCH,
            E_GAME_STAGE_LOADING,
            E_GAME_STAGE_BATTLE,
        }

        /// <summary>
        /// Set only on the instance that won the singleton race in Awake, so Start runs Init on
        /// that instance alone.
        /// </summary>
        private bool doInit = false;

        /// <summary>
        /// Stored statically so it is readable before or without an instance; written through
        /// g_gameStage so listeners get notified.
        /// </summary>
        private static EGameStage s_gameStage;

        private static CtiGameplayFramework s_instance = null;

        public CtiAirPlane m_airplane;
        public Chiji.Gameplay.CtiDamageArea m_damageArea;
        public CtiAirdropSmoke m_airdropSmoke;

        /// <summary>
        /// Starts true, so reconnection sync in ProcessEvent does nothing until something sets
        /// isGameEnd to false.
        /// </summary>
        private bool m_isGameEnd = true;
        private CtiStatisticUtil m_statUtil;

        /// <summary>
        /// Non-null only while an offline/local gameplay mode is running; gameTime, realGameTime,
        /// FixedUpdate and the offline init path all check it.
        /// </summary>
        private Gameplay.ILocalGameplay m_gameplayLocally;

        /// <summary>
        /// Created only in titan mode during game init; Update ticks it and Uninit releases it.
        /// </summary>
        private Weapon.CtiBulletSystem m_bulletSystem;
        /// <summary>
        /// Players who left the room but are kept alive until their timeout expires; entries are
        /// unique per uid because ProcessEvent checks before adding.
        /// </summary>
        private List<PlayerDelayRemovalContext> m_playerRemovalList = new List<PlayerDelayRemovalContext>();
        /// <summary>
        /// Scratch list reused every Update to collect expired entries, so the main list is not
        /// modified while being walked.
        /// </summary>
        private List<PlayerDelayRemovalContext> m_playerRemovalSwapList = new List<PlayerDelayRemovalContext>();
        
        /// <summary>
        /// Counts Update calls since this component started; it is never reset here.
        /// </summary>
        public long miFrameCount = 0L;

        // public member

        public static CtiGameplayFramework instance
        {
            get { return s_instance; }
        }

        public bool isGameEnd
        {
            set
            { 
                // No side effects: changing this flag only gates the reconnection-sync branch of
                // ProcessEvent.
                m_isGameEnd = value;
            }

            get { return m_isGameEnd; }
        }

        public static EGameStage g_gameStage
        {
            set
            {
                // Every assignment broadcasts GameStage_Changed, even when the new stage equals
                // the old one.
                s_gameStage = value;
                Gameplay.Utilities.EventManager.instance.BroadCast<EGameStage>(EventID.GameStage_Changed, s_gameStage);
            }
            get
            {
                return s_gameStage;
            }
        }

        // --- public member
        public void EnterGuideGame()
        {
            // Clones the shared default context so setting the tutorial id does not alter
            // defaultCtx for later local games.
            var ctx = Gameplay.CtiLocalGameplayContext.defaultCtx.Clone();
            // Fixed tutorial id used for the guide game.
            ctx.tutorialInfoID = 900001;
            this.EnterLocalGame<CtiGuideGameplay>(ctx, null);
        }

        /// <summary>
        /// Starts an offline game mode of type T; cb is handed to the factory unchanged.
        /// </summary>
        public void EnterLocalGame<T>(Gameplay.CtiLocalGameplayContext ctx, Gameplay.CtiLocalGameplayFactory.initializer cb = null) where T : Gameplay.CtiBaseLocalGameplay
        {
            // Only one local gameplay may run at a time; a second call is silently ignored until
            // Uninit clears the field.
            if (m_gameplayLocally != null) return;

            // If the factory returns null, nothing is entered and m_gameplayLocally stays null, so
            // another attempt is possible later.
            m_gameplayLocally = Gameplay.CtiLocalGameplayFactory.Create(typeof(T), cb);

            if (m_gameplayLocally != null)
                m_gameplayLocally.EnterGame(ctx);
        }

        void Awake()
        {
            // First instance wins and survives scene loads; later ones are discarded.
            if (s_instance == null)
            {
                s_instance = this;
                doInit = true;

                DontDestroyOnLoad(gameObject);
            }
            else
            {
                // Destroys only this component, not its GameObject; its doInit stays false so
                // Start will not run Init, and its OnDestroy runs Uninit with all cached managers
                // still null.
                GameObject.Destroy(this);
            }
        }

        /// <summary>
        /// Runs as a coroutine, yielding once after initialisation.
        /// </summary>
        IEnumerator Start()
        {
            if (doInit)
            {
                Init();
                doInit = false;
            }

            yield return null;
        }

        /// <summary>
        /// Battle clock in whatever unit the clients report; online when a fight scene uid is set,
        /// otherwise from the local gameplay, and 0 when neither exists.
        /// </summary>
        public int gameTime 
        {
            get 
            {
                // A positive fight scene uid marks a networked battle; zero or negative falls back
                // to local time.
                if (CtiUtility.s_cur_fight_scene_uid > 0)
                {
                    return CtiAsyncClient.instance.gameTime;
                }
                else
                {
                    return m_gameplayLocally != null ? m_gameplayLocally.gameTime : 0;
                }
            }
        }

        /// <summary>
        /// Same source selection as gameTime, but for the real-time clock.
        /// </summary>
        public int realGameTime
        {
            get 
            {
                if (CtiUtility.s_cur_fight_scene_uid > 0)
                {
                    return CtiAsyncClient.instance.realGameTime;
                }
                else
                {
                    return m_gameplayLocally != null ? m_gameplayLocally.realGameTime : 0;
                }
            }
        }

        // private member
        PhysX.CtiPhysics mCtiPhysics;
        ProxyModelManager mProxyModelManager;
        Player.CtiPlayerManager mPlayerManager;

        /// <summary>
        /// Caches manager singletons used by the handlers below and starts loading resident asset
        /// bundles; handler subscription happens later, in the initial-game event.
        /// </summary>
        void Init()
        {
            mCtiPhysics = PhysX.CtiPhysics.instance();
            mProxyModelManager = ProxyModelManager.instance;
            mPlayerManager = Player.CtiPlayerManager.instance;
            m_statUtil = CtiStatisticUtil.instance;

            StartCoroutine(ResourceManager.instance.LoadResidentAssetBundles());
        }

        /// <summary>
        /// Tears down the battle: unsubscribes handlers, releases players, leaves local gameplay
        /// and frees bullets; safe to reach with null managers because each block checks first.
        /// </summary>
        public void Uninit()
        {
            if (mProxyModelManager != null)
            {
                // These ten key/handler pairs must mirror the subscriptions made in the
                // initial-game branch of ProcessEvent, or stale handlers keep firing.
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22006].BubbleEventHandler -= OnPlayerEnterOrLeaveRoom;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22055].BubbleEventHandler -= OnItemSpawnOrPickUp;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22079].BubbleEventHandler -= OnParcelSpawnOrPickUp;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22087].BubbleEventHandler -= OnAirDrop;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler -= OnPlayerStateChanged;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22089].BubbleEventHandler -= OnGrenadeSpawn;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22058].BubbleEventHandler -= OnItemCountChange;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22085].BubbleEventHandler -= OnParcelCountChange;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22051].BubbleEventHandler -= OnSummonTitan;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22135].BubbleEventHandler -= OnSceneAutoPickItem;
                
            }

            if (mPlayerManager != null)
            {
                // Releases the player manager's contents but keeps the cached reference.
                mPlayerManager.Release();
            }

            // Only drops the reference; the airplane object itself is not destroyed here.
            m_airplane = null;

            if (m_gameplayLocally != null)
            {
                m_gameplayLocally.LeaveGame();
                m_gameplayLocally = null;
            }

            // Bullet system is released and cleared so a later titan game creates a fresh one.
            if (m_bulletSystem != null)
            {
                m_bulletSystem.Release();
                m_bulletSystem = null;
            }
        }

        void OnDestroy()
        {
            // Runs cleanup for both the surviving singleton and any duplicate destroyed in Awake.
            Uninit();
        }

        // public
        public void SpawnAirPlane()
        {
            // Reads the plane route from the fight scene proxy model as FlatBuffers Vec3 blobs and
            // flies the existing airplane from its current point to the end.
            Chiji.cache.proxy_model.FightScenePM fight_scene_pm = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
            Vec3 start = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(fight_scene_pm.planeStartPos));
            Vec3 end = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(fight_scene_pm.planeEndPos));
            // Despite the name, this is the plane's current position along the route.
            Vec3 method = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(fight_scene_pm.planeCurrentPos));
            // Position passed to Fly as the forced-parachute point.
            Vec3 end2 = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(fight_scene_pm.forceParachutePos));
            Vector3 vector = new Vector3(start.X, start.Y, start.Z);
            Vector3 vector2 = new Vector3(end.X, end.Y, end.Z);
            Vector3 vector3 = new Vector3(method.X, method.Y, method.Z);
            Vector3 vector4 = new Vector3(end2.X, end2.Y, end2.Z);
            // Nothing spawns here; the method only drives an airplane already assigned to
            // m_airplane.
            if (m_airplane != null)
            {
                float num = Vector3.Distance(vector, vector2);
                // A zero-length route would make speed 0 and travelTime infinite or NaN, so
                // near-identical start and end points skip the flight.
                if (num < 0.001f)
                {
                    return;
                }
                // Speed is full-route length over the fixed plane travel time; for example a
                // 1000-unit route with a travel time of 100 gives 10 units per time unit.
                float speed = num / (float)CtiUtility.c_plane_travel_time;
                float num2 = Vector3.Distance(vector3, vector2);
                // Remaining time comes from distance still to fly; continuing the example, 400
                // units left at speed 10 gives a travelTime of 40, so a reconnecting client
                // resumes mid-route.
                float travelTime = num2 / speed;
                m_airplane.Fly(vector3, vector2, vector4, travelTime);
            }
        }

        /// <summary>
        /// Central dispatcher for client gameplay events; proxy-model callbacks and CheckDead call
        /// it synchronously, then release the pooled event.
        /// </summary>
        public void ProcessEvent( CtiClientEvent e )
        {
            if (e.eventID == (long)EClientGameplayEvent.e_ClientGameplayEvt_SpawnPlayers)
            {
                // Expects an array under "players"; a missing or null array would throw on Length.
                Player.CtiPlayerManager.SpawnContext[] playerSctxs = e.Get<Player.CtiPlayerManager.SpawnContext[]>("players");
                for (int i = 0; i < playerSctxs.Length; i++)
                {
                    Player.CtiPlayerManager.instance.SpawnPlayer(playerSctxs[i]);
                }
            }
            else if (e.eventID == (long)EClientGameplayEvent.e_ClientGameplayEvt_SpawnVehicles)
            {
                Player.CtiPlayerManager.SpawnContext[] vehicleSctxs = e.Get<Player.CtiPlayerManager.SpawnContext[]>("vehicles");
                for (int i = 0; i < vehicleSctxs.Length; i++)
                {
                    Player.CtiPlayerManager.instance.SpawnVehicle(vehicleSctxs[i]);
                }
            }
            else if (e.eventID == (long)EClientGameplayEvent.e_ClientGameplayEvt_InitalGame)
            {
                // Smoke object is created here, before handlers subscribe, because OnAirDrop calls
                // Stop and PlaySmoke calls Play on it.
                m_airdropSmoke = new CtiAirdropSmoke();
                m_airdropSmoke.Init();

                // Subscribes proxy-model handlers by numeric key; each InitalGame adds one more
                // subscription, matched by Uninit's removal.
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22006].BubbleEventHandler += OnPlayerEnterOrLeaveRoom;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22055].BubbleEventHandler += OnItemSpawnOrPickUp;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22079].BubbleEventHandler += OnParcelSpawnOrPickUp;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22087].BubbleEventHandler += OnAirDrop;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler += OnPlayerStateChanged;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22089].BubbleEventHandler += OnGrenadeSpawn;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22058].BubbleEventHandler += OnItemCountChange;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22085].BubbleEventHandler += OnParcelCountChange;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22051].BubbleEventHandler += OnSummonTitan;
                mProxyModelManager.chijiProxyModelHandler().eventHandlers[22135].BubbleEventHandler += OnSceneAutoPickItem;

                // Player manager registration happens after handler hookup and before any player
                // spawning below.
                mPlayerManager.Register();
                if (CtiUtility.s_cur_fight_scene_uid > 0)
                {
                    // The online setup is skipped entirely when the host player or its entity does
                    // not exist yet.
                    if( Player.CtiPlayerManager.instance.HostPlayer != null && Player.CtiPlayerManager.instance.HostPlayer.playerEntity != null )
                    {
                        Chiji.cache.proxy_model.FightScenePM fight_scene_pm = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
                        // Statistics start with the fight scene's UUID so later Update calls
                        // accumulate into this fight.
                        m_statUtil.BeginFight(fight_scene_pm.sceneUUId);

                        CtiAsyncClient.instance.GameInit();

                        if (CtiUtility.IsTitanMode() == false)
                        {
                            // A fresh join flies the plane; a reconnect must instead rebuild state
                            // from the proxy model.
                            if (!CtiUtility.s_is_reconnect_to_battle)
                            {
                                //spawn plane 
                                SpawnAirPlane();
                            }
                            else
                            {
                                Player.CtiPlayerManager.instance.ForceSyncVehicle();

                                // Once the host is already on the ground the plane is no longer
                                // needed, so its object is destroyed; otherwise SpawnAirPlane
                                // resumes the flight from the current position.
                                if (fight_scene_pm.isHostPlayerSpawned)
                                {
                                    if (m_airplane != null)
                                    {
                                        GameObject.Destroy(m_airplane.gameObject);
                                    }
                                }
                                else
                                {
                                    // re spawn player, force sync plane
                                    SpawnAirPlane();
                                }
                                if (m_damageArea != null)
                                {
                                    m_damageArea.ForceSync();
                                }
                            }
                        }
                        else
                        {
                            // Titan mode places the host directly into the game without the plane
                            // phase.
                            SpawnPlayer();
                        }
                    }
                }
                else
                {
                    // Offline games receive the init event themselves so the local mode can set up
                    // its own state.
                    if (m_gameplayLocally != null)
                        m_gameplayLocally.ProcessClientEvent(e);
                }
                // Runs for both online and offline games, so titan mode always gets a bullet
                // system after init.
                if (CtiUtility.IsTitanMode() == true)
                {
                    //bullet system for titan mode
                    m_bulletSystem = new Weapon.CtiBulletSystem();
                    m_bulletSystem.Initialize();
                }

                // Broadcast after all init work above has run.
                Gameplay.Utilities.EventManager.instance.BroadCast(EventID.Battle_PreUnload);
            }
            else if (e.eventID == (long)EClientGameplayEvent.e_ClientGameplayEvt_PlayerEnterRoom)
            {
                Player.CtiPlayerManager.SpawnContext spawnCtx = e.Get<Player.CtiPlayerManager.SpawnContext>("player");
                // A player rejoining before their delayed removal expires is taken out of the
                // queue, so Update will not remove the fresh spawn.
                m_playerRemovalList.RemoveAll(raw => raw.playerUid == spawnCtx.uid);
                Player.CtiPlayerManager.instance.SpawnPlayer(spawnCtx);
            }
            else if (e.eventID == (long)EClientGameplayEvent.e_ClientGameplayEvt_PlayerLeaveRoom)
            {
                // Leaving does not remove the player immediately; it schedules removal after a
                // timeout.
                int playerUid = e.Get<int>("playerUid");

                var pdCtx = m_playerRemovalList.Find(raw => raw.playerUid == playerUid);

                // Repeated leave events for the same uid keep the original timer instead of
                // restarting it.
                if (pdCtx == null)
                {
                    // The 5000 is the timeout that IsTimeOut compares with the stopwatch's elapsed
                    // time.
                    m_playerRemovalList.Add(new PlayerDelayRemovalContext(playerUid, 5000));
                }
            }
            else if (e.eventID == (long)EClientGameplayEvent.e_ClientGameplayEvt_SyncReconnectionData)
            {
                // Reconnection sync only runs while a game is in progress, i.e. after isGameEnd
                // has been set false.
                if (!m_isGameEnd)
                {
                    //damage area
                    if (m_damageArea != null)
                    {
                        m_damageArea.ForceSync();
                    }

                    Player.CtiPlayerManager.instance.SyncRemotePlayers();
                    // Area circle, doors, pack weight and equipment exist only outside titan mode;
                    // weapons and items are resynced in both modes.
                    if (CtiUtility.IsTitanMode() == false)
                    {
                        Gameplay.Utilities.EventManager.instance.BroadCast(EventID.AreaCircle_RequestUpdate);
                        CtiDoorManager.instance.SyncDoorStatus();
                        Gameplay.Utilities.EventManager.instance.BroadCast(EventID.Pack_Weight_RequestUpdate);

                        Gameplay.Utilities.EventManager.instance.BroadCast(EventID.Equipment_Init);
                    }

                    Gameplay.Utilities.EventManager.instance.BroadCast(EventID.Weapon_Init);

                    ItemDataManager.instance.SyncItemEnitiy();
                    // Async client resync runs last, after the local managers have been refreshed.
                    CtiAsyncClient.instance.ReconnectSync();
                }
            }
            else if (e.eventID == (long)EClientGameplayEvent.e_ClientGameplayEvt_AddBullet)
            {
                // The bullet type arrives as an int and is cast to the bullet system's task enum.
                int bulletTypeVal = e.Get<int>("bulletType");

                // Events arriving without a bullet system (non-titan mode or before init) are
                // dropped.
                if (m_bulletSystem != null)
                {
                    m_bulletSystem.AddTask(
                        e.Get<int>("weaponSlot"),
                        e.Get<Weapon.CtiBulletPrototype>("bullet"),
                        (Weapon.CtiBulletSystem.ETickableBulletTaskEnum)bulletTypeVal
                    );
                }
            }
        }

        /// <summary>
        /// Handles additions and removals in the room player collection; curs[0] is the player uid
        /// and curs[1], when present, the bot flag.
        /// </summary>
        void OnPlayerEnterOrLeaveRoom(ProxyModelUpdateEvent e)
        {
            int uid = e.curs[0];
            if (e.updateWay == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
            {
                // Pooled event; it must be released after ProcessEvent because nothing else keeps
                // it.
                CtiClientEvent newEvent = SmartReferencePool.instance.Fetch<CtiClientEvent>(32, 4);

                newEvent.eventID = (long)EClientGameplayEvent.e_ClientGameplayEvt_PlayerEnterRoom;

                Player.CtiPlayerManager.SpawnContext spawnCtx = new Player.CtiPlayerManager.SpawnContext();
                spawnCtx.uid = uid;
                spawnCtx.resPath = "remoteplayer";
                spawnCtx.entityType = Player.CtiPlayerManager.e_ActorType.e_remote_player;

                // The bot flag is optional; with one cursor entry isBot keeps the SpawnContext
                // default.
                if (e.curs.Count > 1)
                {
                    spawnCtx.isBot = e.curs[1] != 0;
                }

                // Indexes remotePlayers directly, so the uid must already exist in the fight scene
                // proxy model when the add arrives.
                Chiji.cache.proxy_model.RemoteFightPlayerPM remote_player_pm = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[uid];

                Vector3 viewDir = Vector3.forward;
                Vector3 spawnPos = Vector3.zero;

                // updateObj, when present, is expected to be a Vector3 array with view direction
                // at index 0 and spawn position at index 1; otherwise the player spawns at the
                // origin facing forward.
                if (e.updateObj != null)
                {
                    Vector3[] posDir = (Vector3[])e.updateObj;
                    if (posDir != null && posDir.Length >= 2)
                    {     
                        viewDir = posDir[0];
                        spawnPos = posDir[1];
                    }
                }

                spawnCtx.spawnViewDir = viewDir;
                spawnCtx.spawnPosition = spawnPos;
                // Entity, motion and game state are copied from the proxy model so a late-joining
                // remote player appears in its current state.
                spawnCtx.entityState = remote_player_pm.playerState;
                spawnCtx.motionState = remote_player_pm.playerMotionState;
                spawnCtx.gameState = (Player.EPlayerGameState)remote_player_pm.gameStatus;

                newEvent.Set<Player.CtiPlayerManager.SpawnContext>("player", spawnCtx);

                // Routed through ProcessEvent so any pending delayed removal for this uid is
                // cancelled before spawning.
                ProcessEvent(newEvent);
                newEvent.Release();
            }
            else if (e.updateWay == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove && uid != Player.CtiPlayerManager.instance.HostPlayerID)
            {
                CtiClientEvent newEvent = SmartReferencePool.instance.Fetch<CtiClientEvent>(32, 4);
                newEvent.eventID = (long)EClientGameplayEvent.e_ClientGameplayEvt_PlayerLeaveRoom;
                newEvent.Set<int>("playerUid", uid);
                ProcessEvent(newEvent);
                newEvent.Release();
            }
        }

        /// <summary>
        /// Mirrors the scene item collection: curs[0] is the item uid, Add spawns from recycle
        /// pools and Remove returns entities to them.
        /// </summary>
        void OnItemSpawnOrPickUp(ProxyModelUpdateEvent e)
        {
            int key = e.curs[0];
            if (e.updateWay == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
            {
                // On Add, updateObj is the full uid-to-item dictionary, and the key must be
                // present or the indexer throws.
                var spawn_item_pm_dict = (System.Collections.Generic.Dictionary<int, Chiji.cache.proxy_model.SpawnItemPM>)e.updateObj;
                Chiji.cache.proxy_model.SpawnItemPM spawn_item_pm = spawn_item_pm_dict[key];


                Chiji.Game.Data.ItemDataManager.ItemDataCtx dataCtx = Chiji.Game.Data.ItemDataManager.instance.GetItem(spawn_item_pm.rid);
                // Items whose rid has no static data are not spawned at all.
                if (dataCtx == null)
                {
                    return;
                }
                Vector3 itemPosistion = Vector3.zero;
                // Missing position data leaves the item at the origin.
                if (spawn_item_pm.pos != null)
                {
                    Vec3 pos = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(spawn_item_pm.pos));
                    itemPosistion = new Vector3(pos.X, pos.Y, pos.Z);
                }
                switch (dataCtx.meType)
                {
                    // Weapons are pooled by uid; all other item types by rid, which also takes the
                    // stacked count.
                    case ItemDataManager.E_TYPE.E_WEAPON:
                        {
                            Weapon.ItemEntity entity = ItemDataManager.instance.GetFromRecycleUid(key, itemPosistion);
                        }
                        break;
                    default:
                        {
                            Weapon.ItemEntity entity = ItemDataManager.instance.GetFromRecycleRid(spawn_item_pm.rid, key, spawn_item_pm.count, itemPosistion);
                        }
                        break;
                }
            }
            else if (e.updateWay == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
            {
                Weapon.ItemEntity item = ItemDataManager.instance.GetItemEntity(key);    
                // An unknown uid is logged and ignored, so duplicate removals are harmless.
                if (item == null)
                {
                    UnityEngine.Debug.Log("Can't Find item: " + key);
                    return;
                }

                ItemDataManager.E_TYPE eType = ItemDataManager.instance.GetItem(item.miRid).meType;
                switch (eType)
                {
                    case ItemDataManager.E_TYPE.E_WEAPON:
                        {
                            ItemDataManager.instance.RecycleUid(item);
                        }
                        break;
                    case ItemDataManager.E_TYPE.E_GRENADE:
                        {
                            // A grenade the player is currently holding stays alive even though
                            // its scene entry was removed; only loose grenades return to the pool.
                            Weapon.CtiBaseGrenade grenade = item as Weapon.CtiBaseGrenade;
                            if (!grenade.IsHanded)
                            {
                                ItemDataManager.instance.RecycleRid(item);
                            }
                        }
                        break;
                    default:
                        {
                            ItemDataManager.instance.RecycleRid(item);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Handles parcel add/remove; on Add it clears weapons listed in the parcel, spawns the
        /// parcel entity and drops it to the ground.
        /// </summary>
        void OnParcelSpawnOrPickUp(ProxyModelUpdateEvent e)
        {
            int key = e.curs[0];
            if (e.updateWay == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
            {
                var spawn_parcel_pm_dict = (System.Collections.Generic.Dictionary<int, Chiji.cache.proxy_model.SpawnParcelPM>)e.updateObj;
                Chiji.cache.proxy_model.SpawnParcelPM spawn_parcel_pm = spawn_parcel_pm_dict[key];
                
                Vec3 pos = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(spawn_parcel_pm.pos));
                Vector3 itemPosistion = new Vector3(pos.X, pos.Y, pos.Z);
                // Air-drop parcels are placed at parachuting height and are not dropped here;
                // OnAirDrop animates their descent.
                if (spawn_parcel_pm.rid == Weapon.CtiPackageData.mAirDropRid)
                {
                    //in air, set high
                    itemPosistion.y = StaticDataManager.instance.GetFightSceneConfig().ParachutingHeight;
                }

                //recycle all items
                foreach (var pitem in spawn_parcel_pm.items)
                {
                    // Each weapon listed in the parcel is detached, stripped of components and
                    // pooled by uid before the parcel spawns; non-weapon items are left as they
                    // are.
                    var item = ItemDataManager.instance.GetItemEntity(pitem.Value.uid);
                    Weapon.CtiBaseCombatWeapon hotWeapon = item as Weapon.CtiBaseCombatWeapon;
                    if (hotWeapon != null)
                    {
                        hotWeapon.UnAttach();

                        // un attach components
                        Weapon.CtiBaseHotWeapon weapon = hotWeapon as Weapon.CtiBaseHotWeapon;
                        if (weapon != null)
                        {
                            weapon.UnAttachComponentAll();
                        }

                        ItemDataManager.instance.RecycleUid(hotWeapon);
                    }
                }

                //spawn body
                Weapon.ItemEntity item_entity = ItemDataManager.instance.GetFromRecycleRid(spawn_parcel_pm.rid, key, 1, itemPosistion);

                // Non-airdrop parcels drop from their position to the terrain height below it with
                // a time of 0.
                if (item_entity != null && spawn_parcel_pm.rid != Weapon.CtiPackageData.mAirDropRid)
                {
                    //drop down
                    Vector3 hitPos = CommonUtility.GetTerrainPosition(itemPosistion, 0f);
                    Weapon.CtiPackageBase package = item_entity as Weapon.CtiPackageBase;
                    if (package != null)
                    {
                        package.DropDownPackage(itemPosistion, hitPos, 0);
                    }
                }
            }
            else if (e.updateWay == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
            {
                Weapon.ItemEntity item_entity = ItemDataManager.instance.GetItemEntity(key);
                // Recycled by rid without a null check on the looked-up entity.
                ItemDataManager.instance.RecycleRid(item_entity);

                // Removes the map marker drawn for this parcel uid by OnAirDrop.
                Gameplay.Utilities.EventManager.instance.BroadCast<int>(EventID.BattleMap_AirDrop_Erase, key);
            }
        }

        /// <summary>
        /// Starts an air drop's descent: reuses or spawns the parcel entity, animates it down,
        /// schedules landing smoke and draws a map marker.
        /// </summary>
        void OnAirDrop(ProxyModelUpdateEvent e)
        {
            Io.Dranonix.ChijiProtocol.Pb.AirDropEventDTO spawn_parcel_pm = e.updateObj as Io.Dranonix.ChijiProtocol.Pb.AirDropEventDTO;
            float heightInAir = StaticDataManager.instance.GetFightSceneConfig().ParachutingHeight;
            // Drop starts at parachuting height above the given X and Z.
            Vector3 spawnPos = new Vector3(spawn_parcel_pm.X, heightInAir, spawn_parcel_pm.Z);
            Vector3 dropDownPos = new Vector3(spawn_parcel_pm.X, spawn_parcel_pm.Y, spawn_parcel_pm.Z);
            // The landing point is replaced by a terrain query below the spawn point with a 3f
            // argument.
            dropDownPos = CommonUtility.GetTerrainPosition(spawnPos, 3f);
            //spawn body
            var s_parcel = mProxyModelManager.chijiProxyModelHandler().FightScenePM().spawnParcels[spawn_parcel_pm.ParcelUId];
            Weapon.ItemEntity item_entity = ItemDataManager.instance.GetItemEntity(s_parcel.uid);

            Weapon.CtiPackageBase package = null;
            // Any smoke from a previous drop is stopped before the new one begins.
            m_airdropSmoke.Stop();
            if (item_entity != null)
            {
                package = item_entity as Weapon.CtiPackageBase;
            }
            else
            {
                package = ItemDataManager.instance.GetFromRecycleRid(s_parcel.rid, s_parcel.uid, 1, spawnPos) as Weapon.CtiPackageBase;
            }
            if (package != null)
            {
                package.DropDownPackage(spawnPos, dropDownPos, spawn_parcel_pm.DropTime);
                // Smoke appears at the landing point after DropTime seconds, matching the parcel's
                // descent time.
                StartCoroutine(this.PlaySmoke(spawn_parcel_pm.DropTime, dropDownPos));

                // Map coordinates are normalised by the land size; e.g. X 2000 on a land 8000 wide
                // gives 0.25.
                Gameplay.Utilities.EventManager.instance.BroadCast<int, Vector2>(EventID.BattleMap_AirDrop_Draw, spawn_parcel_pm.ParcelUId,
                                                                                new Vector2(spawn_parcel_pm.X / GlobalDefine.SceneLandSize.x, spawn_parcel_pm.Z / GlobalDefine.SceneLandSize.y));
            }
        }

        /// <summary>
        /// Coroutine delay in seconds; m_airdropSmoke must still exist when the wait ends.
        /// </summary>
        System.Collections.IEnumerator PlaySmoke(float time, Vector3 pos)
        {
            yield return new WaitForSeconds(time);
            m_airdropSmoke.Play(pos);
        }

        /// <summary>
        /// Applies server player states to local entities for every uid in curs, skipping players
        /// not spawned locally.
        /// </summary>
        void OnPlayerStateChanged(ProxyModelUpdateEvent e)
        {
            for (int ii = 0; ii < e.curs.Count; ++ii)
            {
                int key = e.curs[ii];

                if (Player.CtiPlayerManager.instance.GetPlayer(key) == null) continue;
                if (Player.CtiPlayerManager.instance.GetPlayer(key).playerEntity == null) continue;

                Chiji.cache.proxy_model.FightScenePM fight_scene_pm = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();

                Chiji.cache.proxy_model.RemoteFightPlayerPM remotePlayerPM = fight_scene_pm.remotePlayers[key];

                if (remotePlayerPM != null)
                {
                    // In titan mode only the host player's state changes are acted on here.
                    if (CtiUtility.IsTitanMode() == true)
                    {
                        if (key == Player.CtiPlayerManager.instance.HostPlayerID)
                        {
                            if (remotePlayerPM.playerState == (int)Player.EPlayerState.E_PLAYER_ST_DEAD)
                            {
                                Player.CtiPlayerHandle handler = Player.CtiPlayerManager.instance.GetPlayer(key);
                                handler.playerEntity.entityActivity.Suicide();
                            }
                            else if (remotePlayerPM.playerState == 10)
                            {
                                Player.CtiPlayerHandle handler = Player.CtiPlayerManager.instance.GetPlayer(key);
                                handler.playerEntity.entityActivity.Reborn();

                                Vec3 pos = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(remotePlayerPM.pos));
                                Vector3 v3Pos = new Vector3(pos.X, pos.Y, pos.Z);
                                handler.playerEntity.entityActivity.SetEntityPosition(v3Pos);

                                // Rotation is stored as a single compressed int and decoded back
                                // to a quaternion.
                                compressed_quaternion dir_coder = new compressed_quaternion();
                                Quaternion quat = dir_coder.FromI32ToQuaternion(remotePlayerPM.quat);
                                handler.playerEntity.entityActivity.SetEntityRotation(quat);

                                Gameplay.Utilities.EventManager.instance.BroadCast(EventID.Battle_MainOpen);
                                // Stops processing the remaining uids in this update after the
                                // host is reborn.
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (remotePlayerPM.playerState == (int)Player.EPlayerState.E_PLAYER_ST_DEAD)
                        {
                            Player.CtiPlayerHandle handler = Player.CtiPlayerManager.instance.GetPlayer(key);
                            handler.playerEntity.entityActivity.Suicide();
                        }//Dying
                        else if (remotePlayerPM.playerState == 8)
                        {
                            Player.CtiPlayerHandle handler = Player.CtiPlayerManager.instance.GetPlayer(key);
                            handler.playerEntity.entityActivity.Dying();
                        }
                        else if (remotePlayerPM.playerState == 1 &&
                            Player.CtiPlayerManager.instance.GetPlayer(key).playerEntity.playerState == Player.EPlayerState.E_PLAYER_ST_DYING)
                        {
                            Player.CtiPlayerHandle handler = Player.CtiPlayerManager.instance.GetPlayer(key);
                            handler.playerEntity.entityActivity.Revive();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns grenades listed in curs; the host launches its own, other players' grenades are
        /// replayed from position and direction.
        /// </summary>
        void OnGrenadeSpawn(ProxyModelUpdateEvent e)
        {
            if (e.updateWay == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
            {

                System.Collections.Generic.Dictionary<int, Chiji.cache.proxy_model.GrenadePM> grenadePms = e.updateObj as System.Collections.Generic.Dictionary<int, Chiji.cache.proxy_model.GrenadePM>;

                // Any updateObj that is not the grenade dictionary ends the call without action.
                if (grenadePms == null) return;

                for (int ii = 0; ii < e.curs.Count; ++ii)
                {
                    int key = e.curs[ii];
                    if (grenadePms.ContainsKey(key))
                    {
                        Chiji.cache.proxy_model.GrenadePM grenadePM = grenadePms[key];
                        // The host's grenade is launched by sequence number and uid rather than
                        // replayed.
                        if (grenadePM.ownerUid == Player.CtiPlayerManager.instance.HostPlayerID)
                        {
                            // host should launch
                            Weapon.CtiBaseGrenade.LaunchGrenade(grenadePM.seq, grenadePM.uid);
                        }
                        else
                        {
                            Vec3 pos = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(grenadePM.pos));
                            Vec3 dir = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(grenadePM.dir));
                            Player.CtiPlayerHandle ownerHandle = Player.CtiPlayerManager.instance.GetPlayer(grenadePM.ownerUid);
                            // Grenades whose owner is not spawned locally are skipped.
                            if (ownerHandle == null || ownerHandle.playerEntity == null) continue;
                            Player.CtiAbstractPlayer player = ownerHandle.playerEntity;
                            Weapon.CtiBaseCombatWeapon baseGrenade;
                            // The thrown grenade is looked up in weapon slot 4 of the owner; if
                            // that slot is empty nothing is shown.
                            if (player.WeaponModule.GetWeapon(4, out baseGrenade))
                            {
                                Vector3 pos1 = new Vector3(pos.X, pos.Y, pos.Z);
                                Vector3 dir1 = new Vector3(dir.X, dir.Y, dir.Z);
                                baseGrenade.ShootRemote(grenadePM.rid, pos1, dir1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-player check run from Update; converts a dead remote player into a delayed leave
        /// event once.
        /// </summary>
        void CheckDead( Player.CtiPlayerHandle handle )
        {
            if(handle.playerEntity.playerState == Player.EPlayerState.E_PLAYER_ST_DEAD && handle.uid != Player.CtiPlayerManager.instance.HostPlayerID)
            {
                // pendingRemove prevents a new leave event on every frame while the player stays
                // dead.
                if(!handle.pendingRemove)
                {
                    handle.pendingRemove = true;
                    CtiClientEvent newEvent = SmartReferencePool.instance.Fetch<CtiClientEvent>(32, 4);
                    newEvent.eventID = (long)EClientGameplayEvent.e_ClientGameplayEvt_PlayerLeaveRoom;
                    newEvent.Set<int>("playerUid", handle.uid);
                    ProcessEvent(newEvent);
                    newEvent.Release();
                }
            }
        }

        /// <summary>
        /// Per-frame driver: statistics and dead checks outside titan mode, bullet ticking, the
        /// delayed-removal queue, and the frame counter.
        /// </summary>
        void Update()
        {
            if (CtiUtility.IsTitanMode() == false)
            {
                if (m_statUtil != null)
                    m_statUtil.Update();
            }

            if (CtiUtility.IsTitanMode() == false)
            {
                Player.CtiPlayerManager.instance.Foreach(CheckDead);
            }

            // bullet update
            if (m_bulletSystem != null)
            {
                m_bulletSystem.Tick(Time.deltaTime);
            }
            
            // if player is leave for a period, remove the player
            if(m_playerRemovalList.Count > 0)
            {
                m_playerRemovalSwapList.Clear();
                for(var i = 0; i < m_playerRemovalList.Count; ++i)
                {
                    if (m_playerRemovalList[i].IsTimeOut())
                    {
                        Player.CtiPlayerManager.instance.RemovePlayer(m_playerRemovalList[i].playerUid);
                        m_playerRemovalSwapList.Add(m_playerRemovalList[i]);
                    }   
                }
                
                for(var i = 0; i < m_playerRemovalSwapList.Count; ++i)
                {
                    m_playerRemovalList.Remove(m_playerRemovalSwapList[i]);
                }
            }
            miFrameCount++;
        }
        
        /// <summary>
        /// Local gameplay advances on the physics step rather than the render frame.
        /// </summary>
        void FixedUpdate()
        {
            if (m_gameplayLocally != null)
            {
                m_gameplayLocally.Update();
            }
        }

        /// <summary>
        /// Copies the new stack count onto the item entity; e.Value is cast to int and unknown uids
        /// are ignored.
        /// </summary>
        void OnItemCountChange(ProxyModelUpdateEvent e)
        {
            int uid = e.curs[0];
            Weapon.ItemEntity itemEntity = ItemDataManager.instance.GetItemEntity(uid);
            if (itemEntity == null) return;
            itemEntity.miCount = (int)e.Value;
        }

        void OnParcelCountChange(ProxyModelUpdateEvent e)
        {
        }

        /// <summary>
        /// Handles titan summon updates; curs[0] selects the remote player entry, whose uid and
        /// spawnTitan.uid name the two entities involved.
        /// </summary>
        void OnSummonTitan(ProxyModelUpdateEvent e)
        {
            Chiji.cache.proxy_model.FightScenePM fight_scene_pm = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
            Chiji.cache.proxy_model.RemoteFightPlayerPM remotePlayerPM = null;
            // TryGetValue lets unknown keys end the call quietly.
            if (fight_scene_pm.remotePlayers.TryGetValue(e.curs[0], out remotePlayerPM))
            {
                Player.CtiPlayerHandle playerHandleH = Player.CtiPlayerManager.instance.GetPlayer(remotePlayerPM.spawnTitan.uid); //hero
                // Both handles are only used after the spawnTitan.uid handle is known to exist
                // with an entity.
                if (playerHandleH != null && playerHandleH.playerEntity != null)
                {
                    Vector3 pos = Vector3.zero;
                    Quaternion quat = Quaternion.identity;

                    Vec3 posVec3 = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(remotePlayerPM.spawnTitan.pos));
                    pos = new Vector3(posVec3.X, posVec3.Y, posVec3.Z);
                	// Rotation is decoded from a compressed int via the shared compressor.
                	quat = CtiUtility.c_quat_compressor.FromI32ToQuaternion(remotePlayerPM.spawnTitan.quat);

                    

                    Player.CtiPlayerHandle playerHandle = Player.CtiPlayerManager.instance.GetPlayer(remotePlayerPM.uid);//titan

                    bool isHost = false;

                    if (remotePlayerPM.uid == Player.CtiPlayerManager.instance.HostPlayerID)
                    {
                        isHost = true;
                    }

                    // Active: the spawnTitan.uid entity copies the other's InAOI flag, both are
                    // placed at the spawn pose and the spawn sequence plays; inactive: the reverse
                    // InAOI copy and the explosion sequence.
                    if(remotePlayerPM.spawnTitan.isActive == true  )
                    {
                        playerHandle = Player.CtiPlayerManager.instance.GetPlayer(remotePlayerPM.uid);
                        playerHandleH.playerEntity.InAOI = playerHandle.playerEntity.InAOI;
                        playerHandle.playerEntity.entityActivity.SetEntityPosition(pos);
                        playerHandle.playerEntity.entityActivity.SetEntityRotation(quat);

                        // Sets the pose on the handle itself as well as on its player entity.
                        playerHandle.entityActivity.SetEntityPosition(pos);
                        playerHandle.entityActivity.SetEntityRotation(quat);


                        playerHandleH.playerEntity.entityActivity.SetEntityPosition(pos);
                        playerHandleH.playerEntity.entityActivity.SetEntityRotation(quat);
                        CtiSequence.instance.PlaySpawnTitan(playerHandle.playerEntity, playerHandleH.playerEntity, isHost);
                    }
                    else
                    {
                        playerHandle = Player.CtiPlayerManager.instance.GetPlayer(remotePlayerPM.uid);
                        playerHandle.playerEntity.InAOI = playerHandleH.playerEntity.InAOI;
                        playerHandleH.playerEntity.entityActivity.SetEntityPosition(pos);
                        playerHandleH.playerEntity.entityActivity.SetEntityRotation(quat);

                        CtiSequence.instance.PlaySpawnExplosion(playerHandle.playerEntity, playerHandleH.playerEntity, isHost);
                    }

                    // Listeners receive both uids and whether the titan is now active.
                    Gameplay.Utilities.EventManager.instance.BroadCast<int, int, bool>(EventID.Actor_Titan_DriveState_Update, remotePlayerPM.uid, remotePlayerPM.spawnTitan.uid,remotePlayerPM.spawnTitan.isActive);

                    if( remotePlayerPM.uid == Player.CtiPlayerManager.instance.HostPlayerID )
                    {
                        // Only the host player's own summon sends this scene notification.
                        Gameplay.Utilities.EventManager.instance.BroadCast<int>(EventID.BattleTitanSceneNotify, 1);
                    }
                }
            }
        }

        void OnSceneAutoPickItem(ProxyModelUpdateEvent e)
        {
            Io.Dranonix.ChijiProtocol.Pb.SceneItemAutoPickDTO info = (Io.Dranonix.ChijiProtocol.Pb.SceneItemAutoPickDTO)e.updateObj;
            // A null or missing payload is only logged.
            if (info != null)
            {
                int rid = info.ItemRId;
                var item = ItemDataManager.instance.GetItem(rid);
                if (item != null)
                {
                    // Only supply-type items trigger the pickup effect; other auto-picked types
                    // are ignored here.
                    if (item.meType == ItemDataManager.E_TYPE.E_SUPPLY)
                    {
                        var pos = new UnityEngine.Vector3(info.ItemPosX, info.ItemPosY, info.ItemPosZ);
                        Chiji.Game.Weapon.CtiSupplyBase.OnPickUp(rid, pos);
                    }
                }
            }
            else
            {
                UnityEngine.Debug.Log("SceneItemAutoPickDTO is null");
            }
        }


        /// <summary>
        /// Titan-mode host setup: marks the host standing and in game, and on a fresh join attaches
        /// the camera and sends initial stand and move commands.
        /// </summary>
        void SpawnPlayer()
        {

            Player.CtiAbstractPlayer player = Player.CtiPlayerManager.instance.HostPlayer.playerEntity;
            player.playerState = Player.EPlayerState.E_PLAYER_ST_STAND;
            player.gameState = Player.EPlayerGameState.E_PLAYER_GS_IN_GAME;
            if (!CtiUtility.s_is_reconnect_to_battle)
            {
                // attach camera 
                CameraSystem.instance.battleCamera.ChangeState(ECameraStateType.Default);
                // Camera state is reset to default before attaching so it follows the host's
                // controller.
                CameraSystem.instance.battleCamera.Attach(player.playerController, false);
                CtiCommoncmd.instance.SendStand();
                // A small forward move is sent right after stand.
                CtiCommoncmd.instance.SendMove(new Vector2(0.0f, 0.1f));
            }
            // Runs on both fresh joins and reconnects.
            CameraSystem.instance.battleCamera.SetCameraFarNear(false);

            
        }

        /// <summary>
        /// Tracks one player's pending removal: the stopwatch starts at construction and IsTimeOut
        /// compares elapsed time with the timeout.
        /// </summary>
        private class PlayerDelayRemovalContext
        {
            private Util.CtiStopWatch m_watch;
            private int m_playerUid;
            private int m_timeOutMs;
            
            public PlayerDelayRemovalContext(int uid, int timeOutMs)
            {
                m_watch.Start();
                m_playerUid = uid;
                m_timeOutMs = timeOutMs;
            }
                        
            public int playerUid {
                get { return m_playerUid; }
            }
            
            public bool IsTimeOut()
            {
                // True once elapsed time reaches the timeout, inclusive, so Update removes the
                // player on that frame.
                return m_watch.ElapsedTime() >= m_timeOutMs;
            }
        }
    }
}
