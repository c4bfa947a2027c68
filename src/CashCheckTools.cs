/*
 * Checks whether the player holds enough of a currency before a purchase; if not, it shows a
 * message box whose button opens the matching top-up window. The currency id is compared with the
 * four cash ids in the game config. The first two currencies are read from the player's cash
 * fields and the other two from the chip map.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using io.dranonix.chiji.fbs;
using UnityEngine;
using UnityEngine.UI;

public class CashCheckTools {
	/// <summary>
	/// Returns true when the player has at least cashNum, and also for any cashType that matches
	/// none of the four configured ids. A currency missing from chipMap counts as zero, so asking
	/// for 1 of it fails.
	/// </summary>
	public static bool CheckCash(int cashType, int cashNum)
	{
		PlayerPM player = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
		GameConfig config = StaticDataManager.instance.GetGameConfig();
		if (cashType == config.Cash1RId)
		{
			if (player.cash1 < cashNum)
			{
				MessageBox.Show(18021, 18043, EMsgBtnType.Yes, OnMsgBoxTransConfirmClicked, EMsgBtnType.No, null);
				return false;
			}
		}
		else if (cashType == config.Cash2RId)
		{
			if (player.cash2 < cashNum)
			{
				MessageBox.Show(18021, 19182, EMsgBtnType.Confirm, null);
				return false;
			}
		}
		else if (cashType == config.Cash3RId)
		{
			int keyCount = player.chipMap.ContainsKey(config.Cash3RId) ? player.chipMap[config.Cash3RId] : 0;
			if (keyCount < cashNum)
			{
				MessageBox.Show(18021, 19236, EMsgBtnType.Cancel, null, EMsgBtnType.Confirm, GotoSupplyPanel);
				return false;
			}
		}
		else if (cashType == config.Cash4RId)
		{
			int minerals = player.chipMap.ContainsKey(config.Cash4RId) ? player.chipMap[config.Cash4RId] : 0;
			if (minerals < cashNum)
			{
				MessageBox.Show(18021, 19236, EMsgBtnType.Cancel, null, EMsgBtnType.Confirm, GotoSupplyPanel);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Opens the recharge window, then broadcasts that it opened and that payment began from a
	/// low-funds notice.
	/// </summary>
	private static void OnMsgBoxTransConfirmClicked()
	{
		UIBase<RechargePanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/RechagePanel");
		EventManager.instance.BroadCast(EventID.RechargePanel_Opened);
		EventManager.instance.BroadCast(EventID.EVT_PAY_FROM_NOTIFICATION_OF_INSUFFIENT_FUND);
	}

	/// <summary>
	/// Used for the third and fourth currencies: opens the supply shop window and announces it with
	/// two events.
	/// </summary>
	private static void GotoSupplyPanel()
	{
		UIBase<ChestShopPanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/SupplyPanel");
		EventManager.instance.BroadCast(EventID.ChestShopPanelOpen);
		EventManager.instance.BroadCast(EventID.EVT_OPEN_CHEST_SHOP);
	}
}
