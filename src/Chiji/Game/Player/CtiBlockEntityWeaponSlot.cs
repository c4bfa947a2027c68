/*
 * Weapon slot that rejects every change: attaching a pickable object returns null, Mount fails,
 * Unmount yields nothing, and IsEmpty always answers false. CreateWeaponSystem places it at slot
 * indices 0 and 3.
 */
using Chiji.Game.Entity;
using Chiji.Game.Weapon;

namespace Chiji.Game.Player
{
    /// <summary>
    /// 装备固定槽，不能卸载任何的武器。
    /// </summary>
    public class CtiBlockEntityWeaponSlot : EntityWeaponSlot
    {
        public CtiBlockEntityWeaponSlot(ESlotType slotT, int firearmType = -1) : base(slotT, firearmType) { }

        public override ItemEntity AttachPickableObject(ItemEntity obj)
        {
            return null;
        }

        public override bool Mount(CtiBaseCombatWeapon anyWeaponRef)
        {
            return false;
        }

        public override CtiBaseCombatWeapon Unmount()
        {
            return null;
        }

        public override bool IsEmpty()
        {
            return false;
        }

        /// <summary>
        /// Factory matching the slot creator delegate.
        /// </summary>
        public static EntityWeaponSlot Create(ESlotType slotT, int firearmType)
        {
            return new CtiBlockEntityWeaponSlot(slotT, firearmType);
        }
    }
}
