/*
 * Builds the data for one kill-feed row from either a FightResultDTO or a KillReportDTO. Both
 * public Adapt overloads copy the killer, victim, kill type, head flag and weapon ID, then share
 * the private Adapt. That method folds some kill types into others, resolves names and nation
 * flags from the fight scene's remotePlayers, and picks a weapon or cause icon. It finally formats
 * notifyStr from a localization ID chosen through AdaptUtility.AdaptDeadCause.
 */
using io.dranonix.chiji.fbs;
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using Chiji.Gameplay.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using Chiji.cache.proxy_model;


public class BattleKillNotifyInfo : NotifyCellInfo
{
	public string originName;
	public string targetName;
	public bool isHead;
	public KillByType killType;
	public string weaponName;
	public Sprite weaponSprite;
	public Sprite originFlagSprite;
	public Sprite targetFlagSprite;

	private int weaponId;
	private int killerId;
	private int victimId;

	/// <summary>
	/// Indexed by the integer result of AdaptUtility.AdaptDeadCause(killType, isHead). An index at
	/// or past the table length leaves notifyStr as it was.
	/// </summary>
	private static readonly int[] textIds =
	{
		20001,
		20002,
		20004,
		20010,
		20003,
		20001,
		0,
		0,
		0,
		0,
		0,
		0,
	};

	/// <summary>
	/// The victim is always the local player's PlayerPM uid, because this DTO carries only the
	/// killer.
	/// </summary>
	public void Adapt(FightResultDTO dto)
	{
		killerId = dto.WhoKillYou;
		victimId = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().uid;
		killType = dto.KillBy;
		isHead = dto.IsHitHead;
		weaponId = dto.WeaponRId;
		Adapt();
	}

	public void Adapt(KillReportDTO dto)
	{
		killerId = dto.Killer;
		victimId = dto.Deadman;
		killType = dto.KillBy;
		isHead = dto.IsHitHead;
		weaponId = dto.Weapon;
		Adapt();
	}

	private void Adapt()
	{
		RemoteFightPlayerPM killerPm;
		// TryGetValue leaves killerPm null when the ID is absent, and the branches below then fall
		// back to empty names and null flags.
		ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(killerId, out killerPm);

		RemoteFightPlayerPM victimPm;
		ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(victimId, out victimPm);

		// Dying becomes Weapon when a weapon ID is present, otherwise PoisonZone. For example,
		// weaponId 5 gives Weapon and weaponId 0 gives PoisonZone. VehicleLeave is shown as
		// Falling.
		if (killType == KillByType.Dying)
		{
			if (weaponId > 0)
			{
				killType = KillByType.Weapon;
			}
			else
			{
				killType = KillByType.PoisonZone;
			}
		}
		else if (killType == KillByType.VehicleLeave)
		{
			killType = KillByType.Falling;
		}

		//处理不同的死亡原因，不同的原因，进行不同处理
		if (killType == KillByType.Weapon
		    || killType == KillByType.Explosion)
		{
			//武器或爆炸
			if (killerPm != null)
			{
				originName = killerPm.nickname;
				originFlagSprite = UISpriteUtility.GetNationSprite(killerPm.nation);
			}
			else
			{
				originName = string.Empty;
				originFlagSprite = null;
			}

			if (victimPm != null)
			{
				targetName = victimPm.nickname;
				targetFlagSprite = UISpriteUtility.GetNationSprite(victimPm.nation);
			}
			else
			{
				targetName = string.Empty;
				targetFlagSprite = null;
			}

			// The weapon icon comes from the item's typed data, one of three item types.
			// weaponName is set from msName whenever the item exists, even if no icon branch
			// matched.
			ItemDataManager.ItemDataCtx item = ItemDataManager.instance.GetItem(weaponId);
			if (item != null)
			{
				//武器类型
				if(item.meType == ItemDataManager.E_TYPE.E_WEAPON)
				{
					CtiWeaponData weaponData = item.mData as CtiWeaponData;
					if (weaponData != null)
					{
						weaponSprite = weaponData.GetNotifyIcon();
					}
				}
				//手雷
				else if(item.meType == ItemDataManager.E_TYPE.E_GRENADE)
				{
					CtiGrenadeData grenadeData = item.mData as CtiGrenadeData;
					if (grenadeData != null)
					{
						weaponSprite = grenadeData.GetNotifyIcon();
					}
				}
				//泰坦武器
				else if(item.meType == ItemDataManager.E_TYPE.E_TITAN_WEAPON)
				{
					CtiTitanWeaponData titanWeaponData = item.mData as CtiTitanWeaponData;
					if (titanWeaponData != null)
					{
						weaponSprite = titanWeaponData.GetNotifyIcon();
					}
				}
				weaponName = item.msName;
			}
		}
		else if (killType == KillByType.VehicleCrash
		    || killType == KillByType.VehicleExplosion
		    || killType == KillByType.VehicleHit)
		{
			//交通工具
			if (killerPm != null)
			{
				originName = killerPm.nickname;
				originFlagSprite = UISpriteUtility.GetNationSprite(killerPm.nation);
			}
			else
			{
				originName = string.Empty;
				originFlagSprite = null;
			}

			if (victimPm != null)
			{
				targetName = victimPm.nickname;
				targetFlagSprite = UISpriteUtility.GetNationSprite(victimPm.nation);
			}
			else
			{
				targetName = string.Empty;
				targetFlagSprite = null;
			}

			// Vehicle kills use a fixed cause icon instead of an item icon. If weaponId resolves
			// to a TitanInfo, the titan-hit icon is chosen; otherwise the vehicle-hit icon is
			// used.
			if (killType == KillByType.VehicleExplosion)
			{
				weaponSprite = UISpriteUtility.GetDeadCauseSprite(UISpriteUtility.EDeadCause.VehicleExplo);
			}
			else
			{
				TitanInfo titanInfo;
				if (StaticDataManager.instance.getTitanInfo(weaponId, out titanInfo))
				{
					weaponSprite = UISpriteUtility.GetDeadCauseSprite(UISpriteUtility.EDeadCause.TitanHit);
				}
				else
				{
					weaponSprite = UISpriteUtility.GetDeadCauseSprite(UISpriteUtility.EDeadCause.VehicleHit);
				}
			}
			weaponName = string.Empty;
		}
		else if (victimPm != null)
		{
			originName = victimPm.nickname;
			originFlagSprite = UISpriteUtility.GetNationSprite(victimPm.nation);

			targetName = victimPm.nickname;
			targetFlagSprite = UISpriteUtility.GetNationSprite(victimPm.nation);
		}
		else
		{
			originName = string.Empty;
			originFlagSprite = null;

			targetName = string.Empty;
			targetFlagSprite = null;
		}

		int tmpIndex = (int)AdaptUtility.AdaptDeadCause(killType, isHead);
		if (tmpIndex < textIds.Length)
		{
			string format = StaticDataManager.instance.GetLocalizationText(textIds[tmpIndex]);

			// The format receives {0} killer name, {1} victim name and {2} weapon name. Which
			// placeholders appear depends on the localized template.
			notifyStr = string.Format(format, originName, targetName, weaponName);
		}
	}

	/// <summary>
	/// Only the sprite references are cleared. Names, IDs and notifyStr are overwritten by the next
	/// Adapt call.
	/// </summary>
	public override void OnRelease()
	{
		weaponSprite = null;
		originFlagSprite = null;
		targetFlagSprite = null;
	}
}
