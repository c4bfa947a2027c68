/*
 * Reload styles as sbyte, where USE_AMMO is 0 and ONE_BY_ONE is 1.
 */
namespace io.dranonix.chiji_protocol
{
    public enum ReloadMethod : sbyte
    {
        USE_AMMO,
        ONE_BY_ONE,
    };
}
