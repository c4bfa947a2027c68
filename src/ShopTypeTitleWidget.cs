/*
 * Header for a shop category showing an item name, owned and maximum counts, and a check box.
 * Every change to IsChecked, including the first sync in Init, updates the mark and broadcasts the
 * new state. The counts are formatted by the numeric string manager.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class ShopTypeTitleWidget : UIComponent {
	public ShopTypeTitleWidget() {}

	private Text		nameText;
	private Text		curCountText;
	private Text		maxCountText;
	private GameObject	checkMarkObj;
	private bool		isChecked;
	
	// 道具名称
	public string Name {
		set { nameText.text = value; }
	}

	// 已拥有数量
	public int CurCount {
		set { curCountText.text = NumericStringManager.instance.GetNumber(value); }
	}

	// 最大可拥有数量
	public int MaxCount {
		set { maxCountText.text = NumericStringManager.instance.GetNumber(value); }
	}

	/// <summary>
	/// Setting the same value still broadcasts, because the setter does not check for a change.
	/// </summary>
	public bool IsChecked {
		get { return isChecked; }
		set {
			isChecked = value;
			UpdateCheckMark();
		}
	}

	private enum EWidget {
		NameText		= 0,
		CurCountText	= 1,
		MaxCountText	= 2,
		CheckBtn		= 3,
		CheckMarkObj	= 4,
	}
	
	protected override bool Init() {
		GameObjectInventory inventory = GetComponent<GameObjectInventory>();
		
		nameText = inventory.GetComponent<Text>((int)EWidget.NameText);
		curCountText = inventory.GetComponent<Text>((int)EWidget.CurCountText);
		maxCountText = inventory.GetComponent<Text>((int)EWidget.MaxCountText);
		checkMarkObj = inventory.Get((int)EWidget.CheckMarkObj);
		GameObject checkBtn = inventory.Get((int)EWidget.CheckBtn);
		UIEventListener.Get(checkBtn).SetEvent(UIEventType.PointerClick, OnCheckBtnClicked);
		// Shows the mark in its starting state and broadcasts that state once during Init.
		UpdateCheckMark();
		
		return base.Init();
	}
	
	private void OnCheckBtnClicked(UIEvent e) {
		IsChecked = !IsChecked;
	}
	
	private void UpdateCheckMark() {
		checkMarkObj.SetActive(isChecked);
		EventManager.instance.BroadCast<bool>(EventID.ShopPanel_Check_Update, IsChecked);
	}
}
