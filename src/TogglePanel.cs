/*
 * A toggle cell that swaps its selected and unselected objects and plays a MoveAnimation, which it
 * adds to its own GameObject in SetUIObject. A click broadcasts UpGradeSelected with this cell's
 * index as the int argument.
 */
using Chiji.Gameplay.Utilities;
using UnityEngine;
using DG.Tweening;

public class TogglePanel : ToggleCell
{
    public MoveAnimation anima;
    private enum EWidget
    {
        NotSelect,
        HasSelect
    
    }
    private GameObject notSelect;
    private GameObject hasSelect;

    protected override void SetUIObject()
    {
        notSelect = inventory.Get((int) EWidget.NotSelect);
        hasSelect = inventory.Get((int) EWidget.HasSelect);
        // The animation must be added before SetSelected runs, which calls ToggleAnima on it.
        anima = gameObject.AddComponent<MoveAnimation>();
        anima.Init();
        base.SetUIObject();
    }

    public override void SetSelected(bool isSelect)
    {
        hasSelect.SetActive(isSelect);
        notSelect.SetActive(!isSelect);
        anima.ToggleAnima(isSelect);
        base.SetSelected(isSelect);
    }

    protected override void OnCellClicked(Chiji.Gameplay.UI.UIEvent e)
    {
        
        EventManager.instance.BroadCast<int>(EventID.UpGradeSelected, index);
        base.OnCellClicked(e);
    }
}
