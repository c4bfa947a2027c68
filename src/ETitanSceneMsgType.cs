/// <summary>Titan battle notices (BattleTitanSceneNotify).</summary>
public enum ETitanSceneMsgType
{
    TitanReady = 0,
    TitanSummon = 1,
    HostWin = 2,
    EnemyWin = 3,
}
