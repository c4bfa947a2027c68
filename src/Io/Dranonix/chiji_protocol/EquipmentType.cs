/*
 * Equipment slots as sbyte, where 0 means no slot and worn slots run 11 to 14.
 */
namespace io.dranonix.chiji_protocol
{
    public enum EquipmentType : sbyte
    {
        NO_EQUIPMENT_SLOT = 0,
        HEAD = 11,
        BODY = 12,
        LEG = 13,
        FOOT = 14,
    };
}
