/// <summary>Fight modes of the leaderboard and statistics panels; the value is the fight-mode tab index.</summary>
public enum EFightMode
{
    Solo = 0,
    Team2 = 1,
    Team4 = 2,
    Count,
}
