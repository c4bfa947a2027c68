/// <summary>The accessory slots of a gun, by cell index of the backpack's weapon cell (mapped to the protocol's FirearmsAccessoriesType by AdaptUtility).</summary>
public enum EWeaponComponentSlotType
{
    MUZZLE = 0,
    SIGHT = 1,
    GRIP = 2,
    BUTTSTOCK = 3,
    MAZAZINE = 4,
    Count,
}
