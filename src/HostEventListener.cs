/*
 * Turns the host player's state into on/off widget flags by broadcasting Battle_Widget_HideFlag
 * with an integer flag and a bool. Local events and proxy-model update events route to one of four
 * Broadcast methods; proxy events are filtered to the host by comparing their first value with the
 * host player ID. Player state is exclusive: one flag among plane, titan, driving, riding and body
 * states is on at a time, and the previous one is turned off through preHideFlag. Weapon,
 * parachute and skill flags are sent as independent bools. Init and UnInit must be paired so
 * handlers are not left attached.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using System;
using System.Runtime.CompilerServices;

public class HostEventListener
{
	/// <summary>
	/// Skill ID that turns on widget flag 28 in BroadCastSkillMode.
	/// </summary>
	private const int AimSkillId = 30005;

	/// <summary>
	/// Player-state flag turned on most recently; Count means none is on yet, so nothing needs
	/// switching off.
	/// </summary>
	private EHideFlagType preHideFlag = global::EHideFlagType.Count;

	public void Init()
	{
		Singleton<EventManager>.instance.RegisterListener(EventID.Battle_Start, new Action(this.OnBattleStart));
		Singleton<EventManager>.instance.RegisterListener(EventID.HostActor_Parachute_End, new Action(this.OnHostActorParachuteEnd));
		Singleton<EventManager>.instance.RegisterListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, new Action<int, int, bool>(this.OnTitanStateChanged));
		Singleton<EventManager>.instance.RegisterListener<bool, int>(EventID.HostActor_VehicleState_Update, new Action<bool, int>(this.OnHostActorVehicleStateChanged));
		Singleton<EventManager>.instance.RegisterListener<int, int>(EventID.Actor_PlayerState_Changed, new Action<int, int>(this.OnPlayerStateChanged));
		// Two proxy events feed player state and six feed the active weapon; each handler filters
		// to the host.
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22033].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnPlayerStateUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnPlayerStateUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22014].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22015].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22018].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22017].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22020].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22022].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22076].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnAllowParaUpdate);
	}

	public void UnInit()
	{
		// Detaches with new but equal delegates, which remove the ones attached in Init.
		Singleton<EventManager>.instance.RemoveListener(EventID.Battle_Start, new Action(this.OnBattleStart));
		Singleton<EventManager>.instance.RemoveListener(EventID.HostActor_Parachute_End, new Action(this.OnHostActorParachuteEnd));
		Singleton<EventManager>.instance.RemoveListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, new Action<int, int, bool>(this.OnTitanStateChanged));
		Singleton<EventManager>.instance.RemoveListener<bool, int>(EventID.HostActor_VehicleState_Update, new Action<bool, int>(this.OnHostActorVehicleStateChanged));
		Singleton<EventManager>.instance.RemoveListener<int, int>(EventID.Actor_PlayerState_Changed, new Action<int, int>(this.OnPlayerStateChanged));
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22033].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnPlayerStateUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22010].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnPlayerStateUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22014].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22015].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22018].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22017].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22020].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22022].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponUpdate);
		Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22076].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnAllowParaUpdate);
	}

	private void OnTitanStateChanged(int playerId, int titanId, bool flag)
	{
		this.BroadCastHostPlayerState();
	}

	private void OnHostActorVehicleStateChanged(bool isTitan, int state)
	{
		this.BroadCastHostPlayerState();
	}

	private void OnPlayerStateChanged(int playerId, int playerState)
	{
		if (playerId == Singleton<CtiPlayerManager>.instance.HostPlayerID)
		{
			this.BroadCastHostPlayerState();
		}
	}

	private void OnBattleStart()
	{
		// Flag 17 is raised only for teams of more than one member; this method only ever raises
		// it.
		if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Count > 1)
		{
			Singleton<EventManager>.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, 17, true);
		}
		// Sends every flag once so widgets match the host at battle start, before any change event
		// arrives.
		this.BroadCastSkillMode();
		this.BroadCastHostPlayerState();
		this.BroadCastHostWeaponState();
		this.BroadCastCanParachute();
	}

	private void OnPlayerStateUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		// The first value of the update is treated as a player ID; updates for other players are
		// ignored.
		if (bubbleevent.curs[0] == Singleton<CtiPlayerManager>.instance.HostPlayerID)
		{
			this.BroadCastHostPlayerState();
		}
	}

	private void OnWeaponUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		if (bubbleevent.curs[0] == Singleton<CtiPlayerManager>.instance.HostPlayerID)
		{
			this.BroadCastHostWeaponState();
		}
	}

	private void OnAllowParaUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		this.BroadCastCanParachute();
	}

	/// <summary>
	/// Picks one player-state flag in priority order: in the plane, then any action point (titan,
	/// steering, other ride), then the body state. It sends the flag only when one was found.
	/// </summary>
	private void BroadCastHostPlayerState()
	{
		CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(Singleton<CtiPlayerManager>.instance.HostPlayerID);
		RemoteFightPlayerPM remoteFightPlayerPM;
		if (CtiUtility.IsPlayerValid(player))
		{
			if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(Singleton<CtiPlayerManager>.instance.HostPlayerID, out remoteFightPlayerPM))
			{
				EHideFlagType ehideFlagType = EHideFlagType.Count;
				// gameStatus 0 counts as still in the plane, except in titan mode, where the
				// checks below decide.
				if (remoteFightPlayerPM.gameStatus == 0 && !CtiUtility.IsTitanMode())
				{
					ehideFlagType = EHideFlagType.HostActor_InPlane;
				}
				else
				{
					ActionPoint actionPoint = (player.entityActivity as CtiAbstractActivity).ActionPointer();
					if (actionPoint != null)
					{
						// An action point owned by an actor entity means riding a titan, which
						// outranks the steer type.
						ActorEntityWrapper actorEntityWrapper = actionPoint.Owner as ActorEntityWrapper;
						if (actorEntityWrapper != null)
						{
							ehideFlagType = EHideFlagType.HostActor_InTitan;
						}
						else if (actionPoint.m_ActionType == ActionPoint.Action_Type.E_Vehicle_Steer)
						{
							ehideFlagType = EHideFlagType.HostActor_Driving;
						}
						else
						{
							ehideFlagType = EHideFlagType.HostActor_GetOn;
						}
					}
					else if (player.playerEntity != null)
					{
						// States not listed leave the flag at Count.
						switch (player.playerEntity.playerState)
						{
						case EPlayerState.E_PLAYER_ST_REBORN:
							ehideFlagType = EHideFlagType.HostActor_Dead;
							break;
						case EPlayerState.E_PLAYER_ST_DEAD:
							ehideFlagType = EHideFlagType.HostActor_Dead;
							break;
						case EPlayerState.E_PLAYER_ST_DYING:
							ehideFlagType = EHideFlagType.HostActor_Dying;
							break;
						case EPlayerState.E_PLAYER_ST_STAND:
							ehideFlagType = EHideFlagType.HostActor_Stand;
							break;
						case EPlayerState.E_PLAYER_ST_CROUCH:
							ehideFlagType = EHideFlagType.HostActor_Crouch;
							break;
						case EPlayerState.E_PLAYER_ST_GROVEL:
							ehideFlagType = EHideFlagType.HostActor_Grovel;
							break;
						case EPlayerState.E_PLAYER_ST_PARACHUTING:
							ehideFlagType = EHideFlagType.HostActor_Parachuting;
							break;
						case EPlayerState.E_PLAYER_ST_SWIM:
							ehideFlagType = EHideFlagType.HostActor_Swim;
							break;
						}
					}
				}
				// With no flag found, nothing is sent and the previous flag stays on. Otherwise
				// the old flag is switched off before the new one is switched on, so moving from
				// Stand to Crouch sends Stand false, then Crouch true.
				if (ehideFlagType != global::EHideFlagType.Count)
				{
					if (this.preHideFlag != global::EHideFlagType.Count)
					{
						Singleton<EventManager>.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, (int)this.preHideFlag, false);
					}
					Singleton<EventManager>.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, (int)ehideFlagType, true);
					this.preHideFlag = ehideFlagType;
				}
			}
		}
	}

	private void OnHostActorParachuteEnd()
	{
	}

	/// <summary>
	/// Derives four flags from the host's active weapon slot: 9 for a weapon or grenade, 10 for a
	/// weapon, 11 for a grenade, 14 for a weapon with a sight. They stay false when the slot is
	/// empty or the item is unknown, but they are sent only if the host has a remote player entry.
	/// </summary>
	private void BroadCastHostWeaponState()
	{
		bool flag = false;
		bool flag2 = false;
		bool flag3 = false;
		bool flag4 = false;
		RemoteFightPlayerPM remoteFightPlayerPM;
		if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(Singleton<CtiPlayerManager>.instance.HostPlayerID, out remoteFightPlayerPM))
		{
			WeaponPM weaponPM;
			if (remoteFightPlayerPM.weaponSlot.TryGetValue(remoteFightPlayerPM.activeWeaponSlot, out weaponPM) && weaponPM != null)
			{
				ItemDataManager.ItemDataCtx item = Singleton<ItemDataManager>.instance.GetItem(weaponPM.rid);
				if (item != null)
				{
					flag2 = (item.meType == ItemDataManager.E_TYPE.E_WEAPON);
					flag3 = (item.meType == ItemDataManager.E_TYPE.E_GRENADE);
					flag = (flag2 || flag3);
					if (flag2)
					{
						WeaponAccessoriesPM weaponAccessoriesPM;
						// A sight counts if accessory slot 13 holds an item with a positive rid,
						// or else if the live weapon entity reports one.
						flag4 = (weaponPM.slots.TryGetValue(13, out weaponAccessoriesPM) && weaponAccessoriesPM != null && weaponAccessoriesPM.rid > 0);
						if (!flag4)
						{
							CtiBaseHotWeapon ctiBaseHotWeapon = Singleton<ItemDataManager>.instance.GetItemEntity(weaponPM.uid) as CtiBaseHotWeapon;
							flag4 = (ctiBaseHotWeapon != null && ctiBaseHotWeapon.HasSight());
						}
					}
				}
			}
			Singleton<EventManager>.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, 9, flag);
			Singleton<EventManager>.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, 10, flag2);
			Singleton<EventManager>.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, 11, flag3);
			Singleton<EventManager>.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, 14, flag4);
		}
	}

	private void BroadCastCanParachute()
	{
		// Flag 26 mirrors the server's allowParachute value on every call.
		bool allowParachute = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().allowParachute;
		Singleton<EventManager>.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, 26, allowParachute);
	}

	private void BroadCastSkillMode()
	{
		// Without a valid host, no skill flag is sent.
		if (!CtiUtility.IsHostPlayerValid())
		{
			return;
		}
		int skillID = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.skillModule.GetSkillID();
		// Flag 28 is on only when the host's skill ID equals AimSkillId.
		Singleton<EventManager>.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, 28, skillID == 30005);
	}
}
