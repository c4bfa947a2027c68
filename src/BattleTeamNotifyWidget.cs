/*
 * Forwards each BattleTeamNotify event (mark type, player id, extra id) into a pooled
 * BattleTeamNotifyInfo shown through SimpleNotifyCell.
 */
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using System;

public class BattleTeamNotifyWidget : NotifyWidget<SimpleNotifyCell, BattleTeamNotifyInfo>
{
  protected override void RegisterListener()
  {
    EventManager.instance.RegisterListener<int, int, int>(EventID.BattleTeamNotify, new Action<int, int, int>(this.OnTeamNotify));
  }

  protected override void RemoveListener()
  {
    EventManager.instance.RemoveListener<int, int, int>(EventID.BattleTeamNotify, new Action<int, int, int>(this.OnTeamNotify));
  }

  private void OnTeamNotify(int notifyType, int playerId, int extraId)
  {
    BattleTeamNotifyInfo info = SmartReferencePool.instance.Fetch<BattleTeamNotifyInfo>(32, 4);
    info.Adapt(notifyType, playerId, extraId);
    this.AddInfo(info);
  }
}
