/*
 * Supply kinds as sbyte numbered 11 to 13, with no member for 0.
 */
namespace io.dranonix.chiji_protocol
{
    public enum SupplyType : sbyte
    {
        BANDAGE = 11,
        FIRST_AID_PACKET = 12,
        PAIN_KILLER = 13,
    };
}
