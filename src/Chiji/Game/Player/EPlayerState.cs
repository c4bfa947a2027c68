namespace Chiji.Game.Player
{
    /// <summary>
    /// Body state of a player. The first values are those of io.dranonix.chiji_protocol.PlayerState, because the
    /// proxy models' playerState ints are cast to this enum; the client-only states follow.
    /// </summary>
    public enum EPlayerState
    {
        E_PLAYER_ST_NONE = -1,
        E_PLAYER_ST_DEAD = io.dranonix.chiji_protocol.PlayerState.PLAYER_ST_DEAD,
        E_PLAYER_ST_STAND = io.dranonix.chiji_protocol.PlayerState.PLAYER_ST_STAND,
        E_PLAYER_ST_CROUCH = io.dranonix.chiji_protocol.PlayerState.PLAYER_ST_CROUCH,
        E_PLAYER_ST_GROVEL = io.dranonix.chiji_protocol.PlayerState.PLAYER_ST_GROVEL,
        E_PLAYER_ST_FALLING = io.dranonix.chiji_protocol.PlayerState.PLAYER_ST_FALLING,
        E_PLAYER_ST_PARACHUTING = io.dranonix.chiji_protocol.PlayerState.PLAYER_ST_PARACHUTING,
        E_PLAYER_ST_DRIVING = io.dranonix.chiji_protocol.PlayerState.PLAYER_ST_DRIVING,
        E_PLAYER_ST_PASSENGER = io.dranonix.chiji_protocol.PlayerState.PLAYER_ST_PASSENGER,
        E_PLAYER_ST_DYING = io.dranonix.chiji_protocol.PlayerState.PLAYER_ST_DYING,
        E_PLAYER_ST_SWIM = io.dranonix.chiji_protocol.PlayerState.PLAYER_ST_SWIM,
        E_PLAYER_ST_REBORN = io.dranonix.chiji_protocol.PlayerState.PLAYER_ST_REBORN,
        /// <summary>Out of the world (still in the airplane, or waiting to be placed).</summary>
        E_PLAYER_ST_IDLE,
        /// <summary>Seated in a titan: the titan moves, the body does not.</summary>
        E_PLAYER_ST_IN2DS,
        /// <summary>Cannot be hurt nor act (spawn protection).</summary>
        E_PLAYER_ST_IMMORTAL,
    }

    /// <summary>Where a player is in the match (proxy model gameStatus).</summary>
    public enum EPlayerGameState
    {
        e_PGAME_STATUS_NULL = 0,
        E_PLAYER_GS_NOT_SPAWNED = 1,
        e_PGAME_STATUS_GIVEUP = 2,
        E_PLAYER_GS_IN_GAME = 4,
        E_GAME_PLAYER_ST_DEATH_DESTROY = 5,
    }

    /// <summary>State of a vehicle's body.</summary>
    public enum EVehicleState
    {
        E_VEHICLE_ST_NONE = 0,
        E_VEHICLE_ST_BROKEN,
        E_VEHICLE_ST_DSTROYED,
    }
}
