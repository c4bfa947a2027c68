/*
 * Motion flags as separate int bits, 1 and 2, so both set together give 3.
 */
namespace io.dranonix.chiji_protocol
{
    public enum PlayerMotionState
    {
        PLAYER_MS_AIM = 1 << 0,
        PLAYER_MS_MOVEMENT = 1 << 1,
    };
}
