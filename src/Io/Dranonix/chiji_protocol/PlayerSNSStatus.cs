/*
 * Presence status as sbyte, with ONLINE 0, BUSY 1 and OFFLINE 2.
 */
namespace io.dranonix.chiji_protocol
{
    public enum PlayerSNSStatus : sbyte
    {
        ONLINE = 0,
        BUSY,
        OFFLINE,
    };
}
