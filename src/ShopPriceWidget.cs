/*
 * Shows a shop item's price in one or two currencies and routes the clicks on it. Each price
 * button broadcasts its currency choice, and an extra button opens a month-card or first-recharge
 * window. Init binds the widgets from the inventory slots. SetPrice fills the icons and counts
 * from the item's cash list, then uses the item's button type and whether it can be bought to
 * decide which reason text and buttons show. The item passed to SetPrice is kept for the click
 * handlers.
 */
using System;
using System.Collections.Generic;
using Chiji.Game.Data;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.UI;
using io.dranonix.chiji.fbs;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using UnityEngine.UI;

public class ShopPriceWidget : UIComponent {
	public ShopPriceWidget() {}

	private LocalizationText unableBuy;
	private GameObject gotoShop;
	private GameObject silverRoot;
	private GameObject goldRoot;
	private UIImage silverImg;
	private UIImage goldImg;
	private Text silverText;
	private Text goldText;
	private LocalizationText reasonText;
	private Dictionary<string, Sprite> cashDic;
	private CashDTO cash1;
	private CashDTO cash2;
	private ShopItemInfo info;
	
	//GameObjectInventory 0:LocalizationText 1:silverRoot 2:goldRoot 3:silverImage 4:silverText 5:goldImage 6:goldText 7:gotoUpgrade
	//8:reasonText
	private enum EWidget {
		UnableText = 0,
		SilverRoot = 1,
		GoldRoot = 2,
		SilverImage = 3,
		SilverText = 4,
		GoldImage = 5,
		GoldText = 6,
		GotoShop = 7,
		ReasonText = 8,
	}
	/// <summary>
	/// Matches the item's buttonType numbers: 0 Normal, 1 month card, 2 recharge, 3 text only.
	/// ClickGotoUpGrade switches on the same values 1 and 2.
	/// </summary>
	private enum ButtonResonType
    {
		Normal,
		GotoMonthCard,
		GotoRecharge,
		NoButtonWithText
    }
	protected override bool Init (){
		//GameObjectInventory
		GameObjectInventory inventory = this.GetComponent<GameObjectInventory>();
		unableBuy = inventory.GetComponent<LocalizationText>((int)EWidget.UnableText);
		                           
		unableBuy.Initialize(this.m_window);
		gotoShop = inventory.Get((int)EWidget.GotoShop);

		UIEventListener.Get(gotoShop).SetEvent(UIEventType.PointerClick,ClickGotoUpGrade);
		silverRoot = inventory.Get((int)EWidget.SilverRoot);
		UIEventListener.Get(silverRoot).SetEvent(UIEventType.PointerClick, ClickBuyUseCash1);
		goldRoot = inventory.Get((int)EWidget.GoldRoot);
		UIEventListener.Get(goldRoot).SetEvent(UIEventType.PointerClick, ClickBuyUseCash2);
		silverImg = inventory.GetComponent<UIImage>((int)EWidget.SilverImage);
		silverText = inventory.GetComponent<Text>((int)EWidget.SilverText);
		goldImg = inventory.GetComponent<UIImage>((int)EWidget.GoldImage);
		goldText = inventory.GetComponent<Text>((int)EWidget.GoldText);
		cashDic=new Dictionary<string, Sprite>();
		reasonText = inventory.GetComponent<LocalizationText>((int)EWidget.ReasonText);
		reasonText.Initialize(m_window);
		return base.Init();
	}
	private void ClickGotoUpGrade(UIEvent obj)
    {
        // Clicks before SetPrice do nothing, and button types other than 1 and 2 are ignored.
        if (info != null)
        {
			switch (info.buttonType)
			{
				case 1://go to monthcard
					UIBase<MonthCardPanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/OrderRewardPanel");
					EventManager.instance.BroadCast(EventID.MonthCardPanelOpen);
					break;
				case 2://go to recharge
					int id = StaticDataManager.instance.GetGameConfig().FirstRechargeSkill;
					UIBase<FirstChargePanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/FirstChargePanel");
					EventManager.instance.BroadCast(EventID.FirstRechargePanelOpen, id);
					break;
				default:
					break;
			}
        }
    }

    /// <summary>
    /// Sends the first price entry to listeners as the chosen way to pay. It is null until SetPrice
    /// has run.
    /// </summary>
    private void ClickBuyUseCash1(UIEvent obj)
	{
		EventManager.instance.BroadCast(EventID.ShopPanel_CashType_Selected, cash1);
	}


	private void ClickBuyUseCash2(UIEvent obj)
	{
		EventManager.instance.BroadCast(EventID.ShopPanel_CashType_Selected, cash2);
	}
    /// <summary>
    /// Expects a cash list of one or two entries, and reads index 0 without checking. With one
    /// entry, a count of 0 hides its button and marks the item unbuyable. With two entries, both
    /// buttons show and the item stays buyable. Any other count leaves the buttons as the previous
    /// call set them.
    /// </summary>
    public void SetPrice(ShopItemInfo info)
	{
		this.info = info;
		bool isUnableBuy=false;
		cash1 = info.cashDtoList[0];
		silverImg.sprite = GetItemSprite(cash1.CashType);
		silverText.text = cash1.Count.ToString();
		if (info.cashDtoList.Count==1)
		{
			silverRoot.SetActive(cash1.Count>0);
			goldRoot.SetActive(false);
			isUnableBuy = cash1.Count == 0;
        }
		if (info.cashDtoList.Count==2)
		{
			silverRoot.SetActive(true);
			goldRoot.SetActive(true);
			cash2 = info.cashDtoList[1];
			goldImg.sprite = GetItemSprite(cash2.CashType);
			goldText.text = cash2.Count.ToString();
		}
		reasonText.Id = info.reasonID;
		unableBuy.Id = info.reasonID;
		// The unbuyable text appears only for an unbuyable item of type 3. For example, one entry
		// with count 0 and buttonType 3 shows it and hides the go-to button.
		unableBuy.SetActive(isUnableBuy && info.buttonType == (int)ButtonResonType.NoButtonWithText);//true: no can buy, false can buy and some button in panel having no active(true)

		// The go-to button shows only for an unbuyable item whose type is neither 0 nor 3, for
		// example 1 or 2.
		gotoShop.SetActive(info.buttonType!=(int)ButtonResonType.Normal&& info.buttonType != (int)ButtonResonType.NoButtonWithText&& isUnableBuy);

	}

	/// <summary>
	/// After Close the cache is null, so SetPrice must not be called again until Init runs.
	/// </summary>
	public override void Close()
	{
		cashDic.Clear();
		cashDic = null;
		base.Close();
	}
	/// <summary>
	/// Returns null for an unknown id, which is detected by comparing the config entry with the
	/// struct's default value. A cached sprite is used first; otherwise the sprite is loaded by
	/// icon name.
	/// </summary>
	private Sprite GetItemSprite(int rid)
	{
		io.dranonix.chiji.fbs.CashItem cash = StaticDataManager.instance.getCashItem(rid);
		if (!cash.Equals(default(CashItem)))

		{
			if (cashDic.ContainsKey(cash.Icon))
			{
				return cashDic[cash.Icon];
			}
			else
				return UISpriteUtility.GetSprite(cash.Icon);
		}
		return null;
	}
}
