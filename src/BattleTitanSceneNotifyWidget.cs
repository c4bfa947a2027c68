/*
 * Shows titan scene messages broadcast on BattleTitanSceneNotify, including the match-result ones
 * raised by BattlePoisonNotifyWidget, through pooled BattleTitanSceneNotifyInfo objects.
 */
using Chiji.Gameplay.Utilities;
using System;

public class BattleTitanSceneNotifyWidget : NotifyWidget<SimpleNotifyCell, BattleTitanSceneNotifyInfo>
{
  protected override void RegisterListener()
  {
    EventManager.instance.RegisterListener<int>(EventID.BattleTitanSceneNotify, new Action<int>(this.OnTitanSceneNotify));
  }

  protected override void RemoveListener()
  {
    EventManager.instance.RemoveListener<int>(EventID.BattleTitanSceneNotify, new Action<int>(this.OnTitanSceneNotify));
  }

  private void OnTitanSceneNotify(int notifyType)
  {
    BattleTitanSceneNotifyInfo info = SmartReferencePool.instance.Fetch<BattleTitanSceneNotifyInfo>(32, 4);
    info.Adapt(notifyType);
    this.AddInfo(info);
  }
}
