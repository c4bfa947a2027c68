/// <summary>Keys of a leaderboard entry's statistics (RankDTO.Data).</summary>
public enum EPlayerTotalStat
{
    KILLED_PLAYERS = 1,
    KILL_DEATH_RATIO = 2,
    VICTORIES = 3,
    WIN_RATE = 4,
}
