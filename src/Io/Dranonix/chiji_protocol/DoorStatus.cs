/*
 * Door states stored as sbyte, numbered from CLOSE at 0 through SKILL_CLOSE at 5.
 */
namespace io.dranonix.chiji_protocol
{
    public enum DoorStatus : sbyte
    {
        CLOSE,
        OPEN_IN,
        OPEN_OUT,
        SKILL_OPEN_IN,
        SKILL_OPEN_OUT,
        SKILL_CLOSE,
    };
}
