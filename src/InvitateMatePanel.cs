/*
 * A team-invitation prompt with a 60-second countdown. It starts hidden and opens on
 * OpenInvititePanel, which resets the timer. Refress writes the inviter's name into the content
 * text and appends the remaining whole seconds to the join label. Join and Cancel both send the
 * same result packet carrying the team ID and inviter ID of the container's current invite,
 * differing only in Answer, and both hide the panel.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;

public class InvitateMatePanel : UIBase<InvitateMatePanel>{
    LocalizationText content;
    LocalizationText JoinText;
    /// <summary>
    /// Seconds left. Update subtracts frame time and calls Refress each frame; once the value
    /// reaches 1 or less, the invitation is declined automatically.
    /// </summary>
    float TotalTime = 60;
    enum EWidget
    {
        Title = 0,
        Content,
        CancelBtn,
        JoinBtn,
        JoinText
    }

    protected override void SetUIObject()
    {
        content = inventory.GetComponent<LocalizationText>((int)EWidget.Content);
        content.Initialize(m_window);
        GameObject cancel = inventory.Get((int)EWidget.CancelBtn);
        UIEventListener.Get(cancel).SetEvent(UIEventType.PointerClick, CancelClick);
        GameObject join = inventory.Get((int)EWidget.JoinBtn);
        UIEventListener.Get(join).SetEvent(UIEventType.PointerClick, JoinClick);
        JoinText = inventory.GetComponent<LocalizationText>((int)EWidget.JoinText);
        JoinText.Initialize(m_window);
        Refress();
        SetActive(false);
        base.SetUIObject();
    }
    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.OpenInvititePanel, OpenPanel);
        base.RegisterListener();
    }
    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.OpenInvititePanel, OpenPanel);
        base.RemoveListener();
    }
    void OpenPanel()
    {
        SetActive(true);
        this.TotalTime = 60;
    }
   public override void Refress()
    {
        content.Format(18025,
            TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance().GetInvateMate().name
                       );
        JoinText.Id = 19135;
        // The int cast truncates, so 59.7 seconds displays as the localized label followed by
        // "(59)".
        JoinText.SetString(JoinText.LocalizationStr + "(" + ((int)TotalTime).ToString() + ")");
        base.Refress();
    }
    void JoinClick(UIEvent obj)
    {

        TeamInvitationResultParam param = new TeamInvitationResultParam();
        param.TeamUId =  TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance().GetInvateMate().teamID;
        param.WhoInviteYou = TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance().GetInvateMate().GetRid();
        param.Answer = true;
        Packet p = Packet.New((ushort)8031, param);
        CtiLobbyClient.instance.Send(p);

        // Only acceptance broadcasts this event; declining does not.
        EventManager.instance.BroadCast(EventID.EVT_ACCEPT_FRIEND_TEAMING_INVITATION);
        SetActive(false);
    }
    void CancelClick(UIEvent obj)
    {
        DontWantJoinTheTeam();
    }
    void DontWantJoinTheTeam()
    {
        TeamInvitationResultParam param = new TeamInvitationResultParam();
        param.TeamUId = TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance().GetInvateMate().teamID;
        param.WhoInviteYou = TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance().GetInvateMate().GetRid();
        param.Answer = false;
        Packet p = Packet.New((ushort)8031, param);
        CtiLobbyClient.instance.Send(p);
        SetActive(false);
    }
    void Update()
    {
        // With a threshold of 1, the lowest count the label shows is "(1)". For example, 1.02
        // displays "(1)", and the next frame at or below 1 declines.
        if (TotalTime <= 1)
        {
            DontWantJoinTheTeam();
        }
        else
        {
            TotalTime -= Time.deltaTime;
            Refress();
        }
    }
}
