/*
 * Shows the player's cash1 balance and the list of recharge offers, and keeps both current through
 * proxy-model update handlers and fetch requests. Setup wires the widgets, reads the balance,
 * checks the shop's recharge MD5 and leaves the panel hidden. The MD5 decides whether a request
 * asks for full data. The list is redrawn from the recharge template container when
 * RefressRechargeList fires or the panel is shown.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Network;
using Google.Protobuf;

public class RechargePanel : UIBase<RechargePanel>
{
    RechargeContainerPanel rechargeContainerPanel;
    Text RechargeNum;
    ByteString cachedMd5;
    GameObject firstRecharge;
    private enum EWidget
    {
        GridContainer,
        BtnBack,
        Num,
        AdvBtn,
        FirstRecharge,
    }
    protected override void SetUIObject()
    {
        rechargeContainerPanel = inventory.AddComponent<RechargeContainerPanel>((int)EWidget.GridContainer);
        rechargeContainerPanel.Initialize(m_window);
        TemplateForContainer<RechargeContainer, Recharge>.GetInstance().InitContainer();
        var m_LobbyAdvBtn = inventory.AddComponent<LobbyAdvBtn>((int)EWidget.AdvBtn);
        m_LobbyAdvBtn.Initialize(m_window);
        var _btn_back = inventory.Get((int)EWidget.BtnBack);
        UIEventListener.Get(_btn_back).SetEvent(UIEventType.PointerClick,ClickBack);
        RechargeNum = inventory.GetComponent<Text>((int)EWidget.Num);
        RechargeNum.text = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().cash1.ToString();
        firstRecharge = inventory.Get((int)EWidget.FirstRecharge);
        UpdateMd5();
        // This SetActive(false) skips RefressList, so the list is first filled when the panel is
        // shown.
        SetActive(false);
        base.SetUIObject();
    }
    public override void Refress()
    {
        RechargeNum.text = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().cash1.ToString();
        SendNeedData(false);
        base.Refress();
    }
    void RefressList()
    {
        rechargeContainerPanel.RefressCell(TemplateForContainer<RechargeContainer, Recharge>.GetInstance().GetAllElement());
        // Passes null because the handler ignores its argument, so the first-recharge marker is
        // checked again whenever the list is redrawn.
        OnFirstRechargeUpdate(null);
    }
    void ClickBack(UIEvent e)
    {
        ReturnPanelContainer.GetInstance().Return();
        SetActive(false);
    }
    protected override void RegisterListener()
    {
        var playerHandler = ProxyModelManager.instance.chijiProxyModelHandler();
        // Handlers are keyed by numeric ids; RemoveListener must unsubscribe from the same three
        // keys with the same methods.
        playerHandler.eventHandlers[20005].BubbleEventHandler += OnPlayerCash1Update;
        var shopHandler = ProxyModelManager.instance.chijiProxyModelHandler();
        shopHandler.eventHandlers[25004].BubbleEventHandler += OnRechargeDataMD5Update;
        playerHandler.eventHandlers[20036].BubbleEventHandler += OnFirstRechargeUpdate;

        EventManager.instance.RegisterListener(EventID.RefressRechargeList, RefressList);
        EventManager.instance.RegisterListener(EventID.RechargePanel_Opened, OpenRechargePanel);
        base.RegisterListener();
    }
    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.RechargePanel_Opened, OpenRechargePanel);
        var playerHandler = ProxyModelManager.instance.chijiProxyModelHandler();
        playerHandler.eventHandlers[20005].BubbleEventHandler -= OnPlayerCash1Update;
        var shopHandler = ProxyModelManager.instance.chijiProxyModelHandler();
        shopHandler.eventHandlers[25004].BubbleEventHandler -= OnRechargeDataMD5Update;
        playerHandler.eventHandlers[20036].BubbleEventHandler -= OnFirstRechargeUpdate;
        EventManager.instance.RemoveListener(EventID.RefressRechargeList, RefressList);
        TemplateForContainer<RechargeContainer, Recharge>.GetInstance().ClearMQWhileClose();
        base.RemoveListener();
    }
    void OnFirstRechargeUpdate(ProxyModelUpdateEvent bubbleEvent)
    {
        var playerPm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        // The marker shows while recharge records number fewer than the offers: 2 records against
        // 5 offers keeps it shown, and 5 against 5 hides it.
        firstRecharge.SetActive(playerPm.rechargeRecord.Count < TemplateForContainer<RechargeContainer, Recharge>.GetInstance().GetAllElementCount());
    }
    public override void Close()
    {
        base.Close();
        var cons = TemplateForContainer<RechargeContainer, Recharge>.GetInstance();
        cons.ClearConitainer();
    }

    void OpenRechargePanel()
    {
        // PanelType is set only when the panel was hidden, so an open request while it is visible
        // keeps the current type. SetActive(true) then redraws the list, and Refress updates the
        // balance and sends a request with NeedData false.
        if (!gameObject.activeSelf)
            PanelType = PanelType.RechargePanel;
        SetActive(true);
        Refress();
    }

    void OnRechargeDataMD5Update(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateMd5();
    }

    void UpdateMd5()
    {
        var pm = ProxyModelManager.instance.chijiProxyModelHandler().ShopPM();
        var md5 = pm.rechargeDataMD5.Md5;
        // cachedMd5 starts null, so the first check asks for full data. After that, full data is
        // requested only when the shop's MD5 changes; otherwise the recharge waiting indicator is
        // closed.
        if (!md5.Equals(cachedMd5))
        {
            SendNeedData(true);
        }
		else
		{
			WaitingPanel.TryClose(WaitingID.Recarge);
		}
        // Cached after the comparison, so the next update is compared against this one.
        cachedMd5 = md5;
    }

    void SendNeedData(bool flag)
    {
        FetchRechargeDataParam req = new FetchRechargeDataParam();
        // The flag is true only from UpdateMd5 when the MD5 changed, and false from Refress.
        req.NeedData = flag;
        var pkt = Packet.New((ushort)8011, req);
        CtiLobbyClient.instance.Send(pkt);
    }

    public void OnPlayerCash1Update(ProxyModelUpdateEvent bubbleevent)
    {
        RechargeNum.text = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().cash1.ToString();
    }

    public override void SetActive(bool isActive)
    {
        if (isActive)
        {
            // Showing the panel always redraws the list before the base class activates the
            // object.
            RefressList();
        }
        base.SetActive(isActive);
    }

}
