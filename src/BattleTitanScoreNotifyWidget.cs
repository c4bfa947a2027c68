/*
 * Turns server model updates into score notices for the local player in a titan fight. Init builds
 * the two notice strings once from the fight config. The handlers registered on the chiji proxy
 * model compare the event's first value with the host player ID and queue the matching string
 * through Notify and AddInfo. RegisterListener and RemoveListener must stay paired so that no
 * handler is left attached.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Game.Data;
using Chiji.Network;
using Chiji.Gameplay.Utilities;
using Chiji.Game;
using Chiji.Game.Player;
using io.dranonix.chiji.fbs;

public class BattleTitanScoreNotifyWidget : NotifyWidget<SimpleNotifyCell, NotifyCellInfo>
{
    private const int ScorePlusId = 100033;
    private string killStr;
    private string destroyStr;

    protected override bool Init()
    {
        // Both notices share the template at ScorePlusId, so they differ only in the score
        // substituted for its first placeholder.
        int killScore = Singleton<StaticDataManager>.instance.GetTitanFightConfig().KillManScore;
        int destroyScore = Singleton<StaticDataManager>.instance.GetTitanFightConfig().KillTitanScore;
        killStr = string.Format(Singleton<StaticDataManager>.instance.GetLocalizationText(ScorePlusId), killScore);
        destroyStr = string.Format(Singleton<StaticDataManager>.instance.GetLocalizationText(ScorePlusId), destroyScore);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22030].BubbleEventHandler += OnKillCountUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22052].BubbleEventHandler += OnDestroyCountUpdate;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22030].BubbleEventHandler -= OnKillCountUpdate;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22052].BubbleEventHandler -= OnDestroyCountUpdate;
        base.RemoveListener();
    }

    void OnKillCountUpdate(ProxyModelUpdateEvent bubbleevent) 
    {
        // curs[0] is compared with the host player ID, so updates for any other player produce no
        // notice.
        if (bubbleevent.curs[0] == Singleton<CtiPlayerManager>.instance.HostPlayerID)
        { Notify(false); }

    }
    void OnDestroyCountUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        if (bubbleevent.curs[0] == Singleton<CtiPlayerManager>.instance.HostPlayerID)
        { Notify(true); }
    }

    void Notify(bool isTitan)
    {
        // The info is fetched from the shared pool rather than allocated; true selects destroyStr
        // and false selects killStr.
        var info = Singleton<SmartReferencePool>.instance.Fetch<NotifyCellInfo>();
        info.notifyStr = isTitan ? destroyStr : killStr;
        AddInfo(info);
    }

}
