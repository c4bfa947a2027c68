/// <summary>
/// Whose marks a map signal widget shows: Host, the local player's team (its members' marks); Titan, the titan
/// mode's camp, which sees every player but its own team mates.
/// </summary>
public enum ECampType
{
    Host,
    Titan,
}
