/*
 * Builds the shop's list of priced diamond packs and handles buying one. RechargeContainer listens
 * for a proxy-model event. When it fires, the container joins the server's recharge items with the
 * static recharge table into Recharge entries, selects one, sorts them by diamond count and
 * broadcasts RefressRechargeList. RechargeCellPanel shows each entry's localized title, amount,
 * first-charge bonus and price. On click it marks the entry selected, broadcasts the whole list
 * and starts an in-app purchase. PayCallTest holds standalone byte-order helpers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Chiji.cache.proxy_model;
using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using System.Collections.Generic;
using Chiji.Game.Data;
using Chiji.IAP;

public class PayCallTest : MonoBehaviour
{

	private static bool _isBigEndian = false;

	/// <summary>
	/// Set on the first IsBigEndian call, so later calls return the cached _isBigEndian without
	/// recomputing it.
	/// </summary>
	private static bool _isEndianChecked = false;

	// 判断平台的大小端
	// True  = Big Endian
	// False = Little Endian
	static private bool IsBigEndian()
	{
		if (!_isEndianChecked)
		{
			_isEndianChecked = true;
			int num = 0x1AA;
			_isBigEndian = (num & 0xFF) == 0x1;
		}
		return _isBigEndian;
	}

	//交换大小端
	private static int SwitchEndianInt(int inNum)
	{
		// Reverses the four bytes: each byte is masked and shifted to its mirror position, so
		// 0x11223344 becomes 0x44332211. Masking after the right shifts drops sign-extended bits,
		// so negative inputs swap the same way.
		int Num = ((inNum & 0xFF) << 24) | ((inNum & 0xFF00) << 8) | ((inNum >> 8) & 0xFF00) | ((inNum >> 24) & 0xFF);
		return Num;
	}

	void Start()
	{
	}

	void Update()
	{

	}
}

/// <summary>
/// One purchasable pack as shown in a shop cell, built by RechargeContainer.SetRecharge from a
/// server item and its static-table row.
/// </summary>
public class Recharge : TemplateForCell
{
    public float money;
    /// <summary>
    /// Store price string copied from IAPPurchaser.productPrices when the pack's product ID is
    /// found in kProductIDs; it stays null otherwise.
    /// </summary>
    public string localMoney;
    /// <summary>
    /// Localization id taken from the static row's Title; RechargeCellPanel assigns it to its
    /// LocalizationText Id to get the pack name.
    /// </summary>
    public int diamond;
    public int diamondNum;
    public Sprite icon;

    /// <summary>
    /// Product ID handed to IAPPurchaser.BuyConsumable when the cell is clicked.
    /// </summary>
    public string LocalMoneyID;

    public bool SetSelected = false;

    /// <summary>
    /// Position in the order entries were added, before sorting; only 0, 1 and 2 send a
    /// first-charge analytics event.
    /// </summary>
    public int index;

    public Sprite GetIcon()
    {
        return icon;
    }

    /// <summary>
    /// Uses the store price string when one is set, otherwise prefixes the server price with US$,
    /// e.g. money 4.99 gives "US$4.99".
    /// </summary>
    public string MoneyStr()
    {
        if (HasLocalMoney())
        {
            return localMoney;
        }
        return "US$" + money;
    }

    private bool HasLocalMoney()
    {
        // A price containing "default_" counts as absent, so MoneyStr falls back to the US$ form.
        return localMoney != null && !localMoney.Contains("default_");
    }
}

public class RechargeCellPanel : UICellTemp
{

    private enum EWidget
    {
        Choose,
        Icon,
        Diamond,
        Btn,
        Cost,
    }

    private Image Icon;
    private LocalizationText Diamond;
    private Text Cost;

    private Recharge recharge;

    protected override void SetUIObject()
    {
        // The EWidget ordinals index the inventory's widget list, so their order must match the
        // prefab's inventory.
        Icon = inventory.GetComponent<Image>((int)EWidget.Icon);
        Diamond = inventory.GetComponent<LocalizationText>((int)EWidget.Diamond);
        Diamond.Initialize(m_window);
        GameObject btn = inventory.Get((int)EWidget.Btn);
        // Clicks on the buy button go through BtnBuyClick to OnCellClicked, the same path as a
        // cell click.
        UIEventListener.Get(btn).SetEvent(UIEventType.PointerClick, BtnBuyClick);
        Cost = inventory.GetComponent<Text>((int)EWidget.Cost);
        base.SetUIObject();
    }

    protected override void RegisterListener()
    {
        // Re-renders the amount text whenever event 20036 bubbles; RemoveListener detaches the
        // same handler, so the two must stay symmetric.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20036].BubbleEventHandler += SetFirstCharge;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20036].BubbleEventHandler -= SetFirstCharge;
        base.RemoveListener();
    }

    private void SetFirstCharge(ProxyModelUpdateEvent bubbleEvent)
    {
        UpDateDiamond();
    }

    private void UpDateDiamond()
    {
        // Does nothing until SetCell has assigned recharge.
        if (null != recharge)
        {
            Diamond.Id = recharge.diamond;
            PlayerPM player = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
            // A pack whose rid is already in the player's recharge record shows only its plain
            // amount.
            if (player.rechargeRecord != null && player.rechargeRecord.Contains(recharge.GetRid()))
            {
                Diamond.SetString(Diamond.LocalizationStr + " X " + recharge.diamondNum );
            }
            else
            {
                // Otherwise the bonus is diamondNum times (FirstRechargeRate - 1): with a rate of
                // 2 and 100 diamonds the text ends in "(+100)", and a rate of 1 shows "(+0)".
                int discount = StaticDataManager.instance.GetGameConfig().FirstRechargeRate - 1;
                Diamond.SetString(Diamond.LocalizationStr + " X " + recharge.diamondNum + "\n(+" + recharge.diamondNum * discount + ")");
            }
        }
    }

    public override void SetCell(object obj)
    {
        // recharge must be set before UpDateDiamond runs, because that method reads it.
        recharge = (Recharge)obj;
        UpDateDiamond();
        Cost.text = recharge.MoneyStr();
        // Without an icon the Image keeps whatever sprite it already had.
        if (null != recharge.icon)
        {
            Icon.sprite = recharge.icon;
        }
        base.SetCell(obj);
    }

    private void BtnBuyClick(UIEvent e)
    {
        OnCellClicked(e);
    }

    protected override void OnCellClicked(UIEvent e)
    {
        // Selection and the CommonSelected broadcast happen even when no purchaser instance
        // exists.
        TemplateForContainer<RechargeContainer, Recharge>.GetInstance().SetSelected(recharge);
        Singleton<EventManager>.instance.BroadCast<List<Recharge>>(EventID.CommonSelected, TemplateForContainer<RechargeContainer, Recharge>.GetInstance().GetAllElement());
        if (null != IAPPurchaser.instance)
        {
            IAPPurchaser.instance.BuyConsumable(recharge.LocalMoneyID);
            PlayerPM player = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
            // The analytics event is sent only for packs not yet in the player's recharge record,
            // and only for index 0 to 2.
            if (player.rechargeRecord == null || !player.rechargeRecord.Contains(recharge.GetRid()))
            {
                switch (recharge.index)
                {
                    case 0:
                        Umeng.Analytics.Event("FirstCharge1");
                        break;
                    case 1:
                        Umeng.Analytics.Event("FirstCharge2");
                        break;
                    case 2:
                        Umeng.Analytics.Event("FirstCharge3");
                        break;
                    default:
                        break;
                }
            }
        }
        base.OnCellClicked(e);
    }

}

/// <summary>
/// Holds the Recharge entries and the selected one; other code reaches it through
/// TemplateForContainer&lt;RechargeContainer, Recharge&gt;.GetInstance().
/// </summary>
public class RechargeContainer : TemplateForContainer<RechargeContainer, Recharge>, IContainerManager
{
    public override void InitContainer()
    {
        elementList = new List<Recharge>();

        // SetRecharge rebuilds the list each time event 25005 bubbles; ClearMQWhileClose removes
        // this handler.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[25005].BubbleEventHandler += SetRecharge;

        base.InitContainer();
    }

    public override void ClearMQWhileClose()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[25005].BubbleEventHandler -= SetRecharge;

        base.ClearMQWhileClose();
    }

    private void ResetSelectedElement()
    {
        // With an empty list no selection is made and selectedElement keeps its previous value.
        if (elementList.Count > 0)
        {
            selectedElement = elementList[0];
            selectedElement.SetSelected = true;
        }
    }

    private void SetRecharge(ProxyModelUpdateEvent bubbleevent)
    {
        // Clears the list, then for each server item scans the whole static table and adds an
        // entry for every row with the same Rid, skipping items whose Status is 2.
        ClearAllElement();
        RechargeItemsDTO recharge = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().ShopPM().rechargeData;
        int index = 0;
        for (int i = 0; i < recharge.Items.Count; ++i)
        {
            var iter = StaticDataManager.instance.GetRechargeItem().GetEnumerator();
            while (iter.MoveNext())
            {
                io.dranonix.chiji.fbs.RechargeItem it = iter.Current.Value;
                Recharge rechargeCell = new Recharge();
                if (it.Rid == recharge.Items[i].Rid && recharge.Items[i].Status != 2)
                {
                    if (it.Art.HasValue)
                    {
                        GameObject prefabIcon = SA.Common.ResourceManager.instance.GetPrefab(it.Art.Value.Icon, false);
                        if (prefabIcon != null)
                        {
                            SpriteRenderer icon = prefabIcon.GetComponent<SpriteRenderer>();
                            if (icon != null)
                            {
                                rechargeCell.icon = icon.sprite;
                            }
                        }
                    }
                    rechargeCell.diamond = it.Title;
                    // The amount and price come from the server item; the title, icon and product
                    // ID come from the static row.
                    rechargeCell.diamondNum = recharge.Items[i].GameMoney.Count;
                    rechargeCell.money = recharge.Items[i].RealMoney;
                    rechargeCell.LocalMoneyID = it.GoogleID;
                    rechargeCell.index = index;
                    // kProductIDs and productPrices are read at the same index, so the two arrays
                    // must stay parallel; with no match the price stays null and MoneyStr shows
                    // US$.
                    for (int j = 0; j < IAPPurchaser.kProductIDs.Length; j++)
                    {
                        if (it.GoogleID.Equals(IAPPurchaser.kProductIDs[j]))
                        {
                            rechargeCell.LocalMoneyID = IAPPurchaser.kProductIDs[j];
                            rechargeCell.localMoney = IAPPurchaser.productPrices[j];
                        }
                    }

                    rechargeCell.SetRid(it.Rid);
                    elementList.Add(rechargeCell);
                    ++index;
                }
            }
        }
        // Selection is taken before sorting, so the selected entry is the first one built, not
        // necessarily the smallest.
        ResetSelectedElement();
        elementList.Sort(GetComparer);
        Singleton<EventManager>.instance.BroadCast(EventID.RefressRechargeList);
    }

    /// <summary>
    /// Ascending by diamond count, e.g. a 60-diamond pack sorts before a 300-diamond one.
    /// </summary>
    protected override int GetComparer(Recharge t1, Recharge t2)
    {
        return t1.diamondNum.CompareTo(t2.diamondNum);
    }


    /// <summary>
    /// Assumes a current selection exists: it clears that entry's flag before flagging the new one.
    /// </summary>
    public void SetSelected(Recharge recharge)
    {
        selectedElement.SetSelected = false;
        selectedElement = recharge;
        selectedElement.SetSelected = true;
    }
}

public class RechargeContainerPanel : UIGridContainer<Recharge, RechargeCellPanel>
{
    /// <summary>
    /// Always stores CommonSelected as this.id, whatever id is passed, while the base still
    /// receives the original argument.
    /// </summary>
    protected override void SetEventID(EventID id)
    {
        this.id = EventID.CommonSelected;
        base.SetEventID(id);
    }
}
