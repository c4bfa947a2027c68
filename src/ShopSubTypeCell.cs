/*
 * One selectable sub-type tab. Clicking it broadcasts its sub-type on the shared selection event.
 * Every listening cell turns its highlight on only when the broadcast value equals its own, so
 * cells with other values turn theirs off.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;

public class ShopSubTypeCell : UIComponent {
	public ShopSubTypeCell() {}

	private GameObject highlight;
	
	private int type;
	
	public int SubType {
		get { return type; }
		set { type = value; }
	}
	
	public bool Highlight {
		set { highlight.SetActive(value); }
	}
	
	protected override bool Init() {
		GameObjectInventory inventory = GetComponent<GameObjectInventory>();
		highlight = inventory.Get((int)EWidget.Highlight);
		
		// The click listener sits on the cell's own object, so a tap anywhere on the cell selects
		// it.
		UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnClicked);
		
		return base.Init();
	}
	
	protected override void RegisterListener() {
		EventManager.instance.RegisterListener<int>(EventID.ShopPanel_SubType_Selected, OnSubTypeSelected);
	}
	
	protected override void RemoveListener() {
		EventManager.instance.RemoveListener<int>(EventID.ShopPanel_SubType_Selected, OnSubTypeSelected);
	}
	
	private void OnSubTypeSelected(int type) {
		Highlight = (type == this.type);
	}
	
	private void OnClicked(UIEvent e) {
		Click();
	}
	
	/// <summary>
	/// Can also be called from code to select this cell. The highlight changes only when the
	/// broadcast comes back, and only while listeners are registered.
	/// </summary>
	public void Click() {
		EventManager.instance.BroadCast<int>(EventID.ShopPanel_SubType_Selected, type);
	}
	
	private enum EWidget {
		Highlight = 0,
	}
}
