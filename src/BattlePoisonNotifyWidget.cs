/*
 * Turns poison-circle events, generic scene notifications and titan-mode match results into
 * BattlePoisonNotifyInfo messages. Every path goes through OnSceneMsgNotify with an int type that
 * BattlePoisonNotifyInfo.Adapt casts to EBattleSceneMsgType. At a titan match end it also
 * broadcasts BattleTitanSceneNotify, which BattleTitanSceneNotifyWidget shows as a second message.
 */
using Chiji.cache.proxy_model;
using Chiji;
using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using System;
using UnityEngine;

public class BattlePoisonNotifyWidget : NotifyWidget<BattlePoisonNotifyCell, BattlePoisonNotifyInfo>
{
  protected override void RegisterListener()
  {
    EventManager.instance.RegisterListener<int>(EventID.BattleSceneNotify, new Action<int>(this.OnSceneMsgNotify));
    EventManager.instance.RegisterListener<bool, float>(EventID.AreaCircle_Poison_StartFlagUpdate, new Action<bool, float>(this.OnAreaCirclePoisonStartFlagUpdate));
    EventManager.instance.RegisterListener<AreaCircle, AreaCircle>(EventID.AreaCircle_Poison_Update, new Action<AreaCircle, AreaCircle>(this.OnAreaCirclePoisonUpdate));
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22073].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnSceneStatusUpdate);
  }

  protected override void RemoveListener()
  {
    EventManager.instance.RemoveListener<int>(EventID.BattleSceneNotify, new Action<int>(this.OnSceneMsgNotify));
    EventManager.instance.RemoveListener<bool, float>(EventID.AreaCircle_Poison_StartFlagUpdate, new Action<bool, float>(this.OnAreaCirclePoisonStartFlagUpdate));
    EventManager.instance.RemoveListener<AreaCircle, AreaCircle>(EventID.AreaCircle_Poison_Update, new Action<AreaCircle, AreaCircle>(this.OnAreaCirclePoisonUpdate));
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22073].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnSceneStatusUpdate);
  }

  /// <summary>
  /// Acts only in titan mode when sceneStatus is 3. The host team winning takes the first branch;
  /// any other winning team takes the second. It stops silently if the host is missing from
  /// remotePlayers.
  /// </summary>
  private void OnSceneStatusUpdate(ProxyModelUpdateEvent bubbleevent)
  {
    if (!CtiUtility.IsTitanMode() || ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().sceneStatus != 3)
      return;
    int winTeam = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().winTeam;
    RemoteFightPlayerPM player;
    if (!ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out player))
      return;
    if (winTeam == player.myTeamIndex)
    {
      this.OnSceneMsgNotify(7);
      EventManager.instance.BroadCast<int>(EventID.BattleTitanSceneNotify, 2);
    }
    else
    {
      this.OnSceneMsgNotify(8);
      EventManager.instance.BroadCast<int>(EventID.BattleTitanSceneNotify, 3);
    }
  }

  private void OnSceneMsgNotify(int msgType)
  {
    BattlePoisonNotifyInfo info = SmartReferencePool.instance.Fetch<BattlePoisonNotifyInfo>(32, 4);
    info.Adapt(msgType);
    this.AddInfo(info);
  }

  /// <summary>
  /// Only the start of poison is announced; a false flag is ignored.
  /// </summary>
  private void OnAreaCirclePoisonStartFlagUpdate(bool startFlag, float time)
  {
    if (!startFlag)
      return;
    this.OnSceneMsgNotify(2);
  }

  /// <summary>
  /// Compares the camera target's x/z position with circle s using squared distances to avoid a
  /// square root. With a center at (0,0) and radius 10, a target at (6,8) gives 100 ≤ 100 and no
  /// notice, while (9,8) gives 145 and triggers the not-safe message.
  /// </summary>
  private void OnAreaCirclePoisonUpdate(AreaCircle p, AreaCircle s)
  {
    Vector3 position = Singleton<CameraSystem>.instance.battleCamera.AttachedTarget.transform.position;
    if (((s.position - new Vector2(position.x, position.z)).sqrMagnitude <= s.radius * s.radius))
      return;
    this.OnSceneMsgNotify(3);
  }
}
