/// <summary>Battle scene notices (BattleSceneNotify): poison circle countdowns and starts, battle start, titan battle result.</summary>
public enum EBattleSceneMsgType
{
    Poi60s = 0,
    Poi10s = 1,
    PoiStart = 2,
    NotSafe = 3,
    BattleStart = 4,
    HostWin = 5,
    EnemyWin = 6,
}
