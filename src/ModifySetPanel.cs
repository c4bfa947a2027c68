/*
 * Opens the battle-control layout editor when the custom button is clicked, creating its window on
 * the first click and reusing that cached instance afterwards.
 */
using UnityEngine;
using Chiji.Gameplay.UI;

public class ModifySetPanel : UIComponent
{
    private enum EWidget
    {
        CustomBtn,
    }

    private BattleUISetPanel panel;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();

        GameObject customBtn = inventory.Get((int)EWidget.CustomBtn);
        UIEventListener.Get(customBtn).SetEvent(UIEventType.PointerClick, OnCustomBtnClicked);

        return base.Init();
    }

    private void OnCustomBtnClicked(UIEvent e)
    {
        if(panel == null)
        {
            panel = BattleUISetPanel.CreateWindow();
        }

        panel.SetActive(true);
    }
}
