/*
 * Seat availability as sbyte, with AVAILABLE 0, OCCUPIED 1 and UNAVAILABLE 2.
 */
namespace io.dranonix.chiji_protocol
{
    public enum VehicleSeatState : sbyte
    {
        AVAILABLE,
        OCCUPIED,
        UNAVAILABLE,
    };
}
