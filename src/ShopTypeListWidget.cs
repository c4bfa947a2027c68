/*
 * Builds six category tabs from inventory slots 0 to 5 and tracks the selected one in oldIndex.
 * Init selects tab 0 and slides it out. After that, each index broadcast from a tab moves the
 * selection: the old tab slides back and loses its selected image, and the new tab slides out and
 * gains it.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;

public class ShopTypeListWidget : UIComponent {
	public ShopTypeListWidget() {}

	private int					oldIndex = 0;
	private ShopTypeCell[]		typeCells = new ShopTypeCell[(int)EWidget.Count];
	
	protected override bool Init() {
		GameObjectInventory inventory = GetComponent<GameObjectInventory>();
		
		for (var i = 0; i < (int)EWidget.Count; ++ i) {
			ShopTypeCell cell = inventory.AddComponent<ShopTypeCell>(i);
			cell.Initialize(m_window, i);
			typeCells[i] = cell;
		}
		
		if (typeCells.Length > 0) {
			// Click broadcasts index 0, which SetAnima ignores because oldIndex is already 0, so
			// the selected image and slide are set directly here.
			typeCells[0].Click();
			typeCells[0].SetSelectedImageActive(true);
            typeCells[0].anima.ToggleAnima(true);
		}
		
		return base.Init();
	}

    #region For Move Animation
    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int>(EventID.ShopPanel_Type_Index, SetAnima);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int>(EventID.ShopPanel_Type_Index, SetAnima);
        base.RemoveListener();
    }

    private void SetAnima(int obj)
    {
        // A click on the current tab does nothing. A click while either tab is still sliding is
        // dropped, which keeps oldIndex and the visuals in step. For example, tapping tab 3 during
        // tab 0's 0.12 s slide leaves tab 0 selected.
        if (obj != oldIndex)
        {
            MoveAnimation anima = typeCells[oldIndex].anima;
            MoveAnimation newAnime = typeCells[obj].anima;
            if (anima.isEnd && newAnime.isEnd)
            {
                anima.ToggleAnima(false);
                typeCells[oldIndex].SetSelectedImageActive(false);

                newAnime.ToggleAnima(true);
                typeCells[obj].SetSelectedImageActive(true);

                oldIndex = obj;
            }
        }
    }
    #endregion

    private enum EWidget {
		Parachute	= 0,
		Bag			= 1,
		Hat			= 2,
		Skill		= 3,
		SkillPassive	= 4,
		Agent		= 5,
		Count,
	}
}
