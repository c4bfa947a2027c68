/*
 * Shows one fixed localized line whenever the host's kill or destroy count updates. Both strings
 * are loaded once in Init and reused for every notice. Unlike the other widgets here, it also
 * calls the base RegisterListener and RemoveListener, so whatever the base class subscribes stays
 * in effect.
 */
using Chiji;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.Network;

public class BattleTitanKillNotifyWidget : NotifyWidget<SimpleNotifyCell, NotifyCellInfo>
{
  private const int KillScoreId = 100031;
  private const int DestroyScoreId = 100032;
  private string killStr;
  private string destroyStr;

  protected override bool Init()
  {
    this.killStr = StaticDataManager.instance.GetLocalizationText(100031);
    this.destroyStr = StaticDataManager.instance.GetLocalizationText(100032);
    return base.Init();
  }

  protected override void RegisterListener()
  {
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22030].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnKillCountUpdate);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22052].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnDestroyCountUpdate);
    base.RegisterListener();
  }

  protected override void RemoveListener()
  {
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22030].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnKillCountUpdate);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22052].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnDestroyCountUpdate);
    base.RemoveListener();
  }

  private void OnKillCountUpdate(ProxyModelUpdateEvent bubbleevent)
  {
    // curs[0] is the player id; updates for other players are ignored. Every host update yields a
    // notice, whichever way the count moved.
    if (bubbleevent.curs[0] != CtiPlayerManager.instance.HostPlayerID)
      return;
    this.Notify(false);
  }

  private void OnDestroyCountUpdate(ProxyModelUpdateEvent bubbleevent)
  {
    if (bubbleevent.curs[0] != CtiPlayerManager.instance.HostPlayerID)
      return;
    this.Notify(true);
  }

  /// <summary>
  /// A plain NotifyCellInfo is enough because only the text varies; true selects the destroy line.
  /// </summary>
  private void Notify(bool isTitan)
  {
    NotifyCellInfo info = SmartReferencePool.instance.Fetch<NotifyCellInfo>(32, 4);
    info.notifyStr = isTitan ? this.destroyStr : this.killStr;
    this.AddInfo(info);
  }
}
