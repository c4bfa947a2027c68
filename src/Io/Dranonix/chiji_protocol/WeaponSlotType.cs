/*
 * Weapon slots as sbyte, where 0 means no slot and SLOT1 to SLOT4 equal 1 to 4.
 */
namespace io.dranonix.chiji_protocol
{
    public enum WeaponSlotType : sbyte
    {
        NO_WEAPON_SLOT = 0,
        SLOT1 = 1,
        SLOT2 = 2,
        SLOT3 = 3,
        SLOT4 = 4,
    };
}
