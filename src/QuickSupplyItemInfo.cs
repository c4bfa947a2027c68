/*
 * Holds pooled view data for a quick-supply entry, copying the rid and count from an ItemPM and
 * resolving the icon.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using UnityEngine;

public class QuickSupplyItemInfo : AbstractSmartObj
{
    public int rid;
    public int count;
    public Sprite sprite;

    public void Adapt(ItemPM pm)
    {
        this.rid = pm.rid;
        this.count = pm.count;
        var itemData = ItemDataManager.instance.GetItem(pm.rid);
        // The icon is set only for supply configs. Otherwise sprite keeps its previous value,
        // which is null after release.
        if (itemData != null && itemData.meType == ItemDataManager.E_TYPE.E_SUPPLY)
        {
            sprite = (itemData.mData as CtiSupplyData).GetIcon();
        }
    }

    /// <summary>
    /// Only sprite is cleared, and the next Adapt overwrites rid and count.
    /// </summary>
    public override void OnRelease()
    {
        sprite = null;
    }
}
