/*
 * A list cell for one SelectCountry.Country: SetCell shows its sprite and sets the selected mark
 * from its seleted flag. A click broadcasts SelectFlag with the cell itself, so listeners can read
 * its country.
 */
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 选择国家列表中的国旗格子：点击广播 SelectFlag
/// </summary>
public class FlagCell : UICellTemp
{
    private enum EWidget
    {
        Flag,
        Selected,
    }

    public Image img;
    public SelectCountry.Country country;
    private GameObject selectedImg;

    protected override void SetUIObject()
    {
        img = inventory.GetComponent<Image>((int)EWidget.Flag);
        selectedImg = inventory.Get((int)EWidget.Selected);
        base.SetUIObject();
    }

    public override void SetCell(object obj)
    {
        // The cast throws InvalidCastException if the list passes anything other than a Country.
        country = (SelectCountry.Country)obj;
        img.sprite = country.sprite;
        selectedImg.SetActive(country.seleted);
        base.SetCell(obj);
    }

    protected override void OnCellClicked(Chiji.Gameplay.UI.UIEvent e)
    {
        EventManager.instance.BroadCast<FlagCell>(EventID.SelectFlag, this);
    }
}
