/*
 * Vehicle actions as sbyte, Drive at 0 through ChangeToDriverSeat at 4.
 */
namespace io.dranonix.chiji_protocol
{
    public enum VehicleUseType : sbyte
    {
        Drive,
        Sit,
        Leave,
        ChangeSeat,
        ChangeToDriverSeat,
    };
}
