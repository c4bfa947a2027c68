/*
 * Drives the red-dot badge on the chest shop entry from two sources. A ChestFrameChange event
 * lights it when the shop chest container holds a chest that needs no money. The proxy model's
 * bubble event 20055 mirrors the player's hasFreeChest flag. Both handlers write the same badge,
 * so whichever ran last decides.
 */
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Network;
using Chiji.cache.proxy_model;

public class ChestRoot : UIBase<ChestRoot>
{
    private GameObject redPoint;

    protected override void SetUIObject()
    {
        redPoint = inventory.Get((int)EWidget.RedPoint);
        // Neither handler reads its argument, so null is fine here; because UpDataRedPoint runs
        // second, the player flag sets the initial badge.
        RedPointShow(null);
        UpDataRedPoint(null);
        base.SetUIObject();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<List<ShopChest>>(EventID.ChestFrameChange, RedPointShow);
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20055].BubbleEventHandler += UpDataRedPoint;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<List<ShopChest>>(EventID.ChestFrameChange, RedPointShow);
        // Removal must name the same key and method as RegisterListener so the delegate actually
        // detaches.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20055].BubbleEventHandler -= UpDataRedPoint;
        base.RemoveListener();
    }

    void UpDataRedPoint(ProxyModelUpdateEvent bubbleEvent)
    {
        PlayerPM player = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        redPoint.SetActive(player.hasFreeChest);
    }

    private void RedPointShow(List<ShopChest> obj)
    {
        redPoint.SetActive(TemplateForContainer<ShopChestContainer, ShopChest>.GetInstance().isHasChestNotNeedMoney());
    }

    enum EWidget
    {
        RedPoint = 0
    }
}
