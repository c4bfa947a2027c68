/*
 * Keeps a battle grenade button's visibility in line with the grenades available, and switches to
 * the grenade slot when the button is clicked. On each grenade-changed event it collects grenade
 * item ids: the equipped grenade weapon's Rid if its clip is non-empty, otherwise each distinct
 * grenade item in the backpack with a positive count. It then broadcasts whether any were found
 * through Battle_Widget_HideFlag. A click changes weapon to the grenade slot unless the player is
 * reloading, equipping or unequipping, or that slot is already current. The weapon module is taken
 * once from the host player in Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Weapon;
using Chiji.Game.Player;
using Chiji.Game.Entity;
using Chiji.Game.Data;


public class GrenadeBtn : UIComponent
{
    private enum EWidget
    {
        Btn,
        IconImage,
    }
	private Image iconImage;
    /// <summary>
    /// Cached once in Init from the host player's entity and reused by both handlers.
    /// </summary>
    private CtiAbstractWeaponSystem weaponModule;
    /// <summary>
    /// Rebuilt from scratch on every grenade-changed event; only its count is used, in the
    /// broadcast.
    /// </summary>
    private List<int> curRidList = new List<int>();

    protected override bool Init()
    {
        UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnBtnClicked);
        CtiPlayerHandle player = CtiPlayerManager.instance.HostPlayer;
        if (player != null && player.playerEntity != null)
        {
            weaponModule = player.playerEntity.WeaponModule;
        }
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.BattleWeapon_OnGrenadeChanged, OnUpdateItems);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.BattleWeapon_OnGrenadeChanged, OnUpdateItems);
    }

    private void OnUpdateItems()
    {
        curRidList.Clear();
        CtiBaseCombatWeapon sWeapon = null;
        // The slot index is adapted from EWeaponSlotType.Grenade before the lookup; OnBtnClicked
        // uses the same conversion, so both refer to the same slot.
        weaponModule.GetWeapon((sbyte)AdaptUtility.AdaptWeaponSlotType(EWeaponSlotType.Grenade), out sWeapon);
        if (sWeapon != null && sWeapon.GetClip1() > 0)
        {
            curRidList.Add(sWeapon.Rid);
        }
        else
        {
            foreach (var kv in ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.items)
            {
                var item = kv.Value;
                if (item != null && item.rid > 0 && item.count > 0)
                {
                    var itemData = ItemDataManager.instance.GetItem(item.rid);
                    if (itemData.meType == ItemDataManager.E_TYPE.E_GRENADE && !curRidList.Contains(item.rid))
                    {
                        curRidList.Add(item.rid);
                    }
                }
            }
        }

        // Sends true when at least one grenade id was collected and false when the list is empty.
        EventManager.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, 29, curRidList.Count > 0);
    }

    private void OnBtnClicked(UIEvent e)
    {
        CtiPlayerHandle player = CtiPlayerManager.instance.HostPlayer;
        if (player == null || player.playerEntity == null || player.playerEntity.entityHandler == null)
            return;

        // Reads the top state of animator layer 1; a reload, equip or unequip in progress blocks
        // the switch so it cannot interrupt that animation.
        CtiEntityState state = player.playerEntity.entityHandler.AnimatorHandler.GetTopState(1);
        if ((state is CtiReloadState || state is CtiEquipState || state is CtiUnequipState))
            return;

        //这里需要判断手雷是否需要切出来.
        int top_slot = (sbyte)AdaptUtility.AdaptWeaponSlotType(EWeaponSlotType.Grenade);
        // A switch happens only when the grenade slot is not already the current slot; if it is
        // current, the click does nothing.
        if (top_slot != weaponModule.GetCurrentWeaponSlotIndex())
        {
            CtiCommoncmd.instance.ChangeWeapon(top_slot);
            return;
        }
    }
}
