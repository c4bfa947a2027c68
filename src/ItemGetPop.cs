/*
 * Shows the chest contents dialog with the price of the chest selected in the shop and a buy
 * button. Selecting a chest frame raises ChestFrameSelected, which caches that ShopChest and fills
 * in the silver or gold price; ChestGetItemsPop then shows the dialog. Confirm checks the balance
 * itself and, if it suffices, sends the same 8041 purchase request as the gold chest popup.
 */
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Network;

public class ItemGetPop : UIBase<ItemGetPop>
{
    private LocalizationText textChest;
    private GameObject siliver;
    private GameObject gold;
    private LocalizationText siliverNum;
    private LocalizationText goldNum;

    /// <summary>
    /// Set only by SetCoinNum. It stays null until a frame has been selected, and in that case
    /// Confirm just closes.
    /// </summary>
    private ShopChest shopchest;
    protected override void SetUIObject()
    {
        GameObject closeGo = inventory.Get((int)EWidget.close);
        UIEventListener.Get(closeGo).SetEvent(UIEventType.PointerClick, ClosePop);
        GameObject cancelBtn = inventory.Get((int)EWidget.cancel);
        UIEventListener.Get(cancelBtn).SetEvent(UIEventType.PointerClick, ClickCancel);
        GameObject confirmBtn = inventory.Get((int)EWidget.confirm);
        UIEventListener.Get(confirmBtn).SetEvent(UIEventType.PointerClick, ClickConfirm);

        var childWindow = inventory.AddComponent<ChestItemGetPopPanel>((int)EWidget.gridCon);
        childWindow.Initialize(m_window);

        textChest = inventory.GetComponent<LocalizationText>((int)EWidget.confirmtext, false);
        textChest.Initialize(m_window);
        siliver = inventory.Get((int)EWidget.siliver);
        gold = inventory.Get((int)EWidget.gold);
        siliverNum = inventory.GetComponent<LocalizationText>((int)EWidget.siliverText, false);
        siliverNum.Initialize(m_window);
        goldNum = inventory.GetComponent<LocalizationText>((int)EWidget.goldText, false);
        goldNum.Initialize(m_window);
        SetActive(false);
        base.SetUIObject();
    }

    private void ClickCancel(UIEvent obj)
    {
        ClosePop(null);
    }

    /// <summary>
    /// Runs from the Yes button of the low-gold message box: it opens the recharge panel, then
    /// announces that panel and the insufficient-fund path.
    /// </summary>
    private void OnMsgBoxTransConfirmClicked()
    {
        UIBase<RechargePanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/RechagePanel");
        EventManager.instance.BroadCast(EventID.RechargePanel_Opened);
        EventManager.instance.BroadCast(EventID.
            EVT_PAY_FROM_NOTIFICATION_OF_INSUFFIENT_FUND);
    }

    private void ClickConfirm(UIEvent obj)
    {
        if (shopchest != null)
        {
            // Silver prices are checked against cash2 and gold prices against cash1. For example,
            // coinNum 300 with cash1 250 shows the gold message box and keeps the dialog open.
            if (shopchest.isSilverCoin)
            {
                if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().cash2 < shopchest.coinNum)
                {
                    MessageBox.Show(18021, 19182, EMsgBtnType.Confirm, null);
                    return;
                }
            }
            else
            {
                if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().cash1 < shopchest.coinNum)
                {
					// Only the gold shortage offers a Yes button that leads to
					// OnMsgBoxTransConfirmClicked; the silver case only shows a notice with a
					// confirm button.
					MessageBox.Show(18021, 18043, EMsgBtnType.Yes, OnMsgBoxTransConfirmClicked, EMsgBtnType.No);
                    return;
                }
            }
            ChestBuyParam param = new ChestBuyParam();
            param.ShopItemRId = shopchest.GetRid();
            param.CashRId = shopchest.coinType;
            Packet packet = Packet.New(8041, param);
            CtiBaseNetworkClient<CtiLobbyClient>.instance.Send(packet);
            WaitingPanel.TryOpen(WaitingID.WaitChestPay);
        }
            
        // Reached both after a request is sent and when no chest is cached; the insufficient-funds
        // paths return before it.
        ClosePop(null);
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<List<ShopChestItem>>(EventID.ChestGetItemsPop, OpenPop);
        EventManager.instance.RegisterListener(EventID.ChestFrameSelected, SetCoinNum);
        base.RegisterListener();
    }
    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<List<ShopChestItem>>(EventID.ChestGetItemsPop, OpenPop);
        EventManager.instance.RemoveListener(EventID.ChestFrameSelected, SetCoinNum);
        base.RemoveListener();
    }


    private void SetCoinNum()
    {
        // The cached chest is what Confirm later buys, so the price shown and the rid sent come
        // from the same selection.
        shopchest = TemplateForContainer<ShopChestContainer, ShopChest>.GetInstance().GetSelectedElement();
        if (shopchest.isSilverCoin)
        {
            siliver.SetActive(true);
            gold.SetActive(false);
            if (shopchest.coinNum != 0)
            {
                siliverNum.SetString(shopchest.coinNum.ToString());
            }
            else
            {
                siliverNum.Id = 18186;
            }
        }
        else
        {
            siliver.SetActive(false);
            gold.SetActive(true);
            if (shopchest.coinNum != 0)
            {
                goldNum.SetString(shopchest.coinNum.ToString());
            }
            else
            {
                goldNum.Id = 18186;
            }
        }
    }

    /// <summary>
    /// The item list is not used here; this only shows the dialog and sets its title text id.
    /// </summary>
    private void OpenPop(List<ShopChestItem> items)
    {
        SetActive(true);
        textChest.Id = 18123;
    }

    

    private void ClosePop(UIEvent obj)
    {
        SetActive(false);
    }

    enum EWidget
    {
        close=0,
        cancel=1,
        gridCon=2,
        confirmtext=3,
        confirm=4,
        siliver=5,
        gold=6,
        siliverText=7,
        goldText=8
    }
}
