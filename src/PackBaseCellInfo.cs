/*
 * Pooled data for one pack cell. OnRelease sets the ids to -1, which cells treat as no item.
 */
using Chiji.Game.Data;

public class PackBaseCellInfo : AbstractSmartObj
{
    public int rid;
    public int uid;
    public string name;
    public ItemDataManager.E_TYPE itemType;

    public override void OnRelease()
    {
        rid = -1;
        uid = -1;
        name = string.Empty;
    }
}
