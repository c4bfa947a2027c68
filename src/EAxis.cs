/// <summary>Which edge of the battle map a scale ruler runs along: the horizontal one (columns) or the vertical one (rows).</summary>
public enum EAxis
{
    Horizontal,
    Vertical,
}
