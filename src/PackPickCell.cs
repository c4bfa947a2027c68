/*
 * Grid cell for a pickable item, showing its icon and count from a PackPickCellInfo.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.Utilities;


public class PackPickCell : PackBaseCell
{
    private enum EWidget : int
    {
        Count = 3,
    }

    public PackPickCellInfo info;
    private Text countText;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        countText = inventory.GetComponent<Text>((int)EWidget.Count, false);
        return base.Init();
    }

    /// <summary>
    /// obj must be a PackPickCellInfo, or the cast throws. Base setup runs first, then the icon and
    /// count are set from the info.
    /// </summary>
    public override void SetCell(object obj)
    {
        base.SetCell(obj);
        info = (PackPickCellInfo)obj;
        iconImage.sprite = UISpriteUtility.GetItemIconSprite(info.rid);
        countText.text = NumericStringManager.instance.GetNumber(info.count);
    }

    /// <summary>
    /// Drops the info reference so a recycled cell keeps no stale data.
    /// </summary>
    public override void OnRecycle()
    {
        base.OnRecycle();
        info = null;
    }
}
