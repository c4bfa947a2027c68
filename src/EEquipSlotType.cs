/// <summary>The equipment slots of a player, by cell index of the backpack's equipment widget (mapped to the protocol's EquipmentType HEAD..FOOT by AdaptUtility).</summary>
public enum EEquipSlotType
{
    Head = 0,
    Body = 1,
    Leg = 2,
    Foot = 3,
    Count,
    E_EquipmentSlot_Max = Count,
}
