/*
 * Badge row on a player card: leader flag, ready check, add-friend button and kick button. Refress
 * keeps a reference to the shown player and sets every badge from it, and friend-data broadcasts
 * check the add-friend button again. The two buttons send lobby packets that carry that player's
 * uid.
 */
using Chiji.Gameplay.UI;
using Chiji.Network;
using System;
using System.Collections.Generic;
using UnityEngine;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji_protocol;
using Chiji.cache.proxy_model;
using Chiji.Gameplay.Utilities;

public class TeamTipComponet : UIComponent
{
    private enum EWidget
    {
        Flag,
        KickOut,
        AddFriend,
        ReadyCheck,
    };

    private GameObject flag;
    private GameObject kickout;
    private GameObject addFriend;
    private GameObject readyCheck;
    /// <summary>
    /// Player last passed to Refress; null until the first call, and RefressAddFriend skips while
    /// it is null.
    /// </summary>
    private TeamPlayer teamMate;

    protected override bool Init()
    {
        GameObjectInventory inventory = this.gameObject.GetComponent<GameObjectInventory>();
        flag = inventory.Get((int)EWidget.Flag);
        kickout = inventory.Get((int)EWidget.KickOut);
        UIEventListener.Get(kickout).SetEvent(UIEventType.PointerClick, KickOut);
        addFriend = inventory.Get((int)EWidget.AddFriend);
        UIEventListener.Get(addFriend).SetEvent(UIEventType.PointerClick, AddFriend);

        readyCheck = inventory.Get((int)EWidget.ReadyCheck);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<List<Friend>>(EventID.FriendDataChange, RefressAddFriend);

        base.RegisterListener();
    }

    protected override void RemoveListener()
    {

        EventManager.instance.RemoveListener<List<Friend>>(EventID.FriendDataChange, RefressAddFriend);


        base.RemoveListener();
    }
    /// <summary>
    /// Applies only when the given player has the same rid as the one shown, copying its ready flag
    /// to the stored player and to the check mark.
    /// </summary>
    public void RefressReady(TeamPlayer player)
    {
        if (teamMate.GetRid() == player.GetRid())
        {
            teamMate.isReady = player.isReady;
            readyCheck.SetActive(teamMate.isReady);
        }
    }

    /// <summary>
    /// Ignores the list argument and asks the container again; the local player's own card never
    /// shows the button.
    /// </summary>
    public void RefressAddFriend(List<Friend> playerList)
    {
        if (teamMate != null && !teamMate.Equals(TeamMateContainer.GetInstance().GetPlayer()))
        {
            teamMate.isFriend = TeamMateContainer.GetInstance().IsYourFriend(teamMate);
            addFriend.SetActive(!teamMate.isFriend);
        }
    }

    /// <summary>
    /// Add-friend shows only for another player who is not yet a friend. Kick shows only when the
    /// local player leads, the shown player is someone else and the team is not solo.
    /// </summary>
    public void Refress(TeamPlayer teamMate)
    {
        this.teamMate = teamMate;
        flag.SetActive(this.teamMate.isLeader);
        if (this.teamMate.isPlayer)
        {
            addFriend.SetActive(false);
        }
        else
        {
            addFriend.SetActive(!this.teamMate.isFriend);
        }

        TeamMateContainer tmc = TeamMateContainer.GetInstance();
        if (tmc.IsPlayerLeader())
        {
            if (!this.teamMate.isPlayer)
            {
                kickout.SetActive(!tmc.IsSoloTeam());
            }
            else
            {
                kickout.SetActive(false);
            }
        }
        else
        {
            kickout.SetActive(false);
        }
        readyCheck.SetActive(this.teamMate.isReady);
    }

    /// <summary>
    /// Sends a friend invitation packet naming the shown player's uid, then shows a message box
    /// without waiting for a reply.
    /// </summary>
    private void AddFriend(UIEvent obj)
    {
        AddInvitationParam param = new AddInvitationParam();
        param.PlayerUId = teamMate.GetRid();
        var p = Packet.New(8026, param);
        CtiLobbyClient.instance.Send(p);
        MessageBox.Show(19059, 18037);
    }

    /// <summary>
    /// Like the add-player button, this is blocked with a message box outside lobby status;
    /// otherwise it sends a packet naming the shown player's uid as the member to remove.
    /// </summary>
    private void KickOut(UIEvent obj)
    {
        io.dranonix.chiji_protocol.PlayerGameStatus status = (io.dranonix.chiji_protocol.PlayerGameStatus)ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().status;
        if (status != PlayerGameStatus.LOBBY)
        {
            MessageBox.Show(19059, 18030);
            return;
        }

        TickTeamMemberParam param = new TickTeamMemberParam();
        param.WhoToTick = teamMate.GetRid();
        var p = Packet.New(8033, param);
        CtiLobbyClient.instance.Send(p);
    }
}
