/*
 * A shared store of the player's friends and pending friend requests, built from the SNS proxy
 * model. InitContainer creates both lists and subscribes to five proxy-model updates: full data,
 * friend list, invitations, friend status and team invitations. ClearMQWhileClose unsubscribes the
 * same five, and ClearConitainer drops the lists, so InitContainer must run again before any
 * handler or list method is used. Each update rebuilds or patches the lists, sorts the friends and
 * broadcasts FriendDataChange or InvitationDataChange for the views. A single search result is
 * kept separately from the friend list.
 */
using UnityEngine;
using System.Collections.Generic;
using Chiji.cache.proxy_model;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Gameplay.Utilities;
using Chiji.Gameplay.UI;
using Chiji.Network;

public class FriendContainer : TemplateForContainer<FriendContainer, Friend>,IContainerManager
{
    /// <summary>
    /// Holds at most one searched player; null means there is no search result.
    /// </summary>
    Friend searchFriend = null;
    List<Friend> addFriendList;
    /// <summary>
    /// The number of friends whose state was not offline at the last friend-list rebuild; status
    /// updates do not change it.
    /// </summary>
    int OnlineNum;

    public void SetSearchFriend(Friend friend)
    {
        // The searched player is marked None rather than given a live status, and QueryAFriend is
        // broadcast once the result is stored.
        friend.state = Friend.FriendState.None;
        searchFriend = friend;
        EventManager.instance.BroadCast(EventID.QueryAFriend);
    }

    public bool HasSearchOne()
    {
        return searchFriend != null;
    }

    public Friend GetSearchResult()
    {
        return searchFriend;
    }

    public void ClearSearchResult()
    {
        searchFriend = null;
    }

    //绑定监听类
    public override void InitContainer()
    {
        elementList = new List<Friend>();
        addFriendList = new List<Friend>();
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[
            (int)Io.Dranonix.ChijiProtocol.Pb._PbType.CS_SNS_DATA_UPDATE].BubbleEventHandler += SNSDataUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[
            (int)Io.Dranonix.ChijiProtocol.Pb._PbType.CS_SNS_FRIEND_UPDATE].BubbleEventHandler += SNSFriendUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[
            (int)Io.Dranonix.ChijiProtocol.Pb._PbType.CS_INVITATION_UPDATE].BubbleEventHandler += SNSInvitationUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[
            (int)Io.Dranonix.ChijiProtocol.Pb._PbType.CS_SNS_FRIEND_STATUS_UPDATE].BubbleEventHandler += SNSFriendStatusUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[
            (int)Io.Dranonix.ChijiProtocol.Pb._PbType.SC_TEAM_INVITATION].BubbleEventHandler += TeamInvitate;
        base.InitContainer();
    }

    //清除所有监听类
    public override void ClearMQWhileClose()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[
            (int)Io.Dranonix.ChijiProtocol.Pb._PbType.CS_SNS_DATA_UPDATE].BubbleEventHandler -= SNSDataUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[
            (int)Io.Dranonix.ChijiProtocol.Pb._PbType.CS_SNS_FRIEND_UPDATE].BubbleEventHandler -= SNSFriendUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[
            (int)Io.Dranonix.ChijiProtocol.Pb._PbType.CS_INVITATION_UPDATE].BubbleEventHandler -= SNSInvitationUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[
            (int)Io.Dranonix.ChijiProtocol.Pb._PbType.CS_SNS_FRIEND_STATUS_UPDATE].BubbleEventHandler -= SNSFriendStatusUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[
            (int)Io.Dranonix.ChijiProtocol.Pb._PbType.SC_TEAM_INVITATION].BubbleEventHandler -= TeamInvitate;
        base.ClearMQWhileClose();
    }

    public override void ClearConitainer()
    {
        if (addFriendList != null)
        {
            ClearAllAddFriendList();
            addFriendList = null;
        }
        ClearSearchResult();
        base.ClearConitainer();
    }

    /// <summary>
    /// Turns an incoming team invitation into a TeamPlayer and hands it to TeamMateContainer. The
    /// gender flag is true for gender 0, which matches the rule FriendComponent uses for the male
    /// portrait.
    /// </summary>
    private void TeamInvitate(ProxyModelUpdateEvent bubbleEvent)
    {
        TeamInvitationDTO team = (TeamInvitationDTO)bubbleEvent.attachData;
        TeamPlayer player = new TeamPlayer();
        player.SetRid(team.WhoInviteYou);
        player.teamID = team.TeamUId;
        player.name = team.Portrait.Nickname;
        player.nation = team.Portrait.Nation;
        player.gender = team.Portrait.Gender == 0;

        TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance().SetInvateMate(player);
    }

    /// <summary>
    /// Listeners are told only after the base has recorded the selection, so views redraw with the
    /// new selection.
    /// </summary>
    public override void SetSelectedElement(Friend element)
    {
        base.SetSelectedElement(element);
        Singleton<EventManager>.instance.BroadCast(EventID.FriendDataChange, GetAllElement());
    }

    private void SNSFriendStatusUpdate(ProxyModelUpdateEvent bubbleEvent)
    {
        // Status updates are ignored until the friend list has been built.
        if (GetAllElementCount() > 0)
        {
            SNSDataPM dataPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().SNSDataPM();
            // The first entry of curs is taken as the rid of the friend whose status changed. The
            // new status is read from the proxy model's friends map, and the list is re-sorted
            // because the sort order depends on state.
            int Rid = bubbleEvent.curs[0];
            if (HasSameRidInContainer(Rid))
            {
                GetElementByRid(Rid).state = (Friend.FriendState)dataPM.friends[Rid].status.Status;
            }
            SortContainer();
            Singleton<EventManager>.instance.BroadCast(EventID.FriendDataChange, GetAllElement());
        }
    }

    private void SNSDataUpdate(ProxyModelUpdateEvent bubbleEvent)
    {
        InitFriendAndInvitaData();
    }

    //更新邀请好友数据
    private void SNSInvitationUpdate(ProxyModelUpdateEvent bubbleEvent)
    {
        // The list is rebuilt from scratch each time, so a withdrawn invitation disappears from
        // it.
        ClearAllAddFriendList();

        SNSDataPM dataPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().SNSDataPM();
        foreach (SNSInvitationPM invite in dataPM.invitation.Values)
        {
            Friend player = new Friend();
            player.SetRid(invite.uid);
            player.state = Friend.FriendState.None;
            player.gender = invite.data.Gender;
            player.nation = invite.data.Nation;
            player.name = invite.data.Nickname;

            player.country = UISpriteUtility.GetNationSprite(player.nation);

            AddFriendInAddFriendList(player);
            // This is broadcast once per invitation, so three pending requests raise the event
            // three times.
            Singleton<EventManager>.instance.BroadCast(EventID.EVT_ADD_FRIEND_REQUEST);
        }
        Singleton<EventManager>.instance.BroadCast(EventID.InvitationDataChange, GetAddFriendList());
    }

    private void InitFriendAndInvitaData()
    {
        // Null is passed as the event because both handlers read only the proxy model.
        SNSFriendUpdate(null);
        SNSInvitationUpdate(null);
    }

    //更新好友数据
    private void SNSFriendUpdate(ProxyModelUpdateEvent bubbleEvent)
    {
        // The friend list is rebuilt from the proxy model rather than patched, and each entry
        // takes the current friend-panel mode from FriendPanel.firop.
        ClearAllElement();
        OnlineNum = 0;
        SNSDataPM dataPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().SNSDataPM();
        foreach (SNSFriendPM friend in dataPM.friends.Values)
        {
            Friend player = new Friend();
            player.SetRid(friend.uid);
            player.state = (Friend.FriendState)friend.status.Status;
            if (player.state != Friend.FriendState.offline)
            {
                // Busy and None also count as online, so statuses online, bussy and offline give a
                // count of 2.
                OnlineNum++;
            }
            player.gender = friend.data.Gender;
            player.nation = friend.data.Nation;
            player.name = friend.data.Nickname;
            player.friendOpera = FriendPanel.firop;

            player.country = UISpriteUtility.GetNationSprite(player.nation);
            AddElement(player);
        }

        SortContainer();

        // After the rebuild, the previous selection is looked up again by rid, since the old
        // Friend object is no longer in the list. With no selection yet, the first friend after
        // sorting is chosen.
        if (GetAllElementCount() > 0)
        {
            if (selectedElement == null)
            {
                selectedElement = GetAllElement()[0];
            }
            else
            {
                selectedElement = GetElementByRid(selectedElement.GetRid());
            }
            Singleton<EventManager>.instance.BroadCast(EventID.FriendChatSelect, selectedElement);
        }

        Singleton<EventManager>.instance.BroadCast(EventID.FriendDataChange, GetAllElement());
    }

    /// <summary>
    /// Returns true when the list does not exist yet or when no friend has hasRedPoint set.
    /// </summary>
    public bool isAllNotRedPoint()
    {
        if (elementList == null)
        {
            return true;
        }
        for (int i = 0; i < GetAllElementCount(); ++i)
        {
            if (elementList[i].hasRedPoint)
            {
                return false;
            }
        }
        return true;
    }

    public int GetOnlineNum()
    {
        return OnlineNum;
    }

    private void ClearAllAddFriendList()
    {
        addFriendList.Clear();
    }

    private void AddFriendInAddFriendList(Friend friend)
    {
        addFriendList.Add(friend);
    }

    public int AddFriendListCount()
    {
        return addFriendList.Count;
    }

    public void DeleteNeedAddFriend(Friend friend)
    {
        for (int i = 0; i < AddFriendListCount(); ++i)
        {
            if (friend.Equals(addFriendList[i]))
            {
                addFriendList.Remove(friend);
            }
        }
    }

    public List<Friend> GetAddFriendList()
    {
        return addFriendList;
    }
    //设置删除显示
    public void SetAllElementOperation(FriendOperation op)
    {
        for(int i=0;i<GetAllElementCount();++i)
        {
            elementList[i].friendOpera = op;
        }
    }

    /// <summary>
    /// Orders friends by state in enum order (online, bussy, offline, None), then by rid ascending.
    /// For example, an offline friend with rid 5 sorts after an online friend with rid 9, and two
    /// online friends with rids 3 and 7 put 3 first.
    /// </summary>
    protected override int GetComparer(Friend t1, Friend t2)
    {
        if (t1.state > t2.state)
        {
            return 1;
        }
        else if (t1.state == t2.state)
        {
            return t1.GetRid().CompareTo(t2.GetRid());
        }
        else
        {
            return -1;
        }
    }
}
