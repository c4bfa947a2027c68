/*
 * Searches for a player by numeric ID and offers to send that player a friend invitation.
 * SearchClick parses the typed text into the SearchID field. It then either shows a message box
 * (ID already in the container, the player's own ID, or unparsable input) or sends a query packet
 * to the lobby server. QueryAFriend events rerun SetSeachResult, which shows the container's
 * stored search result in the FriendComponent, or hides it when there is none. Confirming the add
 * dialog sends an invitation packet with the same SearchID, clears the stored result and returns
 * through ReturnPanelContainer.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;

using Io.Dranonix.ChijiProtocol.Pb;

public class FriendSearchPanel : UIBase<FriendSearchPanel> {
    
    InputField inputField;
    Text inputText;
    Text playerText;
    GameObject contain;
    FriendComponent friend;
    /// <summary>
    /// Set by int.TryParse in SearchClick and reused by ReturnAndRefress, so the invitation targets
    /// the last searched ID. A failed parse leaves it 0.
    /// </summary>
    int SearchID;
    /// <summary>
    /// These values are indexes into the GameObjectInventory, so their order must match the
    /// inventory's slot order.
    /// </summary>
    enum EWidget
    {
        InputField=0,
        InputText,
        PlayerID,
        SearchBtn,
        Friend,
        Add,
        Contain
    }
    protected override void SetUIObject()
    {
        inputField = inventory.GetComponent<InputField>((int)EWidget.InputField);
        inputText = inventory.GetComponent<Text>((int)EWidget.InputText);
        
        playerText = inventory.GetComponent<Text>((int)EWidget.PlayerID);
        GameObject search = inventory.Get((int)EWidget.SearchBtn);
        UIEventListener.Get(search).SetEvent(UIEventType.PointerClick, SearchClick);
        contain = inventory.Get((int)EWidget.Contain);
        friend = inventory.AddComponent<FriendComponent>((int)EWidget.Friend);
        friend.Initialize(m_window);
        
        GameObject add = inventory.Get((int)EWidget.Add);
        UIEventListener.Get(add).SetEvent(UIEventType.PointerClick, AddClick);
        InitFirstUI();
        // Shows any result already stored in the container when the panel is built.
        SetSeachResult();
        base.SetUIObject();
        
    }
    void SetSeachResult()
    {
        if (TemplateForContainer<FriendContainer,Friend>.GetInstance().HasSearchOne())
        {
            contain.SetActive(true);
            friend.Refress(TemplateForContainer<FriendContainer, Friend>.GetInstance().GetSearchResult());
        }
        else
        {
           contain.SetActive(false);
        }
        
    }
    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.QueryAFriend, SetSeachResult);
        base.RegisterListener();
    }
    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.QueryAFriend, SetSeachResult);
        base.RemoveListener();
    }
    void InitFirstUI()
    {
        playerText.text = "ID:"+Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().uid.ToString();

    }
    void AddClick(UIEvent obj)
    {
        MessageBox.CreateWindow().PanelType = PanelType.MessageBox;
        MessageBox.Show(19059, 18037, EMsgBtnType.Confirm, ReturnAndRefress);

    }
    void Return()
    {
        ReturnPanelContainer.GetInstance().Return();
    }
    void ReturnAndRefress()
    {
        AddInvitationParam param = new AddInvitationParam();
        param.PlayerUId = SearchID;
        Packet packet = Packet.New((ushort)8026, param);
        CtiLobbyClient.instance.Send(packet);
        // Clearing before SetSeachResult makes that call hide the result container.
        TemplateForContainer<FriendContainer, Friend>.GetInstance().ClearSearchResult();
        EventManager.instance.BroadCast(EventID.EVT_ADD_FRINED_THROUGH_SEARCH);
        SetSeachResult();
        Return();
    }
    void SearchClick(UIEvent obj)
    {
        // Reads the displayed input text, and empty text does nothing. Text such as "12a" fails
        // TryParse and shows the error box. Text such as "42" is checked against existing entries,
        // then against the player's own uid, before any query is sent.
        if (string.IsNullOrEmpty(inputText.text))
        {
            return;
        }
        if (int.TryParse(inputText.text,out SearchID))
        {
            if (TemplateForContainer<FriendContainer, Friend>.GetInstance().HasSameRidInContainer(SearchID))
            {
                MessageBox.CreateWindow().PanelType = PanelType.MessageBox;
                MessageBox.Show(19059, 18038, EMsgBtnType.Confirm, Return);
            }
            else if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().uid == SearchID)
            {

                MessageBox.CreateWindow().PanelType = PanelType.MessageBox;
                MessageBox.Show(19059, 19171, EMsgBtnType.Confirm, Return);
            }
            else
            {
                QueryPlayerByUIdParam param = new QueryPlayerByUIdParam();
                param.PlayerUId = SearchID;
                Packet packet = Packet.New((ushort)8022, param);
                CtiLobbyClient.instance.Send(packet);
            }
        }
        else
        {
            MessageBox.CreateWindow().PanelType = PanelType.MessageBox;

            MessageBox.Show(19059, 18036, EMsgBtnType.Confirm, Return);
        }

    }
}
