/*
 * Keeps the lobby team list, rebuilt from the player and team proxy models. InitContainer
 * subscribes SetTeamMate to eleven team-related proxy events and builds the list once, and
 * ClearMQWhileClose removes the same subscriptions. Each rebuild puts the local player first and
 * then the other members, sorting the others into all members and non-leader members. Each rebuild
 * ends by broadcasting the list that PlayerMainDisplay redraws from. The query methods classify
 * the team by size and report leadership, readiness and friendship.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using io.dranonix.chiji;
using io.dranonix.chiji.fbs;
using System;
using System.Collections.Generic;

public class TeamMateContainer : TemplateForContainer<TeamMateContainer, TeamPlayer>, IContainerManager
{
    /// <summary>
    /// Members other than the local player, in team member order.
    /// </summary>
    private List<TeamPlayer> teamMates;
    /// <summary>
    /// Members other than the local player who are not the leader.
    /// </summary>
    private List<TeamPlayer> otherMates;
    /// <summary>
    /// Last invitation stored by SetInvateMate; rebuilding the team does not clear it.
    /// </summary>
    private TeamPlayer invitate;

    /// <summary>
    /// The lists must exist before SetTeamMate(null) runs, since it clears and fills them.
    /// </summary>
    public override void InitContainer()
    {
        elementList = new List<TeamPlayer>();
        teamMates = new List<TeamPlayer>();
        otherMates = new List<TeamPlayer>();
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_TEAM_PLAYER_INFO].BubbleEventHandler += SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_TEAM_PLAYER_TO_CLOSE].BubbleEventHandler += SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_TEAM_PLAYER_QUIT_RESP].BubbleEventHandler += SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_PLAYER_BE_KICKED].BubbleEventHandler += SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_TEAM_LEADER_GET_ONLINE].BubbleEventHandler += SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_PLAYER_QUIT_TEAM_NOTIFY].BubbleEventHandler += SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_PLAYER_BE_KICK_NOTIFY].BubbleEventHandler += SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_RECEIVE_INVITATION].BubbleEventHandler += SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_PLAYER_BE_INVITED_TO_JOIN_TEAM].BubbleEventHandler += SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_TEAM_READY_STATE_BROADCAST].BubbleEventHandler += SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.TEAM_INFO_CHANGE].BubbleEventHandler += SetTeamMate;

        SetTeamMate(null);
        base.InitContainer();
    }

    public override void ClearMQWhileClose()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_TEAM_PLAYER_INFO].BubbleEventHandler -= SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_TEAM_PLAYER_TO_CLOSE].BubbleEventHandler -= SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_TEAM_PLAYER_QUIT_RESP].BubbleEventHandler -= SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_PLAYER_BE_KICKED].BubbleEventHandler -= SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_TEAM_LEADER_GET_ONLINE].BubbleEventHandler -= SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_PLAYER_QUIT_TEAM_NOTIFY].BubbleEventHandler -= SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_PLAYER_BE_KICK_NOTIFY].BubbleEventHandler -= SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_RECEIVE_INVITATION].BubbleEventHandler -= SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_PLAYER_BE_INVITED_TO_JOIN_TEAM].BubbleEventHandler -= SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.CTI_TEAM_READY_STATE_BROADCAST].BubbleEventHandler -= SetTeamMate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[ProxyModelUpdateEvent.Type.TEAM_INFO_CHANGE].BubbleEventHandler -= SetTeamMate;

        base.ClearMQWhileClose();
    }

    /// <summary>
    /// Leaves the lists null, so InitContainer must run again before the next SetTeamMate.
    /// </summary>
    public override void ClearConitainer()
    {
        if (teamMates != null)
        {
            teamMates.Clear();
            teamMates = null;
        }

        if (otherMates != null)
        {
            otherMates.Clear();
            otherMates = null;
        }

        invitate = null;

        base.ClearConitainer();
    }

    /// <summary>
    /// Discards the whole list and rebuilds it, so every subscribed event type leads to a full
    /// refresh and the event argument is not read. The element count from before the rebuild is
    /// kept to detect a change in size.
    /// </summary>
    public void SetTeamMate(ProxyModelUpdateEvent bubbleEvent)
    {
        int count = GetAllElementCount();
        ClearAllElement();
        teamMates.Clear();
        otherMates.Clear();

        TeamPlayer player = new TeamPlayer();
        PlayerPM playerData = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        TeamPM teamData = ProxyModelManager.instance.chijiProxyModelHandler().TeamPM();
        player.SetRid(playerData.uid);
        player.nation = playerData.nation;
        player.country = UISpriteUtility.GetNationSprite(player.nation);
        // True when the stored value is 0, the same convention used for members and in
        // GetAgentGender.
        player.gender = playerData.gender == 0;
        player.heroId = playerData.equipAgent;
        player.heroGender = GetAgentGender(player.heroId);
        player.name = playerData.nickname;
        player.teamID = teamData.uid;
        player.isPlayer = true;
        player.isFriend = true;
        // The local player counts as leader only when its uid is the team leader, the team has
        // more than one member and teamID is not -1. Example: a matching leader uid with
        // member.Count 1 gives false.
        player.isLeader = player.GetRid() == teamData.leader ? (teamData.member.Count>1? (player.teamID == -1 ? false : true): false) : false;
        player.isReady = false;
        player.bagRid = playerData.equipBackpack;
        player.hatRid = playerData.equipHat;
        // Added first after the clear, so elementList[0] is the local player, which the member
        // loop below relies on.
        AddElement(player);
        // A teamID of -1 means no team, which leaves only the local player and empty mate lists.
        if (player.teamID != -1)
        {
            // 遍历队伍里的玩家
            foreach (var teamMember in teamData.member)
            {
                // 不添加自己
                if (teamMember.Value.uid != elementList[0].GetRid())
                {

                    TeamPlayer otherTeamPlayer = new TeamPlayer();
                    otherTeamPlayer.SetRid(teamMember.Value.uid);
                    otherTeamPlayer.gender = teamMember.Value.data.Portrait.Gender == 0;
                    otherTeamPlayer.heroId = teamMember.Value.equipAgent;
                    otherTeamPlayer.heroGender = GetAgentGender(otherTeamPlayer.heroId);
                    otherTeamPlayer.nation = teamMember.Value.data.Portrait.Nation;
                    otherTeamPlayer.country = UISpriteUtility.GetNationSprite(otherTeamPlayer.nation);
                    otherTeamPlayer.name = teamMember.Value.data.Portrait.Nickname;
                    otherTeamPlayer.teamID = teamData.uid;
                    // Checked against the friend container at build time; TeamTipComponet checks
                    // again when friend data changes.
                    otherTeamPlayer.isFriend = IsYourFriend(otherTeamPlayer);
                    otherTeamPlayer.isPlayer = false;
                    otherTeamPlayer.isLeader = otherTeamPlayer.GetRid() == teamData.leader;
                    otherTeamPlayer.isReady = teamMember.Value.isReady;
                    otherTeamPlayer.bagRid = teamMember.Value.equipBackpack;
                    otherTeamPlayer.hatRid = teamMember.Value.equipHat;
                    AddElement(otherTeamPlayer);
                    teamMates.Add(otherTeamPlayer);
                    if (!otherTeamPlayer.isLeader)
                    {
                        otherMates.Add(otherTeamPlayer);
                    }
                }
                else
                {
                    //刷新自己的状态
                    elementList[0].isReady = teamMember.Value.isReady;
                }
            }
        }
        // A size change triggers a friend-data broadcast, so the tip components check friend state
        // again. Example: a solo player (count 1) who joins a three-member team ends with count 3,
        // so it fires.
        if (GetAllElementCount() != count)
        {
            EventManager.instance.BroadCast<List<Friend>>(EventID.FriendDataChange, TemplateForContainer<FriendContainer, Friend>.GetInstance().GetAllElement());
        }
        // Sent after every rebuild, whether anything changed or not.
        EventManager.instance.BroadCast<List<TeamPlayer>>(EventID.TeamMateChange, GetAllElement());
    }

    /// <summary>
    /// Looks up the agent's static data and returns true for gender value 0; when the record has no
    /// byte buffer it falls back to true.
    /// </summary>
    public static bool GetAgentGender(int rid)
    {
        Agent agent = StaticDataManager.instance.getAgent(rid);

        if (agent.ByteBuffer != null)
        {
            return agent.Gender == 0;
        }

        return true;
    }
    /// <summary>
    /// Stores the invitation and tells listeners that one has arrived.
    /// </summary>
    public void SetInvateMate(TeamPlayer mate)
    {
        invitate = mate;
        EventManager.instance.BroadCast(EventID.EVT_RECEIVE_FRIEND_TEAMING_INVITATION);
        EventManager.instance.BroadCast(EventID.GetTeamInvitate);
    }
    public TeamPlayer GetInvateMate()
    {
        return invitate;
    }
    /// <summary>
    /// Returns the first element flagged isPlayer, which after a rebuild is element 0; returns null
    /// before InitContainer.
    /// </summary>
    public TeamPlayer GetPlayer()
    {
        if (elementList == null)
        {
            return null;
        }
        for (int i = 0; i < this.GetAllElementCount(); i++)
        {
            if (elementList[i].isPlayer)
            {
                return elementList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Needs a local player to exist.
    /// </summary>
    public bool IsPlayerLeader()
    {
        return GetPlayer().isLeader;
    }

    public List<TeamPlayer> GetTeamPlayer()
    {
        return teamMates;
    }

    public int GetTeamMateCount()
    {
        return GetTeamPlayer().Count;
    }

    /// <summary>
    /// Searches only the other members, so it returns null when the local player leads or no one is
    /// leader.
    /// </summary>
    public TeamPlayer GetTeamLeaderWithNotPlayer()
    {
        for (int i = 0; i < GetTeamMateCount(); i++)
        {
            if (teamMates[i].isLeader)
            {
                return teamMates[i];
            }
        }
        return null;
    }

    /// <summary>
    /// One element is solo, exactly two is double, and three or more is quadra. A null list also
    /// counts as solo, while an empty list matches none of the three.
    /// </summary>
    public bool IsDoubleTeam()
    {
        if (this.GetAllElementCount() == 2)
        {
            return true;
        }
        return false;
    }

    public bool IsQuadraTeam()
    {
        if (this.GetAllElementCount() > 2)
        {
            return true;
        }
        return false;
    }

    public bool IsSoloTeam()
    {
        if (elementList == null)
        {
            return true;
        }
        if (this.GetAllElementCount() == 1)
        {
            return true;
        }
        return false;
    }

    public List<TeamPlayer> GetOtherTeamMates()
    {
        return otherMates;
    }

    /// <summary>
    /// Linear match by rid against the friend container's elements.
    /// </summary>
    public bool IsYourFriend(TeamPlayer teamMate)
    {
        List<Friend> playerList = TemplateForContainer<FriendContainer, Friend>.GetInstance().GetAllElement();
        for (int i = 0; i < playerList.Count; i++)
        {
            if (teamMate.GetRid() == playerList[i].GetRid())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when every non-leader, including the local player, is ready; the leader's flag is
    /// skipped, and an empty list gives true.
    /// </summary>
    public bool IsAllTeamMateReady()
    {
        for (int i = 0; i < this.GetAllElementCount(); i++)
        {
            if (elementList[i].isLeader)
            {
                continue;
            }
            if (!elementList[i].isReady)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Solo players and leaders may start a match.
    /// </summary>
    public bool IsCanStartMatch()
    {
        return this.IsSoloTeam() || this.IsPlayerLeader();
    }

    /// <summary>
    /// In a team only when teamID is positive, so -1 and 0 both give false, as does a missing local
    /// player.
    /// </summary>
    public bool IsHostPlayerInTeam()
    {
        TeamPlayer player = this.GetPlayer();
        return player != null ? player.teamID > 0 : false;
    }
}
