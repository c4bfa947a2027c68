/// <summary>The four weapon slots of a player, in the protocol's order (SLOT1..SLOT4, mapped by AdaptUtility); index 0 is SLOT1 (callers use (int)slot + 1 as the slot number).</summary>
public enum EWeaponSlotType
{
    HotWeapon1 = 0,
    HotWeapon2 = 1,
    Melee = 2,
    Grenade = 3,
    Count,
}
