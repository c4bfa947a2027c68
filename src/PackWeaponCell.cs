/*
 * Shows one weapon slot in the backpack: the weapon icon, its ammo widget and up to five
 * attachment cells. The cell owns a pooled PackWeaponCellInfo, fetched when it is initialized with
 * a slot and released on Close. SetWeapon refreshes that info from a weapon entity and pushes it
 * to the attachment cells.
 */
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using io.dranonix.chiji;

public class PackWeaponCell : PackBaseCell
{
    public PackWeaponCellInfo info;
    private PackAmmoWidget ammoWidget;
    /// <summary>
    /// One cell per attachment slot, placed at widget indices SlotStart through SlotEnd, which is 3
    /// to 7.
    /// </summary>
    private PackWeaponComponentCell[] componentCells = new PackWeaponComponentCell[5];

    private enum EWidget
    {
        SlotStart = 3,
        SlotEnd = 7,
        CountText = 8,
    }

    /// <summary>
    /// info is fetched and bound to the slot before Initialize(window), because Init reads
    /// info.weaponSlot for the ammo widget.
    /// </summary>
    public void Initialize(UIWindow window, int weaponSlot)
    {
        info = SmartReferencePool.instance.Fetch<PackWeaponCellInfo>();
        info.Init(weaponSlot);
        Initialize(window);
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        ammoWidget = inventory.AddComponent<PackAmmoWidget>((int)EWidget.CountText);
        if(ammoWidget != null)
        {
            ammoWidget.Initialize(m_window);
            ammoWidget.SetWeapon(info.weaponSlot);
        }
        for(int i = 0; i < componentCells.Length; ++i)
        {
            PackWeaponComponentCell cell = inventory.AddComponent<PackWeaponComponentCell>((int)EWidget.SlotStart + i);
            if(cell != null)
            {
                cell.Initialize(m_window);
                componentCells[i] = cell;
            }
        }
        return base.Init();
    }

    /// <summary>
    /// A rid above 0 means a weapon is present. Each attachment cell then shows only when the
    /// weapon data's map contains its slot; index 0, for example, goes through
    /// AdaptWeaponComponentSlotType to get the key. Empty slots have rid -1 and hide every
    /// attachment cell.
    /// </summary>
    public void SetWeapon(ItemEntity weapon)
    {
        info.Adapt(weapon);
        SetCell(info);
        if(info.rid > 0)
        {
            iconImage.sprite = UISpriteUtility.GetWeaponSprite(info.rid);
            for (int i = 0; i < componentCells.Length; ++i)
            {
                if(componentCells[i] != null)
                {
                    bool hasData = info.componentDataMap.ContainsKey((int)AdaptUtility.AdaptWeaponComponentSlotType((EWeaponComponentSlotType)i));
                    componentCells[i].SetActive(hasData);
                    componentCells[i].SetWeaponComponent(info.componentInfos[i]);
                }
            }
        }
        else
        {
            for (int i = 0; i < componentCells.Length; ++i)
            {
                if (componentCells[i] != null)
                {
                    componentCells[i].SetActive(false);
                }
            }
        }
    }

    public override void Close()
    {
        info.Release();
        base.Close();
    }
}
