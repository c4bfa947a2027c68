/*
 * One main shop category tab. It shows owned and maximum counts, swaps between selected and
 * unselected images, and carries a MoveAnimation that slides it when selected. A click broadcasts
 * two events in order: first the category's item type, looked up in typeLists by the cell's index,
 * then the index itself, which the list widget uses to move the tabs.
 */
using System.Collections.Generic;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;
public class ShopTypeCell : UIComponent {
	public ShopTypeCell() {}

	private Text						curCountText;
	private Text						maxCountText;
	private GameObject					notSelect;
	private GameObject					hasSelect;
	private int							index;
	
	/// <summary>
	/// Sets index before the base Initialize. Index must be 0 to 5 because it indexes typeLists.
	/// </summary>
	public void Initialize(UIWindow window, int index) {
		this.index = index;
		Initialize(window);
	}
	
	private enum EWidget {
		CurCountText	= 0,
		MaxCountText	= 1,
		NotSelect		= 2,
		HasSelect=3,
	}
	
	protected override bool Init() {
		GameObjectInventory inventory = GetComponent<GameObjectInventory>();
		
		curCountText = inventory.GetComponent<Text>((int)EWidget.CurCountText);
		maxCountText = inventory.GetComponent<Text>((int)EWidget.MaxCountText);

		// Each run of Init adds a new MoveAnimation and records the current position as its rest
		// point.
		anima = gameObject.AddComponent<MoveAnimation>();
		anima.Init();
		
		UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnClicked);
		notSelect = inventory.Get((int)EWidget.NotSelect);
		hasSelect = inventory.Get((int)EWidget.HasSelect);
		return base.Init();
	}
	
	public void SetCount(int cur, int max) {
		curCountText.text = NumericStringManager.instance.GetNumber(cur);
		maxCountText.text = NumericStringManager.instance.GetNumber(max);
	}
    #region Move animation
	public MoveAnimation anima;
    #endregion
    #region Set Selected Image
	/// <summary>
	/// Maps cell index to item type, so index 0 is ParachuteBackground and index 5 is Agent. The
	/// order must match the list widget's slots.
	/// </summary>
	private static readonly List<EShopItemType> typeLists = new List<EShopItemType>{
        EShopItemType.ParachuteBackground, 
		EShopItemType.BackPack,
		EShopItemType.Hat,
		EShopItemType.Skill,
		EShopItemType.SkillPassive,
		EShopItemType.Agent,
    };
    
	public void SetSelectedImageActive(bool select) {
		hasSelect.SetActive(select);
		notSelect.SetActive(!select);
	}
    #endregion

    #region Click and BroadCast
	private void OnClicked(UIEvent e) {
		Click();
	}
	
	public void Click() {

		// The item type is broadcast first, then the index.
		EventManager.instance.BroadCast<int>(EventID.ShopPanel_Type_Selected, (int)typeLists[index]);

		EventManager.instance.BroadCast<int>(EventID.ShopPanel_Type_Index, index);
	}
    #endregion
}
