/*
 * Shows one selected supply item plus a foldable grid of the other supply items in the fight
 * player's backpack. Backpack update events rebuild the grid from the backpack, keeping the
 * current selection while it still has stock or else taking the first supply item found. Picking a
 * grid cell swaps it into the selected slot, uses it at once and folds the grid. HP updates start
 * or stop a hint on the selected cell around half of the configured max HP. Unfolding also shows a
 * touch panel that gets the grid, both buttons and the selected cell as its exception list, with a
 * callback that folds the grid again.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;
using Chiji.Network;
using Chiji.cache.proxy_model;
using System.Collections.Generic;
using UnityEngine;

public class QuickSupplyWidget : UIComponent
{
	private enum EWidget
	{
		SelectedCell,
		GridAdapter,
		OpenBtn,
		CloseBtn,
		BtnRoot,
	}

	private enum EState
	{
		Fold,
		Unfold
	}
	/// <summary>
	/// Pooled info for the selected slot, owned by this widget. After a refresh it is never also in
	/// infoList.
	/// </summary>
	private QuickSupplyItemInfo selectedInfo;
	private QuickSupplyItemCell selectedCell;
	private UIGridAdapter gridAdapter;

	/// <summary>
	/// Pooled infos for the grid; each one goes back to the pool in ClearInfoList.
	/// </summary>
	private List<QuickSupplyItemInfo> infoList = new List<QuickSupplyItemInfo>();
	private GameObject openBtn;
	private GameObject closeBtn;
	private GameObject btnRoot;

	private List<RectTransform> exceptList = new List<RectTransform>();

	/// <summary>
	/// Divisor for the HP ratio; stays 1 until Init reads the configured value.
	/// </summary>
	private float maxHp = 1;

	protected override bool Init()
	{
		GameObjectInventory root = GetComponent<GameObjectInventory>();

		selectedCell = root.AddComponent<QuickSupplyItemCell>((int)EWidget.SelectedCell);
		selectedCell.Initialize(m_window);
		selectedCell.SetEventId(EventID.QuickSupply_Used);

		gridAdapter = root.AddComponent<UIGridAdapter>((int)EWidget.GridAdapter);
		gridAdapter.Initialize(m_window, typeof(QuickSupplyItemCell), 0);

		openBtn = root.Get((int)EWidget.OpenBtn);
		closeBtn = root.Get((int)EWidget.CloseBtn);
		btnRoot = root.Get((int)EWidget.BtnRoot);

		UIEventListener.Get(openBtn).SetEvent(UIEventType.PointerClick, OnOpenBtnClicked);
		UIEventListener.Get(closeBtn).SetEvent(UIEventType.PointerClick, OnCloseBtnClicked);

		exceptList.Add(gridAdapter.transform as RectTransform);
		exceptList.Add(openBtn.transform as RectTransform);
		exceptList.Add(closeBtn.transform as RectTransform);
		exceptList.Add(selectedCell.transform as RectTransform);

		maxHp = StaticDataManager.instance.GetFightSceneConfig().PlayerInitData.Value.CMaxHp;

		// Starts folded so the grid is hidden until the open button is clicked.
		UpdateState(EState.Fold);

		RefreshPanel();
		// Runs even with nothing selected, so the hide-flag broadcast always goes out once.
		UpdateSelected();

		return base.Init();
	}

	protected override void RegisterListener()
	{
		EventManager.instance.RegisterListener<QuickSupplyItemCell>(EventID.QuickSupply_Selected, OnSupplySeleceted);
		EventManager.instance.RegisterListener<QuickSupplyItemCell>(EventID.QuickSupply_Used, OnSupplyUsed);

		// Both of these events lead to a full rebuild of the list.
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23007].BubbleEventHandler += OnPackItemUpdate;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23010].BubbleEventHandler += OnPackItemUpdate;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23014].BubbleEventHandler += OnHostHpUpdate;
	}

	protected override void RemoveListener()
	{
		EventManager.instance.RemoveListener<QuickSupplyItemCell>(EventID.QuickSupply_Selected, OnSupplySeleceted);
		EventManager.instance.RemoveListener<QuickSupplyItemCell>(EventID.QuickSupply_Used, OnSupplyUsed);

		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23007].BubbleEventHandler -= OnPackItemUpdate;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23010].BubbleEventHandler -= OnPackItemUpdate;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23014].BubbleEventHandler -= OnHostHpUpdate;
	}

	private void OnPackItemUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		RefreshPanel();
	}

	private void OnSupplySeleceted(QuickSupplyItemCell cell)
	{
		// The previous selection goes back into the grid list before it is replaced.
		if (selectedInfo != null)
		{
			infoList.Add(selectedInfo);
		}

		selectedInfo = cell.info;
		selectedCell.SetCell(selectedInfo);

		// Taken out of the grid list so the item does not show both in the slot and in the grid.
		infoList.Remove(selectedInfo);
		infoList.Sort(OnItemListSort);
		gridAdapter.Refresh(infoList);

		//直接使用药品
		CtiCommoncmd.instance.UseItem(selectedInfo.rid, -1);

		UpdateState(EState.Fold);
	}

	private void OnSupplyUsed(QuickSupplyItemCell cell)
	{
		// Uses the currently selected item, whichever cell raised the event.
		if (selectedInfo != null)
		{
			CtiCommoncmd.instance.UseItem(selectedInfo.rid, -1);
		}
	}

	private void OnHostHpUpdate(ProxyModelUpdateEvent bubbleevent)
	{
		var fightPlayerVM = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM();
		// Example: hp 40 with maxHp 100 gives 0.4, so the hint starts; exactly 0.5 also starts it,
		// because the test is strictly greater.
		var hpPercent = fightPlayerVM.hp / maxHp;
		if (hpPercent > 0.5f)
		{
			selectedCell.StopHint();
		}
		else
		{
			selectedCell.StartHint();
		}
	}
	
	private void OnOpenBtnClicked(UIEvent e)
	{
		UpdateState(EState.Unfold);
	}

	private void OnCloseBtnClicked(UIEvent e)
	{
		UpdateState(EState.Fold);
	}

	private void RefreshPanel()
	{
		RefreshInfoList();
		infoList.Sort(OnItemListSort);
		gridAdapter.Refresh(infoList);
	}

	private void RefreshInfoList()
	{
		ClearInfoList();
		ItemPM itemVm;

		//检查已经装备的药品和背包中是否还有数量
		if (selectedInfo != null)
		{
			// The selection is dropped if its rid is gone from the backpack, maps to null or has
			// no count left; Release hands it back to the pool before the field is nulled.
			if (!ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.items.TryGetValue(selectedInfo.rid, out itemVm) || itemVm == null || itemVm.count <= 0)
			{
				selectedInfo.Release();
				selectedInfo = null;
				UpdateSelected();
			}
		}

		// Counts only grid entries; the selected item is not included.
		var itemCount = 0;
		
		foreach (var item in ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.items)
		{
			itemVm = item.Value;
			var itemCtx = ItemDataManager.instance.GetItem(itemVm.rid);
			if (itemVm.count <= 0) continue;
			if (itemCtx == null) continue;
			if (itemCtx.meType != ItemDataManager.E_TYPE.E_SUPPLY) continue;
			// With no selection, the first supply item in the dictionary's enumeration order
			// becomes the selection.
			if (selectedInfo == null)
			{
				selectedInfo = SmartReferencePool.instance.Fetch<QuickSupplyItemInfo>(32, 4);
				selectedInfo.Adapt(itemVm);
				UpdateSelected();
			}
			else if (itemVm.rid == selectedInfo.rid)
			{
				selectedInfo.Adapt(itemVm);
				UpdateSelected();
			}
			else
			{
				itemCount++;
				var info = SmartReferencePool.instance.Fetch<QuickSupplyItemInfo>(32, 4);
				info.Adapt(itemVm);
				infoList.Add(info);
			}
		}

		// The fold and unfold buttons appear only when at least one other supply item exists.
		btnRoot.SetActiveSafely(itemCount > 0);
	}

	private void ClearInfoList()
	{
		for (int i = 0; i < infoList.Count; i++)
		{
			infoList[i].Release();
		}
		infoList.Clear();
	}
	
	/// <summary>
	/// Sorts by rid in descending order, so rid 5 comes before rid 3; equal rids compare as 0.
	/// </summary>
	private int OnItemListSort(QuickSupplyItemInfo x, QuickSupplyItemInfo y)
	{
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
	
	private void UpdateSelected()
	{
		if (selectedInfo != null)
		{
			selectedCell.SetCell(selectedInfo);
		}

		// Sends the fixed id 27 together with whether a selection exists.
		EventManager.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, 27, selectedInfo != null);
	}
	

	private void UpdateState(EState state)
	{
		switch (state)
		{
			case EState.Fold:
				openBtn.SetActiveSafely(true);
				closeBtn.SetActiveSafely(false);
				gridAdapter.SetActive(false);
				break;

			case EState.Unfold:
				openBtn.SetActiveSafely(false);
				closeBtn.SetActiveSafely(true);
				gridAdapter.SetActive(true);
				ExceptTouchPanel.Show(exceptList, OnOtherTouched);
				// Rebuilds the layout right away so the grid has its size in the same frame it is
				// activated.
				UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(gridAdapter.transform as RectTransform);
				break;
		}
	}
	
	private void OnOtherTouched()
	{
		UpdateState(EState.Fold);
	}

	public override void Close()
	{
		// Hides the touch panel before the base close, so it does not stay up if the widget closes
		// while unfolded.
		ExceptTouchPanel.Hide();

		base.Close();
	}
}
