/*
 * Shows one weapon attachment's icon from its info; an empty slot carries rid -1.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;

public class PackWeaponComponentCell : PackBaseCell
{
    public PackWeaponComponentCellInfo info;

    public void SetWeaponComponent(PackWeaponComponentCellInfo cellInfo)
    {
        info = cellInfo;
        SetCell(info);
        iconImage.sprite = UISpriteUtility.GetItemIconSprite(info.rid);
    }
}
