/*
 * Shows the ammo for one weapon slot of the host player: the ammo item's name, the loaded rounds
 * and a maximum. SetWeapon stores the slot and calls RefreshWidget, which sets the name and the
 * widget's visibility. RefreshWidget also runs on each host weapon update event. Update recomputes
 * both counts every frame and reads the loaded count from the fight scene proxy model for the
 * host's entity uid, not from the weapon object. Both paths return early while the host player is
 * not valid.
 */
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Util;
using UnityEngine;
using UnityEngine.UI;

public class PackAmmoWidget : UIComponent
{
    /// <summary>
    /// Values are indexes into the GameObjectInventory on this object, so their order must match
    /// the inventory's slot order.
    /// </summary>
    private enum EWidget
    {
        NameText,
        CurCountText,
        MaxCountText,
    }

    private Text nameText;
    private Text curCountText;
    private Text maxCountText;

    //当前武器槽位
    private int weaponSlot;

    protected override bool Init()
    {
        GameObjectInventory inv = GetComponent<GameObjectInventory>();
        nameText = inv.GetComponent<Text>((int) EWidget.NameText, false);
        curCountText = inv.GetComponent<Text>((int) EWidget.CurCountText, false);
        maxCountText = inv.GetComponent<Text>((int) EWidget.MaxCountText, false);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.HostActor_Weapon_Update, OnWeaponUpdate);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.HostActor_Weapon_Update, OnWeaponUpdate);
    }

    private void OnWeaponUpdate()
    {
        RefreshWidget();
    }

    public void SetWeapon(int index)
    {
        weaponSlot = index;
        RefreshWidget();
    }

    private void RefreshWidget()
    {
        if (!CtiUtility.IsHostPlayerValid()) return;
        var player = CtiPlayerManager.instance.HostPlayer.playerEntity;
        CtiAbstractWeaponSystem psWS = player.WeaponModule;
        CtiBaseCombatWeapon weapon;
        // An empty slot hides the widget. A slot holding a weapon that is not a CtiBaseHotWeapon
        // leaves both visibility and the name unchanged.
        if (psWS.GetWeapon(weaponSlot, out weapon))
        {
            var cur = weapon as CtiBaseHotWeapon;
            if (cur != null)
            {
                // The weapon's first ammo type, cast to sbyte, keys the bullet-type-to-item-id
                // table. The resulting item supplies the name, and a missing item keeps the
                // previous text.
                int weaponID = ItemDataManager.instance.mBulletType2Rid[(sbyte) cur.WeaponData.meAmmo1Type];
                var itemData = ItemDataManager.instance.GetItem(weaponID);
                if (itemData != null)
                    nameText.text = itemData.msName;
                SetActive(true);
            }
        }
        else
        {
            SetActive(false);
        }
    }

    private void Update()
    {
        if (!CtiUtility.IsHostPlayerValid()) return;
        var player = CtiPlayerManager.instance.HostPlayer.playerEntity;
        CtiAbstractWeaponSystem weaponSystem = player.WeaponModule;
        // Both counts stay 0 and are still written out when the slot is empty, the weapon is not a
        // hot weapon, or the proxy data has no entry.
        int maxCount = 0;
        int curCount = 0;
        CtiBaseCombatWeapon weapon;

        if (weaponSystem != null && weaponSystem.GetWeapon(weaponSlot, out weapon))
        {
            var playerData = player.entityData as CtiPlayerData;
            var cur = weapon as CtiBaseHotWeapon;
            if (cur != null && playerData != null)
            {
                var wd = cur.WeaponData;
                // In Titan mode the maximum is the weapon's clip capacity. Otherwise it is how
                // much of that ammo type the player data holds.
                maxCount = CtiUtility.IsTitanMode() ? wd.miMaxClip1 : playerData.GetAmmoCount(wd.meAmmo1Type);
                var fightPlayer = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
                Chiji.cache.proxy_model.RemoteFightPlayerPM pm;
                if (null != fightPlayer)
                {
                    Chiji.cache.proxy_model.WeaponPM info;
                    // The host is looked up by entity uid among the remote players, then the slot
                    // is looked up in that player's weapon map. Any missing map or key leaves
                    // curCount at 0.
                    if (fightPlayer.remotePlayers != null &&
                        fightPlayer.remotePlayers.TryGetValue(player.entityUid, out pm) &&
                        pm.weaponSlot != null &&
                        pm.weaponSlot.TryGetValue(weaponSlot, out info))
                    {
                        curCount = info.rest_ammo;
                    }
                }
            }
        }

        // Numbers are formatted through NumericStringManager rather than ToString on each frame.
        curCountText.text = NumericStringManager.instance.GetNumber(curCount);
        maxCountText.text = NumericStringManager.instance.GetNumber(maxCount);
    }
}
