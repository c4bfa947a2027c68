/*
 * Fills a pack cell from an equipment record by looking up its item data by rid; without a match,
 * name is empty and the other fields keep earlier values.
 */
using UnityEngine;
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Weapon;

public class PackEquipCellInfo : PackBaseCellInfo
{
    public int equipSlot;
    public int durability;
    public int maxDurability;

    public void Adapt(EquipmentPM pm)
    {
        rid = pm.rid;
        name = string.Empty;
        
        ItemDataManager.ItemDataCtx item = ItemDataManager.instance.GetItem(pm.rid);
        if (item != null)
        {
            name = item.msName;
            itemType = item.meType;
			
			CtiEquipmentDataBase data = item.mData as CtiEquipmentDataBase;
			if (data != null) {
				equipSlot = (int)data.meEquipmentType;
				maxDurability = data.miDurability;
				// Current durability is set to the maximum, not read from the record.
				durability = data.miDurability;
			}
        }
    }
}
