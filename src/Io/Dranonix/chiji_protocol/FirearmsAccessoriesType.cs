/*
 * Accessory slots as sbyte, where 0 means no slot and accessory kinds take 11 through 15.
 */
namespace io.dranonix.chiji_protocol
{
    public enum FirearmsAccessoriesType : sbyte
    {
        NO_FirearmsAccessories_SLOT = 0,
        MUZZLE = 11,
        BUTTSTOCK = 12,
        SIGHT = 13,
        MAZAZINE = 14,
        GRIP = 15,
    };
}
