/// <summary>Sound sources shown on the map and around the crosshair; the value indexes the widgets' pools.</summary>
public enum ESoundSignalType
{
    Foot = 0,
    Shot = 1,
    Vehicle = 2,
    Grenade = 3,
}
