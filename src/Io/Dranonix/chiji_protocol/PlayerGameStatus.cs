/*
 * Player game phases as sbyte, INIT at 0 through PVP_LOBBY at 5.
 */
namespace io.dranonix.chiji_protocol
{
    public enum PlayerGameStatus : sbyte
    {
        INIT = 0,
        LOBBY,
        MATCH,
        LOADING,
        FIGHT,
        PVP_LOBBY,
    };
}
