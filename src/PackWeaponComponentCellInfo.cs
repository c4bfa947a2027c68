/*
 * Data for one attachment slot of a weapon; its item type is always weapon component.
 */
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using io.dranonix.chiji_protocol;

public class PackWeaponComponentCellInfo : PackBaseCellInfo
{
    public int weaponSlot;
    public FirearmsAccessoriesType accessoriesType;

    public void Init(int weaponSlot)
    {
        this.weaponSlot = weaponSlot;
        Adapt(null);
    }

    /// <summary>
    /// A null component sets rid and uid to -1, clears the name and uses the no-slot type.
    /// Otherwise the values are copied from the component and its data.
    /// </summary>
    public void Adapt(CtiWeaponComponentBase data)
    {
        itemType = ItemDataManager.E_TYPE.E_WEAPON_COMPONENT;
        if (data == null)
        {
            rid = -1;
            uid = -1;
            name = string.Empty;
            accessoriesType = FirearmsAccessoriesType.NO_FirearmsAccessories_SLOT;
        }
        else
        {
            rid = data.miRid;
            uid = data.Uid;
            name = data.mWeaponComponentData.msName;
            accessoriesType = data.mWeaponComponentData.meType;
        }
    }
}
