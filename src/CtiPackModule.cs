/// <summary>
/// Mirrors the host player's backpack current and maximum load into fields and rebroadcasts each
/// one as its own event. Init subscribes to two keyed proxy-model update handlers and to a weight
/// request event; Release removes the same three subscriptions. Each proxy update re-reads one load
/// value from the fight player proxy model and broadcasts it. A request event refreshes both,
/// current load first. When the owner is not the host, nothing is read or broadcast and the fields
/// keep their previous values.
/// </summary>
public class CtiPackModule : CtiBaseModule
{
    float curWeight;
    float maxWeight;

    public override void Init(Chiji.Game.Player.CtiAbstractPlayer entity)
    {
        base.Init(entity);
        RegisterListener();
    }

    void RegisterListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23006].BubbleEventHandler += OnPackCurWeightChanged;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23005].BubbleEventHandler += OnPackMaxWeightChanged;

        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener(EventID.Pack_Weight_RequestUpdate, OnWeightRequestUpdate);
    }

    void RemoveListener()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23006].BubbleEventHandler -= OnPackCurWeightChanged;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23005].BubbleEventHandler -= OnPackMaxWeightChanged;

        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener(EventID.Pack_Weight_RequestUpdate, OnWeightRequestUpdate);
    }

    void UpdateCurWeight()
    {
        if (entity.Owner.isHost)
        {
            curWeight = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().backpack.currentLoad;
            Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast<float>(EventID.Pack_CurWeightChanged, curWeight);
        }
    }

    void UpdateMaxWeight()
    {
        if (entity.Owner.isHost)
        {
            maxWeight = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().backpack.maxLoad;
            Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast<float>(EventID.Pack_MaxWeightChanged, maxWeight);
        }
    }

    void OnWeightRequestUpdate()
    {
        UpdateCurWeight();
        UpdateMaxWeight();
    }

    void OnPackCurWeightChanged(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        UpdateCurWeight();
    }


    void OnPackMaxWeightChanged(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        UpdateMaxWeight();
    }

    /// <summary>
    /// Listeners are removed before the base release, so no handler runs against a released module.
    /// </summary>
    public override void Release()
    {
        RemoveListener();
        base.Release();
    }
}
