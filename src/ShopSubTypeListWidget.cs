/*
 * Builds the two parachute sub-type cells from inventory slots 0 and 1, gives each its item type,
 * and selects the first during Init so a default is broadcast. selectedIndex keeps the last
 * broadcast value, which is an item type value, not a cell position.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;

public class ShopSubTypeListWidget : UIComponent {
	public ShopSubTypeListWidget() {}

	private int				selectedIndex;
	/// <summary>
	/// EWidget.Count sets the size of both arrays. itemTypes must have at least Count entries, in
	/// the same order as the slots.
	/// </summary>
	private ShopSubTypeCell[]	typeCells = new ShopSubTypeCell[(int)EWidget.Count];
	private EShopItemType[]	itemTypes = new EShopItemType[] {
		EShopItemType.ParachutePattern,
		EShopItemType.ParachuteBackground,
	};
	
	protected override bool Init() {
		GameObjectInventory inventory = GetComponent<GameObjectInventory>();
		
		for (var i = 0; i < (int)EWidget.Count; ++ i) {
			ShopSubTypeCell cell = inventory.AddComponent<ShopSubTypeCell>(i);
			cell.Initialize(m_window);
			// The cell broadcasts this item type value, not its slot number i.
			cell.SubType = (int)itemTypes[i];
			typeCells[i] = cell;
		}
		
		// Selecting the first cell broadcasts ParachutePattern to the registered listeners.
		if (typeCells.Length > 0) {
			typeCells[0].Click();
		}
		
		return base.Init();
	}
	
	protected override void RegisterListener() {
		EventManager.instance.RegisterListener<int>(EventID.ShopPanel_SubType_Selected, OnItemSubTypeSelected);
	}
	
	protected override void RemoveListener() {
		EventManager.instance.RemoveListener<int>(EventID.ShopPanel_SubType_Selected, OnItemSubTypeSelected);
	}
	
	private void OnItemSubTypeSelected(int index) {
		selectedIndex = index;
	}

	public void RefreshSelected(){
	}
	private enum EWidget {
		ParachutePattern	= 0,
		ParachuteBackground	= 1,
		Count				= 2,
	}
}
