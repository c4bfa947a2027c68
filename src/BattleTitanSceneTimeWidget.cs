/*
 * Shows the fight countdown from the fight scene proxy model as formatted time text. The text is
 * set once in Init and again whenever the proxy model handler at index 22132 bubbles an update.
 * The Text is looked up through the Time entry of the attached GameObjectInventory, so that entry,
 * index 0, must carry a Text component.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;
using Chiji.Network;
using Chiji.cache.proxy_model;
using UnityEngine.EventSystems;

public class BattleTitanSceneTimeWidget : UIComponent
{
    Text timeText;

    enum EWidget
    {
        Time,
    }

    public BattleTitanSceneTimeWidget()
    {
    }

    protected override bool Init()
    {
        var inventory = GetComponent<GameObjectInventory>();
        timeText = inventory.GetComponent<Text>((int)EWidget.Time);
        UpdateTimeText();
        return base.Init();
    }

    protected override void RegisterListener()
    {
        // The same handler index and method are removed in RemoveListener, so registration and
        // removal stay paired.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22132].BubbleEventHandler += OnTitanTimeUpdate;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22132].BubbleEventHandler -= OnTitanTimeUpdate;
        base.RemoveListener();
    }

    void OnTitanTimeUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        UpdateTimeText();
    }

    void UpdateTimeText()
    {
        timeText.text = NumericStringManager.instance.GetTime(ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().fightCountdown);
    }
}
