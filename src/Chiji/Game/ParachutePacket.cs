namespace Chiji.Game
{
    /// <summary>Values of the parachuting command (CtiCommoncmd.Parachute, CMD_PARACHUTING_Data.method).</summary>
    public static class ParachutePacket
    {
        public enum EParachuteStatus
        {
            /// <summary>Jump out of the airplane and open the parachute.</summary>
            OPEN = 1,
        }
    }
}
