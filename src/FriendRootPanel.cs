/*
 * A clickable friend entry button. On initialization it wires its own click handler, shows a red
 * marker when the friend container holds add-friend entries, and sends an empty request packet to
 * the lobby server. A click toggles the shared static isOpen flag and broadcasts open or close
 * events, but only while the player status is LOBBY. In any other status it shows a message box
 * and changes nothing. The InvitationDataChange event keeps the marker current by delivering the
 * new list.
 */
using Chiji;
using static Chiji.Game.CtiGameplayFramework;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;

using Io.Dranonix.ChijiProtocol.Pb;

using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

 using io.dranonix.chiji_protocol;

public class FriendRootPanel : UIComponent
{
    /// <summary>
    /// Static, so every instance shares one open or closed state. FriendClick flips it on each
    /// click made in the lobby.
    /// </summary>
    public static bool isOpen=false;
    GameObject redPoint;
    
    protected override bool Init()
    {
        
        
        UIEventListener.Get(this.gameObject).SetEvent(UIEventType.PointerClick, FriendClick);
        redPoint = MonoExtension.FindChild(this.gameObject, "redPoint");
        // The initial marker state comes from the container's current list. Later changes arrive
        // through InvitationDataChange.
        SetRedPoint(TemplateForContainer<FriendContainer, Friend>.GetInstance().GetAddFriendList());
        SendFetchFriend();
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.FriendPanelClose, ClosePanel);
        EventManager.instance.RegisterListener<List<Friend>>(EventID.InvitationDataChange, SetRedPoint);

        base.RegisterListener();
    }
    
    void SendFetchFriend()
    {
        Packet packet = Packet.Empty((ushort)8021);
        CtiLobbyClient.instance.Send(packet);
    }

    /// <summary>
    /// The marker is visible for one or more entries and hidden for an empty list.
    /// </summary>
    void SetRedPoint(List<Friend> list)
    {
        if (list.Count > 0)
        {
            redPoint.SetActive(true);
        }
        else
        {
            redPoint.SetActive(false);
        }
    }
    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.FriendPanelClose, ClosePanel);
        EventManager.instance.RemoveListener<List<Friend>>(EventID.InvitationDataChange, SetRedPoint);
        base.RemoveListener();
    }
    private void ClosePanel()
    {
    }
    void FriendClick(UIEvent obj)
    {
        var state = (PlayerGameStatus)Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().status;
        if (state != PlayerGameStatus.LOBBY)
        {
            MessageBox.Show(19059, 18030, EMsgBtnType.Confirm);
            return;
        }

        if (!FriendRootPanel.isOpen)
        {
            EventManager.instance.BroadCast(EventID.FriendPanelOpen);
            EventManager.instance.BroadCast(EventID.EVT_OPEN_FRIEND_PANEL);

        }
        else
        {
            EventManager.instance.BroadCast(EventID.FriendPanelClose);
        }
        FriendRootPanel.isOpen = !FriendRootPanel.isOpen;
    }
}
