/// <summary>
/// 开宝箱获得道具弹窗中的道具列表：随 ChestGetItemsPop 刷新
/// </summary>
public class ChestItemGetPopPanel : UIGridContainer<ShopChestItem, ShopChestItemCell>
{
    protected override void SetEventID(EventID id)
    {
        // Sets the id field to ChestGetItemsPop first; the base call still gets the caller's id.
        this.id = EventID.ChestGetItemsPop;
        base.SetEventID(id);
    }
}
