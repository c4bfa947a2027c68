/// <summary>Kind of battle map a BattleMapConfig describes.</summary>
public enum EMapType
{
    MiniMap,
    HalfMap,
    BigMap,
}
