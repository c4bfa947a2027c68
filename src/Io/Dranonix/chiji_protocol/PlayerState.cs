/*
 * Player body states as sbyte numbered from 0; PLAYER_ST_DEAD takes 0, so a default-initialized
 * value reads as dead.
 */
namespace io.dranonix.chiji_protocol
{
    public enum PlayerState : sbyte
    {
        PLAYER_ST_DEAD = 0,
        PLAYER_ST_STAND,
        PLAYER_ST_CROUCH,
        PLAYER_ST_GROVEL,
        PLAYER_ST_FALLING,
        PLAYER_ST_PARACHUTING,
        PLAYER_ST_DRIVING,
        PLAYER_ST_PASSENGER,
        PLAYER_ST_DYING,
        PLAYER_ST_SWIM,
        PLAYER_ST_REBORN,
    };
}
