/*
 * Shows an inventory stack. SetCell casts its object to PackItemCellInfo, so any other type throws
 * InvalidCastException, then sets the icon and the count text from NumericStringManager. OnRecycle
 * drops info so a recycled cell holds no old data.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.Utilities;

public class PackItemCell : PackBaseCell
{
    private enum EWidget
    {
        Count = 3,
    }

    public PackItemCellInfo info;
    
    private Text countText;

    protected override bool Init()
    {
    	GameObjectInventory inven = GetComponent<GameObjectInventory>();
        countText = inven.GetComponent<Text>((int)EWidget.Count);
    	return base.Init();
    }

    public override void SetCell (object obj)
    {
    	base.SetCell(obj);
        info = (PackItemCellInfo)obj;
        iconImage.sprite = UISpriteUtility.GetItemIconSprite(info.rid);
    	countText.text = NumericStringManager.instance.GetNumber(info.count);
    }

    public override void OnRecycle ()
    {
        base.OnRecycle ();
        info = null;
    }
}
