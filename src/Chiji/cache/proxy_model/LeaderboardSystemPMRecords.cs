using Io.Dranonix.ChijiProtocol.Pb;

namespace Chiji.cache.proxy_model
{
    /// <summary>
    /// Proxy-model record: one leaderboard of LeaderboardSystemPM.leaderboards, keyed by uid (LeaderboardType * 10 + LeaderboardSectionType).
    /// </summary>
    public class LeaderboardPM
    {
        public int uid;
        public Leaderboard_MD5_DTO leaderboardMD5;
        public LeaderboardDTO leaderboardData;
    }
}
