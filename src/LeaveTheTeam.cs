/*
 * Team controls for the lobby: a leave button, a ready toggle for non-leaders, and a chat root
 * whose bubble button follows the panel. OpenLeaveTeamPane shows the team root and computes button
 * visibility from the team container and the player status. CloseLeaveTeamPane, or a stage change
 * to the match stage, hides it. Leaving asks for confirmation before sending an empty packet. The
 * ready button sends one of two empty packets, chosen by the ready flag cached at the last open.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using static Chiji.Game.CtiGameplayFramework;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji_protocol;
public class LeaveTheTeam : UIBase<LeaveTheTeam> {
    enum EWidget
    {
        LeaderLeave = 0,
        Ready,
        ReadyText,
        TeamRoot,
        ChatRoot
    }
    GameObject leadLeave;
    GameObject readyBtn;
    LocalizationText readyText;
    GameObject teamRoot;
    ChatRoot chatRoot;
    /// <summary>
    /// Cached from the container only in FressText, and only for non-leaders. ReadyOn reads it
    /// without refreshing it, so it reflects the state at the last open.
    /// </summary>
    bool ready = false;
    protected override void SetUIObject()
    {
        inventory = this.gameObject.GetComponent<GameObjectInventory>();
        leadLeave = inventory.Get((int)EWidget.LeaderLeave);
        UIEventListener.Get(leadLeave).SetEvent(UIEventType.PointerClick, LeaveTeam);
        readyBtn = inventory.Get((int)EWidget.Ready);
        UIEventListener.Get(readyBtn).SetEvent(UIEventType.PointerClick, ReadyOn);
        readyText = inventory.GetComponent<LocalizationText>((int)EWidget.ReadyText);
        teamRoot = inventory.Get((int)EWidget.TeamRoot);
        chatRoot= inventory.AddComponent<ChatRoot>((int)EWidget.ChatRoot);
        chatRoot.Initialize(m_window);
        base.SetUIObject();
    }
    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.OpenLeaveTeamPane, OpenPanel);
        EventManager.instance.RegisterListener(EventID.CloseLeaveTeamPane, ClosePanel);
        EventManager.instance.RegisterListener<EGameStage>(EventID.GameStage_Changed, CheckGameStage);
        base.RegisterListener();

    }

    private void CheckGameStage(EGameStage obj)
    {
        if (obj == EGameStage.E_GAME_STAGE_MATCH)
        {
           ClosePanel();
        }
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.OpenLeaveTeamPane, OpenPanel);
        EventManager.instance.RemoveListener(EventID.CloseLeaveTeamPane, ClosePanel);
        EventManager.instance.RemoveListener<EGameStage>(EventID.GameStage_Changed, CheckGameStage);
        base.RemoveListener();
    }
    void ClosePanel()
    {
        teamRoot.SetActive(false);
        chatRoot.SetBubbleBtnActive(false);
    }
    void OpenPanel()
    {
        teamRoot.SetActive(true);
        chatRoot.SetBubbleBtnActive(true);
        FressText(TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance());
    }
    void FressText(TeamMateContainer cont)
    {
        // The leave and ready buttons appear only when the team is not solo and the player is in
        // the LOBBY status. For example, a non-leader in the lobby sees both, while a leader sees
        // only leave.
        bool show = !cont.IsSoloTeam() && GetPlayerState() == PlayerGameStatus.LOBBY;
        if (cont.IsPlayerLeader())
        {
            readyBtn.SetActive(false);
        }
        else
        {
            readyBtn.SetActive(show);
            ready = cont.GetPlayer().isReady;
            // The label id depends on whether the player is already ready, matching the packet
            // ReadyOn will send.
            readyText.Id = ready ? 19184 : 19144;
        }
        leadLeave.SetActive(show);
    }
    PlayerGameStatus GetPlayerState()
    {
        return (PlayerGameStatus)Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().status;
    }
    void LeaveReally()
    {

        Packet p = Packet.Empty((ushort)8032);
        CtiLobbyClient.instance.Send(p);
    }
    void LeaveTeam(UIEvent obj)
    {
        // LeaveReally runs only when Yes is chosen.
        MessageBox.Show(19059, 18032, EMsgBtnType.Yes, LeaveReally, EMsgBtnType.No);

    }
    void ReadyOn(UIEvent obj)
    {
       
        if (!ready)
        {
            Packet p = Packet.Empty((ushort)8034);
            CtiLobbyClient.instance.Send(p);
        }
        else
        {
            Packet p = Packet.Empty((ushort)8037);
            CtiLobbyClient.instance.Send(p);
        }
   
    }
}
