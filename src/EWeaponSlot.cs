/// <summary>The two gun slots of a player's weapon module, by slot index (the same numbers as WeaponSlotType.SLOT1/SLOT2; 0 = no slot).</summary>
public enum EWeaponSlot
{
    Primary = 1,
    Secondary = 2,
}
