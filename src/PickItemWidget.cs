/*
 * Displays a foldable list built from the items reported by the host player's
 * CtiColliderCollector. Init looks up the widgets and the collector, starts hidden, then unfolds,
 * which builds the list. Update polls the collector's curCheckTime. When it changes, Update
 * rebuilds the list if the panel is unfolded, or only shows the panel and refreshes the count if
 * it is folded. Proxy model update events also rebuild the list, but only while the panel is
 * unfolded and visible. Close releases the pooled list entries.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PickItemWidget : UIComponent
{
    /// <summary>
    /// Values are slot indices into the GameObjectInventory, so their order must match the
    /// inventory's slots; inserting or reordering shifts every lookup in Init.
    /// </summary>
    enum EWidget
    {
        OpenBtn,
        CloseBtn,

        ItemCount,
        Grid,
        Root,
        ScrollView,
        ReturnBtn,
        BgRectTrans,
    }

    enum EPanelState
    {
        Fold,
        UnFold,
    }

    /// <summary>
    /// Applied to the root width in Init for every fight mode except Team2 and Team4, which keep
    /// the root's existing width.
    /// </summary>
    const float NormalWidth = 255;

    /// <summary>
    /// The setter keeps the cached flag and the root's active state in step; reads return the flag,
    /// not the object's state.
    /// </summary>
    private bool Visible
    {
        get
        {
            return isVisible;
        }
        set
        {
            isVisible = value;
            rootObj.SetActiveSafely(value);
        }
    }

    GameObject openBtn;
    GameObject closeBtn;
    GameObject returnBtn;
    GameObject scrollRoot;
    GameObject rootObj;
    RectTransform rootTrans;
    RectTransform bgTrans;
    Text countText;
    UIGridAdapter gridAdapter;

    List<PickItemInfo> itemInfoList = new List<PickItemInfo>();
    EPanelState panelState;
    bool isVisible;
    /// <summary>
    /// Last curCheckTime seen from the collector. Because it starts at 0, any nonzero first value
    /// triggers a refresh in Update.
    /// </summary>
    int cachedCheckTime = 0;

    CtiColliderCollector colliderCollector;

    protected override bool Init()
    {
        GameObjectInventory inv = GetComponent<GameObjectInventory>();
        openBtn = inv.Get((int)EWidget.OpenBtn);
        closeBtn = inv.Get((int)EWidget.CloseBtn);
        returnBtn = inv.Get((int)EWidget.ReturnBtn);
        scrollRoot = inv.Get((int)EWidget.ScrollView);
        rootObj = inv.Get((int)EWidget.Root);
        rootTrans = inv.GetComponent<RectTransform>((int)EWidget.Root);
        bgTrans = inv.GetComponent<RectTransform>((int)EWidget.BgRectTrans);

        countText = inv.GetComponent<Text>((int)EWidget.ItemCount);
        gridAdapter = inv.GetComponent<UIGridAdapter>((int)EWidget.Grid);
        gridAdapter.Initialize(m_window, typeof(PickItemCell), 30);

        UIEventListener.Get(openBtn).SetEvent(UIEventType.PointerClick, OnOpenBtnClick);
        UIEventListener.Get(closeBtn).SetEvent(UIEventType.PointerClick, OnCloseBtnClick);
        // The collector is read once here; if it is null, Update and RefreshItemList return early.
        colliderCollector = CtiPlayerManager.instance.HostPlayer.playerEntity.cachedTrans.GetComponent<CtiColliderCollector>();
        // Hidden first, so the root only shows if the unfold refresh below finds at least one
        // entry.
        Visible = false;
        ChangePanelState(EPanelState.UnFold);


        var mode = (Io.Dranonix.ChijiProtocol.Pb.FightMode)ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().fightMode;
        if (mode != Io.Dranonix.ChijiProtocol.Pb.FightMode.Team2 &&
            mode != Io.Dranonix.ChijiProtocol.Pb.FightMode.Team4)
            rootTrans.sizeDelta = new Vector2(NormalWidth, rootTrans.sizeDelta.y);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        // Each subscribed event routes to OnPackItemUpdate; RemoveListener must unsubscribe the
        // same set, or handlers stay attached.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22082].BubbleEventHandler += OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22085].BubbleEventHandler += OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23007].BubbleEventHandler += OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23010].BubbleEventHandler += OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22055].BubbleEventHandler += OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22058].BubbleEventHandler += OnPackItemUpdate;
    }

    protected override void RemoveListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22082].BubbleEventHandler -= OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22085].BubbleEventHandler -= OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23007].BubbleEventHandler -= OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23010].BubbleEventHandler -= OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22055].BubbleEventHandler -= OnPackItemUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22058].BubbleEventHandler -= OnPackItemUpdate;
    }

    void OnPackItemUpdate(ProxyModelUpdateEvent bubbleEvent)
    {
        // A folded or hidden panel skips the rebuild; Update covers the folded case through the
        // count text.
        if (panelState == EPanelState.UnFold && Visible)
        {
            RefreshItemList();
        }
    }

    void OnOpenBtnClick(UIEvent e)
    {
        ChangePanelState(EPanelState.UnFold);
    }

    void OnCloseBtnClick(UIEvent e)
    {
        ChangePanelState(EPanelState.Fold);
    }

    void ChangePanelState(EPanelState state)
    {
        // The return button is hidden in both states. Fold shows only the open button and the
        // count, while UnFold shows the scroll view and rebuilds its contents.
        switch (state)
        {
            case EPanelState.Fold:
                openBtn.SetActiveSafely(true);
                closeBtn.SetActiveSafely(false);
                returnBtn.SetActiveSafely(false);
                scrollRoot.SetActiveSafely(false);
                RefreshCountText();
                break;
            case EPanelState.UnFold:
                openBtn.SetActiveSafely(false);
                closeBtn.SetActiveSafely(true);
                returnBtn.SetActiveSafely(false);
                scrollRoot.SetActiveSafely(true);
                RefreshItemList();
                break;
        }
        panelState = state;
    }

    void RefreshCountText()
    {
        // Shows the collector's raw count. Auto-use supplies and whole packages count here, so the
        // number can differ from the unfolded rows; a package with three items counts 1 here but
        // gives 3 rows.
        countText.text = NumericStringManager.instance.GetNumber(colliderCollector.itemList.Count);
    }

    private void ClearItemList()
    {
        // Every entry fetched in RefreshItemList is released before the list is emptied, so each
        // rebuild starts from an empty list.
        for (int i = 0; i < itemInfoList.Count; i++)
        {
            itemInfoList[i].Release();
        }
        itemInfoList.Clear();
    }

    private void RefreshItemList()
    {
        ClearItemList();

        if (colliderCollector == null)
            return;
        for (int i = 0; i < colliderCollector.itemList.Count; i++)
        {
            var wrapper = colliderCollector.itemList[i];
            int rid = wrapper.GetEntity().miRid;
            var ctx = ItemDataManager.instance.GetItem(rid);
            // Supplies flagged mbAutoUse are never listed.
            if (ctx.meType == ItemDataManager.E_TYPE.E_SUPPLY && (ctx.mData as CtiSupplyData).mbAutoUse)
            {
                continue;
            }

            // A package expands into one row per parcel item with count above zero, each tagged
            // with the package's uid. A parcel missing from spawnParcels adds nothing. For
            // example, three items with one at count 0 give two rows.
            if (ctx.meType == ItemDataManager.E_TYPE.E_PACKAGE)
            {
                SpawnParcelPM pm;
                if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().spawnParcels.TryGetValue(wrapper.uid, out pm))
                {
                    using (var it = pm.items.GetEnumerator())
                    {
                        while (it.MoveNext())
                        {
                            if (it.Current.Value.count > 0)
                            {
                                PickItemInfo info = SmartReferencePool.instance.Fetch<PickItemInfo>(32, 4);
                                info.Adapt(it.Current.Value, wrapper.uid);
                                itemInfoList.Add(info);
                            }
                        }
                    }
                }
            }
            else
            {
                PickItemInfo info = SmartReferencePool.instance.Fetch<PickItemInfo>(32, 4);
                info.Adapt(wrapper);
                itemInfoList.Add(info);
            }
        }

        // With no entries the root is hidden and the sort, grid refresh and resize are skipped,
        // leaving the grid's previous contents.
        if (itemInfoList.Count > 0)
        {
            Visible = true;
        }
        else
        {
            Visible = false;
            return;
        }

        itemInfoList.Sort(OnItemListSort);
        gridAdapter.Refresh(itemInfoList);

        RectTransform gridRect = gridAdapter.transform as RectTransform;
        // Forces the layout now so gridRect.sizeDelta reflects the new rows before it is read
        // below.
        LayoutRebuilder.ForceRebuildLayoutImmediate(gridRect);
        // The background height is the grid height plus 4, capped at 288: a 150 grid gives 154,
        // and a 400 grid gives 288.
        bgTrans.sizeDelta = new Vector2(bgTrans.sizeDelta.x, Mathf.Min(gridRect.sizeDelta.y + 4, 288));
    }

    void Update()
    {
        if (colliderCollector == null)
            return;
        // An empty collector hides the panel on every frame, whatever the fold state.
        if (colliderCollector.itemList.Count <= 0)
        {
            Visible = false;
            return;
        }

        // Nothing is rebuilt until the collector's counter changes. Folded, the panel becomes
        // visible with only the count updated.
        if (cachedCheckTime != colliderCollector.curCheckTime)
        {
            cachedCheckTime = colliderCollector.curCheckTime;
            if (panelState == EPanelState.UnFold)
                RefreshItemList();
            else if(panelState == EPanelState.Fold)
            {
                Visible = true;
                RefreshCountText();
            }
        }
    }

    /// <summary>
    /// Orders entries by ascending type weight, then by descending rid. With equal weights, rid 5
    /// sorts before rid 3.
    /// </summary>
    int OnItemListSort(PickItemInfo x, PickItemInfo y)
    {
        int xTypeWeight = ItemDataManager.instance.GetItemTypeWeight(x.itemType);
        int yTypeWeight = ItemDataManager.instance.GetItemTypeWeight(y.itemType);
        if (xTypeWeight > yTypeWeight)
            return 1;
        if (yTypeWeight > xTypeWeight)
            return -1;
        if (x.rid > y.rid)
            return -1;
        if (y.rid > x.rid)
            return 1;

        return 0;
    }

    public override void Close()
    {
        // Entries are released before the base close runs.
        ClearItemList();
        base.Close();
    }
}
