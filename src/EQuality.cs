/// <summary>Graphics quality levels of the settings.</summary>
public enum EQuality
{
    Low,
    Middle,
    High,
    /// <summary>Second spelling of High used by the house manager.</summary>
    Heigh = High,
}
