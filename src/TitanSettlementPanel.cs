/*
 * Shows the Titan match settlement screen, with the host's team and the opposing team side by
 * side, a bottom widget and a complaint box. CreateWindow loads the prefab window, then attaches
 * and initializes the panel. Init sets up each child widget and wires the return, add-friend and
 * complain buttons to broadcasts. The member cells and other listeners react to those broadcasts.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;

public class TitanSettlementPanel:UIComponent
{
	enum EWidget
	{
		ReturnBtn,
		LeftCell,
		RightCell,
		Bottom,
		ComplainBox,
		AddBtn,
		ComplainBtn,
		ThumbBtn
	}

	private const string windowPath = "Exporter/UI/Settlement/Prefabs/TitanSettlementPanel";
	public static TitanSettlementPanel CreateWindow()
	{
		var window = UIWindowManager.instance.CreateWindow(windowPath, false);
		var panel = window.gameObject.AddComponent<TitanSettlementPanel>();
		panel.Initialize(window);
		return panel;
	}

	private GameObject addBtn;
	private GameObject complainBtn;

	protected override bool Init()
	{
		var gos = GetComponent<GameObjectInventory>();
		var returnBtn = gos.Get((int)EWidget.ReturnBtn);
		var leftCell = gos.AddComponent<TitanSettlementTeamCell>((int)EWidget.LeftCell);
		// True marks the host's team; the right cell gets false and lists the opponents.
		leftCell.Initialize(m_window, true);
		var rightCell = gos.AddComponent<TitanSettlementTeamCell>((int)EWidget.RightCell);
		rightCell.Initialize(m_window, false);
		var bottom = gos.AddComponent<TitanSettlementBottomWidget>((int)EWidget.Bottom);
		bottom.Initialize(m_window);
		var complainBox = gos.AddComponent<SettlementComplainPanel>((int)EWidget.ComplainBox);
		complainBox.Initialize(m_window);
		addBtn = gos.Get((int)EWidget.AddBtn);
		complainBtn = gos.Get((int)EWidget.ComplainBtn);

		UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);
		UIEventListener.Get(addBtn).SetEvent(UIEventType.PointerClick, OnAddBtnClicked);
		UIEventListener.Get(complainBtn).SetEvent(UIEventType.PointerClick, OnComplainBtnClicked);

		// Starts the screen in add-friend mode.
		EventManager.instance.BroadCast(EventID.SettlementPanel_AddFrinedMode);

		return base.Init();
	}


	private void OnAddBtnClicked(UIEvent obj)
	{
		// The mode buttons change no state here; member cells switch their visible button when
		// these events arrive.
		EventManager.instance.BroadCast(EventID.SettlementPanel_AddFrinedMode);
	}

	private void OnComplainBtnClicked(UIEvent obj)
	{
		EventManager.instance.BroadCast(EventID.SettlementPanel_ComplainMode);
	}

	private void OnReturnBtnClicked(UIEvent obj)
	{
		EventManager.instance.BroadCast(EventID.Settlement_Quit);
		SettingManager.instance.SetEnum(ESettingType.GuideProgress, 2);
	}
}
