/*
 * Matchmaking status widget, visible only while the player proxy model reports MATCH. It shows the
 * seconds elapsed next to the server countdown value, an icon for the fight mode, and a cancel
 * button. The mode icon comes from the LobbyPanel_StartMatch broadcast for the team leader, and
 * from the match scene model's fightMode for the other members. Player model updates refresh
 * visibility, restart the counter and set the global game stage. A forced stop clears the team and
 * tells the lobby server. Update advances the elapsed text once per whole second after StartCount
 * arms it.
 */
using Chiji.cache.proxy_model;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using System;
using Chiji.Game;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Util;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji_protocol;

public class MatchWidget : UIComponent
{
    enum EWidget
    {
        CurTimeText = 0,
        ForTimeText,

        CancelBtn,

        Solo,
        Double,
        Quadra,
        Robot
    }

    Text curTimeText;
    Text forTimeText;

    PlayerGameStatus playerStatus;
    bool isStartCount;
    float curTime;
    /// <summary>
    /// Whole seconds already written to curTimeText. Comparing it with the truncated curTime lets
    /// the text change only once per second.
    /// </summary>
    int lastTime;
    GameObject soloImg;
    GameObject doubleImg;
    GameObject quadraImg;
    GameObject robotImg;

    GameObject cancelBtn;

    protected override bool Init()
    {
        GameObjectInventory inventory = this.GetComponent<GameObjectInventory>();
        curTimeText = inventory.GetComponent<Text>((int)EWidget.CurTimeText);
        forTimeText = inventory.GetComponent<Text>((int)EWidget.ForTimeText);
        cancelBtn = inventory.Get((int)EWidget.CancelBtn);

        UIEventListener.Get(cancelBtn).SetEvent(UIEventType.PointerClick, OnCancelBtnClicked);
        soloImg = inventory.Get((int)EWidget.Solo);
        doubleImg = inventory.Get((int)EWidget.Double);
        quadraImg = inventory.Get((int)EWidget.Quadra);
        robotImg = inventory.Get((int)EWidget.Robot);

        // UpdatePlayerStatus must run first, because UpdateCountDown reads the playerStatus field
        // that it sets.
        UpdatePlayerStatus();
        UpdateCountDown();
        return base.Init();
    }


    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int>(EventID.LobbyPanel_StartMatch, ChangeImgForMatch);
        EventManager.instance.RegisterListener(EventID.LobbyPanel_StopMatch, OnForceStopMatch);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProxyModelType.PLAYER_PM].BubbleEventHandler += OnStatusUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProxyModelType.MATCH_SCENE_PM_COUNTDOWN].BubbleEventHandler += OnCountDownUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProxyModelType.MATCH_SCENE_PM_FIGHTMODE].BubbleEventHandler += OnMatchModeUpdate;
    }
    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int>(EventID.LobbyPanel_StartMatch, ChangeImgForMatch);
        EventManager.instance.RemoveListener(EventID.LobbyPanel_StopMatch, OnForceStopMatch);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProxyModelType.PLAYER_PM].BubbleEventHandler -= OnStatusUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProxyModelType.MATCH_SCENE_PM_COUNTDOWN].BubbleEventHandler -= OnCountDownUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProxyModelType.MATCH_SCENE_PM_FIGHTMODE].BubbleEventHandler -= OnMatchModeUpdate;
    }

    void OnMatchModeUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        TeamMateContainer teamContainer = TeamMateContainer.GetInstance();
        // The leader's icon is already set by the LobbyPanel_StartMatch broadcast it sends itself,
        // so only other members take the mode from the match scene model.
        if (!teamContainer.IsPlayerLeader())
        {
            int mode = ProxyModelManager.instance.chijiProxyModelHandler().MatchScenePM().fightMode;
            ChangeImgForMatch(mode);
        }
    }

    void ChangeImgForMatch(int mode)
    {
        // Solo and Titan share the solo icon, and CloneSelfBattle shows the robot icon. Any other
        // mode value hides all four icons.
        soloImg.SetActive(mode==(int)FightMode.Solo || mode == (int)FightMode.Titan);
        doubleImg.SetActive(mode == (int)FightMode.Team2);
        quadraImg.SetActive(mode == (int)FightMode.Team4);
        robotImg.SetActive(mode==(int)FightMode.CloneSelfBattle);
    }

    private void OnStatusUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        UpdatePlayerStatus();
        // This runs before g_gameStage is changed below, so UpdateCountDown compares against the
        // stage as it was before this update. Statuses other than MATCH and LOBBY leave the stage
        // unchanged.
        UpdateCountDown();
        PlayerPM playerPM = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        if (playerPM.status == (sbyte)PlayerGameStatus.MATCH)
        {
            if (CtiGameplayFramework.g_gameStage != CtiGameplayFramework.EGameStage.E_GAME_STAGE_MATCH)
            {
                CtiGameplayFramework.g_gameStage = CtiGameplayFramework.EGameStage.E_GAME_STAGE_MATCH;

            }
        }
        else if(playerPM.status == (sbyte)PlayerGameStatus.LOBBY)
        {
            CtiGameplayFramework.g_gameStage = CtiGameplayFramework.EGameStage.E_GAME_STAGE_LOBBY;
        }
    }

    private void OnCountDownUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        UpdateCountDown();
    }

    void OnCancelBtnClicked(UIEvent e)
    {
        SendStopMatch();
    }

    void UpdateCountDown()
    {
        // A new count starts only while the stage derived from the player status differs from the
        // stored global stage, and only during MATCH.
        if (CtiUtility.PlayerGameStatus2GameStage() != CtiGameplayFramework.g_gameStage)
        {
            if (playerStatus == PlayerGameStatus.MATCH)
            {
                StartCount(ProxyModelManager.instance.chijiProxyModelHandler().MatchScenePM().countdown);
            }
        }
    }

    void UpdatePlayerStatus()
    {
        playerStatus = (PlayerGameStatus)ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().status;
        SetActive(playerStatus == PlayerGameStatus.MATCH);

        TeamMateContainer tmc = TeamMateContainer.GetInstance();
        // The cancel button additionally requires IsCanStartMatch, so a player who cannot start a
        // match also cannot cancel it.
        cancelBtn.SetActive(playerStatus == PlayerGameStatus.MATCH && tmc.IsCanStartMatch());
    }
    void SendStopMatch()
    {
        Packet packet = Packet.Empty(8006);
        CtiLobbyClient.instance.Send(packet);
    }

    void StartCount(float time)
    {
        isStartCount = true;
        curTime = 0;
        lastTime = 0;
        curTimeText.text = NumericStringManager.instance.GetTime(lastTime);
        // The countdown is truncated to whole seconds for display; 45.8 shows as 45. The elapsed
        // counter restarts from 0 on every call.
        forTimeText.text = NumericStringManager.instance.GetTime((int)time);
    }

    void Update()
    {
        if (isStartCount)
        {
            curTime += Time.deltaTime;
            // Text is rewritten only when the whole-second part changes. For example, curTime 0.98
            // followed by 1.02 sets lastTime to 1 and updates the text once.
            if ((int)curTime != lastTime)
            {
                lastTime = (int)curTime;
                curTimeText.text = NumericStringManager.instance.GetTime(lastTime);
            }
        }
    }

    void OnForceStopMatch()
    {
        // This is the only place the elapsed counter stops. Hiding the widget alone would not stop
        // Update from accumulating time.
        isStartCount = false;
        this.SetActive(false);
        cancelBtn.SetActive(false);
        // Clears the team before empty packet 8039 is sent to the lobby server.
        TeamMateContainer.GetInstance().SetTeamMate(null);

        Packet packet = Packet.Empty(8039);
        CtiLobbyClient.instance.Send(packet);
    }

}
