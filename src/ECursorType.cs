/// <summary>Teammate cursor kinds on the battle map (BattleMap_CursorType_Changed: 1 = flee, 2 = follow).</summary>
public enum ECursorType
{
    CT_MOVE = 0,
    CT_SEARCH = 1,
    CT_ATTACK = 2,
}
