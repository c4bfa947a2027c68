/*
 * Builds the text and colour for pickup-style notifications. Each Adapt method looks up items in
 * ItemDataManager by ID and formats a localized template with their msName values. If a lookup
 * fails, the method leaves notifyStr and color unchanged, except that AdaptPickAuto also reports
 * whether it handled the item.
 */
using UnityEngine;
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using Chiji.Gameplay.Utilities;


public class BattlePickNotifyInfo : NotifyCellInfo
{
	private const int TitanEnergyId = 15007;
	private const int TitanHpId = 15008;
	private const int TitanScoreId = 15009;
	private const int PickStrId = 16116;
	private const int PickCountStrId = 16112;
	private const int ChangeStrId = 16113;
	private const int CompoStrId = 16114;
	private const int PickTitanScoreStrId = 18212;
	private const int PickTitanHpStrId = 18208;
	private const int PickTitanEnergyStrId = 18210;

	public Color color;
	private int titanMaxEnergy;

	public BattlePickNotifyInfo()
	{
		titanMaxEnergy = StaticDataManager.instance.GetTitanFightConfig().TitanEnergy;
	}

	/// <summary>
	/// A count above 1 uses the count template with the formatted number. A count of 1, 0 or below
	/// uses the single-item template.
	/// </summary>
	public void AdaptPick(int itemRid, int itemCount)
	{
		ItemDataManager.ItemDataCtx item = ItemDataManager.instance.GetItem(itemRid);
		if (item != null)
		{
			color = Color.white;

			if (itemCount > 1)
			{
				notifyStr = string.Format(StaticDataManager.instance.GetLocalizationText(PickCountStrId), item.msName, NumericStringManager.instance.GetNumber(itemCount));
			}
			else
			{
				notifyStr = string.Format(StaticDataManager.instance.GetLocalizationText(PickStrId), item.msName);
			}
		}
	}

	//根据数据填充
	//return:是否需要特殊的逻辑
	public bool AdaptPickAuto(int itemRid, int count)
	{
		ItemDataManager.ItemDataCtx item = ItemDataManager.instance.GetItem(itemRid);
		if (item == null)
		{
			return false;
		}

		color = Color.white;

		switch (itemRid)
		{
			case TitanEnergyId:
				notifyStr = StaticDataManager.instance.GetLocalizationText(PickTitanEnergyStrId);
				break;
			case TitanHpId:
				notifyStr = StaticDataManager.instance.GetLocalizationText(PickTitanHpStrId);
				break;
			case TitanScoreId:
				// The score template is filled with miScorePlus from the item's data, read as
				// CtiSupplyData.
				notifyStr = string.Format(StaticDataManager.instance.GetLocalizationText(PickTitanScoreStrId), ((item.mData as CtiSupplyData).miScorePlus));
				break;
			default:
				return false;
		}

		return true;
	}

	public void AdaptChange(int srcRid, int tarRid)
	{
		ItemDataManager.ItemDataCtx srcItem = ItemDataManager.instance.GetItem(srcRid);
		ItemDataManager.ItemDataCtx tarItem = ItemDataManager.instance.GetItem(tarRid);

		if (srcItem != null && tarItem != null)
		{
			color = Color.white;
			// The template receives the new item (tarRid) as {0} and the replaced item (srcRid) as
			// {1}.
			notifyStr = string.Format(StaticDataManager.instance.GetLocalizationText(ChangeStrId), tarItem.msName, srcItem.msName);
		}
	}

	public void AdaptCompo(int weaponRid, int compoRid)
	{
		ItemDataManager.ItemDataCtx weaponItem = ItemDataManager.instance.GetItem(weaponRid);
		ItemDataManager.ItemDataCtx compoItem = ItemDataManager.instance.GetItem(compoRid);

		if (weaponItem != null && compoItem != null)
		{
			color = Color.white;
			// The template receives the weapon name as {0} and the attachment name as {1}.
			notifyStr = string.Format(StaticDataManager.instance.GetLocalizationText(CompoStrId), weaponItem.msName, compoItem.msName);
		}
	}

	public override void OnRelease()
	{
	}
}
