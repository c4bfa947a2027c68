/*
 * One row of the incoming friend-request list. SetUIObject adds a FriendComponent to show the
 * player and binds the Refuse and Confirm buttons, and SetCell stores the Friend those buttons act
 * on. Confirm sends CLICK_ADD_FRIEND_FROM_OTHERS with the player's rid and broadcasts
 * EVT_ADD_FRIEND_FROM_OTHERS_REQUEST. Refuse sends REMOVE_INVITATION for the same rid. Neither
 * handler changes the request list itself.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Network;
using Chiji.Gameplay.Utilities;


public class FriendAddCell : UICellTemp
{
    enum EWidget
    {
        Friend,Refuse,Confirm
    }

    FriendComponent friend;
    Friend fri;

    protected override void SetUIObject()
    {
        friend = inventory.AddComponent<FriendComponent>((int)EWidget.Friend);
        friend.Initialize(m_window);

        GameObject refuse = inventory.Get((int)EWidget.Refuse);
        UIEventListener.Get(refuse).SetEvent(UIEventType.PointerClick, RefuseClick);

        GameObject confirm = inventory.Get((int)EWidget.Confirm);
        UIEventListener.Get(confirm).SetEvent(UIEventType.PointerClick, ConfirmClick);

        base.SetUIObject();
    }

    public override void SetCell(object obj)
    {
        fri = (Friend)obj;
        friend.Refress(fri);
        base.SetCell(obj);
    }

    private void ConfirmClick(UIEvent obj)
    {
        AddFriendParam param = new AddFriendParam();

        param.PlayerUId = fri.GetRid();

        Packet packet = Packet.New(Io.Dranonix.ChijiProtocol.Pb._PbType.CLICK_ADD_FRIEND_FROM_OTHERS, param);
        CtiLobbyClient.instance.Send(packet);

        Singleton<EventManager>.instance.BroadCast(EventID.EVT_ADD_FRIEND_FROM_OTHERS_REQUEST);
    }

    private void RefuseClick(UIEvent obj)
    {
        RemoveInvitationParam param = new RemoveInvitationParam();

        param.PlayerUId = fri.GetRid();

        Packet packet = Packet.New(Io.Dranonix.ChijiProtocol.Pb._PbType.REMOVE_INVITATION, param);
        CtiLobbyClient.instance.Send(packet);
    }
}
