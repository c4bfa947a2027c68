/*
 * Renders one kill-feed row from a BattleKillNotifyInfo. Init resolves its widgets from a
 * GameObjectInventory by enum index and records the flag's laid-out width. OnInfoUpdate then
 * chooses a layout from the kill type the info has already normalised: weapon or explosion,
 * vehicle, or plain text.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Io.Dranonix.ChijiProtocol.Pb;

public class BattleKillNotifyCell : NotifyCell
{
	/// <summary>
	/// Enum values are the slot indices in the GameObjectInventory, so their order must match the
	/// inventory's slots.
	/// </summary>
	enum EWidget
	{
		OriginFlagImage,
		OriginNameText,
		TargetFlagImage,
		TargetNameText,
		WeaponImage,
		HeadObj,
	}

	private Image originFlagImage;
	private Image targetFlagImage;
	private Text originNameText;
	private Text targetNameText;
	private Image weaponImage;
	private GameObject headObj;

	//国旗特殊处理
	private RectTransform originFlagTrans;
	/// <summary>
	/// Width of the killer's flag as laid out in the prefab, restored whenever a flag sprite is
	/// present.
	/// </summary>
	private float cachedFlagWidth;

	protected override bool Init()
	{
		GameObjectInventory cachedInventory = GetComponent<GameObjectInventory>();
		originFlagImage = cachedInventory.GetComponent<Image>((int)EWidget.OriginFlagImage);
		targetFlagImage = cachedInventory.GetComponent<Image>((int)EWidget.TargetFlagImage);
		originNameText = cachedInventory.GetComponent<Text>((int)EWidget.OriginNameText);
		targetNameText = cachedInventory.GetComponent<Text>((int)EWidget.TargetNameText);
		weaponImage = cachedInventory.GetComponent<Image>((int)EWidget.WeaponImage);
		headObj = cachedInventory.Get((int)EWidget.HeadObj);

		originFlagTrans = cachedInventory.GetComponent<RectTransform>((int)EWidget.OriginFlagImage);
		// Read once at Init, before any resizing, so it holds the prefab width rather than a
		// collapsed zero.
		cachedFlagWidth = originFlagTrans.rect.width;

		return base.Init();
	}

	protected override void OnInfoUpdate()
	{
		BattleKillNotifyInfo notifyInfo = baseInfo as BattleKillNotifyInfo;
		originFlagImage.sprite = notifyInfo.originFlagSprite;
		// With no killer flag the rect width becomes 0, so the killer's flag takes no space. With
		// a sprite it gets back cachedFlagWidth while keeping its current height.
		originFlagTrans.sizeDelta = new Vector2(notifyInfo.originFlagSprite != null ? cachedFlagWidth : 0, originFlagTrans.sizeDelta.y);
		// The head object follows isHead only for weapon and explosion kills.
		if (notifyInfo.killType == KillByType.Weapon || notifyInfo.killType == KillByType.Explosion)
		{
			originNameText.text = notifyInfo.originName;
			weaponImage.gameObject.SetActiveSafely(true);
			targetNameText.text = notifyInfo.targetName;
			targetFlagImage.sprite = notifyInfo.targetFlagSprite;
			weaponImage.sprite = notifyInfo.weaponSprite;
			headObj.SetActiveSafely(notifyInfo.isHead);
		}
		else if (notifyInfo.killType == KillByType.VehicleCrash || notifyInfo.killType == KillByType.VehicleExplosion || notifyInfo.killType == KillByType.VehicleHit)
		{
			originNameText.text = notifyInfo.originName;
			weaponImage.gameObject.SetActiveSafely(true);
			targetNameText.text = notifyInfo.targetName;
			targetFlagImage.sprite = notifyInfo.targetFlagSprite;
			weaponImage.sprite = notifyInfo.weaponSprite;
			// Vehicle kills never show the head marker, whatever isHead holds.
			headObj.SetActiveSafely(false);
		}
		else
		{
			// For every other kill type, the whole localized sentence goes into the killer name
			// text and the weapon icon is hidden.
			originNameText.text = notifyInfo.notifyStr;
			weaponImage.gameObject.SetActiveSafely(false);
		}
	}
}
