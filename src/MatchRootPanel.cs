/*
 * Lobby panel that lets the player pick a fight mode and start, or resume, a match. SetUIObject
 * attaches a MatchBtn to each mode widget and wires the ChiJi entry button, which swaps the entry
 * button out for the mode buttons. Player proxy model updates and the CanStartMatch event both
 * lead to CheckStartMatch, which shows the start container and sets each mode button's Forbid flag
 * from the team size. StartMatch sends the fight request and broadcasts the chosen mode, then
 * disables clicks until Update counts the cooldown down. A ping of 200 or more asks for
 * confirmation first.
 */
using Chiji.cache.proxy_model;
using UnityEngine;
using UnityEngine.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji_protocol;
using Chiji.Gameplay.UI;
using Chiji.Network;
using Chiji.Game;
using Chiji.Game.Data;

public class MatchRootPanel : UIBase<MatchRootPanel>
{
    enum EWidget
    {
        SoloBtn = 0,
        DoubleBtn,
        QuadraBtn,
        Toggle,
        Choose,
        MatchText,
        BtnContainer,
        MatchBtn,
        upChoose,
        TitanBtn,
        ChiJiBtn,
    }

    private MatchBtn soloBtn;
    private MatchBtn doubleBtn;
    private MatchBtn quadraBtn;
    private MatchBtn titanBtn;
    private GameObject ChijiBtn;

    private PlayerGameStatus playerStatus;
    private GameObject containerBtn;

    /// <summary>
    /// Static, so its value is shared by every panel instance. While it is false, ToggleClick also
    /// flips FriendRootPanel.isOpen and broadcasts FriendPanelClose.
    /// </summary>
    public static bool flageForChoose = true;

    private float curTime;
    private bool canClick;
    /// <summary>
    /// Update subtracts Time.deltaTime, which is in seconds, so clicks stay disabled for 300
    /// seconds of frame time after a match request. canClick starts false and curTime starts at 0,
    /// so the first Update already drives curTime negative and enables clicks.
    /// </summary>
    private const float ClickCoolDown = 300;
    private FightMode fightMode;

    protected override void SetUIObject()
    {
        soloBtn = inventory.Get((int)EWidget.SoloBtn).AddComponent<MatchBtn>();
        soloBtn.Initialize(m_window, FightMode.Solo);
        doubleBtn = inventory.Get((int)EWidget.DoubleBtn).AddComponent<MatchBtn>();
        doubleBtn.Initialize(m_window, FightMode.Team2);
        quadraBtn = inventory.Get((int)EWidget.QuadraBtn).AddComponent<MatchBtn>();
        quadraBtn.Initialize(m_window, FightMode.Team4);
        titanBtn = inventory.Get((int)EWidget.TitanBtn).AddComponent<MatchBtn>();
        titanBtn.Initialize(m_window, FightMode.Titan);

        // containerBtn and ChijiBtn must be fetched before the calls below, because
        // UpdatePlayerStatus(true) and setInitState use them right away.
        containerBtn = inventory.Get((int)EWidget.BtnContainer);
        ChijiBtn = inventory.Get((int)EWidget.ChiJiBtn);

        UIEventListener.Get(ChijiBtn).SetEvent(UIEventType.PointerClick, ChiJiBtnClick);
        UpdatePlayerStatus(true);

        // true shows only the ChiJi entry button and hides the solo, double and quadra buttons.
        // ChiJiBtnClick reverses this. titanBtn is not touched either way.
        setInitState(true);
        InitFirstState();
    }

    private void setInitState(bool state)
    {
        ChijiBtn.SetActive(state);
        soloBtn.SetActive(!state);
        doubleBtn.SetActive(!state);
        quadraBtn.SetActive(!state);
    }

    void ChiJiBtnClick(UIEvent obj)
    {
        setInitState(false);
    }

    void InitFirstState()
    {
        fightMode = Io.Dranonix.ChijiProtocol.Pb.FightMode.Solo;
    }

    private void SetContainerActive()
    {
        containerBtn.SetActive(false);
    }

    void OnClickedQuadra(UIEvent obj)
    {
        if (canClick)
        {
            fightMode = Io.Dranonix.ChijiProtocol.Pb.FightMode.Team4;
        }
    }

    void OnClickedDouble(UIEvent obj)
    {
        if (canClick)
        {
            fightMode = Io.Dranonix.ChijiProtocol.Pb.FightMode.Team2;
        }
    }

    void OnClickedSolo(UIEvent obj)
    {
        if (canClick)
        {
            fightMode = Io.Dranonix.ChijiProtocol.Pb.FightMode.Solo;
        }
    }

    void OnClickedTitan(UIEvent obj)
    {
        if (canClick)
        {
            fightMode = Io.Dranonix.ChijiProtocol.Pb.FightMode.Titan;
        }
    }

    void ToggleClick(UIEvent obj)
    {
        if (canClick)
        {
            SetContainerActive();
            if (!flageForChoose)
            {
                FriendRootPanel.isOpen = !FriendRootPanel.isOpen;
                Chiji.Gameplay.Utilities.EventManager.instance.BroadCast(EventID.FriendPanelClose);
            }
        }
    }

    protected override void RegisterListener()
    {
        Chiji.Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.MatchRootChange, SetContainerActive);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProxyModelType.PLAYER_PM].BubbleEventHandler += OnStatusUpdate;
        Chiji.Gameplay.Utilities.EventManager.instance.RegisterListener(EventID.CanStartMatch, CheckStartMatch);
        Chiji.Gameplay.Utilities.EventManager.instance.RegisterListener<int>(EventID.MsgBox_MessageListener_Opened, OnMsgListenerOpened);
    }
    private void CheckStartMatch()
    {
        TeamMateContainer teamContainer = TeamMateContainer.GetInstance();
        playerStatus = (PlayerGameStatus)ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().status;
        // A player counts as free in any status other than MATCH, FIGHT or LOADING. The container
        // shows only when the player is free and the team also allows starting.
        bool isStatusFree = playerStatus != PlayerGameStatus.MATCH && playerStatus != PlayerGameStatus.FIGHT && playerStatus != PlayerGameStatus.LOADING;
        containerBtn.SetActive(isStatusFree&& teamContainer.IsCanStartMatch());
        // A solo team may pick every mode, a pair may pick only double, and a four-person team has
        // solo, double and titan all forbidden. quadraBtn's flag is never set here. A team
        // matching none of the three checks keeps its previous flags.
        if (teamContainer.IsSoloTeam())
        {
            soloBtn.Forbid = false;
            doubleBtn.Forbid = false;
            titanBtn.Forbid = false;
        }
        else if (teamContainer.IsDoubleTeam())
        {
            soloBtn.Forbid = true;
            doubleBtn.Forbid = false;
            titanBtn.Forbid = true;
        }
        else if (teamContainer.IsQuadraTeam())
        {
            soloBtn.Forbid = true;
            doubleBtn.Forbid = true;
            titanBtn.Forbid = true;
        }
    }
   
    protected override void RemoveListener()
    {
        Chiji.Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.MatchRootChange, SetContainerActive);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProxyModelType.PLAYER_PM].BubbleEventHandler -= OnStatusUpdate;
        Chiji.Gameplay.Utilities.EventManager.instance.RemoveListener(EventID.CanStartMatch, CheckStartMatch);
        Chiji.Gameplay.Utilities.EventManager.instance.RemoveListener<int>(EventID.MsgBox_MessageListener_Opened, OnMsgListenerOpened);
    }

    void OnMsgListenerOpened(int errorId)
    {
        // Closes the waiting panel opened by StartMatch, but only when the opened message is the
        // configured MatchFailed error. Other error ids leave it open.
        if (errorId == StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.MatchFailed)
        {
            WaitingPanel.TryClose(WaitingID.RedirectBattleServer);
        }
    }

    private void OnStatusUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        UpdatePlayerStatus();
    }

    void StartMatch()
    {
        if (!canClick)
            return;
        // Only a free player sends a new request. FIGHT or LOADING instead asks for a
        // reconnection, and MATCH does nothing, because a request is already pending.
        if (playerStatus != PlayerGameStatus.MATCH && playerStatus != PlayerGameStatus.FIGHT && playerStatus != PlayerGameStatus.LOADING)
        {
            SendWandFight(fightMode);
            Chiji.Gameplay.Utilities.EventManager.instance.BroadCast<int>(EventID.LobbyPanel_StartMatch, (int)fightMode);
            MonoSingleton<AdjustCtrl>.instance.TrackEvent("ADJUST_EVENT_TOKEN");
            Umeng.Analytics.Event("StartMatch");
            canClick = false;
            // curTime is reloaded to the full cooldown, so Update keeps clicks disabled until it
            // falls below zero again.
            curTime = ClickCoolDown;
            WaitingPanel.TryOpen(WaitingID.RedirectBattleServer);
        }
        else if (playerStatus == PlayerGameStatus.FIGHT || playerStatus == PlayerGameStatus.LOADING)
        {
            Chiji.Gameplay.Utilities.EventManager.instance.BroadCast(EventID.OnReconnection_Request);
        }
    }

    void OnClicked(UIEvent e)
    {
        // At a ping of 200 or more, StartMatch runs only if the player confirms the message box. A
        // lower ping starts immediately.
        if (CtiLobbyClient.instance.ping >= 200)
        {
            MessageBox.Show(19059, 18075, EMsgBtnType.Yes, StartMatch, EMsgBtnType.No, null);
        }
        else
        {
            StartMatch();
        }

    }


    private void SendWandFight(FightMode mode)
    {
        IWantFightParam param = new IWantFightParam();
        param.Mode = mode;
        // The zone id is fixed at 10 and the request is sent as packet 8001 carrying the chosen
        // mode.
        param.ZoneUId = 10;
        Packet p = Packet.New((ushort)8001, param);
        CtiLobbyClient.instance.Send(p);
    }

    private void UpdatePlayerStatus(bool isInit = false)
    {
        if (isInit)
        {
            playerStatus = (PlayerGameStatus)ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().status;
            // At initialisation the container shows only for LOBBY status. Later updates go
            // through CheckStartMatch, which also requires the team to be able to start.
            containerBtn.SetActive(playerStatus == PlayerGameStatus.LOBBY);
        }
        else
        {
            CheckStartMatch();
        }
    }

    void Update()
    {
        // Counts down only while clicks are disabled. Once curTime drops below zero, clicks are
        // enabled and the countdown stops until StartMatch reloads it.
        if (!canClick)
        {
            curTime -= Time.deltaTime;
            if (curTime < 0)
                canClick = true;
        }
    }
}
