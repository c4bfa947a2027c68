/*
 * Builds a team signal line: it picks a localization key by mark type, then formats it with the
 * player's name as argument 0 and an item name as argument 1.
 */
using Chiji;
using Chiji.Game.Data;
using Chiji.Game.Player;

public class BattleTeamNotifyInfo : NotifyCellInfo
{
  public void Adapt(int notifyType, int playerId, int extraId)
  {
    // Unknown mark types, and Cursor marks whose extraId is not 1 or 2, keep key 0.
    int key = 0;
    string empty1 = string.Empty;
    string empty2 = string.Empty;
    switch ((ESignalMarkType) notifyType)
    {
      case ESignalMarkType.Alarm:
        key = 20015;
        break;
      case ESignalMarkType.Item:
        key = 20017;
        if (extraId > 0)
        {
          ItemDataManager.ItemDataCtx gameData = ItemDataManager.instance.GetItem(extraId);
          if (gameData != null)
          {
            empty2 = gameData.msName;
            break;
          }
          break;
        }
        break;
      case ESignalMarkType.Cursor:
        switch (extraId)
        {
          case 1:
            key = 20014;
            break;
          case 2:
            key = 20013;
            break;
        }
        break;
    }
    // The name stays empty when playerId is 0 or less or no player is found; string.Format still
    // runs with the empty arguments.
    if (playerId > 0)
    {
      CtiPlayerHandle player = CtiPlayerManager.instance.GetPlayer(playerId);
      if (player != null)
        empty1 = player.name;
    }
    this.notifyStr = string.Format(StaticDataManager.instance.GetLocalizationText(key), empty1, empty2);
  }
}
