/// <summary>Log channels that GLog can switch on and off.</summary>
public enum GLogChannel
{
    GLC_Default,
}
