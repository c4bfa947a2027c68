/*
 * Fight error codes as sbyte, ERROR1 at 0 through ERROR6 at 5.
 */
namespace io.dranonix.chiji_protocol
{
    public enum FightErrorType : sbyte
    {
        ERROR1 = 0,
        ERROR2,
        ERROR3,
        ERROR4,
        ERROR5,
        ERROR6,
    };
}
