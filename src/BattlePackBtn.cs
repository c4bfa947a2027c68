/*
 * Shows the backpack load on a circular button and opens the pack panel when it is clicked. The
 * fill amount is curWeight / maxWeight, both read from the fight player model's backpack, and its
 * colour moves from green to yellow to red as the load rises. Each weight is reread when the proxy
 * model raises its event, keyed 23006 for the current load and 23005 for the maximum, and every
 * update recomputes the ratio from the cached pair.
 */
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using UnityEngine;

public class BattlePackBtn : UIComponent
{
    private enum EWidget
    {
        Circle = 0,
    }

    /// <summary>
    /// Both weights are cached so that a change to one can be combined with the last known value of
    /// the other.
    /// </summary>
    private float maxWeight =  0;
    private float curWeight = 0;

    private Image circleImage;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        this.circleImage = inventory.GetComponent<Image>((int) EWidget.Circle, false);
        UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnClicked);
        // Max is read before current, so the second call computes the ratio with both values
        // freshly read.
        UpdateMaxWeight();
        UpdateCurWeight();
        return base.Init();
    }

    protected override void RegisterListener()
    {
        // Each handler is added here and removed with the same key in RemoveListener, so the two
        // lists must stay in step.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23006].BubbleEventHandler += OnPackCurWeightChanged;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23005].BubbleEventHandler += OnPackMaxWeightChanged;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23006].BubbleEventHandler -= OnPackCurWeightChanged;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23005].BubbleEventHandler -= OnPackMaxWeightChanged;
        base.RemoveListener();
    }

    private void OnClicked(UIEvent obj)
    {
        EventManager.instance.BroadCast(EventID.PackPanel_Opened);
    }

    private void OnPackCurWeightChanged(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        UpdateCurWeight();
    }

    private void OnPackMaxWeightChanged(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        UpdateMaxWeight();
    }

    private void UpdateMaxWeight()
    {
        this.maxWeight = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.maxLoad;
        SetBagPercentage(this.curWeight / this.maxWeight);
    }

    private void UpdateCurWeight()
    {
        this.curWeight = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.currentLoad;
        SetBagPercentage(this.curWeight / this.maxWeight);
    }

    /// <summary>
    /// value is the load fraction: a load of 3 out of 10 gives 0.3 and shows green, 6 out of 10
    /// gives 0.6 and shows yellow, and 0.75 or more shows red. fillAmount takes the same value
    /// directly.
    /// </summary>
    private void SetBagPercentage(float value)
    {
        this.circleImage.fillAmount = value;
        if (value < 0.5f)
        {
            this.circleImage.color = Color.green;
        }
        else if (value < 0.75f)
        {
            this.circleImage.color = Color.yellow;
        }
        else
        {
            this.circleImage.color = Color.red;
        }
    }
}
