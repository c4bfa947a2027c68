/*
 * A purchase dialog for one shop item. It starts hidden, opens when ShopPanel_BuyPanel_Opened
 * carries a ShopItemInfo, and hides again whenever the shop panel itself opens. The stored info
 * lets each buy button check the player's cash1 or cash2 against the item price before it sends a
 * buy request with the matching currency id. Too little gold offers a way to the recharge window;
 * too little silver only shows a message.
 */
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;
using UnityEngine;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Network;

public class ShopBuyPanel : UIComponent
{
	enum EWidget
	{
		SilverPriceText,
		GoldPriceText,
		GoldBuyBtn,
		SilverBuyBtn,
		CloseBtn,
		IconImage,
		IconImageAlpha,
	}

    private ShopItemInfo info;

	private Text silverPriceText;
	private Text goldPriceText;

    private Image iconImage;
    private Image iconImageAlpha;

	protected override bool Init()
	{
		GameObjectInventory wis = GetComponent<GameObjectInventory>();

		GameObject goldBuyBtn = wis.Get((int)EWidget.GoldBuyBtn);
		GameObject silverBuyBtn = wis.Get((int)EWidget.SilverBuyBtn);
		GameObject closeBtn = wis.Get((int)EWidget.CloseBtn);

		goldPriceText = wis.GetComponent<Text>((int)EWidget.GoldPriceText, false);
		silverPriceText = wis.GetComponent<Text>((int)EWidget.SilverPriceText, false);

		iconImage = wis.GetComponent<Image>((int)EWidget.IconImage, false);
		iconImageAlpha = wis.GetComponent<Image>((int)EWidget.IconImageAlpha, false);

		UIEventListener.Get(goldBuyBtn).SetEvent(UIEventType.PointerClick, OnGoldBuyBtnClicked);
		UIEventListener.Get(silverBuyBtn).SetEvent(UIEventType.PointerClick, OnSilverBuyBtnClicked);
		UIEventListener.Get(closeBtn).SetEvent(UIEventType.PointerClick, OnCloseBtnClicked);

		SetActive(false);

		return base.Init();
	}

	protected override void RegisterListener()
	{
		EventManager.instance.RegisterListener<ShopItemInfo>(EventID.ShopPanel_BuyPanel_Opened, OnPanelOpened);
		EventManager.instance.RegisterListener(EventID.ShopPanel_Opened, OnPanelOpened);
    }

	protected override void RemoveListener()
	{
		EventManager.instance.RemoveListener<ShopItemInfo>(EventID.ShopPanel_BuyPanel_Opened, OnPanelOpened);
		EventManager.instance.RemoveListener(EventID.ShopPanel_Opened, OnPanelOpened);
    }


	/// <summary>
	/// This overload handles the plain shop-open event and only hides the dialog; the overload
	/// below handles the item event.
	/// </summary>
	void OnPanelOpened()
	{
		SetActive(false);
	}

	/// <summary>
	/// Negative prices are shown as 0. Parachute item types show only the opaque icon; other types
	/// leave both icons as they were.
	/// </summary>
	void OnPanelOpened(ShopItemInfo info)
	{
		SetActive(true);

		this.info = info;
		goldPriceText.text = NumericStringManager.instance.GetNumber(Mathf.Max(info.cash1, 0));
		silverPriceText.text = NumericStringManager.instance.GetNumber(Mathf.Max(info.cash2 ,0));

        iconImage.sprite = info.sprite;
        iconImageAlpha.sprite = info.sprite;

        switch ((EShopItemType)info.type)
        {
            case EShopItemType.ParachuteBackground:
            case EShopItemType.ParachutePattern:
                iconImage.SetActiveSafely(true);
                iconImageAlpha.SetActiveSafely(false);
                break;
        }
    }

	void OnGoldBuyBtnClicked(UIEvent e)
	{
		// The dialog closes only after a request is sent; with too little gold it stays open
		// behind the message box.
		if (ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().cash1 >= info.cash1)
		{
			CtiCommoncmd.instance.SendBuy(StaticDataManager.instance.GetGameConfig().Cash1RId, info.id);		
			SetActive(false);
		}
		else
		{
			MessageBox.Show(18021, 18043, EMsgBtnType.Yes, OnMsgBoxTransConfirmClicked,
										EMsgBtnType.No, null);
		}
	}

	/// <summary>
	/// Yes on the low-gold message opens the recharge window, then broadcasts its open event and
	/// the insufficient-funds payment event.
	/// </summary>
	void OnMsgBoxTransConfirmClicked()
	{
		UIBase<RechargePanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/RechagePanel");
		EventManager.instance.BroadCast(EventID.RechargePanel_Opened);
		EventManager.instance.BroadCast(EventID.EVT_PAY_FROM_NOTIFICATION_OF_INSUFFIENT_FUND);
	}

	void OnSilverBuyBtnClicked(UIEvent e)
	{
		if (ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().cash2 >= info.cash2)
		{
			CtiCommoncmd.instance.SendBuy(StaticDataManager.instance.GetGameConfig().Cash2RId, info.id);		
			SetActive(false);
		}
		else
		{
			MessageBox.Show(18021, 19182, EMsgBtnType.Confirm, null);
		}
	}

	void OnCloseBtnClicked(UIEvent e)
	{
		SetActive(false);
	}
}
