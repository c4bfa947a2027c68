/// <summary>
/// Leaderboard sections by number of fights played; the value is the section tab index of LobbyRankPanel
/// (Field1 = Section6 ... Field6 = Section1, see AdaptUtility).
/// </summary>
public enum ERankField
{
    Field1 = 0,
    Field2 = 1,
    Field3 = 2,
    Field4 = 3,
    Field5 = 4,
    Field6 = 5,
    Count,
}
