/*
 * Weapon slot whose Unmount never returns the weapon: any mounted weapon is told to Drop with
 * Vector3.zero and null comes back. All other behaviour is the base slot's. It is the fifth slot
 * in CreateWeaponSystem.
 */
using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using UnityEngine;

namespace Chiji.Game.Player
{
    /// <summary>
    /// 装备固定槽，无法卸载任何的武器。
    /// </summary>
    public class CtiFixedEntityWeaponSlot : EntityWeaponSlot
    {
        public CtiFixedEntityWeaponSlot(ESlotType slotT, int firearmType = -1): base(slotT, firearmType) { }

        public override CtiBaseCombatWeapon Unmount()
        {
            // 直接丢在地上。
            if (AnyWeaponRef != null)
                AnyWeaponRef.Drop(Vector3.zero);
            return null;
        }

        public static EntityWeaponSlot Create(ESlotType slotT, int firearmType)
        {
            return new CtiFixedEntityWeaponSlot(slotT, firearmType);
        }
    }
}
