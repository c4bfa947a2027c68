/*
 * Shows the confirm dialog for buying one chest, with its price, icon and description. It opens in
 * two ways. The ChestBuyGoldChestPop event, raised when a shop cell is clicked, rebuilds a
 * ListChest from the container's selected ShopChest and marks it as a shop chest. The
 * ChestBuyGoldChestPop2 event passes a ListChest directly and leaves that mark off. Confirm checks
 * the player's cash, sends a purchase request only for shop chests, then closes and raises a
 * per-chest buy event; cancel logs and closes.
 */
using Chiji.UI;
using SA.Common.Pattern;
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Network;

public class GoldChestBuyPop : UIBase<GoldChestBuyPop>
{
    private GameObject siliverObj;
    private GameObject goldObj;
    private LocalizationText siliverNum;
    private LocalizationText goldNum;
    private UIImage chestImg;
    private LocalizationText confirmText;
    /// <summary>
    /// The chest currently shown; it is kept after closing, so the confirm handler can still read
    /// it after ClosePop.
    /// </summary>
    private ListChest shopchest;
    /// <summary>
    /// True only between OpenPop and the next ClosePop; it decides whether Confirm sends the
    /// purchase request.
    /// </summary>
    private bool isShopChest;
  
    protected override void SetUIObject()
    {
        GameObject closeGo = inventory.Get((int)EWidget.close);
        UIEventListener.Get(closeGo).SetEvent(UIEventType.PointerClick, ClosePop);
        GameObject confirmBtn = inventory.Get((int)EWidget.confirm);
        UIEventListener.Get(confirmBtn).SetEvent(UIEventType.PointerClick, ClickConfirm);
        GameObject cancelBtn = inventory.Get((int)EWidget.cancel);
        UIEventListener.Get(cancelBtn).SetEvent(UIEventType.PointerClick, ClickCancel);
        siliverObj = inventory.Get((int)EWidget.siliver);
        siliverNum = inventory.GetComponent<LocalizationText>((int)EWidget.siliverText, false);
        siliverNum.Initialize(m_window);
        goldObj = inventory.Get((int)EWidget.gold);
        goldNum = inventory.GetComponent<LocalizationText>((int)EWidget.goldText, false);
        goldNum.Initialize(m_window);
        chestImg = inventory.GetComponent<UIImage>((int)EWidget.chestImg, false);
        confirmText = inventory.GetComponent<LocalizationText>((int)EWidget.confirmtext, false);
        confirmText.Initialize(m_window);

        var childWindow = inventory.AddComponent<ShopChestItemPopPanel>((int)EWidget.GridItem);
        childWindow.Initialize(m_window);

        SetActive(false);
        base.SetUIObject();
    }

    private void ClickCancel(UIEvent obj)
    {
        // Only rids 51001 to 51004 log a cancel analytics event; any other rid just closes.
        switch (shopchest.GetRid())
        {
            case 51001:
                Umeng.Analytics.Event("ClickPackCancel");
                break;
            case 51002:
                Umeng.Analytics.Event("ClickHatCancel");
                break;
            case 51003:
                Umeng.Analytics.Event("ClickSupplyCancel1");
                break;
            case 51004:
                Umeng.Analytics.Event("ClickSupplyCancel2");
                break;
            default:
                break;
        }
        ClosePop(null);
    }

    private void ClickConfirm(UIEvent obj)
    {
        // A failed cash check returns early and leaves the dialog open.
        if (!CashCheckTools.CheckCash(shopchest.CostType, shopchest.UnLockCost))
            return;

        if (isShopChest)
        {
            ChestBuyParam param = new ChestBuyParam();
            param.ShopItemRId = shopchest.GetRid();
            param.CashRId = shopchest.CostType;
            // The rid is recorded in the shop container before the request goes out, and a waiting
            // panel is opened right after sending.
            TemplateForContainer<ShopChestContainer, ShopChest>.GetInstance().SetChestTriger(shopchest.GetRid());
            Packet packet = Packet.New(8041, param);
            CtiBaseNetworkClient<CtiLobbyClient>.instance.Send(packet);
            WaitingPanel.TryOpen(WaitingID.WaitChestPay);
        }
       
        // ClosePop clears isShopChest but not shopchest, so the switch below still sees the bought
        // chest. For a ListChest opened through ChestBuyGoldChestPop2, only this part runs.
        ClosePop(null);
        switch (shopchest.GetRid())
        {
            case 51001:
                EventManager.instance.BroadCast(EventID.EVT_BUY_BAG_SHARD);
                Umeng.Analytics.Event("ClickPackOK");
                break;
            case 51002:
                EventManager.instance.BroadCast(EventID.EVT_BUY_HAT_SHARD);
                Umeng.Analytics.Event("ClickHatOK");
                break;
            case 51003:
                EventManager.instance.BroadCast(EventID.EVT_BUY_NORMAL_CHEST);
                Umeng.Analytics.Event("ClickSupplyOK1");
                break;
            case 51004:
                EventManager.instance.BroadCast(EventID.EVT_BUY_ADVANCED_CHEST);
                Umeng.Analytics.Event("ClickSupplyOK2");
                break;
            default:
                break;
        }
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.ChestBuyGoldChestPop, OpenPop);
        EventManager.instance.RegisterListener<ListChest>(EventID.ChestBuyGoldChestPop2, OpenPopAndSetData);
        base.RegisterListener();
    }
    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.ChestBuyGoldChestPop, OpenPop);
        EventManager.instance.RemoveListener<ListChest>(EventID.ChestBuyGoldChestPop2, OpenPopAndSetData);
        base.RemoveListener();
    }
    /// <summary>
    /// Shows the dialog before filling it. isSiliverCoin picks which currency row is visible, and a
    /// zero UnLockCost shows the fixed text id 18186 in place of a number.
    /// </summary>
    private void OpenPopAndSetData(ListChest obj)
    {
        shopchest = obj;
        SetActive(true);
        if (shopchest.isSiliverCoin)
        {
            siliverObj.SetActive(true);
            goldObj.SetActive(false);
            if (shopchest.UnLockCost != 0)
            {
                siliverNum.SetString(shopchest.UnLockCost.ToString());
            }
            else
            {
                siliverNum.Id = 18186;
            }
        }
        else
        {
            goldObj.SetActive(true);
            siliverObj.SetActive(false);
            if (shopchest.UnLockCost != 0)
            {
                goldNum.SetString(shopchest.UnLockCost.ToString());
            }
            else
            {
                goldNum.Id = 18186;
            }
        }
        chestImg.sprite = shopchest.ItemSprite;
        confirmText.Id = shopchest.descrip;
    }

    private void OpenPop()
    {
        // Field names differ between the two types: coinType becomes CostType, isSilverCoin
        // becomes isSiliverCoin and coinNum becomes UnLockCost.
        ShopChest shopChest = TemplateForContainer<ShopChestContainer, ShopChest>.GetInstance().GetSelectedElement();
        ListChest param = new ListChest();
        param.SetRid(shopChest.GetRid());
        param.CostType = shopChest.coinType;
        param.isSiliverCoin = shopChest.isSilverCoin;
        param.UnLockCost = shopChest.coinNum;
        param.ItemSprite = shopChest.imgSprite;
        param.descrip = shopChest.descrip;
        OpenPopAndSetData( param);
        // Set after OpenPopAndSetData, which does not read it; any later ClosePop resets it.
        isShopChest = true;
    }

    private void ClosePop(UIEvent obj)
    {
        isShopChest = false;
       SetActive(false);
    }


    enum EWidget
    {
        close = 0,
        confirm=1,
        cancel=2,
        siliver=3,
        gold=4,
        siliverText=5,
        goldText=6,
        chestImg=7,
        confirmtext=8,
        /// <summary>
        /// GridItem takes the next value, 9, and hosts the ShopChestItemPopPanel child.
        /// </summary>
        GridItem
    }

}
