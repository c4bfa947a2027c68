/*
 * Maps an ETitanSceneMsgType value to a localization key and stores the looked-up text in
 * notifyStr.
 */
using Chiji;
using Chiji.Game.Data;

public class BattleTitanSceneNotifyInfo : NotifyCellInfo
{
  private const int TitanReadyStrId = 100001;
  private const int TitanSummonStrId = 100002;
  private const int HostWinStrId = 100007;
  private const int EnemyWinStrId = 100006;

  public void Adapt(int notifyType)
  {
    // A type matching no case falls through with key 0.
    int idKey = 0;
    switch ((ETitanSceneMsgType) notifyType)
    {
      case ETitanSceneMsgType.TitanReady:
        idKey = 100001;
        break;
      case ETitanSceneMsgType.TitanSummon:
        idKey = 100002;
        break;
      case ETitanSceneMsgType.HostWin:
        idKey = 100007;
        break;
      case ETitanSceneMsgType.EnemyWin:
        idKey = 100006;
        break;
    }
    this.notifyStr = StaticDataManager.instance.GetLocalizationText(idKey);
  }
}
