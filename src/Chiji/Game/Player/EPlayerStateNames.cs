namespace Chiji.Game.Player
{
    // Other spellings of player-state members that some views use.

    public static class EPlayerFightState
    {
        public const EPlayerState Dead = EPlayerState.E_PLAYER_ST_DEAD;
    }

    public static class EnumPlayerState
    {
        /// <summary>Still in the airplane.</summary>
        public const EPlayerGameState E_PLAYER_STATE_FLY = EPlayerGameState.E_PLAYER_GS_NOT_SPAWNED;
    }

    public static class CtiGameState
    {
        /// <summary>Still in the airplane.</summary>
        public const EPlayerGameState Airplane = EPlayerGameState.E_PLAYER_GS_NOT_SPAWNED;
        /// <summary>Still in the airplane, approaching the map.</summary>
        public const EPlayerGameState e_Start_Approach = EPlayerGameState.E_PLAYER_GS_NOT_SPAWNED;
    }
}

namespace Chiji
{
    public static class ECombatEntityState
    {
        public const Game.Player.EPlayerState Dead = Game.Player.EPlayerState.E_PLAYER_ST_DEAD;
    }
}
