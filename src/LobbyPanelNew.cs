/*
 * Runs the main lobby panel: it binds the lobby widgets, opens other windows from its buttons and
 * drives the handoff from the lobby to a battle server. When the team-change broadcast arrives,
 * DoLoginBattleServer reads the redirect target from the player model and connects the async
 * client. OnBattleServerConnected then picks a wait state from the player status and sends either
 * a fight-scene fetch or a match confirm. Update resends the cached packet on a timer until a
 * retry cap, and OnPlayerStatusUpdate can move the wait from confirm to fetch. A static reconnect
 * flag, set by MarkReconnection or OnRequestReconnection, is consumed in Update, which asks the
 * player to rejoin or give up the previous battle. Every listener added in RegisterListener has a
 * matching removal in RemoveListener.
 */
using System.Collections.Generic;
using UnityEngine;
using Chiji.Gameplay.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji_protocol;
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Network;
using Chiji.Gameplay.Utilities;
using Calrorel.Network;
using Chiji.cache.proxy_model;
using Chiji.Util;

public class LobbyPanelNew : UIBase<LobbyPanelNew>
{
    /// <summary>
    /// Each value is cast to int and passed to inventory.Get or inventory.AddComponent, so
    /// reordering these names changes which object each one resolves to.
    /// </summary>
    enum EWidget{
        ShopBtn = 0,
        StatisticsBtn,
        Guide,
        Mode,
        playerMain,
        FriendPanel,
        SupplyBtn,
        SoloGuide,
        SDKBindBtn,
        UpGradeGate,
        EventBtn,
        AdvBtn,
        FirstChargeBtn,
        MonthCardBtn,
    }

    /// <summary>
    /// Handshake progress with the battle server: NONE means idle, WAIT_CONFIRM follows a
    /// match-confirm send and WAIT_FIGHTSCENE_PM follows a fight-scene fetch. Update runs a retry
    /// timer only in the two waiting states.
    /// </summary>
    private enum EMatchState : int
    {
        E_MATCH_STATE_NONE = 0,
        E_MATCH_STATE_WAIT_CONFIRM,
        E_MATCH_STATE_WAIT_FIGHTSCENE_PM
    }

    /// <summary>
    /// Set from redirectFightServer.FightUId in DoLoginBattleServer and later copied into the
    /// confirm and fetch packets.
    /// </summary>
    private int fightUid;
    /// <summary>
    /// Set by GiveupPreviousBattle so that OnPlayerStatusUpdate closes the MatchGiveup waiting
    /// panel on a later status update.
    /// </summary>
    private bool m_giveupBattle = false;
    private GameObject guideBtn;
    private ChestRoot supplyBtn;
    private HeroRoot upGradeGateBtn;
    private PlayerMainDisplay display;
    private FriendPanel friendPanel;
    private LobbyStatisticsPanel statisticsPanel;
    private GameObject soloGuideObj;
    private GameObject sdkBindBtn;

    /// <summary>
    /// Replaced with a fresh instance on every call to DoLoginBattleServer.
    /// </summary>
    private HostInfo m_battleHostInfo = new HostInfo();

    /// <summary>
    /// The fetch is resent every 30 s up to 10 times. With the first send at 0 s, resends go out at
    /// 30, 60 … 300 s, and at 330 s the wait is abandoned.
    /// </summary>
    private const int c_fightscenePM_retry_times = 10;
    private const float c_fightscenePM_retry_interval = 30.0f;
    /// <summary>
    /// The confirm is resent every 5 s up to 10 times: resends at 5 … 50 s, then the wait is
    /// abandoned at 55 s.
    /// </summary>
    private const int c_matchConfirm_retry_times = 10;
    private const float c_matchConfirm_retry_interval = 5.0f;
    /// <summary>
    /// Seconds since the last send and resends done so far. Both are zeroed whenever a new first
    /// send is made.
    /// </summary>
    private float m_fightscenePM_retry_ticks = 0;
    private int m_fightscenePM_retry_times = 0;
    private float m_matchConfirm_retry_ticks = 0;
    private float m_matchConfirm_retry_times = 0;
    /// <summary>
    /// Template packets kept for retries. Each send uses a Clone so the template stays usable. They
    /// are released in RemoveListener, and the fetch packet is also released when
    /// OnPlayerStatusUpdate rebuilds it.
    /// </summary>
    private Packet m_PacketFetchFightScenePM;
    private Packet m_PacketMatchConfirm;

    private EMatchState m_matchState = EMatchState.E_MATCH_STATE_NONE;

    /**
     * 强制重连标记
     */
    static private bool s_processReconnect = false;
    /// <summary>
    /// Stops a second rejoin prompt from opening while one is unanswered. Both button callbacks
    /// clear it.
    /// </summary>
    private bool m_ReconnectionBoxShown = false;
    private GameObject FirstChargeBtn;
    /// <summary>
    /// Finds the lobby window by prefab path, then binds each EWidget slot. The component widgets
    /// are initialized with m_window before they are used.
    /// </summary>
    protected override void SetUIObject()
    {
        UIWindow window = UIWindowManager.instance.GetWindow("Exporter/UI/Lobby/Prefabs/LobbyPanelNews", false);
        window.SetCamera(UIWindowManager.instance.m_uiBaseCamera);

        // Paired with ClearConitainer in Close and ClearMQWhileClose in RemoveListener.
        TemplateForContainer<FriendContainer, Friend>.GetInstance().InitContainer();

        GameObject shopBtn = inventory.Get((int)EWidget.ShopBtn);
        UIEventListener.Get(shopBtn).SetEvent(UIEventType.PointerClick, OnShopBtnClicked);
        EventBtn eventBtn = inventory.AddComponent<EventBtn>((int)EWidget.EventBtn);
        eventBtn.Initialize(m_window);

        LobbyAdvBtn advBtn = inventory.AddComponent<LobbyAdvBtn>((int)EWidget.AdvBtn);
        advBtn.Initialize(m_window);

        GameObject statisticsBtn = inventory.Get((int)EWidget.StatisticsBtn);
        UIEventListener.Get(statisticsBtn).SetEvent(UIEventType.PointerClick, OnStatisticsBtnClicked);

        guideBtn = inventory.Get((int)EWidget.Guide);
        UIEventListener.Get(guideBtn).SetEvent(UIEventType.PointerClick, OnGuideBtnClicked);

        supplyBtn = inventory.AddComponent<ChestRoot>((int)EWidget.SupplyBtn);
        supplyBtn.Initialize(m_window);
        UIEventListener.Get(supplyBtn.gameObject).SetEvent(UIEventType.PointerClick, OnSupplyBtnClicked);

        upGradeGateBtn = inventory.AddComponent<HeroRoot>((int)EWidget.UpGradeGate);
        upGradeGateBtn.Initialize(m_window);
        UIEventListener.Get(upGradeGateBtn.gameObject).SetEvent(UIEventType.PointerClick, OpUpGradeGate);

        soloGuideObj = inventory.Get((int)EWidget.SoloGuide);

        GameObject modeRoot = inventory.Get((int)EWidget.Mode);
        modeRoot.AddComponent<MatchRootPanel>().Initialize(m_window);

        display = inventory.AddComponent<PlayerMainDisplay>((int)EWidget.playerMain); ;
        display.Initialize(m_window);

        friendPanel = inventory.AddComponent<FriendPanel>((int)EWidget.FriendPanel);
        friendPanel.Initialize(m_window);

        OnGuideProgressUpdate();

        sdkBindBtn = inventory.Get((int)EWidget.SDKBindBtn);
        // The SDK bind button may be missing. Update toggles it with SetActiveSafely for the same
        // reason.
        if (null != sdkBindBtn)
        {
            UIEventListener.Get(sdkBindBtn).SetEvent(UIEventType.PointerClick, OnSDKBindTipClicked);
        }

        FirstChargeBtn = inventory.Get((int) EWidget.FirstChargeBtn);
        UIEventListener.Get(FirstChargeBtn).SetEvent(UIEventType.PointerClick, FirstCharge);

        MonthCardRoot monthCardRoot = inventory.AddComponent<MonthCardRoot>((int) EWidget.MonthCardBtn);
        monthCardRoot.Initialize(m_window);

        // Sets the first-charge button from the current player model before any recharge-info
        // update arrives. Null is passed because the handler never reads its argument.
        UpDateFirstCharge(null);
        base.SetUIObject();
    }

    /// <summary>
    /// Reads the FirstRechargeSkill id from game config and broadcasts it with the open event after
    /// the window has been created.
    /// </summary>
    private void FirstCharge(UIEvent obj)
    {

        int id = StaticDataManager.instance.GetGameConfig().FirstRechargeSkill;
        UIBase<FirstChargePanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/FirstChargePanel");
        EventManager.instance.BroadCast(EventID.FirstRechargePanelOpen,id);
    }

    /// <summary>
    /// Network model updates are hooked through BubbleEventHandler, and local events go through
    /// EventManager or SettingManager. Any handler added here needs the matching removal in
    /// RemoveListener, or it stays attached after the panel is gone.
    /// </summary>
    protected override void RegisterListener()
    {
        // This broadcast starts the battle-server login through OnRequestLoginBattleServer.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)ModuleOp.PlayerChangeTeamBroadcast].BubbleEventHandler += OnRequestLoginBattleServer;
        ProxyModelManager.instance.barreleyeProxyModelHandler().eventHandlers[(int)BarreleyeOp.GameSystemStatus].BubbleEventHandler += OnReceiveGameSystemStatus;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)ModuleOp.PlayerStatusUpdate].BubbleEventHandler += OnPlayerStatusUpdate;

        SettingManager.instance.RegisterListener(ESettingType.GuideProgress, OnGuideProgressUpdate);

        EventManager.instance.RegisterListener(EventID.GetTeamInvitate, TeamInvitate);
        EventManager.instance.RegisterListener<List<TeamPlayer>>(EventID.TeamMateChange, SetSoloGuide);

        EventManager.instance.RegisterListener(EventID.Lobby_Reconnected, SetReconnected);

        EventManager.instance.RegisterListener(EventID.OnReconnection_Request, OnRequestReconnection);
        EventManager.instance.RegisterListener<int>(EventID.MsgBox_MessageListener_Opened, OnErrorMsgBoxOpened);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)ModuleOp.YourPlayerRechargeInfo].BubbleEventHandler +=UpDateFirstCharge;
    }

    /// <summary>
    /// Also detaches the async client connect and close delegates that DoLoginBattleServer
    /// attaches, because a login may still be pending when the panel is torn down.
    /// </summary>
    protected override void RemoveListener()
    {
        CtiBaseNetworkClient<CtiAsyncClient>.instance.RemoveDelegateOnConnected(OnBattleServerConnected);
        CtiBaseNetworkClient<CtiAsyncClient>.instance.RemoveDelegateOnClosed(OnBattleServerDisconnected);

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)ModuleOp.PlayerChangeTeamBroadcast].BubbleEventHandler -= OnRequestLoginBattleServer;
        ProxyModelManager.instance.barreleyeProxyModelHandler().eventHandlers[(int)BarreleyeOp.GameSystemStatus].BubbleEventHandler -= OnReceiveGameSystemStatus;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)ModuleOp.PlayerStatusUpdate].BubbleEventHandler -= OnPlayerStatusUpdate;

        SettingManager.instance.RemoveListener(ESettingType.GuideProgress, OnGuideProgressUpdate);

        EventManager.instance.RemoveListener(EventID.GetTeamInvitate, TeamInvitate);
        EventManager.instance.RemoveListener<List<TeamPlayer>>(EventID.TeamMateChange, SetSoloGuide);

        EventManager.instance.RemoveListener(EventID.Lobby_Reconnected, SetReconnected);

        EventManager.instance.RemoveListener(EventID.OnReconnection_Request, OnRequestReconnection);
        EventManager.instance.RemoveListener<int>(EventID.MsgBox_MessageListener_Opened, OnErrorMsgBoxOpened);

        TemplateForContainer<FriendContainer, Friend>.GetInstance().ClearMQWhileClose();

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)ModuleOp.YourPlayerRechargeInfo].BubbleEventHandler -=UpDateFirstCharge;
        // Nulling after Release means a later null check will not release the same packet again.
        if (null != m_PacketFetchFightScenePM) {
            m_PacketFetchFightScenePM.Release();
            m_PacketFetchFightScenePM = null;
        }
        if (null != m_PacketMatchConfirm) {
            m_PacketMatchConfirm.Release();
            m_PacketMatchConfirm = null;
        }
        
    }

    /// <summary>
    /// Hides the first-charge button once rechargeRecord holds at least one entry. A null or empty
    /// list shows it.
    /// </summary>
    private void UpDateFirstCharge(ProxyModelUpdateEvent bubbleEvent)
    {
        PlayerPM playerPm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        if (playerPm.rechargeRecord != null&& playerPm.rechargeRecord.Count>0)
        {
            FirstChargeBtn.SetActive(false);
        }
        else
        {
            FirstChargeBtn.SetActive(true);
        }
        
    }

    /**
     * 错误信息提示面板打开后会有各种错误弹窗会导致等待界面一直关不掉
     */
    private void OnErrorMsgBoxOpened(int errorId)
    {
        io.dranonix.chiji.fbs.ErrorMapping cfg = StaticDataManager.instance.GetGameConfig().ErrorMapping.Value;
        if(errorId == cfg.Team4Close 
            || errorId == cfg.Team2Close 
            || errorId == cfg.OnlinePlayerLess
             || errorId == cfg.TeammateBattle
             || errorId == cfg.MatchOff)
        {
            WaitingPanel.TryClose(WaitingID.RedirectBattleServer);
        }
    }

    /// <summary>
    /// Marks a reconnect only when none is flagged yet, the async client is neither connected nor
    /// connecting, and no handshake wait is active. The prompt itself appears on the next Update.
    /// </summary>
    private void OnRequestReconnection()
    {
        if (!CtiUtility.s_is_reconnect_to_battle
            && !CtiBaseNetworkClient<CtiAsyncClient>.instance.IsConnected()
            && !CtiBaseNetworkClient<CtiAsyncClient>.instance.IsConnecting()
            && m_matchState == EMatchState.E_MATCH_STATE_NONE)
        {
            CtiUtility.s_is_reconnect_to_battle = true;
            s_processReconnect = true;
        }
    }

    /**
     * 标记了有战斗可重连之后是直接连上的PlayerMainPanel并不会重新加载PlayerMainPanel
     * 所以PlayerMainPanel需要由外部主动调用此重连接口直接进入战斗
     * 因为一开始是没有连接战斗服务器但也没有战斗角色信息和匹配流程不需要同步大厅（matchConfirm）
     * 既然不需要匹配和同步大厅直接由此方法连进上一次的战斗服的Reconnect房间
     * 并且要做好SetReconnected()接口不会被调用
     */
    static public void MarkReconnection()
    {
        // The method is static, so it works before a panel instance exists. An instance's Update
        // consumes the flag later.
        CtiUtility.s_is_reconnect_to_battle = true;
        s_processReconnect = true;
    }

    /// <summary>
    /// Sends an empty-body packet over the lobby client in response to the Lobby_Reconnected event.
    /// </summary>
    private void SetReconnected()
    {
        Packet packet = Packet.Empty((ushort)LobbyOp.SetReconnectComplete);
        CtiBaseNetworkClient<CtiLobbyClient>.instance.Send(packet);
    }
        
    private void SetSoloGuide(List<TeamPlayer> list)
    {
    }

    private void OnGuideProgressUpdate()
    {
    }

    //组队邀请
    private void TeamInvitate()
    {
        UIBase<InvitateMatePanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/InvitateMatePanel", true);
        EventManager.instance.BroadCast(EventID.OpenInvititePanel);
    }

    /// <summary>
    /// Clears the friend container that SetUIObject initialized, after the base close.
    /// </summary>
    public override void Close()
    {
        base.Close();
        var FriendContainer = TemplateForContainer<FriendContainer, Friend>.GetInstance();
        FriendContainer.ClearConitainer();
    }

    /// <summary>
    /// Picks the next step from the player status. A null model, LOBBY or PVP_LOBBY closes the
    /// connection and returns to NONE. MATCH or FIGHT waits for fight-scene data, and any other
    /// status sends a match confirm. In every branch the redirect waiting panel is closed.
    /// </summary>
    private void OnBattleServerConnected()
    {
        PlayerPM playerPM = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        if (null == playerPM)
        {
            CtiBaseNetworkClient<CtiAsyncClient>.instance.Close();
            m_matchState = EMatchState.E_MATCH_STATE_NONE;
        }
        else if (playerPM.status == (int)PlayerGameStatus.LOBBY || playerPM.status == (int)PlayerGameStatus.PVP_LOBBY)
        {
            CtiBaseNetworkClient<CtiAsyncClient>.instance.Close();
            m_matchState = EMatchState.E_MATCH_STATE_NONE;
        }
        else if (playerPM.status == (int)PlayerGameStatus.MATCH || playerPM.status == (int)PlayerGameStatus.FIGHT)
        {
            // 等待战斗场景数据
            m_matchState = EMatchState.E_MATCH_STATE_WAIT_FIGHTSCENE_PM;
        }
        else
        {
            // 可能已经开始匹配了，需要确认是否同意
            m_matchState = EMatchState.E_MATCH_STATE_WAIT_CONFIRM;
        }
        
        if(m_matchState == EMatchState.E_MATCH_STATE_WAIT_FIGHTSCENE_PM)
        {
            FetchFightSceneParam fightscenePtl = new FetchFightSceneParam();
            fightscenePtl.SceneUId = fightUid;

            // 提前确定好要重试的包
            Packet packet = Packet.New((ushort)LobbyOp.FetchFightSceneRequest, fightscenePtl);
            // The original is cached for Update retries and a clone goes on the wire. The retry
            // counters are zeroed so the first retry waits a full interval.
            m_PacketFetchFightScenePM = packet;

            CtiBaseNetworkClient<CtiAsyncClient>.instance.Send(packet.Clone(), true);

            m_fightscenePM_retry_ticks = 0;
            m_fightscenePM_retry_times = 0;

            WaitingPanel.TryOpen(WaitingID.WaitFightScenePM);
        }
        else if (m_matchState == EMatchState.E_MATCH_STATE_WAIT_CONFIRM)
        {
            MatchConfirmDTO confirmObj = new MatchConfirmDTO();
            confirmObj.FightUid = fightUid;

            // 提前确定好要重试的包
            Packet packet = Packet.New((ushort)LobbyOp.MatchConfirmRequest, confirmObj);
            m_PacketMatchConfirm = packet;

            CtiBaseNetworkClient<CtiAsyncClient>.instance.Send(packet.Clone(), true);

            m_matchConfirm_retry_ticks = 0;
            m_matchConfirm_retry_times = 0;

            WaitingPanel.TryOpen(WaitingID.WaitMatchConfirm);
        }

        WaitingPanel.TryClose(WaitingID.RedirectBattleServer);

        Umeng.Analytics.Event("MatchingConnected");

    }

    /// <summary>
    /// Force-closes every waiting panel and shows a notice only when the status was MATCH. It then
    /// detaches both async client delegates so the next login can attach them without duplicates.
    /// </summary>
    private void OnBattleServerDisconnected()
    {
        WaitingPanel.ForceClose();

        PlayerGameStatus playerStatus = (PlayerGameStatus)(sbyte)ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().status;
        
        // 意外断开(例如服务器在游戏开始前不可预期的原因主动断开连接、网络问题等)
        if(PlayerGameStatus.MATCH == playerStatus)
        {
            MessageBox.Show(19059, 19063, EMsgBtnType.Confirm, null);
        }

        EventManager.instance.BroadCast(EventID.LobbyPanel_StopMatch);

        CtiBaseNetworkClient<CtiAsyncClient>.instance.RemoveDelegateOnConnected(OnBattleServerConnected);
        CtiBaseNetworkClient<CtiAsyncClient>.instance.RemoveDelegateOnClosed(OnBattleServerDisconnected);
    }

    /// <summary>
    /// Does nothing without redirect data. Otherwise it builds the host from the lobby session's
    /// uid and token plus the redirect address, and sets the global reconnect and scene-uid flags
    /// before creating the peer. The delegates are attached before Connect so its outcome reaches
    /// OnBattleServerConnected or OnBattleServerDisconnected.
    /// </summary>
    private void DoLoginBattleServer(bool reconnect)
    {
        PlayerPM playerPM = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();

        if (null == playerPM || null == playerPM.redirectFightServer)
        {
            return;
        }

        m_battleHostInfo = new HostInfo();
        m_battleHostInfo.uid = CtiBaseNetworkClient<CtiLobbyClient>.instance.HostInfo.uid;
        m_battleHostInfo.token = CtiBaseNetworkClient<CtiLobbyClient>.instance.HostInfo.token;

        m_battleHostInfo.ip = playerPM.redirectFightServer.FightNodeAddress.Ip;
        m_battleHostInfo.port = playerPM.redirectFightServer.FightNodeAddress.Port;

        //加速服务相关
        if(MonoSingleton<NetSpeedCtrl>.instance.State == NetSpeedCtrl.E_STATE.E_FINISH)
        {
            string ip = NetSpeedCtrl.instance.GetSpeedServerIP();
            int port = NetSpeedCtrl.instance.GetPort(playerPM.redirectFightServer.FightNodeAddress.Port);

            // The speed server is used only when the redirect allows it, its ip is non-empty and
            // the mapped port is above zero. If GetPort returns 0, only the direct ip and port are
            // set.
            if(playerPM.redirectFightServer.FightNodeSpeedUpToggle && !string.IsNullOrEmpty(ip) && port > 0)
            {
                m_battleHostInfo.speedIp = NetSpeedCtrl.instance.GetSpeedServerIP();
                m_battleHostInfo.speedPort = port;
            }
        }

        fightUid = playerPM.redirectFightServer.FightUId;

        CtiUsercmdGenerator.instance.isLocal = false;
        CtiCommoncmd.instance.isLocal = false;

        CtiUtility.s_is_reconnect_to_battle = reconnect;
        CtiUtility.s_cur_fight_scene_uid = fightUid;

        CtiBaseNetworkClient<CtiAsyncClient>.instance.CreatePeer((int)CtiMHFactory.EInitializerIndex.E_INIT_IDX_RAKNET);
        CtiReconnection.instance.BindAsyncClient();
        
        CtiBaseNetworkClient<CtiAsyncClient>.instance.AddDelegateOnConnected(OnBattleServerConnected);
        CtiBaseNetworkClient<CtiAsyncClient>.instance.AddDelegateOnClosed(OnBattleServerDisconnected);

        WaitingPanel.TryOpen(WaitingID.RedirectBattleServer);
        
        // A false return from Connect means no close callback can be relied on, so the disconnect
        // handler runs here. It also detaches the delegates attached above.
        if (!CtiBaseNetworkClient<CtiAsyncClient>.instance.Connect(m_battleHostInfo))
        {
            // 这里需要主动调用断开连接的逻辑。
            WaitingPanel.TryClose(WaitingID.RedirectBattleServer);
            OnBattleServerDisconnected();
        }
    }

    /// <summary>
    /// The event payload is ignored. The guard stops a second connection from starting while one
    /// exists or is being made, and this path always logs in as a fresh battle, not a reconnect.
    /// </summary>
    private void OnRequestLoginBattleServer(ProxyModelUpdateEvent e)
    {
        // 收到登录指令就尝试登录
        if (!CtiBaseNetworkClient<CtiAsyncClient>.instance.IsConnected() &&
            !CtiBaseNetworkClient<CtiAsyncClient>.instance.IsConnecting())
        {
            DoLoginBattleServer(false);

            Umeng.Analytics.Event("MatchingRedirect");
        }
    }

    /// <summary>
    /// Forwards visibility to the player display before the base panel.
    /// </summary>
    public override void SetActive(bool isActive)
    {
        display.SetActive(isActive);
        base.SetActive(isActive);
    }

    private void OnGuidePanelOpened()
    {
        guideBtn.SetActive(false);
    }

    private void OnGuidePanelClosed()
    {
        guideBtn.SetActive(true);
    }

    /// <summary>
    /// Refuses to open the guide during FIGHT or MATCH, or when the team is not solo, and shows a
    /// notice instead.
    /// </summary>
    private void OnGuideBtnClicked(UIEvent e)
    {
        var status = (PlayerGameStatus)(sbyte)ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().status;
        if (status == PlayerGameStatus.FIGHT ||
           status == PlayerGameStatus.MATCH || 
           !TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance().IsSoloTeam())
        {
            MessageBox.Show(19059, 18030, EMsgBtnType.Confirm, null);
            return;
        }
        UIBase<BeforeGuide>.CreateWindow("Exporter/UI/Lobby/Prefabs/BeforeGuide");
        EventManager.instance.BroadCast(EventID.GuideBefore);
    }

    /// <summary>
    /// Creates the statistics panel on first use, then reuses the same instance on later clicks.
    /// </summary>
    private void OnStatisticsBtnClicked(UIEvent e)
    {
        if (null == statisticsPanel)
        {
            statisticsPanel = LobbyStatisticsPanel.CreateWindow();
        }

        statisticsPanel.SetActive(true);
    }

    /// <summary>
    /// Opens the chest shop, broadcasts its two open events, then creates the UpgradePanel window
    /// as well.
    /// </summary>
    private void OnSupplyBtnClicked(UIEvent e)
    {
        UIBase<ChestShopPanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/SupplyPanel");
        EventManager.instance.BroadCast(EventID.ChestShopPanelOpen);
        EventManager.instance.BroadCast(EventID.EVT_OPEN_CHEST_SHOP);
        UIBase<UpGradePanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/UpgradePanel");
    }
    private void OpUpGradeGate(UIEvent obj)
    {
        UIBase<UpGradePanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/UpgradePanel");
        EventManager.instance.BroadCast(EventID.OpenUpGradePanel);
        upGradeGateBtn.ClickRoot();
    }
    /// <summary>
    /// Creates the shop only if none exists. The opened event is broadcast either way, so an
    /// existing shop receives it too.
    /// </summary>
    private void OnShopBtnClicked(UIEvent e)
    {
        if (!ShopPanel.HasWindow())
        {
            ShopPanel.CreateWindow();
        }

        EventManager.instance.BroadCast(EventID.ShopPanel_Opened);
    }

    /*
     * 测试投放带SDK参数的包
     */
    private void OnSDKBindTipClicked(UIEvent e)
    {
        LobbyTopPanelNew lobbyTopPanelNew =
            this.transform.parent.GetComponentInChildren<LobbyTopPanelNew>();
        if (null == lobbyTopPanelNew)
        {
            return;
        }
        lobbyTopPanelNew.OpenSDKReward();
    }

    /// <summary>
    /// Runs three jobs each frame: the retry timer for the current wait state, consuming the static
    /// reconnect flag, and toggling the SDK button from sdkReward.
    /// </summary>
    void Update()
    {
        // 战斗场景数据请求
        if(m_matchState == EMatchState.E_MATCH_STATE_WAIT_FIGHTSCENE_PM)
        {
            m_fightscenePM_retry_ticks += Time.deltaTime;
            if(m_fightscenePM_retry_ticks >= c_fightscenePM_retry_interval)
            {
                // Resets to zero rather than subtracting the interval, so frame time past the 30 s
                // mark is dropped.
                m_fightscenePM_retry_ticks = 0;
                // Once the 10th resend has been spent, the next timeout closes the connection and
                // returns to NONE.
                if(m_fightscenePM_retry_times < c_fightscenePM_retry_times)
                {
                    m_fightscenePM_retry_times++;
                    CtiBaseNetworkClient<CtiAsyncClient>.instance.Send(m_PacketFetchFightScenePM.Clone(), true);
                }
                else
                {
                    WaitingPanel.TryClose(WaitingID.WaitFightScenePM);
                    CtiBaseNetworkClient<CtiAsyncClient>.instance.Close();
                    m_matchState = EMatchState.E_MATCH_STATE_NONE;
                }
            }
        }
        else if(m_matchState == EMatchState.E_MATCH_STATE_WAIT_CONFIRM)
        {
            m_matchConfirm_retry_ticks += Time.deltaTime;
            if(m_matchConfirm_retry_ticks >= c_matchConfirm_retry_interval)
            {
                m_matchConfirm_retry_ticks = 0;
                if(m_matchConfirm_retry_times < c_matchConfirm_retry_times)
                {
                    m_matchConfirm_retry_times++;
                    CtiBaseNetworkClient<CtiAsyncClient>.instance.Send(m_PacketMatchConfirm.Clone(), true);
                }
                else
                {
                    WaitingPanel.TryClose(WaitingID.WaitMatchConfirm);
                    CtiBaseNetworkClient<CtiAsyncClient>.instance.Close();
                    m_matchState = EMatchState.E_MATCH_STATE_NONE;
                }
            }
        }
        
        /**
         * 强制连接
         */
        if(s_processReconnect){
            // The flag is cleared even when a prompt is already showing, so a request that arrives
            // while the box is open is dropped.
            s_processReconnect = false;
            if (!m_ReconnectionBoxShown){
                m_ReconnectionBoxShown = true;
                MessageBox.Show(19059, 18015,
                    EMsgBtnType.Yes, EnterPreviousBattle, EMsgBtnType.No, GiveupPreviousBattle);
            }
        }

        // Evaluated every frame: sdkReward true hides the bind button and false shows it.
        if(ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().sdkReward)
        {
            sdkBindBtn.SetActiveSafely(false);
        }
        else
        {
            sdkBindBtn.SetActiveSafely(true);
        }
    }
    // 重进之前的战斗
    private void EnterPreviousBattle()
    {
        // Logs in with reconnect true and frees the prompt guard.
        DoLoginBattleServer(true);
        m_ReconnectionBoxShown = false;
    }
    // 放弃之前的战斗
    private void GiveupPreviousBattle()
    {
        // Tells the lobby the old battle is abandoned and opens the MatchGiveup waiting panel.
        // m_giveupBattle lets OnPlayerStatusUpdate close that panel once the status is neither
        // FIGHT nor MATCH.
        Packet packet = Packet.Empty((ushort)LobbyOp.ReconnectGiveup);
        CtiBaseNetworkClient<CtiLobbyClient>.instance.Send(packet);

        WaitingPanel.TryOpen(WaitingID.MatchGiveup);
        m_giveupBattle = true;

        CtiStatisticUtil.instance.EndFight(CtiStatisticUtil.EEndFightReason.E_REASON_CANCEL_RECONNECT);

        m_ReconnectionBoxShown = false;
        SignPanel.TryCreateWindow(false);
    }

    /// <summary>
    /// For the FightIsNotLasted or TeammateBattle status, resets the async client. A message is
    /// shown only when errorInfoMap has text for that id.
    /// </summary>
    private void OnReceiveGameSystemStatus(ProxyModelUpdateEvent e)
    {
        int errorId = ProxyModelManager.instance.barreleyeProxyModelHandler().GameSystemPM().status;
        if(errorId == StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.FightIsNotLasted
            || errorId == StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.TeammateBattle)
        {
            CtiReconnection.instance.ResetAsyncClient();

            io.dranonix.chiji.fbs.ErrorInfo errInfo;
            if (StaticDataManager.instance.errorInfoMap.TryGetValue((int)errorId, out errInfo))
            {
                MessageBox.Show(19059, errInfo.TextId, EMsgBtnType.Confirm, null);
            }
        }
    }

    /// <summary>
    /// Acts only on a switch from waiting for confirm to FIGHT or MATCH. It moves to the fetch
    /// wait, releases any earlier fetch template, sends a new one, restarts the retry timer and
    /// swaps the waiting panels. In other states a FIGHT or MATCH status changes nothing.
    /// </summary>
    private void OnPlayerStatusUpdate(ProxyModelUpdateEvent e)
    {
        PlayerPM playerPM = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        if(playerPM.status == (int)PlayerGameStatus.FIGHT || playerPM.status == (int)PlayerGameStatus.MATCH) {
            if (m_matchState == EMatchState.E_MATCH_STATE_WAIT_CONFIRM) {
                m_matchState = EMatchState.E_MATCH_STATE_WAIT_FIGHTSCENE_PM;
                // 不管战斗场景数据是否还在传输中
                // 首先重新生成fetch包
                FetchFightSceneParam fightscenePtl = new FetchFightSceneParam();
                fightscenePtl.SceneUId = fightUid;
                
                Packet packet = Packet.New((ushort)LobbyOp.FetchFightSceneRequest, fightscenePtl);
                if (null != m_PacketFetchFightScenePM) {
                    m_PacketFetchFightScenePM.Release();
                }
                m_PacketFetchFightScenePM = packet;
                
                CtiBaseNetworkClient<CtiAsyncClient>.instance.Send(packet.Clone(), true);

                // 然后重置重试计时
                m_fightscenePM_retry_ticks = 0;
                m_fightscenePM_retry_times = 0;
                
                // 并打开刷新状态为重试(因为可能还在传输中)
                WaitingPanel.TryClose(WaitingID.WaitMatchConfirm);
                WaitingPanel.TryOpen(WaitingID.WaitFightScenePM);
            }
        } else if (m_giveupBattle) {
            WaitingPanel.TryClose(WaitingID.MatchGiveup);
        }
    }
}
