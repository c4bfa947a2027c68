/// <summary>Leaderboard ranking kinds; the value is the rank-type tab index of LobbyRankPanel.</summary>
public enum ERankType
{
    Kill = 0,
    Win = 1,
    Count,
}
