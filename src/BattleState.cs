/*
 * Runs the battle phase of the game's state machine. OnEnter resets shared services, initialises
 * the four subsystems and the input handler, creates frame sync, loads a scene chosen by the
 * fight-scene uid and mode, and starts the loader. OnUpdate ticks the subsystems every frame. It
 * calls BattleStart once per entry, after the loader reports finished and a scene-status update
 * has reported START; only then is input updated. OnExit removes the listener and tears down
 * subsystems, singletons and managers so a later OnEnter starts fresh.
 */
using UnityEngine;
using io.dranonix.chiji_protocol;
using Chiji.Gameplay;
using SA.Common;
using Chiji.Game;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;

public class BattleState : State {

	/// <summary>
	/// Loader singleton, fetched in OnEnter; OnUpdate polls its mbFinishLoad flag.
	/// </summary>
	BattleLoader mLoader;
    /// <summary>
    /// Set once BattleStart has run; it blocks a second call and gates input updates.
    /// </summary>
    private bool mbInitBattle = false;
    /// <summary>
    /// Set by OnSceneStatusUpdate on the first START status; reset on every OnEnter, along with
    /// mbInitBattle.
    /// </summary>
    public bool mbSceneStart = false;

    /// <summary>
    /// The subsystems are created once with the state and reused across entries: Init in OnEnter,
    /// Uninit in OnExit.
    /// </summary>
    private DamageAreaSystem damageAreaSystem = new DamageAreaSystem();
    private HostEventListener hostListener = new HostEventListener();
    private SettlementSystem settlementSystem = new SettlementSystem();
    private BattleSignalSystem signalSystem = new BattleSignalSystem();

    public override void OnEnter()
    {
        // Only a positive uid sends analytics here; OnExit and BattleStart use the same test.
        if (Chiji.Util.CtiUtility.s_cur_fight_scene_uid > 0)
        {
            MonoSingleton<AdjustCtrl>.instance.TrackEvent("ADJUST_EVENT_TOKEN_1");
            MonoSingleton<AdjustCtrl>.instance.TrackEvent("ADJUST_EVENT_TOKEN_2");
            Umeng.Analytics.Event("LoadingStart");
        }

        base.OnEnter();
        /* CtiLocalEventService 需要在各种Panel和Window实例化之前初始化 */
        CtiLocalEventService.Clear();

		Singleton<CtiAvatarPlayerManager>.instance.Clear();

       // Registered before the loader starts, so a START status that arrives while loading still
       // sets mbSceneStart.
       RegisterListener();

        UISpriteUtility.PrepareOnBattleEnter();
        
        Singleton<InputHandler>.CreateInstance();

        hostListener.Init();
        settlementSystem.Init();
        damageAreaSystem.Init();
        signalSystem.Init();

        Singleton<CtiFrameSync>.CreateInstance();
		mLoader = MonoSingleton<BattleLoader>.instance;
		mLoader.mState = this;

        //加载场景
        if (Chiji.Util.CtiUtility.s_cur_fight_scene_uid < 0)
        {            
            // A negative uid picks the tutorial or town scene by fight mode; zero or positive
            // picks the titan or town scene. Each branch sets SceneLandSize to match, for example
            // 238 by 238 for the tutorial scene.
            if (CtiDedicateServer.instance.g_fightMode == Io.Dranonix.ChijiProtocol.Pb.FightMode.NewbieGuide)
            {
                // The guide event is broadcast only when the guide progress setting is 0; the
                // scene loads either way.
                bool enable = Singleton<SettingManager>.instance.GetEnum(ESettingType.GuideProgress) == 0;
                if (enable)
                {
                    Singleton<EventManager>.instance.BroadCast(EventID.EVT_START_LOADING_NEWBIE_GUIDE);
                }
                MonoSingleton<CtiLoadingManager>.instance.LoadSceneSync("jiaoxue");
                GlobalDefine.SceneLandSize = new Vector2(238, 238);
            }
            else
            {
                MonoSingleton<CtiLoadingManager>.instance.LoadSceneSync ("chiji_town");
                GlobalDefine.SceneLandSize = new Vector2(3000, 3000);
            }
        }
        else
        {
            if (Chiji.Util.CtiUtility.IsTitanMode())
            {
                MonoSingleton<CtiLoadingManager>.instance.LoadSceneSync("titan_town");
                GlobalDefine.SceneLandSize = new Vector2(300, 300);
            }
            else
            {
                MonoSingleton<CtiLoadingManager>.instance.LoadSceneSync("chiji_town");
                GlobalDefine.SceneLandSize = new Vector2(3000, 3000);
            }
            
        }
        LoadingPanel.CreateWindow();

        // Reset before loading starts, so BattleStart waits for this entry's own load and START
        // status.
        mbInitBattle = false;
        mbSceneStart = false;

        // Starts the loader; this is reached only after the synchronous scene load has returned.
        OnFinishLoadScene();

        MonoSingleton<Chiji.Sound.CommonUISound>.instance.SetAudioListenerEnable(false);

        TeamMateContainer container = TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance();
        // When the host player is in a team but is not its leader, an empty packet goes to the
        // lobby; the container is cleared in all cases.
        if (container.IsHostPlayerInTeam() && !container.IsPlayerLeader())
        {
            Packet packet = Packet.Empty(8037);
            CtiLobbyClient.instance.Send(packet);
        }
        container.ClearConitainer();

        Singleton<EventManager>.instance.BroadCast(EventID.Enter_Battle);
        CtiGameplayFramework.instance.isGameEnd = false;
    }

    public override void OnExit()
    {
        base.OnExit();

        // Detached first, so status updates cannot reach this state during teardown.
        RemoveListener();

        Singleton<InputHandler>.DestroyInstance();
        settlementSystem.Uninit();
        damageAreaSystem.Uninit();
        signalSystem.Uninit();
        hostListener.UnInit();

        CtiGameplayFramework.instance.Uninit();

        Singleton<Chiji.Gameplay.UI.UIWindowManager>.instance.CloseAllWindow();
        Singleton<Chiji.Network.CtiFrameSync>.DestroyInstance();
        Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.RemoveAllPlayers();
        Singleton<Chiji.Game.Entity.CtiEntityManager>.instance.RemoveAllEntities();
        // The async client is closed only for a positive uid, mirroring the check in OnEnter.
        if (Chiji.Util.CtiUtility.s_cur_fight_scene_uid > 0)
        {
            CtiAsyncClient.instance.GameUninit();
            CtiAsyncClient.instance.Close();
            CtiAsyncClient.instance.CleanupWildSockets();
        }

        Singleton<CtiAvatarPlayerManager>.instance.Clear();

        CtiReconnection.instance.UnbindAsyncClient();
        Singleton<CtiDoorManager>.DestroyInstance();
        // 清理准心控件管理单例对象
        Singleton<Chiji.Game.UI.CtiCrosshairCtrl>.DestroyInstance();
        // 清理武器以及猎犬音效管理单例对象
        Singleton<Chiji.Sound.BattleSoundClipPreload>.DestroyInstance();
        // 销毁保持在进入战场前的Prefabs
        Singleton<BattlePrefabPreload>.DestroyInstance();
        Singleton<Chiji.Game.Weapon.CtiWeaponSightCtrl>.DestroyInstance();

        Singleton<Chiji.Game.Data.ItemDataManager>.instance.Clear();
        // Unacknowledged packets and lag stats are cleared before the generator itself is cleared.
        Singleton<Chiji.Game.Entity.CtiUsercmdGenerator>.instance.CleanUpAllUnackedPackets();
        Singleton<Chiji.Game.Entity.CtiUsercmdGenerator>.instance.ResetLagStats();
        Singleton<Chiji.Game.Entity.CtiUsercmdGenerator>.instance.Clear();
        MonoSingleton<Chiji.Sound.SurfaceManager>.DestroyInstance();
        MonoSingleton<DecalManager>.DestroyInstance();
        MonoSingleton<ScreenEffectCamera>.DestroyInstance();
        MonoSingleton<SoundManagerEx>.DestroyInstance();
        // Undoes the flag that PostGameInitial sets after unloading assets.
        ResourceManager.isBattleState = false;
        // Re-enables the audio listener that OnEnter disabled.
        MonoSingleton<Chiji.Sound.CommonUISound>.instance.SetAudioListenerEnable(true);
        MonoSingleton<Chiji.Gameplay.GameManager>.instance.leaveFight = false;

        Chiji.Util.CtiUtility.s_is_reconnect_to_battle = false;

        Chiji.Game.Weapon.CtiBaseGrenade.CleanupLaunchedGrenade();
        Chiji.Game.Weapon.CtiBaseGrenade.ReleasePool();
        Chiji.PhysX.CtiPhysics.instance().ClearTickableCallbacks();

        CtiLocalEventService.Clear();
        MonoSingleton<CtiHouseManager>.DestroyInstance();
        UISpriteUtility.CleanOnBattleExit();
        Singleton<EventManager>.instance.BroadCast(EventID.Exit_Battle);
    }

    public override void OnUpdate(float deltaTime)
    {
        // The subsystems tick during loading too, not just after BattleStart.
        damageAreaSystem.Update(deltaTime);
        settlementSystem.UpdateLogic(deltaTime);
        signalSystem.UpdateLogic(deltaTime);

        // Either order works: if the load finishes first, this waits for START; if START comes
        // first, it waits for the load.
        if ( mbInitBattle == false && mLoader.mbFinishLoad && mbSceneStart)
        {
            BattleStart();
            mbInitBattle = true;
        }
        if (mbInitBattle) Singleton<InputHandler>.instance.Update(deltaTime);


    }

    void RegisterListener()
	{
		// The key must match the one in RemoveListener, or the handler stays attached after exit.
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22073].BubbleEventHandler += OnSceneStatusUpdate;
    }

	void RemoveListener()
	{
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22073].BubbleEventHandler -= OnSceneStatusUpdate;
    }

	void OnSceneStatusUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		// The status is read from the fight-scene proxy model, not from the event. Only START
		// acts, and a repeated START changes nothing. The log line runs for every status.
		SceneState st = (SceneState)Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().sceneStatus;
		if (st == SceneState.START)
		{
			if (mbSceneStart == false)
			{
				mbSceneStart = true;
				CtiGameplayFramework.g_gameStage = CtiGameplayFramework.EGameStage.E_GAME_STAGE_BATTLE;
			}
		}
		Debug.Log ("=======Send E_IS_GAME_STARTED: " + st);
	}

	// 场景载入完
    void OnFinishLoadScene()
    {
        mLoader.StartLoad();
    }

    /// <summary>
    /// Called from OnUpdate once both conditions hold. It enables the battle camera, broadcasts the
    /// start events, runs PostGameInitial, and then begins stats collection.
    /// </summary>
    public void BattleStart()
    {
        if (Chiji.Util.CtiUtility.s_cur_fight_scene_uid > 0)
        {
            MonoSingleton<AdjustCtrl>.instance.TrackEvent("ADJUST_EVENT_TOKEN_3");
            Umeng.Analytics.Event("BattleStart");
            MonoSingleton<AdjustCtrl>.instance.EventBattleStartCount();
            int FightCount = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().oldStat.FightCount;
            Umeng.Analytics.Event("BattleCount", FightCount.ToString());
        }

        //开启战斗视角
        Singleton<CameraSystem>.instance.battleCamera.Camera.enabled = true;

        Singleton<EventManager>.instance.BroadCast(EventID.Battle_Start);

        if (Chiji.Util.CtiUtility.IsTitanMode())
        {
            Singleton<EventManager>.instance.BroadCast<int>(EventID.BattleSceneNotify, 4);
        }

        //发送战斗开始事件
        PostGameInitial();
        //统计相关
        MonoSingleton<UserStatData>.instance.Begin();
    }

    void PostGameInitial()
    {
        // The event is taken from the reference pool, processed synchronously, and released at the
        // end of this method.
        CtiClientEvent ev = Singleton<SmartReferencePool>.instance.Fetch<CtiClientEvent>(32, 4);
        ev.eventID = 102;
        CtiGameplayFramework.instance.ProcessEvent(ev);
        // Asset unloading runs after the event is processed; isBattleState becomes true only
        // afterwards.
        UnloadAsset();
        ResourceManager.isBattleState = true;
        PoolHandleExtension.Release(ev);
    }

    /// <summary>
    /// Unloads the effect, hero, weapon and UI tagged bundles, then unused assets, then forces a
    /// garbage collection before profiling.
    /// </summary>
    void UnloadAsset()
    {
        // 清理SPL美术文件
        Singleton<ResourceManager>.instance.UnloadAssetBundlesByTag(ResourceGroupInfo_t.E_TAG_TYPE.E_EFFECT);
        Singleton<ResourceManager>.instance.UnloadAssetBundlesByTag(ResourceGroupInfo_t.E_TAG_TYPE.E_HERO);
		Singleton<ResourceManager>.instance.UnloadAssetBundlesByTag(ResourceGroupInfo_t.E_TAG_TYPE.E_WEAPON);
        Singleton<ResourceManager>.instance.UnloadAssetBundlesByTag(ResourceGroupInfo_t.E_TAG_TYPE.E_UI);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        Singleton<ResourceManager>.instance.Profile();
	}
}
