/*
 * Lists items near the host player that can be picked up, read from the collider collector on the
 * host player's transform. Update polls the collector's check counter and rebuilds only when it
 * changes, so no event listeners are registered. Packages are expanded into their contents from
 * the scene's spawn parcels, and auto-use supplies are left out.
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
using Chiji.Game.Weapon;

public class PackPickListWidget : UIComponent
{
    private enum EWidget
    {
        Grid = 0,
    }

    private UIGridAdapter gridAdapter;
    private List<PackPickCellInfo> itemInfoList = new List<PackPickCellInfo>();
    private int selectedItemId = -1;
    private int cachedCheckTime;//总是缓存上一次使用的检查id，方便判断是否需要变更

    private CtiColliderCollector colliderCollector;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        gridAdapter = inventory.GetComponent<UIGridAdapter>((int)EWidget.Grid, false);
        gridAdapter.Initialize(m_window, typeof(PackPickCell), (int)EWidget.Grid);
        // The host player must exist when Init runs, since the collector is read from its
        // transform.
        colliderCollector = CtiPlayerManager.instance.HostPlayer.playerEntity.cachedTrans.GetComponent<CtiColliderCollector>();
        return base.Init();
    }

    //register listeners
    protected override void RegisterListener()
    {
    }

    //remove listeners
    protected override void RemoveListener()
    {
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
        for (int i = 0; i < colliderCollector.itemList.Count; ++i)
        {
            ItemSpawnWrapper colliderData = colliderCollector.itemList[i];
            int rid = colliderData.GetEntity().miRid;
            ItemDataManager.ItemDataCtx itemData = ItemDataManager.instance.GetItem(rid);

            if (itemData.meType == ItemDataManager.E_TYPE.E_SUPPLY && (itemData.mData as CtiSupplyData).mbAutoUse)
            {
                continue;
            }
            if (itemData.meType == ItemDataManager.E_TYPE.E_PACKAGE)//打开一个包裹，将包裹中的物品显示出来
            {
                //读取包裹内的数据
                SpawnParcelPM spawnParcelPM;
                if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().spawnParcels.TryGetValue(colliderData.uid, out spawnParcelPM))
                {
                    Dictionary<int, ParcelItemPM>.Enumerator itemEnumerator = spawnParcelPM.items.GetEnumerator();
                    while (itemEnumerator.MoveNext())
                    {
                        PackPickCellInfo cellInfo = SmartReferencePool.instance.Fetch<PackPickCellInfo>();
                        cellInfo.Adapt(itemEnumerator.Current.Value, colliderData.uid);
                        itemInfoList.Add(cellInfo);
                    }
                    itemEnumerator.Dispose(); 
                }
            }
            else
            {
                PackPickCellInfo cellInfo = SmartReferencePool.instance.Fetch<PackPickCellInfo>();
                cellInfo.Adapt(colliderData);
                itemInfoList.Add(cellInfo);
            }
        }
    }

    /// <summary>
    /// Returns every info to the pool before the list is emptied.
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
    /// Uses the same ordering as the backpack list: ascending type weight, then higher rid first.
    /// </summary>
    private int OnItemListSort(PackPickCellInfo x, PackPickCellInfo y)
    {
        int xWeight = ItemDataManager.instance.GetItemTypeWeight(x.itemType);
        int yWeight = ItemDataManager.instance.GetItemTypeWeight(y.itemType);
        if (xWeight > yWeight)
        {
            return 1;
        }
        else if (yWeight > xWeight)
        {
            return -1;
        }

        if (x.rid > y.rid)
        {
            return -1;
        }
        else if (y.rid > x.rid)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// cachedCheckTime starts at 0, so the list is first built once the collector's counter differs
    /// from 0. The cached value is updated only after the rebuild.
    /// </summary>
    void Update()
    {
        if(cachedCheckTime != colliderCollector.curCheckTime)
        {
            RefreshPanel();
            cachedCheckTime = colliderCollector.curCheckTime;
        }
    }

    /// <summary>
    /// Releases the pooled infos when the widget closes.
    /// </summary>
    public override void Close()
    {
        ClearInfoList();
        base.Close();
    }
}
