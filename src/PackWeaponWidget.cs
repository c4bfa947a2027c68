/*
 * Shows the host player's weapon slots as PackWeaponCells and refreshes them whenever the host's
 * weapons or attachments change.
 */
using Chiji.Game.Entity;
using Chiji.Gameplay.UI;
using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;
using Chiji.Util;
using UnityEngine;

public class PackWeaponWidget : UIComponent
{
    public enum EWidget
    {
        HotWeaponSlot_1 = 0,
        HotWeaponSlot_2 = 1,
        Melee = 2,
        Grenade = 3,
        Count = 4,
    }

    /// <summary>
    /// Sized by EWidget.Count, so it holds four cells.
    /// </summary>
    private PackWeaponCell[] cells = new PackWeaponCell[(int)EWidget.Count];

    /// <summary>
    /// Creates one cell per inventory child. The cell at index i gets weapon slot i+1 and starts
    /// empty.
    /// </summary>
    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        for (int i = 0; i < inventory.Count; ++i)
        {
            PackWeaponCell cell = inventory.Get(i).AddComponent<PackWeaponCell>();
            cell.Initialize(m_window, i + 1);
            cell.SetWeapon(null);
            cells[i] = cell;
        }
        RefreshPanel();
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.HostActor_Weapon_Update, RefreshPanel);
        EventManager.instance.RegisterListener(EventID.HostActor_WeaponComponent_Update, RefreshPanel);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.HostActor_Weapon_Update, RefreshPanel);
        EventManager.instance.RemoveListener(EventID.HostActor_WeaponComponent_Update, RefreshPanel);
    }

    /// <summary>
    /// Nothing happens while the host player is invalid. Weapon slots start at 1, so slot i is
    /// shown by cells[i-1]; slot 1, for example, goes to the first cell. A slot without a weapon
    /// resets its cell to empty.
    /// </summary>
    private void RefreshPanel()
    {
        if (!CtiUtility.IsHostPlayerValid())
        {
            return;
        }
        CtiAbstractWeaponSystem weaponSystem = CtiPlayerManager.instance.HostPlayer.playerEntity.WeaponModule;
        for (int i = 1; i < weaponSystem.WeaponSlotCount; ++i)
        {
            Chiji.Game.Weapon.CtiBaseCombatWeapon combatWeapon = null;
            if (weaponSystem.GetWeapon(i, out combatWeapon))
            {
                cells[i - 1].SetWeapon(combatWeapon);
            }
            else
            {
                cells[i - 1].SetWeapon(null);
            }
        }
    }
}
