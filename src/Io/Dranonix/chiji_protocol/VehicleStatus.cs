/*
 * Vehicle condition as sbyte, NOT_DRIVEN at 0 through DESTROYED at 3.
 */
namespace io.dranonix.chiji_protocol
{
    public enum VehicleStatus : sbyte
    {
        NOT_DRIVEN,
        IN_DRIVEN,
        BROKEN,
        DESTROYED,
    };
}
