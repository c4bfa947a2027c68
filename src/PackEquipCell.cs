/*
 * Draws one equipment slot. SetEquipCell stores the info and lets the base cell apply it. For a
 * positive rid it then sets the item icon and a durability bar; otherwise the bar is emptied.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Weapon;

public class PackEquipCell : PackBaseCell
{
    private enum EWidget
    {
        DurabilityImage = 3,
    }

    public PackEquipCellInfo info;

    private Image durabilityImage;

    #region Unity
    protected override bool Init()
    {
        GameObjectInventory inven = GetComponent<GameObjectInventory>();
        durabilityImage = inven.GetComponent<Image>((int)EWidget.DurabilityImage);
        return base.Init();
    }
    #endregion  

    public void SetEquipCell (PackEquipCellInfo cellInfo)
    {
		info = cellInfo;
        SetCell(info);
        if (info.rid > 0)
        {
            iconImage.sprite = UISpriteUtility.GetItemIconSprite(info.rid);
            // Example: durability 30 of 100 gives fill 0.3 and red at alpha 0.7, so the bar turns
            // redder as it empties. Clamp01 keeps the fill within 0..1 when durability exceeds the
            // maximum.
            var alpha = Mathf.Clamp01(info.durability / (float)info.maxDurability);
            durabilityImage.fillAmount = alpha;
            durabilityImage.color = new Color(
                1, 0, 0, 1 - alpha);
        }
        else {
            durabilityImage.fillAmount = 0;
        }
    }
}
