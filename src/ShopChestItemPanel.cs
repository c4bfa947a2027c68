/*
 * Two grids of ShopChestItemCell that differ only in their event: ChestItemShow, sent on
 * selection, and ChestItemShowPop. Each grid ignores the id it is passed.
 */
using UnityEngine;
using Chiji.Gameplay.Utilities;
using Chiji.UI;
using Chiji.Gameplay.UI;

public class ShopChestItemContainerPanel : UIGridContainer<ShopChestItem,ShopChestItemCell>
{
    protected override void SetEventID(EventID id)
    {
        this.id = EventID.ChestItemShow;
        base.SetEventID(id);
    }
}

public class ShopChestItemPopPanel : UIGridContainer<ShopChestItem, ShopChestItemCell>
{
    protected override void SetEventID(EventID id)
    {
        this.id = EventID.ChestItemShowPop;
        base.SetEventID(id);
    }
}
