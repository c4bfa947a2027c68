/*
 * Holds the data for one pickable entry, filled either from a loose item in the world or from an
 * item inside a package.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using io.dranonix.chiji;

public class PackPickCellInfo : PackBaseCellInfo
{
    public int count;
    public int packageUid;
    /// <summary>
    /// Copies the entity's uid, rid and count, and sets packageUid to 0 for a loose item. Type and
    /// name change only when item data exists for the rid. A null entity leaves every field as it
    /// was.
    /// </summary>
    public void Adapt(ItemSpawnWrapper wrapper)
    {
        ItemEntity entity = wrapper.GetEntity();
        if(entity != null)
        {
            uid = entity.Uid;
            rid = entity.miRid;
            count = entity.miCount;
            packageUid = 0;
            ItemDataManager.ItemDataCtx itemDataCtx = ItemDataManager.instance.GetItem(entity.miRid);
            if(itemDataCtx != null)
            {
                itemType = itemDataCtx.meType;
                name = itemDataCtx.msName;
            }
        }
    }

    /// <summary>
    /// Looks the entity up by uid and reuses the wrapper overload; an unknown uid changes nothing.
    /// </summary>
    public void Adapt(int uid)
    {
        ItemEntity entity = ItemDataManager.instance.GetItemEntity(uid);
        if(entity != null)
        {
            Adapt(entity.mWrapper);
        }
    }

    /// <summary>
    /// Stores the owning package's uid. Returns false when no item data exists for the rid, by
    /// which point uid, rid and count are already set.
    /// </summary>
    public bool Adapt(ParcelItemPM itemPM, int packageUid)
    {
        uid = itemPM.uid;
        rid = itemPM.rid;
        count = itemPM.count;
        this.packageUid = packageUid;
        ItemDataManager.ItemDataCtx itemDataCtx = ItemDataManager.instance.GetItem(rid);
        if(itemDataCtx != null)
        {
            name = itemDataCtx.msName;
            itemType = itemDataCtx.meType;
            return true;
        }
        return false;
    }
}
