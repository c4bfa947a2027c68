/*
 * Maps a scene message type to a localization key and a background flag, then stores the looked-up
 * text in notifyStr for BattlePoisonNotifyCell to display.
 */
using Chiji;
using Chiji.Game.Data;

public class BattlePoisonNotifyInfo : NotifyCellInfo
{
  private const int poi60sId = 16023;
  private const int poi10sId = 16024;
  private const int poiStartId = 16025;
  private const int notSafeId = 16026;
  private const int battleStartId = 100000;
  private const int hostWinId = 16135;
  private const int enemyWinId = 16136;
  public bool showBg;

  public void Adapt(int msgType)
  {
    // A type matching no case leaves the key at 0 and keeps whatever showBg value this pooled
    // object already had.
    int idKey = 0;
    switch ((EBattleSceneMsgType) msgType)
    {
      case EBattleSceneMsgType.Poi10s:
        idKey = 16024;
        this.showBg = true;
        break;
      case EBattleSceneMsgType.Poi60s:
        idKey = 16023;
        this.showBg = true;
        break;
      case EBattleSceneMsgType.PoiStart:
        idKey = 16025;
        this.showBg = true;
        break;
      // NotSafe is the only case shown without the danger background.
      case EBattleSceneMsgType.NotSafe:
        idKey = 16026;
        this.showBg = false;
        break;
      case EBattleSceneMsgType.BattleStart:
        idKey = 100000;
        this.showBg = true;
        break;
      case EBattleSceneMsgType.HostWin:
        idKey = 16135;
        this.showBg = true;
        break;
      case EBattleSceneMsgType.EnemyWin:
        idKey = 16136;
        this.showBg = true;
        break;
    }
    this.notifyStr = StaticDataManager.instance.GetLocalizationText(idKey);
  }
}
