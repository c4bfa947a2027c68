/*
 * Shows the host player's backpack as a sorted grid with a weight bar. The item list is rebuilt at
 * init and again whenever either of two proxy-model events fires. Each rebuild returns the
 * previous pooled cell infos before fetching new ones. Current and maximum weight arrive through
 * separate events, and once init ends the widget broadcasts Pack_Weight_RequestUpdate to ask for
 * them.
 */
using System.Collections.Generic;
using Chiji.cache.proxy_model;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.Network;
using UnityEngine;
using UnityEngine.UI;
using io.dranonix.chiji;

public class PackItemListWidget : UIComponent
{
    private enum EWidget : int
    {
        Grid = 0,
        CurWeight = 1,
        MaxWeight = 2,
        WeightFillImage = 3,
    }

    private UIGridAdapter gridAdapter;
    private Text curWeightText;
    private Text maxWeightText;
    private Image weightFillImage;
    /// <summary>
    /// Pooled infos owned by this widget; they are released in ClearInfoList.
    /// </summary>
    private List<PackItemCellInfo> itemInfoList = new List<PackItemCellInfo>();
    private int selectedItemId = -1;

    /// <summary>
    /// Both weights start at 1, so the fill ratio is 1 until the weight events arrive.
    /// </summary>
    private float maxWeight = 1.0f;
    private float curWeight = 1.0f;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        gridAdapter = inventory.GetComponent<UIGridAdapter>((int)EWidget.Grid, false);
        gridAdapter.Initialize(m_window, typeof(PackItemCell), (int)EWidget.Grid);
        curWeightText = inventory.GetComponent<Text>((int)EWidget.CurWeight, false);
        maxWeightText = inventory.GetComponent<Text>((int)EWidget.MaxWeight, false);
        weightFillImage = inventory.GetComponent<Image>((int)EWidget.WeightFillImage, false);

        RefreshPanel();
        return base.Init();
    }

    protected override void OnEndOfInit()
    {
        EventManager.instance.BroadCast(EventID.Pack_Weight_RequestUpdate);
    }

    //register listeners
    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<float>(EventID.Pack_CurWeightChanged, OnPackCurWeightChanged);
        EventManager.instance.RegisterListener<float>(EventID.Pack_MaxWeightChanged, OnPackMaxWeightChanged);
        // Either proxy-model event triggers a full rebuild, and RemoveListener unsubscribes the
        // same handler from both.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23007].BubbleEventHandler += OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23010].BubbleEventHandler += OnPackItemUpdate;
    }

    //remove listeners
    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<float>(EventID.Pack_CurWeightChanged, OnPackCurWeightChanged);
        EventManager.instance.RemoveListener<float>(EventID.Pack_MaxWeightChanged, OnPackMaxWeightChanged);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23007].BubbleEventHandler -= OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23010].BubbleEventHandler -= OnPackItemUpdate;
    }

    /// <summary>
    /// The text shows the weight rounded up, so 12.3 shows as 13. The bar fills by the ratio, so 30
    /// of 120 gives 0.25.
    /// </summary>
    private void OnPackCurWeightChanged(float value)
    {
        curWeight = value;
        curWeightText.text = NumericStringManager.instance.GetNumber(Mathf.CeilToInt(curWeight));
        weightFillImage.fillAmount = curWeight / maxWeight;
    }

    /// <summary>
    /// Works like the current-weight handler but stores the maximum, then recomputes the fill with
    /// the stored current weight.
    /// </summary>
    private void OnPackMaxWeightChanged(float value)
    {
        maxWeight = value;
        maxWeightText.text = NumericStringManager.instance.GetNumber(Mathf.CeilToInt(maxWeight));
        weightFillImage.fillAmount = curWeight / maxWeight;
    }

    //当道具发生变化时，刷新面板
    private void OnPackItemUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        RefreshPanel();
    }

    private void RefreshPanel()
    {
        RefreshInfoList();
        itemInfoList.Sort(OnItemListSort);
        gridAdapter.Refresh(itemInfoList);
    }

    //刷新数据
    private void RefreshInfoList()
    {
        ClearInfoList();
        Dictionary<int, ItemPM>.Enumerator itemEnumerator = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.items.GetEnumerator();
        while (itemEnumerator.MoveNext())
        {
            ItemPM itemPM = itemEnumerator.Current.Value;
            if (itemPM.count > 0)
            {
                PackItemCellInfo cellInfo = SmartReferencePool.instance.Fetch<PackItemCellInfo>();
                cellInfo.Adapt(itemPM);
                itemInfoList.Add(cellInfo);
            }
        }
    }

    /// <summary>
    /// Sorts by ascending type weight, then by descending rid within equal weights. With weights 2
    /// and 5, x comes first; with equal weights and rids 101 and 100 it returns -1, so 101 comes
    /// first.
    /// </summary>
    private int OnItemListSort(PackItemCellInfo x, PackItemCellInfo y)
    {
        int xWeight = ItemDataManager.instance.GetItemTypeWeight(x.itemType);
        int yWeight = ItemDataManager.instance.GetItemTypeWeight(y.itemType);
        if(xWeight > yWeight)
        {
            return 1;
        }
        else if(yWeight > xWeight)
        {
            return -1;
        }

        if(x.rid > y.rid)
        {
            return -1;
        }
        else if(y.rid > x.rid)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Returns every info to the pool before emptying the list, so the pool gets back everything
    /// RefreshInfoList fetched.
    /// </summary>
    private void ClearInfoList()
    {
        for (int i = 0; i < itemInfoList.Count; ++i)
        {
            itemInfoList[i].Release();
        }
        itemInfoList.Clear();
    }

    /// <summary>
    /// Releases the pooled infos so a closed widget holds none of them.
    /// </summary>
    public override void Close()
    {
        ClearInfoList();
        base.Close();
    }
}
