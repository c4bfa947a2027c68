using Chiji.Game.Weapon;

namespace Chiji.Game.Entity
{
    /// <summary>The weapons an entity carries in its slots.</summary>
    public interface IEntityWeaponSystem
    {
        CtiBaseCombatWeapon GetCurrentWeapon();

        int GetCurrentWeaponSlotIndex();
    }
}
