/*
 * Data for one weapon slot, with one pooled PackWeaponComponentCellInfo per attachment slot. This
 * info creates those children in Init and releases them in OnRelease.
 */
using Chiji.Game.Weapon;
using io.dranonix.chiji_protocol;
using System.Collections.Generic;

public class PackWeaponCellInfo : PackBaseCellInfo
{
    public int weaponSlot;
    public Dictionary<int, List<CtiWeaponComponentData>> componentDataMap;
    public PackWeaponComponentCellInfo[] componentInfos = new PackWeaponComponentCellInfo[5];

    /// <summary>
    /// Fetches five child infos for the same slot, then resets to the empty state through
    /// Adapt(null), so rid starts at -1.
    /// </summary>
    public void Init(int weaponSlot)
    {
        this.weaponSlot = weaponSlot;
        for (int i = 0; i < componentInfos.Length; ++i)
        {
            componentInfos[i] = SmartReferencePool.instance.Fetch<PackWeaponComponentCellInfo>();
            componentInfos[i].Init(weaponSlot);
        }
        Adapt(null);
    }

    /// <summary>
    /// A combat weapon sets rid, name (empty without weapon data) and item type. A hot weapon also
    /// takes the attachment map and fills each child from the component in the matching slot.
    /// Anything else, including null, sets rid to -1 and clears every child.
    /// </summary>
    public void Adapt(ItemEntity data)
    {
        if(data is CtiBaseCombatWeapon)
        {
            CtiBaseCombatWeapon combatWeapon = data as CtiBaseCombatWeapon;
            CtiWeaponData weaponData = combatWeapon.WeaponData;
            rid = combatWeapon.Rid;
            name = weaponData != null ? weaponData.msName : string.Empty;
            itemType = combatWeapon.GetItemType();
            if(data is CtiBaseHotWeapon)
            {
                CtiBaseHotWeapon hotWeapon = data as CtiBaseHotWeapon;
                componentDataMap = hotWeapon.WeaponData.mWeaponComponentData;
                for (int i = 0; i < componentInfos.Length; ++i)
                {
                    componentInfos[i].Adapt(hotWeapon.GetWeaponComponent(AdaptUtility.AdaptWeaponComponentSlotType((EWeaponComponentSlotType)i)));
                }
            }
        }
        else
        {
            rid = -1;
            name = string.Empty;
            for (int i = 0; i < componentInfos.Length; ++i)
            {
                componentInfos[i].Adapt(null);
            }
        }
    }

    /// <summary>
    /// Child infos go back to the pool before the base release.
    /// </summary>
    public override void OnRelease()
    {
        for (int i = 0; i < componentInfos.Length; ++i)
        {
            componentInfos[i].Release();
        }
        base.OnRelease();
    }
}
