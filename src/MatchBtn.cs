/*
 * Match button for one fight mode. A click passes the forbid-overlay, team-readiness and ping
 * checks. StartMatch then either sends a fight request or, while a fight is running or loading,
 * asks to reconnect. canClick and curTime form a five-second cooldown after each request: Update
 * counts it down, and a player-status update to LOBBY lifts it at once. The status comes from the
 * proxy model and is refreshed on every playerStatus update.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Sound;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;

/// <summary>
/// 匹配按钮 
/// </summary>
public class MatchBtn : UIComponent
{
    const float ClickCoolDown = 5.0f; // seconds
    private FightMode fightMode;
    private enum EWidget
    {
        Forbid = 0,
    }

    private GameObject forbidRoot;
    public bool Forbid
    {
        set
        {
            forbidRoot.SetActive(value);
        }
    }

    /// <summary>
    /// fightMode is stored before the base Initialize runs. StartMatch sends it with each request
    /// and with the start-match broadcast.
    /// </summary>
    public void Initialize(UIWindow window, FightMode fightMode)
    {
        this.fightMode = fightMode;
        Initialize(window);
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        forbidRoot = inventory.Get((int)EWidget.Forbid);

        UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnClicked);
        
        // isInit is true here, so the status is read without locking the button for FIGHT or
        // LOADING.
        UpdatePlayerStatus(true);

        return base.Init();
    }

    #region Add/RemoveEvents
    protected override void RegisterListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)PM.playerStatus].BubbleEventHandler += OnStatusUpdate;
    }

    protected override void RemoveListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)PM.playerStatus].BubbleEventHandler -= OnStatusUpdate;
    }
    #endregion

    #region EventHandles

    private void OnStatusUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdatePlayerStatus();
    }

    #endregion

    #region LocalFuncs

    /// <summary>
    /// Cached copy refreshed by UpdatePlayerStatus; StartMatch branches on this value, not on a
    /// fresh read.
    /// </summary>
    io.dranonix.chiji_protocol.PlayerGameStatus playerStatus;

    /// <summary>
    /// False during the cooldown, or after a status update reports FIGHT or LOADING.
    /// </summary>
    private bool canClick = true;
    float curTime;

    private void StartMatch()
    {
        if (!canClick)
        {
            return;
        }

        // Any status other than MATCH, FIGHT or LOADING sends the request and starts the cooldown.
        // In MATCH a click does nothing.
        if (playerStatus != io.dranonix.chiji_protocol.PlayerGameStatus.MATCH &&
            playerStatus != io.dranonix.chiji_protocol.PlayerGameStatus.FIGHT &&
            playerStatus != io.dranonix.chiji_protocol.PlayerGameStatus.LOADING)
        {
            SendWandFight(fightMode);

            EventManager.instance.BroadCast(EventID.LobbyPanel_StartMatch, (int)fightMode);
            
            MonoSingleton<AdjustCtrl>.instance.TrackEvent ("7ftc6r");

            Umeng.Analytics.Event ("StartMatch");

            canClick = false;
            curTime = ClickCoolDown;

            WaitingPanel.TryOpen(WaitingID.RedirectBattleServer);

			EventManager.instance.BroadCast (EventID.FriendPanelClose);
        }
		else if(playerStatus == io.dranonix.chiji_protocol.PlayerGameStatus.FIGHT ||
            playerStatus == io.dranonix.chiji_protocol.PlayerGameStatus.LOADING)
        {
            // During FIGHT or LOADING, a reconnection request is raised instead of a new match.
            EventManager.instance.BroadCast(EventID.OnReconnection_Request);
        }
    }

    private void OnClicked(UIEvent e)
    {
        // Clicks are dropped while the forbid overlay is visible.
        if (forbidRoot.activeSelf)
        {
            return;
        }

        // A solo team skips the readiness check; otherwise every teammate must be ready.
        if (!TeamMateContainer.GetInstance().IsSoloTeam() && !TeamMateContainer.GetInstance().IsAllTeamMateReady())
        {
            MessageBox.Show(19059, 18033, EMsgBtnType.Confirm);
            return;
        }

        // 延迟过高
        if (CtiLobbyClient.instance.ping >= 200)
        {
            // A ping of 200 or more asks first. StartMatch runs only if Yes is chosen, and the
            // cooldown check inside it still applies.
            MessageBox.Show(19059, 18075, EMsgBtnType.Yes, StartMatch, EMsgBtnType.No);
            return;
        }
        StartMatch();
    }

    private void UpdatePlayerStatus(bool isInit = false)
    {
        playerStatus = (io.dranonix.chiji_protocol.PlayerGameStatus)ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().status;

        // 默认允许新的匹配
        if (playerStatus == io.dranonix.chiji_protocol.PlayerGameStatus.LOBBY)
        {
            canClick = true;
        }

        // 如果刚起服务时检测, 不会收到推送, 故判断会出问题
        if (!isInit)
        {
            // 还在战斗中, 不允许新的匹配
            if (playerStatus == io.dranonix.chiji_protocol.PlayerGameStatus.FIGHT ||
                playerStatus == io.dranonix.chiji_protocol.PlayerGameStatus.LOADING)
            {
                canClick = false;
            }
        }

        // While matching, every status update broadcasts MatchRootChange.
        if (playerStatus == io.dranonix.chiji_protocol.PlayerGameStatus.MATCH)
        {
            EventManager.instance.BroadCast(EventID.MatchRootChange);
        }

        // Each status update closes the waiting panel that StartMatch opened.
        WaitingPanel.TryClose(WaitingID.RedirectBattleServer);
    }

    private void SendWandFight(FightMode mode)
    {
        IWantFightParam fightMessage = new IWantFightParam();
        fightMessage.Mode = mode;
        fightMessage.ZoneUId = 10;
        Packet packet = Packet.New((ushort)IDConstants.CM_IWANT_FIGHT, fightMessage);
        CtiLobbyClient.instance.Send(packet);
    }

    /// <summary>
    /// Counts curTime down each frame while locked. The lock lifts once curTime drops below zero,
    /// just over 5 s after StartMatch. Example at 60 fps: about 0.0167 s per frame, so roughly 300
    /// frames.
    /// </summary>
    private void Update()
    {
        if (!canClick)
        {
            curTime -= Time.deltaTime;
            if (curTime < 0)
            {
                canClick = true;
            }
        }
    }
    #endregion
}
