namespace Chiji.Game
{
    /// <summary>Values carried in client events.</summary>
    public static class CtiEnumClientEvent
    {
        /// <summary>"bulletType" of ClientEventID.Player_FireBullet: how the bullet system ticks the bullet.</summary>
        public enum E_PLAYER_FIRE_BULLET_TYPE
        {
            /// <summary>A bullet fired by this client: its hits are reported.</summary>
            E_INSTANCE_BULLET = 0,
        }
    }
}
