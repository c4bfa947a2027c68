/*
 * One row of the friend list, working in one of two modes taken from the Friend's friendOpera: All
 * offers a team invite and Delete offers removal. Invites travel through the InviteFriendToTeam
 * event carrying a rid, so each row compares that rid with its own friend before sending
 * TEAM_INVITATION. After sending, the row shows a status text and listens for
 * SC_TEAM_INVITE_RESULT to update it. Text resets go through Unity's string-based Invoke, so
 * renaming ResetText or ResetTextCheck would silently stop them.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Network;
using Chiji.Gameplay.Utilities;
using Chiji.cache.proxy_model;

public class FriendAllOrDeleteCell : UICellTemp
{

    enum EWidget
    {
        Friend,Invite,InviteText,Delete
    }

    FriendComponent friend;
    LocalizationText inviteText;
    GameObject invite;
    GameObject delete;
    Friend fri;

    protected override void SetUIObject()
    {
        friend = inventory.AddComponent<FriendComponent>((int)EWidget.Friend);
        friend.Initialize(m_window);

        invite = inventory.Get((int)EWidget.Invite);
        UIEventListener.Get(invite).SetEvent(UIEventType.PointerClick, IntiveFriend);
        inviteText = inventory.GetComponent<LocalizationText>((int)EWidget.InviteText);
        inviteText.Initialize(m_window);

        delete = inventory.Get((int)EWidget.Delete);
        UIEventListener.Get(delete).SetEvent(UIEventType.PointerClick, DeleteFriend);

        base.SetUIObject();
    }

    public override void SetCell(object obj)
    {
        fri = (Friend)obj;
        // Team membership is checked against the shared TeamMateContainer, so players already in
        // the team get neither an invite button nor a delete button.
        bool inTeam = TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance().HasSameRidInContainer(fri.GetRid());
        switch (fri.friendOpera)
        {
            case FriendOperation.All:
                // Online and busy friends can be invited, while offline and None cannot. For
                // example, an online friend already in the team shows the text with id 19139 and
                // no button, and an online friend outside the team shows the button and no text.
                bool canInvite = fri.state == Friend.FriendState.online || fri.state == Friend.FriendState.bussy;
                invite.SetActive(canInvite && !inTeam);
                if (inTeam)
                {
                    inviteText.Id = 19139;
                }
                inviteText.gameObject.SetActive(canInvite && inTeam);
                delete.SetActive(false);
                friend.Refress(fri);
                break;
            case FriendOperation.Delete:
                // In delete mode the invite controls are always hidden.
                delete.SetActive(!inTeam);
                invite.SetActive(false);
                inviteText.gameObject.SetActive(false);
                friend.Refress(fri);
                break;
            default:
                break;
        }
        
        base.SetCell(obj);
    }

    private void DeleteFriend(UIEvent obj)
    {
        MessageBox.CreateWindow().PanelType = PanelType.MessageBox;
        // Yes runs DeleteReally and No runs Return, so both answers leave through
        // ReturnPanelContainer.
        MessageBox.Show(19059,18039,EMsgBtnType.Yes,DeleteReally,EMsgBtnType.No,Return);
    }

    private void Return()
    {
        ReturnPanelContainer.GetInstance().Return();
    }

    private void DeleteReally()
    {
        RemoveFriendParam param = new RemoveFriendParam();
        param.PlayerUId = fri.GetRid();

        Packet packet = Packet.New(Io.Dranonix.ChijiProtocol.Pb._PbType.REMOVE_FRIEND, param);
        CtiLobbyClient.instance.Send(packet);
        Return();
    }

    /// <summary>
    /// Every row receives this event, so the rid comparison makes sure only the row of the invited
    /// friend acts.
    /// </summary>
    private void InviteFriendToTeam(int obj)
    {
        if (obj == fri.GetRid())
        {
            // When the team already has four or more members, a message box is shown instead of
            // sending the invite.
            if (TemplateForContainer<TeamMateContainer,TeamPlayer>.GetInstance().GetAllElementCount() >= 4)
            {
                MessageBox.Show(19059, 18034, EMsgBtnType.Confirm, null);
            }
            else
            {
                TeamInvitationParam param = new TeamInvitationParam();
                param.WhoYouWantToInvite = obj;

                Packet packet = Packet.New(Io.Dranonix.ChijiProtocol.Pb._PbType.TEAM_INVITATION, param);
                CtiLobbyClient.instance.Send(packet);
                Singleton<EventManager>.instance.BroadCast(EventID.EVT_INVITE_FRIEND_TEAMING);

                inviteText.Id = 19142;
                invite.SetActive(false);
                inviteText.SetActive(true);
                // After five seconds the button comes back, but only if the text still has id
                // 19142. A refusal that arrives first changes the id and schedules its own reset.
                Invoke("ResetTextCheck", 5);
            }
        }
    }

    private void IntiveFriend(UIEvent obj)
    {
        InviteFriendToTeam(fri.GetRid());
    }

    private void ResetTextCheck()
    {
        if (inviteText.Id == 19142)
        {
            ResetText();
        }
    }

    private void ResetText()
    {
        invite.SetActive(true);
        inviteText.SetActive(false);
    }

    protected override void RegisterListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)Io.Dranonix.ChijiProtocol.Pb._PbType.SC_TEAM_INVITE_RESULT].BubbleEventHandler += ResultShow;
        Singleton<EventManager>.instance.RegisterListener<int>(EventID.InviteFriendToTeam, InviteFriendToTeam);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)Io.Dranonix.ChijiProtocol.Pb._PbType.SC_TEAM_INVITE_RESULT].BubbleEventHandler -= ResultShow;
        Singleton<EventManager>.instance.RemoveListener<int>(EventID.InviteFriendToTeam, InviteFriendToTeam);
        base.RemoveListener();
    }

    /// <summary>
    /// Every row receives each result, but only the row whose friend was invited changes. An
    /// accepted invite leaves the text shown with the button hidden. A refusal sets id 19190 and
    /// restores the button after five seconds.
    /// </summary>
    private void ResultShow(ProxyModelUpdateEvent bubbleEvent)
    {
        TeamInvitationResultDTO team = (TeamInvitationResultDTO)bubbleEvent.attachData;
        if (team.WhoYouWantToInvite == fri.GetRid())
        {
            inviteText.SetActive(true);
            invite.SetActive(false);
            if (!team.Answer)
            {
                inviteText.Id = 19190;
                Invoke("ResetText", 5);
            }
        }
    }
}
