/*
 * Builds the shop chest list from ChestPM's chest shop items and their static ChestShopInfo, keeps
 * a selected chest, and broadcasts changes to the UI. InitContainer subscribes to the proxy model
 * events and ClearMQWhileClose removes those handlers, so the two must be called as a pair. The
 * ListChestContainer singleton is initialised, cleared and unsubscribed together with this
 * container. The static sprite caches exist only between InitContainer and ClearConitainer.
 * GetChestSprite and GetItemSprite read these caches, so calling either outside that window hits a
 * null dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.cache.proxy_model;
using Chiji.Util;
using io.dranonix.chiji.fbs;
using Chiji.Game.Data;
using System;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Gameplay.UI;
using SA.Common;



public class ShopChestContainer : TemplateForContainer<ShopChestContainer, ShopChest>,IContainerManager
{
    //监听  显示宝箱信息
    private static Dictionary<int, Sprite> chestSprite;//ShopChest类型：icon地址
    /// <summary>
    /// Static cache of item sprites, keyed by icon path.
    /// </summary>
    private static Dictionary<string, Sprite> itemSprite;//ListChest类型：icon地址

    //监控集市刷新时间
    private LocalTime RefressTime;

    /// <summary>
    /// A single list that is cleared and refilled on each goods-exchange event. The same instance
    /// is broadcast every time, so anyone holding it sees the next refill.
    /// </summary>
    List<ShopChestItem> getShopChestItems;
    /// <summary>
    /// A single ChestLink that is reused for every purchase. SetChestTriger fills chestID, and
    /// SetChestTrigger fills the remaining fields.
    /// </summary>
    ChestLink getShopChest;

    public ShopChestContainer() : base() { }

    public override void InitContainer()
    {
        TemplateForContainer<ListChestContainer, ListChest>.GetInstance().InitContainer();

        //实例化
        elementList = new List<ShopChest>();
        getShopChestItems = new List<ShopChestItem>();
        getShopChest = new ChestLink();

        RefressTime = new LocalTime();
        // The static caches are recreated here, which drops any sprites cached earlier.
        chestSprite = new Dictionary<int, Sprite>();
        itemSprite = new Dictionary<string, Sprite>();

        //监控集市消息
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29001].BubbleEventHandler += SetShopChest;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29003].BubbleEventHandler += SetShopChest;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29005].BubbleEventHandler += SetShopChest;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29002].BubbleEventHandler += SetRefressTime;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29006].BubbleEventHandler += SetChestTrigger;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29007].BubbleEventHandler += SetItemTrigger;

        // Builds the list once from data ChestPM already holds. SetShopChest never reads its
        // argument, so passing null is fine.
        SetShopChest(null);
        //一次功能性消息
        base.InitContainer();
    }

    public override void ClearConitainer()
    {
        if (chestSprite != null)
        {
            chestSprite.Clear();
            chestSprite = null;
        }

        if (itemSprite != null)
        {
            itemSprite.Clear();
            itemSprite = null;
        }

        getShopChest = null;

        if (getShopChestItems != null)
        {
            getShopChestItems.Clear();
            getShopChestItems = null;
        }

        var instance = TemplateForContainer<ListChestContainer, ListChest>.GetInstance();
        instance.ClearConitainer();
        base.ClearConitainer();
    }

    public override void ClearMQWhileClose()
    {
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29001].BubbleEventHandler -= SetShopChest;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29003].BubbleEventHandler -= SetShopChest;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29005].BubbleEventHandler -= SetShopChest;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29002].BubbleEventHandler -= SetRefressTime;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29006].BubbleEventHandler -= SetChestTrigger;
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29007].BubbleEventHandler -= SetItemTrigger;

        TemplateForContainer<ListChestContainer, ListChest>.GetInstance().ClearMQWhileClose();
        base.ClearMQWhileClose();
    }

    private void SetItemTrigger(ProxyModelUpdateEvent bubbleEvent)
    {
        
        // The event data must be a GoodsExchangePackDTO, or this cast throws.
        Io.Dranonix.ChijiProtocol.Pb.GoodsExchangePackDTO exchangeGoodsDTO = (Io.Dranonix.ChijiProtocol.Pb.GoodsExchangePackDTO)bubbleEvent.attachData;
        getShopChestItems.Clear();
        for (int i = 0; i < exchangeGoodsDTO.Goods.Count; i++)
        {
            ShopChestItem itemcell = new ShopChestItem();
            // Item sprites here come from UISpriteUtility by Rid, not from this class's cache.
            itemcell.ItemSprite = UISpriteUtility.GetItemSprite(exchangeGoodsDTO.Goods[i].Rid);
            itemcell.num = exchangeGoodsDTO.Goods[i].Count;
            getShopChestItems.Add(itemcell);
        }
        EventManager.instance.BroadCast<List<ShopChestItem>>(EventID.ChestGetItemsPop,getShopChestItems);  
        // The waiting panel is closed only after the result has been broadcast.
        WaitingPanel.TryClose(WaitingID.WaitChestPay);
    }

    /// <summary>
    /// This must run before the chest response arrives, because SetChestTrigger reads chestID to
    /// load the static info.
    /// </summary>
    public void SetChestTriger(int shopchestId)
    {
        getShopChest.chestID = shopchestId;
    }

    private void SetChestTrigger(ProxyModelUpdateEvent bubbleEvent)
    {
        Io.Dranonix.ChijiProtocol.Pb.GetChestDTO getChestDTO = (Io.Dranonix.ChijiProtocol.Pb.GetChestDTO)bubbleEvent.attachData;
        getShopChest.listchestID = getChestDTO.ChestId;
        getShopChest.sprite = ListChestContainer.GetChestSprite(getChestDTO.ChestId);
        ChestShopInfo chestShopInfo = StaticDataManager.instance.getChestShopInfo(getShopChest.chestID);

        // The default is text 19194 with chestDesc 0. The loop finds the random entry whose ItemID
        // matches the received chest. If any entry has a strictly larger weight, it switches to
        // 19227 with the chest Title. For example, with weights 70, 25 and 5, receiving the 25
        // entry switches, but receiving the 70 entry keeps the default. An unmatched chest id also
        // keeps the default.
        getShopChest.Description = 19194;
        getShopChest.chestDesc = 0;
        for (int i = 0; i < chestShopInfo.ChestRandomLength; i++)
        {
            if (getShopChest.listchestID == chestShopInfo.ChestRandom(i).Value.ItemID)
            {
                var presetWeight = chestShopInfo.ChestRandom(i).Value.Weight;
                for (int j = 0; j < chestShopInfo.ChestRandomLength; j++)
                {
                    if (presetWeight < chestShopInfo.ChestRandom(j).Value.Weight)
                    {
                        getShopChest.Description = 19227;
                        getShopChest.chestDesc = chestShopInfo.Title;
                        break;
                    }
                }
                break;
            }
        }
        // TimeChestBuyPop reads chestDesc from this shared object to choose how it builds its
        // text.
        EventManager.instance.BroadCast<ChestLink>(EventID.ChestBuyTimeChestPop,getShopChest);
    }

    public void SetRefressTime(ProxyModelUpdateEvent bubbleEvent)
    {
        ChestPM chestPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().ChestPM();
        // A fresh time of zero leaves the previous end time unchanged.
        if (chestPM.chestShopFreshTime != 0)
        {
            RefressTime.SetEndTime(chestPM.chestShopFreshTime);
        }
    }

    public LocalTime GetRefressTime()
    {
        return RefressTime;
    }

    //监控监视宝箱消息
    public void SetShopChest(ProxyModelUpdateEvent bubbleEvent)
    {
        // The list is rebuilt from scratch on every event, so every element object is new.
        ClearAllElement();
        ChestPM chestPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().ChestPM();
        foreach (var pair in chestPM.chestShopItems)
        {
            ChestShopItemPM item = pair.Value;

            ShopChest element = new ShopChest();

            element.SetRid(item.rid);
            element.coinNum = item.data.Cash.Count;
            element.coinType= item.data.Cash.CashType;
            // A chest counts as silver coin when its cash type equals the config's Cash2RId.
            element.isSilverCoin = element.coinType == StaticDataManager.instance.GetGameConfig().Cash2RId;
            element.imgSprite = GetChestSprite(element.GetRid());

            ChestShopInfo staticData = StaticDataManager.GetInstance().getChestShopInfo(element.GetRid());

            element.title = staticData.Title;
            element.descrip = staticData.Overview;
            element.time = LocalTime.GetTotalTimeStr(staticData.OpenTime);
            // An OpenTime of zero maps to timeShopChest, and any other value maps to noShopChest.
            element.type = staticData.OpenTime == 0? ShopChestType.timeShopChest :ShopChestType.noShopChest;//是否为限时宝箱白名单
            element.sort = staticData.Sort;
            element.items.Clear();

            for (int i = 0; i < staticData.DropIconLength; i++)
            {
                ShopChestItem itemcell = new ShopChestItem();

                itemcell.ItemSprite = GetItemSprite(staticData.DropIcon(i));
                // A count of zero makes ShopChestItemCell hide the number text.
                itemcell.num = 0; //必定掉落方式没有用到字段num
                element.items.Add(itemcell);
            }
            AddElement(element);
        }

        // Sorts ascending by the static Sort value through GetComparer.
        SortContainer();

        
        if (GetAllElementCount() > 0)
        {
            // The old selection points at a discarded object, so SelectedUpdate re-selects the new
            // element with the same rid. If that rid is gone, the selection is left as it was.
            if (selectedElement != null)
            {
                SelectedUpdate();
            }
            else
            {
                SetSelectedElement(elementList[0]);
            }
        }

        // A rebuild also re-reads the refresh time from ChestPM.
        SetRefressTime(null);
        EventManager.instance.BroadCast<List<ShopChest>>(EventID.ChestFrameChange, GetAllElement());
    }
    public void SelectedUpdate() {
        for (int i = 0; i < GetAllElementCount(); i++) {
            if (selectedElement.GetRid() == elementList[i].GetRid()) {
                SetSelectedElement(elementList[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Returns true when any chest has a coin cost of zero. Returns false for a null or empty list.
    /// </summary>
    public bool isHasChestNotNeedMoney()
    {
        if (elementList == null)
        {
            return false;
        }
        for (int i = 0; i < GetAllElementCount(); i++)
        {
            if (elementList[i].coinNum == 0)
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Broadcasts the selection and then the chest's items, which the ChestItemShow grid displays.
    /// The element must not be null, because its items are read.
    /// </summary>
    public override void SetSelectedElement(ShopChest element)
    {
        base.SetSelectedElement(element);
        EventManager.instance.BroadCast(EventID.ChestFrameSelected);
        EventManager.instance.BroadCast<List<ShopChestItem>>(EventID.ChestItemShow, element.items);
    }

    //排序
    protected override int GetComparer(ShopChest t1, ShopChest t2)
    {
        return t1.sort.CompareTo(t2.sort);
    }

    //获取宝箱图片
    public static Sprite GetChestSprite(int rid)
    {
        // On a cache miss, loads the prefab named by the static Icon and takes its SpriteRenderer
        // sprite. A failed lookup returns null and is tried again on the next call.
        if (chestSprite.ContainsKey(rid))
        {
            return chestSprite[rid];
        }

        else
        {
            ChestShopInfo chestinfo = StaticDataManager.GetInstance().getChestShopInfo(rid);
            string icconstr = chestinfo.Icon;
            GameObject gameobj = ResourceManager.instance.GetPrefab(icconstr);
            if (gameobj != null)
            {
                SpriteRenderer img = gameobj.GetComponent<SpriteRenderer>();
                if (img != null)
                {
                    chestSprite.Add(rid, img.sprite);
                    return img.sprite;
                }
            }
        }

        return null;
    }
    //获取道具图片
    public static Sprite GetItemSprite(string Iconstr)
    {
        // Works like GetChestSprite, but the icon path itself is both the cache key and the prefab
        // name.
        if (itemSprite.ContainsKey(Iconstr))
        {
            return itemSprite[Iconstr];
        }

        else
        {
            GameObject gameobj = ResourceManager.instance.GetPrefab(Iconstr);
            if (gameobj != null)
            {
                SpriteRenderer img = gameobj.GetComponent<SpriteRenderer>();
                if (img != null)
                {
                    itemSprite.Add(Iconstr, img.sprite);
                    return img.sprite;
                }
            }
        }

        return null;
    }
}
