/*
 * Copies uid, rid and count from an ItemPM. Name and item type come from item data; without it the
 * name stays empty and the type is unchanged.
 */
using UnityEngine;
using Chiji.cache.proxy_model;
using Chiji.Game.Data;

public class PackItemCellInfo : PackBaseCellInfo
{
    public int count;

    public void Adapt(ItemPM pm)
    {
        uid = pm.uid;
    	rid = pm.rid;
    	count = pm.count;
    	name = string.Empty;
    	
    	ItemDataManager.ItemDataCtx item = ItemDataManager.instance.GetItem(pm.rid) as ItemDataManager.ItemDataCtx;
    	if( item != null ) {
    		name = item.msName;
    		itemType = item.meType;
    	}
    }
}
